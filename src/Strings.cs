/*
 * Maps fixed text keys to Russian or English display text for the game's interface, dialogs and
 * notifications. Two static tables, RU and EN, are built once when the type is first used. Each is
 * keyed by the public constants declared here, and each constant's value is its own name. Setting
 * Language points one shared static reference at one of the two tables, and every later Get call,
 * including calls made through the nested forwarding class, reads from that table. Setting
 * Language before the first Get avoids a logged warning, because Get otherwise falls back to
 * English on its own.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// All lookup state here is static, so text is translated by calling Strings.Get or setting
/// Strings.Language. No Strings object has to be built, and the shown members never read or write
/// entries of the inherited outer dictionary. The constants below serve as the keys of both inner
/// tables.
/// </summary>
public class Strings : Dictionary<string, Dictionary<string, string>> {
    /// <summary>
    /// Key constants hold their own names as values. Dictionary keys are matched exactly and
    /// case-sensitively, so Get("need_resources_c1") throws where Get(NEED_RESOURCES_C1) succeeds.
    /// Because both tables use these constants as keys, giving two constants the same value would
    /// make the second Add in a table initializer throw, and the type would fail to initialize. The
    /// C1 and C2 templates carry numbered markers that start at {1}, not {0}. With {1} filled by
    /// the FOOD text and {2} by 50, the English C2 reads "Do you want to buy missing food (50)?".
    /// </summary>
    public const string NEED_RESOURCES_C1 = "NEED_RESOURCES_C1";
    public const string NEED_RESOURCES_C2 = "NEED_RESOURCES_C2";

    /// <summary>
    /// Resource nouns are lowercase in both tables ("coins", "food", "rubies", "opals"), so they
    /// read naturally inside a sentence such as NEED_RESOURCES_C1. The OFFER_ITEM_* keys further
    /// down hold the capitalized forms for standalone labels.
    /// </summary>
    public const string COINS = "COINS";
    public const string FOOD = "FOOD";
    public const string REAL = "REAL";
    public const string SAND = "SAND";
    /// <summary>
    /// Purchase dialog headings and text. BUY_EXTENSION_TEXT has no markers, so the price has to be
    /// shown elsewhere in the dialog.
    /// </summary>
    public const string BUY_REAL_TITLE = "BUY_REAL_TITLE";
    public const string BUY_EXTENSION_TITLE = "BUY_EXTENSION_TITLE";
    public const string BUY_EXTENSION_TEXT = "BUY_EXTENSION_TEXT";
    public const string MISSION_COMPLETE_TITLE = "MISSION_COMPLETE_TITLE";
    /// <summary>
    /// In both tables DECLARE_WAR_TITLE ends with a trailing space, so text appended straight after
    /// it, such as a clan name, is already separated from the last word. Trimming that space would
    /// make the two words run together.
    /// </summary>
    public const string DECLARE_WAR_TITLE = "DECLARE_WAR_TITLE";
    /// <summary>
    /// Single confirmations after a clan action. WAR_DECLARED_ON_US_TITLE takes the other clan's
    /// name as {1}.
    /// </summary>
    public const string CLAN_DISBAND_SUCCESS = "CLAN_DISBAND_SUCCESS";
    public const string WAR_DECLARED_ON_US_TITLE = "WAR_DECLARED_ON_US_TITLE";
    /// <summary>
    /// Validation messages for the challenge member selection. They carry no count markers, so the
    /// allowed minimum and maximum are not shown in this text.
    /// </summary>
    public const string CLAN_CHALLENGE_CREATE_SELECTED_LESS_MIN = "CLAN_CHALLENGE_CREATE_SELECTED_LESS_MIN";
    public const string CLAN_CHALLENGE_CREATE_SELECTED_MORE_MAX = "CLAN_CHALLENGE_CREATE_SELECTED_MORE_MAX";
    /// <summary>
    /// War lifecycle texts take the other clan's name as {1}. CLAN_WAR_STARTED also takes a
    /// duration in hours as {2}. With {1} = "Wolves" and {2} = 24, the English text reads "The war
    /// against the clan Wolves began. The war will last 24 hour(s)."
    /// </summary>
    public const string CLAN_WAR_ACCEPTED = "CLAN_WAR_ACCEPTED";
    public const string CLAN_WAR_FINISHED = "CLAN_WAR_FINISHED";
    public const string CLAN_WAR_STARTED = "CLAN_WAR_STARTED";
    /// <summary>
    /// The three UPDATED keys are separate pieces of one update: a heading with the clan name, a
    /// score line with two markers, and a points line. UPDATED3 is "+{1} pts" in both tables, so
    /// the Russian table also shows the English abbreviation. With {1} = 30 either table gives "+30
    /// pts".
    /// </summary>
    public const string CLAN_WAR_UPDATED1 = "CLAN_WAR_UPDATED1";
    public const string CLAN_WAR_UPDATED2 = "CLAN_WAR_UPDATED2";
    public const string CLAN_WAR_UPDATED3 = "CLAN_WAR_UPDATED3";
    public const string CLAN_WAR_CHALLENGE = "CLAN_WAR_CHALLENGE";
    /// <summary>
    /// Both reject warnings embed a "\n" line break, so the text spans two lines wherever newlines
    /// are honoured. The first takes hours as {1} and rating points as {2}; the second takes only
    /// {1}. The break sits in a different place in each language. With {1} = 12 and {2} = 100, the
    /// English first variant reads "If you decline, your clan will not be allowed to battle 12h."
    /// then, on a new line, " The clan will also lose 100 points of rating."
    /// </summary>
    public const string CLAN_CHALLENGE_REJECT_WARNING = "CLAN_CHALLENGE_REJECT_WARNING";
    public const string CLAN_CHALLENGE_REJECT_WARNING2 = "CLAN_CHALLENGE_REJECT_WARNING2";
    public const string CLAN_CHALLENGE_REJECT_SUCCESS = "CLAN_CHALLENGE_REJECT_SUCCESS";
    /// <summary>
    /// Challenge notifications take the other clan's name as {1}.
    /// CLAN_CHALLENGE_ACCEPTED_AB_NOTIFICATION also takes a preparation time in hours as {2}. The
    /// remaining ones in this run have only {1}, or no marker at all as with ACCEPT_SUCCESS and
    /// CREATE_SENT.
    /// </summary>
    public const string CLAN_CHALLENGE_ACCEPTED_AB_NOTIFICATION = "CLAN_CHALLENGE_ACCEPTED_AB_NOTIFICATION";
    public const string CLAN_CHALLENGE_A_NOTIFICATION = "CLAN_CHALLENGE_A_NOTIFICATION";
    public const string CLAN_CHALLENGE_B_NOTIFICATION = "CLAN_CHALLENGE_B_NOTIFICATION";
    public const string CLAN_CHALLENGE_REJECTED_NOTIFICATION = "CLAN_CHALLENGE_REJECTED_NOTIFICATION";
    public const string CLAN_CHALLENGE_REJECTED_A_NOTIFICATION = "CLAN_CHALLENGE_REJECTED_A_NOTIFICATION";
    public const string CLAN_CHALLENGE_REJECTED_B_NOTIFICATION = "CLAN_CHALLENGE_REJECTED_B_NOTIFICATION";
    public const string CLAN_CHALLENGE_ACCEPT_SUCCESS = "CLAN_CHALLENGE_ACCEPT_SUCCESS";
    public const string CLAN_CHALLENGE_CREATE_SENT = "CLAN_CHALLENGE_CREATE_SENT";
    public const string CLAN_WAR_TIMEOUT = "CLAN_WAR_TIMEOUT";
    /// <summary>
    /// CLAN_KICK_NOTIFICATION takes the clan name as {1}. CLAN_DISBAND_WARNING is a yes/no
    /// question, so whatever shows it needs a confirm choice alongside it.
    /// </summary>
    public const string CLAN_KICK_NOTIFICATION = "CLAN_KICK_NOTIFICATION";
    public const string CLAN_CLOSED_JOIN_REQUEST = "CLAN_CLOSED_JOIN_REQUEST";
    public const string CLAN_DISBAND_WARNING = "CLAN_DISBAND_WARNING";
    /// <summary>
    /// The village-name error texts state limits (32 characters at most, 5 at least, Latin letters,
    /// digits and spaces, no double spaces). These strings only describe the rules. Changing a
    /// limit where names are checked does not update this wording, so both tables need editing to
    /// match.
    /// </summary>
    public const string VILLAGE_TITLE_ERROR_1 = "VILLAGE_TITLE_ERROR_1";
    public const string VILLAGE_TITLE_ERROR_2 = "VILLAGE_TITLE_ERROR_2";
    public const string VILLAGE_TITLE_ERROR_3 = "VILLAGE_TITLE_ERROR_3";
    public const string VILLAGE_TITLE_ERROR_4 = "VILLAGE_TITLE_ERROR_4";

    /// <summary>
    /// The MESSAGE_CLAN_* texts have no subject and start in lowercase in both tables. They read as
    /// the continuation of a line that begins with a player name, for example "&lt;name&gt; joined
    /// your clan".
    /// </summary>
    public const string MESSAGE_CLAN_NEW_MEMBER = "MESSAGE_CLAN_NEW_MEMBER";
    public const string MESSAGE_CLAN_LEAVE_MEMBER = "MESSAGE_CLAN_LEAVE_MEMBER";
    public const string MESSAGE_CLAN_JOIN_REQUEST = "MESSAGE_CLAN_JOIN_REQUEST";
    /// <summary>
    /// Short confirmations after social actions. Only CLAN_INVITE_NOTIFICATION has a marker, {1}
    /// for the inviting clan's name.
    /// </summary>
    public const string FRIENDS_ACTION_INVITE_SENT = "FRIENDS_ACTION_INVITE_SENT";
    public const string CLAN_INVITE_NOTIFICATION = "CLAN_INVITE_NOTIFICATION";
    public const string CLAN_JOIN_SUCCESS = "CLAN_JOIN_SUCCESS";
    public const string CLAN_LEAVE_SUCCESS = "CLAN_LEAVE_SUCCESS";
    public const string CLAN_UPDATE_SUCCESS = "CLAN_UPDATE_SUCCESS";
    public const string CLAN_CREATE_SUCCESS = "CLAN_CREATE_SUCCESS";

    /// <summary>
    /// Role labels shown beside clan members. There is no entry for a plain member here, so only
    /// the two named roles get a label from these keys.
    /// </summary>
    public const string CLAN_INFO_ROLE_OWNER = "CLAN_INFO_ROLE_OWNER";
    public const string CLAN_INFO_ROLE_COLEADER = "CLAN_INFO_ROLE_COLEADER";

    /// <summary>
    /// Button captions for changing a member's rank, in both directions.
    /// </summary>
    public const string CLAN_WINDOW_BTN_DOWNGRADE = "CLAN_WINDOW_BTN_DOWNGRADE";
    public const string CLAN_WINDOW_BTN_UPGRADE = "CLAN_WINDOW_BTN_UPGRADE";

    /// <summary>
    /// Role-change notices. The Russian templates contain {1} for the clan name, but the English
    /// ones contain no marker. Templates need not use the same markers in both tables, so any code
    /// filling {1} must cope with it being absent in one language.
    /// </summary>
    public const string CLAN_SET_ROLE_COLEADER = "CLAN_SET_ROLE_COLEADER";
    public const string CLAN_SET_ROLE_MEMBER = "CLAN_SET_ROLE_MEMBER";

    /// <summary>
    /// Captions for the spell and army upgrade windows. Several keys map to the same words (Russian
    /// "Улучшить" and "Завершить", English "Upgrade" and "Finish"). They stay separate keys so one
    /// language can change one caption without touching the others.
    /// </summary>
    public const string CREATE_SPELLS_TITLE = "CREATE_SPELLS_TITLE";
    public const string CREATE_SPELLS_BUTTON_CREATE = "CREATE_SPELLS_BUTTON_CREATE";
    public const string CREATE_SPELLS_BUTTON_UPGRADE = "CREATE_SPELLS_BUTTON_UPGRADE";
    public const string CREATE_SPELLS_BUTTON_UPGRADE_SPEEDUP = "CREATE_SPELLS_BUTTON_UPGRADE_SPEEDUP";
    public const string UPGRADE_ARMY_TITLE = "UPGRADE_ARMY_TITLE";
    public const string UPGRADE_ARMY_BUTTON_START = "UPGRADE_ARMY_BUTTON_START";
    public const string UPGRADE_ARMY_BUTTON_FINISH = "UPGRADE_ARMY_BUTTON_FINISH";
    /// <summary>
    /// Four consecutive lines of intro dialogue between two characters. The Russian lines begin
    /// with a dash, as in Russian dialogue punctuation, while the English lines do not. The
    /// numbering only orders the lines; Get attaches no sequence to it.
    /// </summary>
    public const string INTRO_NPC_TEXT1 = "INTRO_NPC_TEXT1";
    public const string INTRO_NPC_TEXT2 = "INTRO_NPC_TEXT2";
    public const string INTRO_NPC_TEXT3 = "INTRO_NPC_TEXT3";
    public const string INTRO_NPC_TEXT4 = "INTRO_NPC_TEXT4";
    /// <summary>
    /// FINISH is a generic caption with the same words as the other finish buttons, stored under
    /// its own key.
    /// </summary>
    public const string FINISH = "FINISH";
    /// <summary>
    /// Gift-sending texts. SEND_MANA_MAIL_MESSAGE takes the sender's name as {1}, and
    /// SEND_MANA_EXTRA_FRIENDS takes a count as {1}. With {1} = 3 the English reads "and 3 more
    /// friends are waiting for your help". The Russian version of that line uses a single plural
    /// form whatever the count.
    /// </summary>
    public const string SEND_MANA_MAIL_MESSAGE = "SEND_MANA_MAIL_MESSAGE";
    public const string SEND_MANA_BUTTON_TAKE = "SEND_MANA_BUTTON_TAKE";
    public const string SEND_MANA_MESSAGE = "SEND_MANA_MESSAGE";
    public const string SEND_MANA_TEXT = "SEND_MANA_TEXT";
    public const string SEND_MANA_EXTRA_FRIENDS = "SEND_MANA_EXTRA_FRIENDS";
    public const string SEND_MANA_BUTTON_SEND_HELP = "SEND_MANA_BUTTON_SEND_HELP";
    public const string SEND_MANA_WINDOW_TITLE = "SEND_MANA_WINDOW_TITLE";
    /// <summary>
    /// Account-linking question. The Russian text asks which of two progress sets to keep, while
    /// the English one asks yes/no about the saved game. Whatever shows it has to present choices
    /// that fit both wordings.
    /// </summary>
    public const string CONFIRM_ACCOUNT_CONNECTION_TEXT = "CONFIRM_ACCOUNT_CONNECTION_TEXT";
    /// <summary>
    /// Heading for the purchasable item whose texts call it dragon's tears.
    /// </summary>
    public const string BUY_MANA_TITLE_0 = "BUY_MANA_TITLE_0";

    /// <summary>
    /// Ratings window labels. RATINGS_INDEX is "#" in both tables, used as a column heading.
    /// </summary>
    public const string RATINGS_TITLE = "RATINGS_TITLE";
    public const string RATINGS_USERS_TAB = "RATINGS_USERS_TAB";
    public const string RATINGS_CLANS_TAB = "RATINGS_CLANS_TAB";
    public const string RATINGS_INDEX = "RATINGS_INDEX";
    public const string RATINGS_VILLAGE_TITLE = "RATINGS_VILLAGE_TITLE";
    public const string RATING_LEVEL = "RATING_LEVEL";
    public const string RATING_SCORE = "RATING_SCORE";

    /// <summary>
    /// Column headers for the clan search list. Both languages use abbreviated text ("Рейт.кл.",
    /// "ClanBR", "MembLVL"), which keeps the headers short enough for narrow columns.
    /// </summary>
    public const string CLAN_WINDOW_SEARCH_HEADER_CLAN = "CLAN_WINDOW_SEARCH_HEADER_CLAN";
    public const string CLAN_WINDOW_SEARCH_HEADER_MEMBERS_COUNT = "CLAN_WINDOW_SEARCH_HEADER_MEMBERS_COUNT";
    public const string CLAN_WINDOW_SEARCH_HEADER_RATING = "CLAN_WINDOW_SEARCH_HEADER_RATING";
    public const string CLAN_WINDOW_SEARCH_HEADER_MEMBERS_RATING = "CLAN_WINDOW_SEARCH_HEADER_MEMBERS_RATING";
    public const string CLAN_WINDOW_SEARCH_HEADER_MEMBERS_LEVEL = "CLAN_WINDOW_SEARCH_HEADER_MEMBERS_LEVEL";
    /// <summary>
    /// Validation text shown when no member is selected. It is kept apart from the min/max
    /// challenge messages above.
    /// </summary>
    public const string CLAN_WINDOW_SELECT_MORE_MEMBERS = "CLAN_WINDOW_SELECT_MORE_MEMBERS";

    /// <summary>
    /// Label with a trailing colon, followed by the attack count at the display site.
    /// </summary>
    public const string CLAN_STATUS_ATTACKS = "CLAN_STATUS_ATTACKS";

    /// <summary>
    /// Title caption for the world map view.
    /// </summary>
    public const string WORLD_MAP_TOP_CAPTION = "WORLD_MAP_TOP_CAPTION";

    /// <summary>
    /// Captions for the three attack choices: a random player, the map campaign, and an enemy clan.
    /// Each caption pairs with its own button key, even where two button texts are equal ("В бой!"
    /// / "Attack!" for both the player and clan buttons).
    /// </summary>
    public const string ATTACK_WINDOW_PVP_CAPTION = "ATTACK_WINDOW_PVP_CAPTION";
    public const string ATTACK_WINDOW_PVP_ATTACKBUTTON_CAPTION = "ATTACK_WINDOW_PVP_ATTACKBUTTON_CAPTION";

    public const string ATTACK_WINDOW_PVE_CAPTION = "ATTACK_WINDOW_PVE_CAPTION";
    public const string ATTACK_WINDOW_MAP_BUTTON = "ATTACK_WINDOW_MAP_BUTTON";

    public const string ATTACK_WINDOW_CLANWAR = "ATTACK_WINDOW_CLANWAR";
    public const string ATTACK_WINDOW_CLANWAR_ATTACK_BTN = "ATTACK_WINDOW_CLANWAR_ATTACK_BTN";
    /// <summary>
    /// Attack window title. CLANWAR_WND_ATTACKS_LEFT ends with a colon, so the remaining count is
    /// expected after it.
    /// </summary>
    public const string ATTACK_WND_TITLE = "ATTACK_WND_TITLE";
    public const string CLANWAR_WND_ATTACKS_LEFT = "CLANWAR_WND_ATTACKS_LEFT";

    /// <summary>
    /// Short clan type labels. The UI_CLAN_CLANTYPE_* keys further down hold the longer form used
    /// when creating a clan; their closed variant adds "(by request)". The two pairs can differ
    /// because they are separate keys.
    /// </summary>
    public const string CLAN_TYPE_CLOSED = "CLAN_TYPE_CLOSED";
    public const string CLAN_TYPE_OPEN = "CLAN_TYPE_OPEN";

    /// <summary>
    /// Headquarters and messages window texts. MESSAGE_ATTACK_ATTACKED and MESSAGE_ATTACK_AVENGED
    /// are lowercase verb fragments that follow a player name, like the clan message fragments
    /// above.
    /// </summary>
    public const string HEADQUARTERS_WND_TITLE = "HEADQUARTERS_WND_TITLE";
    public const string MESSAGES_WND_TITLE = "MESSAGES_WND_TITLE";
    public const string MESSAGE_ATTACK_ATTACKED = "MESSAGE_ATTACK_ATTACKED";
    public const string MESSAGE_ATTACK_AVENGED = "MESSAGE_ATTACK_AVENGED";
    public const string DEFENCE_LOST = "DEFENCE_LOST";
    public const string DEFENCE_WON = "DEFENCE_WON";

    /// <summary>
    /// Store title and tab captions.
    /// </summary>
    public const string SHOP_TITLE = "SHOP_TITLE";
    public const string SHOP_TAB_BUILDINGS = "SHOP_TAB_BUILDINGS";
    public const string SHOP_TAB_DECOR = "SHOP_TAB_DECOR";
    public const string SHOP_TAB_DEFENSE = "SHOP_TAB_DEFENSE";
    public const string SHOP_TAB_RESOURCES = "SHOP_TAB_RESOURCES";
    public const string SHOP_TAB_SHIELDS = "SHOP_TAB_SHIELDS";
    /// <summary>
    /// Fill options for three resource stores at 100%, 50% and 10%. In Russian all three stores
    /// share the same three wordings, while English names each store. Each language therefore still
    /// needs all nine keys.
    /// </summary>
    public const string FILL_BARN_FULL = "FILL_BARN_FULL";
    public const string FILL_BARN_HALF = "FILL_BARN_HALF";
    public const string FILL_BARN_TEN_PERCENTS = "FILL_BARN_TEN_PERCENTS";
    public const string FILL_OPALS_STORE_FULL = "FILL_OPALS_STORE_FULL";
    public const string FILL_OPALS_STORE_HALF = "FILL_OPALS_STORE_HALF";
    public const string FILL_OPALS_STORE_TEN_PERCENTS = "FILL_OPALS_STORE_TEN_PERCENTS";
    public const string FILL_TREASURY_FULL = "FILL_TREASURY_FULL";
    public const string FILL_TREASURY_HALF = "FILL_TREASURY_HALF";
    public const string FILL_TREASURY_TEN_PERCENTS = "FILL_TREASURY_TEN_PERCENTS";
    /// <summary>
    /// Shield offers. The key suffixes and the day counts in the text are separate things:
    /// SHOP_SHIELD_2_DAYS reads three days and SHOP_SHIELD_3_DAYS reads seven days in both tables.
    /// Only the text decides what the player sees.
    /// </summary>
    public const string SHOP_SHIELD_1_DAY = "SHOP_SHIELD_1_DAY";
    public const string SHOP_SHIELD_2_DAYS = "SHOP_SHIELD_2_DAYS";
    public const string SHOP_SHIELD_3_DAYS = "SHOP_SHIELD_3_DAYS";

    /// <summary>
    /// Missions panel title and the message shown when a spell job cannot start.
    /// </summary>
    public const string MISSIONS_PANEL_TITLE = "MISSIONS_PANEL_TITLE";
    public const string MAGE_BUSY = "MAGE_BUSY";
    /// <summary>
    /// Spell stat labels. Most end with a colon and no space. UI_SPELLS_RESEARCH_TIMELEFT ends with
    /// ": " including a space, so a time can be appended directly.
    /// </summary>
    public const string UI_SPELLS_DAMAGE = "UI_SPELLS_DAMAGE";
    public const string UI_SPELLS_RADIUS = "UI_SPELLS_RADIUS";
    public const string UI_SPELLS_TIME = "UI_SPELLS_TIME";
    public const string UI_SPELLS_UPGRADE_TIME = "UI_SPELLS_UPGRADE_TIME";
    public const string UI_SPELLS_RESEARCH_PROGRESS = "UI_SPELLS_RESEARCH_PROGRESS";
    public const string UI_SPELLS_RESEARCH_TIMELEFT = "UI_SPELLS_RESEARCH_TIMELEFT";
    public const string UI_SPELLS_SPELL_BEING_CREATED = "UI_SPELLS_SPELL_BEING_CREATED";
    /// <summary>
    /// Mage house level labels with a colon and no marker. The level number has to be placed after
    /// the text.
    /// </summary>
    public const string UI_SPELLS_MAGEHOUSE_MIN = "UI_SPELLS_MAGEHOUSE_MIN";
    public const string UI_SPELLS_MAGEHOUSE_REQ = "UI_SPELLS_MAGEHOUSE_REQ";

    /// <summary>
    /// Blocking messages shown when the player acts outside the tutorial or the barracks are full.
    /// </summary>
    public const string FOLLOW_TUTORIAL = "FOLLOW_TUTORIAL";
    public const string BARRACKS_FULL = "BARRACKS_FULL";
    /// <summary>
    /// Unit stat labels without colons, apart from the three time and level entries below.
    /// </summary>
    public const string UI_UNITS_HEALTH = "UI_UNITS_HEALTH";
    public const string UI_UNITS_DAMAGE = "UI_UNITS_DAMAGE";
    public const string UI_UNITS_DISTANCE = "UI_UNITS_DISTANCE";
    public const string UI_UNITS_SPEED = "UI_UNITS_SPEED";
    public const string UI_UNITS_WEIGHT = "UI_UNITS_WEIGHT";
    public const string UI_UNITS_MAXIMUM_LEVEL_REACHED = "UI_UNITS_MAXIMUM_LEVEL_REACHED";
    /// <summary>
    /// UI_UNITS_UPGRADETIME, UI_UNITS_FORGE_MIN and UI_UNITS_RESEARCH_TIMELEFT end with ": "
    /// including a trailing space, unlike the spell labels. Appended values are spaced in the unit
    /// window but not in the spell window.
    /// </summary>
    public const string UI_UNITS_UPGRADETIME = "UI_UNITS_UPGRADETIME";
    public const string UI_UNITS_FORGE_MIN = "UI_UNITS_FORGE_MIN";
    public const string UI_UNITS_RESEARCHING = "UI_UNITS_RESEARCHING";
    public const string UI_UNITS_RESEARCH_TIMELEFT = "UI_UNITS_RESEARCH_TIMELEFT";
    
    /// <summary>
    /// Building upgrade window. UI_BUILDING_UPGRADE_WORKERS alone ends with a colon. In English the
    /// title and the button share "Upgrade", while Russian uses two different words.
    /// </summary>
    public const string UI_BUILDING_UPGRADE_TITLE = "UI_BUILDING_UPGRADE_TITLE";
    public const string UI_BUILDING_UPGRADE_BUTTON = "UI_BUILDING_UPGRADE_BUTTON";
    public const string UI_BUILDING_UPGRADE_HEALTH = "UI_BUILDING_UPGRADE_HEALTH";
    public const string UI_BUILDING_UPGRADE_STORAGE = "UI_BUILDING_UPGRADE_STORAGE";
    public const string UI_BUILDING_UPGRADE_PRODUCTION = "UI_BUILDING_UPGRADE_PRODUCTION";
    public const string UI_BUILDING_UPGRADE_ATTACK = "UI_BUILDING_UPGRADE_ATTACK";
    public const string UI_BUILDING_UPGRADE_WORKERS = "UI_BUILDING_UPGRADE_WORKERS";


    /// <summary>
    /// Battle result headings.
    /// </summary>
    public const string BATTLE_FINISHED_PANEL_TITLE_VICTORY = "BATTLE_FINISHED_PANEL_TITLE_VICTORY";
    public const string BATTLE_FINISHED_PANEL_TITLE_DEFEAT = "BATTLE_FINISHED_PANEL_TITLE_DEFEAT";

    /// <summary>
    /// Clan panel title.
    /// </summary>
    public const string UI_CLAN_PANEL_TITLE = "UI_CLAN_PANEL_TITLE";

    /// <summary>
    /// Single-message keys for failed actions such as an active shield, too few rubies, the
    /// building type limit or no free workers. Each takes no markers.
    /// </summary>
    public const string SHIELD_ACTIVE = "SHIELD_ACTIVE";

    public const string NOT_ENOUGH_RUBIES = "NOT_ENOUGH_RUBIES";

    public const string BUILDINGTYPE_LIMIT_REACHED = "BUILDINGTYPE_LIMIT_REACHED";

    public const string NO_FREE_WORKERS = "NO_FREE_WORKERS";

    /// <summary>
    /// Upgrade-limit messages. MAXIMUM_LEVEL_REACHED is for buildings, while the UI_UNITS_ and
    /// SPELL_ variants are worded for units and spells.
    /// </summary>
    public const string MAXIMUM_LEVEL_REACHED = "MAXIMUM_LEVEL_REACHED";
    public const string UPGRADE_THE_CASTLE = "UPGRADE_THE_CASTLE";

    /// <summary>
    /// Storage-full message, worded as a request to upgrade or build more storage.
    /// </summary>
    public const string NOT_ENOUGH_STORAGE = "NOT_ENOUGH_STORAGE";

    /// <summary>
    /// Spell creation blockers: the spell cap, a missing or too-low mage house, and the spell level
    /// cap.
    /// </summary>
    public const string MAXIMUM_SPELLS_REACHED = "MAXIMUM_SPELLS_REACHED";
    public const string NEED_MAGE_HOUSE = "NEED_MAGE_HOUSE";
    public const string NEED_UPGRADE_MAGEHOUSE = "NEED_UPGRADE_MAGEHOUSE";
    public const string SPELL_MAXIMUM_LEVEL_REACHED = "SPELL_MAXIMUM_LEVEL_REACHED";

    /// <summary>
    /// Message shown when the player has no army, pointing them to the barracks.
    /// </summary>
    public const string NO_ARMY = "NO_ARMY";
    
    /// <summary>
    /// Tab captions of the clan window.
    /// </summary>
    public const string UI_CLAN_FIND = "UI_CLAN_FIND";
    public const string UI_CLAN_CREATE = "UI_CLAN_CREATE";
    public const string UI_CLAN_CLAN_DETAILS = "UI_CLAN_CLAN_DETAILS";
    public const string UI_CLAN_MY = "UI_CLAN_MY";
    public const string UI_CLAN_MEMBERS = "UI_CLAN_MEMBERS";
    public const string UI_CLAN_CHALLENGE = "UI_CLAN_CHALLENGE";
    public const string UI_CLAN_WAR = "UI_CLAN_WAR";
    
    /// <summary>
    /// Heading for the clan search view.
    /// </summary>
    public const string UI_CLANS_FINDACLAN = "UI_CLANS_FINDACLAN";
    
    /// <summary>
    /// Clan create/edit form labels. UI_CLAN_CLANTYPE ends with ": " and a space, so the chosen
    /// type text is expected right after it. In English UI_CLAN_MINBR spells out "BR"; in Russian
    /// the abbreviation is in brackets.
    /// </summary>
    public const string UI_CLAN_CLANNAME = "UI_CLAN_CLANNAME";
    public const string UI_CLAN_TAP_TO_CHOOSE = "UI_CLAN_TAP_TO_CHOOSE";
    public const string UI_CLAN_CLANTYPE = "UI_CLAN_CLANTYPE";
    public const string UI_CLAN_CLANTYPE_OPEN = "UI_CLAN_CLANTYPE_OPEN";
    public const string UI_CLAN_CLANTYPE_CLOSED = "UI_CLAN_CLANTYPE_CLOSED";
    public const string UI_CLAN_MINLEVEL = "UI_CLAN_MINLEVEL";
    public const string UI_CLAN_MINBR = "UI_CLAN_MINBR";
    public const string UI_CLAN_UPDATE = "UI_CLAN_UPDATE";
    public const string UI_CLAN_CANCEL = "UI_CLAN_CANCEL";

    /// <summary>
    /// Labels and buttons for a clan's detail view. UI_MYCLAN_TOURNAMENT, declared lower down,
    /// belongs with these and sits beside them in both tables.
    /// </summary>
    public const string UI_MYCLAN_BR = "UI_MYCLAN_BR";
    public const string UI_MYCLAN_TYPE = "UI_MYCLAN_TYPE";
    public const string UI_MYCLAN_REQS = "UI_MYCLAN_REQS";
    public const string UI_MYCLAN_LEVEL = "UI_MYCLAN_LEVEL";
    public const string UI_MYCLAN_JOIN = "UI_MYCLAN_JOIN";
    public const string UI_MYCLAN_LEAVE = "UI_MYCLAN_LEAVE";
    public const string UI_MYCLAN_SHUTDOWN = "UI_MYCLAN_SHUTDOWN";
    public const string UI_MYCLAN_CHALLENGE = "UI_MYCLAN_CHALLENGE";
    public const string UI_MYCLAN_CHANGE = "UI_MYCLAN_CHANGE";
    
    /// <summary>
    /// Banner text shown during the preparation phase of a clan war.
    /// </summary>
    public const string UI_CLANWAR_PREPARE = "UI_CLANWAR_PREPARE";
    
    /// <summary>
    /// Clan icon editor. The three "Select ...:" prompts are followed by their choices, and CREATE
    /// and CANCEL close the editor.
    /// </summary>
    public const string UI_CLANICON_SHIELD = "UI_CLANICON_SHIELD";
    public const string UI_CLANICON_EMBLEM = "UI_CLANICON_EMBLEM";
    public const string UI_CLANICON_COLOR = "UI_CLANICON_COLOR";
    public const string UI_CLANICON_CREATE = "UI_CLANICON_CREATE";
    public const string UI_CLANICON_CANCEL = "UI_CLANICON_CANCEL";
    
    /// <summary>
    /// Challenge setup labels. PREPTIME and WARTIME name hours as the unit in the text, and SELMAX
    /// names a "selected/max" pair whose numbers are shown next to it.
    /// </summary>
    public const string UI_CLANCHALLENGE_PREPTIME = "UI_CLANCHALLENGE_PREPTIME";
    public const string UI_CLANCHALLENGE_WARTIME = "UI_CLANCHALLENGE_WARTIME";
    public const string UI_CLANCHALLENGE_SELMAX = "UI_CLANCHALLENGE_SELMAX";
    public const string UI_CLANCHALLENGE_CHALLENGE = "UI_CLANCHALLENGE_CHALLENGE";
    public const string UI_CLANCHALLENGE_DECLINE = "UI_CLANCHALLENGE_DECLINE";
    public const string UI_CLANCHALLENGE_ACCEPT = "UI_CLANCHALLENGE_ACCEPT";
    
    /// <summary>
    /// Tabs and action captions of the messages window.
    /// </summary>
    public const string UI_MESSAGES_BATTLES = "UI_MESSAGES_BATTLES";
    public const string UI_MESSAGES_CLANS = "UI_MESSAGES_CLANS";
    public const string UI_MESSAGES_GIFTS = "UI_MESSAGES_GIFTS";
    public const string UI_MESSAGES_REPLAY = "UI_MESSAGES_REPLAY";
    public const string UI_MESSAGES_REVENGE = "UI_MESSAGES_REVENGE";

    /// <summary>
    /// Settings window labels. UI_SETTINGS_FB is the same "Facebook:" in both tables. CONNECT and
    /// CONNECTED are the two states of the same link.
    /// </summary>
    public const string UI_SETTINGS_MUSICSOUNDS = "UI_SETTINGS_MUSICSOUNDS";
    public const string UI_SETTINGS_LANG = "UI_SETTINGS_LANG";
    public const string UI_SETTINGS_FB = "UI_SETTINGS_FB";
    public const string UI_SETTINGS_MUSIC = "UI_SETTINGS_MUSIC";
    public const string UI_SETTINGS_SOUNDS = "UI_SETTINGS_SOUNDS";
    public const string UI_SETTINGS_CONNECT = "UI_SETTINGS_CONNECT";
    public const string UI_SETTINGS_CONNECTED = "UI_SETTINGS_CONNECTED";
    public const string UI_SETTINGS_CREW = "UI_SETTINGS_CREW";
    
    /// <summary>
    /// Main screen buttons.
    /// </summary>
    public const string BUTTON_ATTACK = "BUTTON_ATTACK";
    public const string BUTTON_STORE = "BUTTON_STORE";
    
    /// <summary>
    /// Mission and bottom-bar captions. The SELECT_ROW, SELECT_SINGLE, SWITCH_DIRECTION and
    /// ROTATE_ROW entries are the wall-editing actions, whose texts refer to rows and walls.
    /// </summary>
    public const string UI_MISSIONS_HELP = "UI_MISSIONS_HELP";
    public const string UI_MISSIONS_FINISH = "UI_MISSIONS_FINISH";
    public const string UI_BOTTOMBAR_COLLECT = "UI_BOTTOMBAR_COLLECT";
    public const string UI_BOTTOMBAR_UPGRADE = "UI_BOTTOMBAR_UPGRADE";
    public const string UI_BOTTOMBAR_BUY_TERRITORY = "UI_BOTTOMBAR_BUY_TERRITORY";
    public const string UI_BOTTOMBAR_HIRE = "UI_BOTTOMBAR_HIRE";
    public const string UI_BOTTOMBAR_UPGRADE_ARMY = "UI_BOTTOMBAR_UPGRADE_ARMY";
    public const string UI_BOTTOMBAR_ARMY = "UI_BOTTOMBAR_ARMY";
    public const string UI_BOTTOMBAR_RESEARCH_SPELL = "UI_BOTTOMBAR_RESEARCH_SPELL";
    public const string UI_BOTTOMBAR_BOOST = "UI_BOTTOMBAR_BOOST";
    public const string UI_BOTTOMBAR_OK = "UI_BOTTOMBAR_OK";
    public const string UI_BOTTOMBAR_CANCEL = "UI_BOTTOMBAR_CANCEL";
    public const string UI_BOTTOMBAR_SELECT_ROW = "UI_BOTTOMBAR_SELECT_ROW";
    public const string UI_BOTTOMBAR_SELECT_SINGLE = "UI_BOTTOMBAR_SELECT_SINGLE";
    public const string UI_BOTTOMBAR_SWITCH_DIRECTION = "UI_BOTTOMBAR_SWITCH_DIRECTION";
    public const string UI_BOTTOMBAR_ROTATE_ROW = "UI_BOTTOMBAR_ROTATE_ROW";
    
    /// <summary>
    /// Hire window captions and the opponent search. In English SKIP_BATTLE reads "Find next" and
    /// in Russian "Пропустить", so the words differ in meaning between the languages while sharing
    /// one key.
    /// </summary>
    public const string UI_HIRE_HIRE = "UI_HIRE_HIRE";
    public const string UI_HIRE_BOOST = "UI_HIRE_BOOST";
    public const string FIND_VICTIM = "FIND_VICTIM";
    public const string YOUR_ARMY = "YOUR_ARMY";
    public const string SKIP_BATTLE = "SKIP_BATTLE";
    
    /// <summary>
    /// Chat and clan search input texts. The two PLACEHOLDER keys are hint texts, ending in "..."
    /// in both tables.
    /// </summary>
    public const string UI_CHAT_TAB = "UI_CHAT_TAB";
    public const string UI_CLANS_SEND = "UI_CLANS_SEND";
    public const string UI_CLANS_MESSAGE = "UI_CLANS_MESSAGE";
    public const string UI_CLANS_MESSAGE_PLACEHOLDER = "UI_CLANS_MESSAGE_PLACEHOLDER";
    public const string UI_CLANS_FIND_PLACEHOLDER = "UI_CLANS_FIND_PLACEHOLDER";
    
    /// <summary>
    /// UI_FENCE_HP_SUFFIX begins with a space so it can be appended to a preceding label. It takes
    /// current hit points as {1} and the next-level gain as {2}. With 100 and 20 the English reads
    /// " 100hp(+20hp next level)".
    /// </summary>
    public const string UI_FENCE_HP_SUFFIX = "UI_FENCE_HP_SUFFIX";
    
    /// <summary>
    /// Error shown when a chat message cannot be sent.
    /// </summary>
    public const string WARNING_CHAT_CONNECTION_FAIL = "WARNING_CHAT_CONNECTION_FAIL";

    
    /// <summary>
    /// Personal offer window. OFFER_ITEM_* hold capitalized resource names, unlike the lowercase
    /// COINS..SAND keys. OFFER_BUTTON_ONLY is uppercase in both tables.
    /// </summary>
    public const string PERSONAL_OFFER_TITLE = "PERSONAL_OFFER_TITLE";
    public const string OFFER_ITEM_FOOD = "OFFER_ITEM_FOOD";
    public const string OFFER_ITEM_COINS = "OFFER_ITEM_COINS";
    public const string OFFER_ITEM_REAL = "OFFER_ITEM_REAL";
    public const string OFFER_ITEM_SHIELD_3 = "OFFER_ITEM_SHIELD_3";
    public const string OFFER_BUTTON_ONLY = "OFFER_BUTTON_ONLY";
    /// <summary>
    /// OFFER_VALID_TILL takes an end moment as {1} and a remaining duration as {2}. With "18:00"
    /// and "3 hours" the English reads "Offer valid till 18:00 (3 hours left)".
    /// </summary>
    public const string OFFER_VALID_TILL = "OFFER_VALID_TILL";
    /// <summary>
    /// Three plural forms each for hours and minutes. In Russian they are the forms used after
    /// counts like 5 ("часов"), 2 ("часа") and 1 ("час"). English has only two forms, so HOURS and
    /// HOUR2 (and MINUTES and MINUTE2) hold the same word. Whatever picks among the keys by count
    /// gets correct English from the same choice it makes for Russian.
    /// </summary>
    public const string TIME_LEFT_HOURS = "TIME_LEFT_HOURS";
    public const string TIME_LEFT_HOUR2 = "TIME_LEFT_HOUR2";
    public const string TIME_LEFT_HOUR1 = "TIME_LEFT_HOUR1";
    public const string TIME_LEFT_MINUTES = "TIME_LEFT_MINUTES";
    public const string TIME_LEFT_MINUTE2 = "TIME_LEFT_MINUTE2";
    public const string TIME_LEFT_MINUTE1 = "TIME_LEFT_MINUTE1";
    /// <summary>
    /// Sale window texts. The Russian DISCOUNT_WORKERS_TITLE starts with a Latin "C" and not a
    /// Cyrillic "С", which matters to any code that searches or compares that text.
    /// </summary>
    public const string DISCOUNT_TITLE = "DISCOUNT_TITLE";
    public const string DISCOUNT_RUBIES_TITLE = "DISCOUNT_RUBIES_TITLE";
    public const string DISCOUNT_RUBIES_BUTTON = "DISCOUNT_RUBIES_BUTTON";
    public const string DISCOUNT_WORKERS_TITLE = "DISCOUNT_WORKERS_TITLE";
    /// <summary>
    /// Tournament invitation panel. The message takes the start as {1} and the end as {2}. With
    /// "Monday" and "Friday" the English ends "From Monday till Friday."
    /// </summary>
    public const string TOURNAMENT_PARTICIPATE_PANEL_TITLE = "TOURNAMENT_PARTICIPATE_PANEL_TITLE";
    public const string TOURNAMENT_PARTICIPATE_PANEL_MESSAGE = "TOURNAMENT_PARTICIPATE_PANEL_MESSAGE";
    public const string TOURNAMENT_PARTICIPATE_PANEL_BUTTON = "TOURNAMENT_PARTICIPATE_PANEL_BUTTON";
    public const string UI_MYCLAN_TOURNAMENT = "UI_MYCLAN_TOURNAMENT";
    /// <summary>
    /// Tournament panel tabs and labels. POINTS_LABEL is abbreviated ("Оч.", "Pts.") for narrow
    /// space. CLAN_POSITION and ENDS_IN end with a colon, followed by a value. MISSION_REWARD and
    /// MISSION_SKIP caption the two per-mission choices.
    /// </summary>
    public const string TOURNAMENT_TAB_CHALLENGE = "TOURNAMENT_TAB_CHALLENGE";
    public const string TOURNAMENT_TAB_TABLE = "TOURNAMENT_TAB_TABLE";
    public const string TOURNAMENT_PANEL_TITLE = "TOURNAMENT_PANEL_TITLE";
    public const string TOURNAMENT_POINTS_LABEL = "TOURNAMENT_POINTS_LABEL";
    public const string TOURNAMENT_LABEL = "TOURNAMENT_LABEL";
    public const string TOURNAMENT_CLAN_POSITION = "TOURNAMENT_CLAN_POSITION";
    public const string TOURNAMENT_ENDS_IN = "TOURNAMENT_ENDS_IN";
    public const string TOURNAMENT_MISSION_REWARD = "TOURNAMENT_MISSION_REWARD";
    public const string TOURNAMENT_MISSION_SKIP = "TOURNAMENT_MISSION_SKIP";
    
    public const string CLAN_CHALLENGE_PENALTY = "CLAN_CHALLENGE_PENALTY";
    public const string CLAN_CHALLENGE_REJECT_WARNING_2 = "CLAN_CHALLENGE_REJECT_WARNING_2";
    public const string VILLAGE_TITLE_ERROR_5 = "VILLAGE_TITLE_ERROR_5";
    public const string VILLAGE_TITLE_ERROR_6 = "VILLAGE_TITLE_ERROR_6";
    
    
    /// <summary>
    /// Russian table, built once during static initialization. It is private and static, so only
    /// this class reads it, and entries can only change by editing this initializer. The collection
    /// initializer adds each pair with Add, so a repeated key throws while the type initializes,
    /// which makes every later use of Strings fail. Entry order does not affect lookup, so new
    /// pairs may go anywhere. A key present in EN but missing here makes Get throw while the
    /// language is "ru".
    /// </summary>
    static Dictionary<string, string> RU = new Dictionary<string, string> {
        { NEED_RESOURCES_C1, "Нужно больше ресурса: {1}." },
        { NEED_RESOURCES_C2, "Купить недостающий ресурс {1} ({2})?" },
        { COINS, "золото" },
        { FOOD, "провизия" },
        { REAL, "рубины" },
        { SAND, "опалы" },
        { BUY_REAL_TITLE, "Добавить рубины" },
        { BUY_EXTENSION_TITLE, "Расширить территорию" }, 
        { BUY_EXTENSION_TEXT, "Увеличить свою территорию можно за золото" }, 
        { MISSION_COMPLETE_TITLE, "Миссия Выполнена" },
        { DECLARE_WAR_TITLE, "Объявить войну клану " },
        { CLAN_DISBAND_SUCCESS, "Клан расформирован" },
        { WAR_DECLARED_ON_US_TITLE, "Клан {1} объявляет нам войну" },
        { CLAN_CHALLENGE_CREATE_SELECTED_LESS_MIN, "Выбрано слишком мало участников, добавьте еще." },
        { CLAN_CHALLENGE_CREATE_SELECTED_MORE_MAX, "Выбрано слишком много участников. Снимите выбор с лишних участников, чтобы не превышать возможный максимум." },
        { CLAN_WAR_ACCEPTED, "Клан {1} принял вызов!" },
        { CLAN_WAR_FINISHED, "Закончилась война с кланом {1}" },
        { CLAN_WAR_STARTED, "Началась война с кланом {1}! Время на войну: {2}ч." },

        { CLAN_WAR_UPDATED1, "Война с кланом {1}" },
        { CLAN_WAR_UPDATED2, "{1} против {2}" },
        { CLAN_WAR_UPDATED3, "+{1} pts" },
        { CLAN_WAR_CHALLENGE, "Вызов на войну от клана {1}" },
        { CLAN_CHALLENGE_REJECT_WARNING, "За отказ от клановой войны\nваш клан не сможет воевать: {1}ч. Потери рейтинга: -{2}" },
        { CLAN_CHALLENGE_REJECT_WARNING2, "За отказ от клановой войны\nваш клан не сможет воевать: {1}ч." },
        { CLAN_CHALLENGE_REJECT_SUCCESS, "Ваш отказ успешно засчитан." },
        { CLAN_CHALLENGE_ACCEPTED_AB_NOTIFICATION, "Началась подготовка к войне с кланом {1}. Время на подготовку: {2} ч." },
        { CLAN_CHALLENGE_A_NOTIFICATION, "Наш клан объявляет войну клану {1}." },
        { CLAN_CHALLENGE_B_NOTIFICATION, "Клан {1} объявил нам войну." },
        { CLAN_CHALLENGE_REJECTED_NOTIFICATION, "Клан {1} отклонил вызов" },
        { CLAN_CHALLENGE_REJECTED_A_NOTIFICATION, "Клан {1} не принял наш вызов." },
        { CLAN_CHALLENGE_REJECTED_B_NOTIFICATION, "Мы не приняли вызов от клана {1}." },
        { CLAN_CHALLENGE_ACCEPT_SUCCESS, "Вы успешно приняли вызов." },
        { CLAN_CHALLENGE_CREATE_SENT, "Вызов на войну успешно отправлен" },
        { CLAN_WAR_TIMEOUT, "Клан {1} никак не ответил на Ваш вызов" },
        { CLAN_KICK_NOTIFICATION, "Вы были исключены из клана {1}." },
        { CLAN_CLOSED_JOIN_REQUEST, "Заявка отправлена основателю клана. Ожидайте - при положительном решении вам придет приглашение на вступление в клан." },
        { CLAN_DISBAND_WARNING, "Расформированный клан невозможно восстановить. Подтверждаете расформирование?" },
        { VILLAGE_TITLE_ERROR_1, "Название не должно содержать более 32 символов" },
        { VILLAGE_TITLE_ERROR_2, "Название должно содержать не менее 5 символов" },
        { VILLAGE_TITLE_ERROR_3, "Название может содержать только буквы латинского алфавита, цифры и пробелы" },
        { VILLAGE_TITLE_ERROR_4, "Название не должно содержать двойных пробелов" },
        { MESSAGE_CLAN_NEW_MEMBER, "вступил в ваш клан" },
        { MESSAGE_CLAN_LEAVE_MEMBER, "покинул ваш клан" },
        { MESSAGE_CLAN_JOIN_REQUEST, "хочет вступить в ваш клан" },
        { FRIENDS_ACTION_INVITE_SENT, "Приглашение отправлено" },
        { CLAN_INVITE_NOTIFICATION, "Kлан {1} предлагает вам присоединиться!" },
        { CLAN_JOIN_SUCCESS, "Вы вступили в клан!" },
        { CLAN_LEAVE_SUCCESS, "Вы успешно покинули клан." },
        { CLAN_UPDATE_SUCCESS, "Вы успешно изменили данные клана" },
        { CLAN_CREATE_SUCCESS, "Вы успешно создали клан!" },
        { CLAN_INFO_ROLE_OWNER, "Создатель" },
        { CLAN_INFO_ROLE_COLEADER, "Помощник" },
        { CLAN_WINDOW_BTN_DOWNGRADE, "Разжаловать" },
        { CLAN_WINDOW_BTN_UPGRADE, "Повысить" },
        { CLAN_SET_ROLE_COLEADER, "Вы назначены помощником лидера клана {1}" },
        { CLAN_SET_ROLE_MEMBER, "Вы разжалованы до рядового члена в клане {1}" },
        { CREATE_SPELLS_TITLE, "Создание заклинаний" },
        { CREATE_SPELLS_BUTTON_CREATE, "Создать" },
        { CREATE_SPELLS_BUTTON_UPGRADE, "Улучшить" },
        { CREATE_SPELLS_BUTTON_UPGRADE_SPEEDUP, "Завершить" },
        { UPGRADE_ARMY_TITLE, "Улучшить армию" },
        { UPGRADE_ARMY_BUTTON_START, "Улучшить" },
        { UPGRADE_ARMY_BUTTON_FINISH, "Завершить" },
        { INTRO_NPC_TEXT1, "- Люмис, Осквернение расползается от Железной Башни как чума, отравляя землю, ввергая людей в безумие. Посмотри на восток – чем дальше, тем заметнее ее влияние." },
        { INTRO_NPC_TEXT2, "- Я надеялась, что пока наши луга не превратились в озера лавы или зловонные болота, нам нечего бояться безумия, но я ошибалась, Транар." },
        { INTRO_NPC_TEXT3, "- Скоро магия Башни сведет людей с ума, и они набросятся на нас. Нам нужно подготовить запасы на случай осады, построить укрепления." },
        { INTRO_NPC_TEXT4, "- Поздно, Транар. Нам придется нападать самим, прямо сейчас, пока они не обрушили ливень огненных стрел на наши дома." },
        { FINISH, "Завершить" },
        { SEND_MANA_MAIL_MESSAGE, "Подарок от {1}: слеза дракона" },
        { SEND_MANA_BUTTON_TAKE, "Получить" },
        { SEND_MANA_MESSAGE, "Я дарю тебе слезу дракона. Заходи в игру и используй ее, чтобы создать заклинание." },
        { SEND_MANA_TEXT, "Помоги своим друзьям. Подари им слезы дракона." },
        { SEND_MANA_EXTRA_FRIENDS, "и еще {1} друзей ждут твоей помощи" },
        { SEND_MANA_BUTTON_SEND_HELP, "Помочь" },
        { SEND_MANA_WINDOW_TITLE, "Отправка подарков" },
        { CONFIRM_ACCOUNT_CONNECTION_TEXT, "В подключаемом аккаунте есть игровой прогресс. Хотите использовать текущий прогресс или из подключаемого аккаунта?" },
        { BUY_MANA_TITLE_0, "Слезы дракона" },

        { RATINGS_TITLE, "Рейтинг" },
        { RATINGS_USERS_TAB, "Игроки" },
        { RATINGS_CLANS_TAB, "Кланы" },
        { RATINGS_INDEX, "#" },
        { RATINGS_VILLAGE_TITLE, "Название деревни" },
        { RATING_LEVEL, "Уровень" },
        { RATING_SCORE, "Очки" },

        { CLAN_WINDOW_SEARCH_HEADER_CLAN, "Клан" },
        { CLAN_WINDOW_SEARCH_HEADER_MEMBERS_COUNT, "Участников" },
        { CLAN_WINDOW_SEARCH_HEADER_RATING, "Рейт.кл." },
        { CLAN_WINDOW_SEARCH_HEADER_MEMBERS_RATING, "Общ.рейт." },
        { CLAN_WINDOW_SEARCH_HEADER_MEMBERS_LEVEL, "Общ.ур." },
        { CLAN_WINDOW_SELECT_MORE_MEMBERS, "Вы должны выбрать хотя бы одного игрока." },

        { CLAN_STATUS_ATTACKS, "Атаки:" },

        { WORLD_MAP_TOP_CAPTION, "Карта Мира" },

        { ATTACK_WINDOW_PVP_CAPTION, "Атаковать случайного игрока, уничтожить его деревню, забрать его ресурсы" },
        { ATTACK_WINDOW_PVP_ATTACKBUTTON_CAPTION, "В бой!" },

        { ATTACK_WINDOW_PVE_CAPTION, "Освободить земли от Сил Безумия и добраться до Железной Башни" },
        { ATTACK_WINDOW_MAP_BUTTON, "В путь!" },

        { ATTACK_WINDOW_CLANWAR, "Атаковать вражеский клан" },
        { ATTACK_WINDOW_CLANWAR_ATTACK_BTN, "В бой!" },

        { ATTACK_WND_TITLE, "Нападение" },
        { CLANWAR_WND_ATTACKS_LEFT, "Осталось атак:" },

        { CLAN_TYPE_CLOSED, "Закрытый" },
        { CLAN_TYPE_OPEN, "Открытый" },

        { HEADQUARTERS_WND_TITLE, "Штаб" },
        { MESSAGES_WND_TITLE, "Сообщения" },
        { MESSAGE_ATTACK_ATTACKED, "напал" },
        { MESSAGE_ATTACK_AVENGED, "отомстил" },
        { DEFENCE_LOST, "Ваша защита проиграла." },
        { DEFENCE_WON, "Ваша защита победила!" },

        { SHOP_TITLE, "Магазин" },
        { SHOP_TAB_BUILDINGS, "Здания" },
        { SHOP_TAB_DECOR, "Декор" },
        { SHOP_TAB_DEFENSE, "Защита" },
        { SHOP_TAB_RESOURCES, "Ресурсы" },
        { SHOP_TAB_SHIELDS, "Щиты" },
        { FILL_BARN_FULL, "Наполнить" },
        { FILL_BARN_HALF, "Наполнить на 50%" },
        { FILL_BARN_TEN_PERCENTS, "Наполнить на 10%" },
        { FILL_OPALS_STORE_FULL, "Наполнить" },
        { FILL_OPALS_STORE_HALF, "Наполнить на 50%" },
        { FILL_OPALS_STORE_TEN_PERCENTS, "Наполнить на 10%" },
        { FILL_TREASURY_FULL, "Наполнить" },
        { FILL_TREASURY_HALF, "Наполнить на 50%" },
        { FILL_TREASURY_TEN_PERCENTS, "Наполнить на 10%" },
        { SHOP_SHIELD_1_DAY, "Щит на 1 день" },
        { SHOP_SHIELD_2_DAYS, "Щит на 3 дня" },
        { SHOP_SHIELD_3_DAYS, "Щит на 7 дней" },

        { MISSIONS_PANEL_TITLE, "Миссии" },
        { MAGE_BUSY, "Маг занят..." },
        { UI_SPELLS_DAMAGE, "Урон:" },
        { UI_SPELLS_RADIUS, "Радиус:" },
        { UI_SPELLS_TIME, "Время:" },
        { UI_SPELLS_UPGRADE_TIME, "Время улучшения:" },
        { UI_SPELLS_RESEARCH_PROGRESS, "Идет исследование:" },
        { UI_SPELLS_RESEARCH_TIMELEFT, "Осталось: " },
        { UI_SPELLS_SPELL_BEING_CREATED, "Создаётся заклинание..." },
        { UI_SPELLS_MAGEHOUSE_MIN, "Минимальный уровень дома мага:" },
        { UI_SPELLS_MAGEHOUSE_REQ, "Требуется уровень Дома Мага:" },

        { FOLLOW_TUTORIAL, "Следуйте инструкциям" },
        { BARRACKS_FULL, "Казармы заполнены, нужно улучшить" },
        { UI_UNITS_HEALTH, "Здоровье" },
        { UI_UNITS_DAMAGE, "Урон" },
        { UI_UNITS_DISTANCE, "Расстояние" },
        { UI_UNITS_SPEED, "Скорость" },
        { UI_UNITS_WEIGHT, "Вес" },
        { UI_UNITS_MAXIMUM_LEVEL_REACHED, "Достигнут максимальный уровень" },
        { UI_UNITS_UPGRADETIME, "Время улучшения: " },
        { UI_UNITS_FORGE_MIN, "Требуется уровень кузницы: " },
        { UI_UNITS_RESEARCHING, "Идет исследование..." },
        { UI_UNITS_RESEARCH_TIMELEFT, "Осталось время: " },

        { UI_BUILDING_UPGRADE_TITLE, "Апгрейд" },
        { UI_BUILDING_UPGRADE_BUTTON, "Начать" },
        { UI_BUILDING_UPGRADE_HEALTH, "Здоровье" },
        { UI_BUILDING_UPGRADE_STORAGE, "Хранилище" },
        { UI_BUILDING_UPGRADE_PRODUCTION, "Производство" },
        { UI_BUILDING_UPGRADE_ATTACK, "Атака" },
        { UI_BUILDING_UPGRADE_WORKERS, "Рабочих:" },

        { BATTLE_FINISHED_PANEL_TITLE_VICTORY, "Победа!" },
        { BATTLE_FINISHED_PANEL_TITLE_DEFEAT, "Поражение" },

        { UI_CLAN_PANEL_TITLE, "Клан" },

        { SHIELD_ACTIVE, "Щит уже активирован" },

        { NOT_ENOUGH_RUBIES, "Не хватает рубинов." },

        { BUILDINGTYPE_LIMIT_REACHED, "Вы построили максимум построек этого типа" },

        { NO_FREE_WORKERS, "Все рабочие заняты." },

        { MAXIMUM_LEVEL_REACHED, "Достигнут максимальный уровень постройки" },
        { UPGRADE_THE_CASTLE, "Нужно улучшить замок" },

        { NOT_ENOUGH_STORAGE, "Не хватает места в хранилищах. Требуется улучшение" },

        { MAXIMUM_SPELLS_REACHED, "Нельзя сделать больше заклинаний" },
        { NEED_MAGE_HOUSE, "Сначала нужно построить Дом Мага" },
        { NEED_UPGRADE_MAGEHOUSE, "Нужно улучшить Дом Мага" },
        { SPELL_MAXIMUM_LEVEL_REACHED, "Достигнут максимальный уровень заклинания" },

        { NO_ARMY, "У вас нет армии. Наймите воинов в казармах." },
        

        { UI_CLAN_FIND, "Найти" },
        { UI_CLAN_CREATE, "Создать" },
        { UI_CLAN_CLAN_DETAILS, "Описание" },
        { UI_CLAN_MY, "Мой Клан" },
        { UI_CLAN_MEMBERS, "Участники" },
        { UI_CLAN_CHALLENGE, "Вызов" },
        { UI_CLAN_WAR, "Война" },

        { UI_CLANS_FINDACLAN, "Найти клан" },

        { UI_CLAN_CLANNAME, "Имя клана" },
        { UI_CLAN_TAP_TO_CHOOSE, "Выбрать..." },
        { UI_CLAN_CLANTYPE, "Тип клана: " },
        { UI_CLAN_CLANTYPE_OPEN, "Открытый" },
        { UI_CLAN_CLANTYPE_CLOSED, "Закрытый (по запросу)" },
        { UI_CLAN_MINLEVEL, "Мин. уровень" },
        { UI_CLAN_MINBR, "Мин. рейтинг (BR)" },
        { UI_CLAN_UPDATE, "Обновить" },
        { UI_CLAN_CANCEL, "Отмена" },

        { UI_MYCLAN_BR, "Рейтинг клана(BR)" },
        { UI_MYCLAN_TYPE, "Тип клана" },
        { UI_MYCLAN_REQS, "Требования" },
        { UI_MYCLAN_LEVEL, "Уровень" },
        { UI_MYCLAN_JOIN, "Вступить" },
        { UI_MYCLAN_LEAVE, "Покинуть" },
        { UI_MYCLAN_SHUTDOWN, "Закрыть клан" },
        { UI_MYCLAN_CHALLENGE, "Вызвать" },
        { UI_MYCLAN_CHANGE, "Изменить" },
        { UI_MYCLAN_TOURNAMENT, "Турнир" },

        { UI_CLANWAR_PREPARE, "Готовьтесь к войне!" },
        
        { UI_CLANICON_SHIELD, "Выберите щит:" },
        { UI_CLANICON_EMBLEM, "Выберите эмблему:" },
        { UI_CLANICON_COLOR, "Выберите цвет:" },
        { UI_CLANICON_CREATE, "Создать" },
        { UI_CLANICON_CANCEL, "Отмена" },
        
        { UI_CLANCHALLENGE_PREPTIME, "Подготовка (часов)" },
        { UI_CLANCHALLENGE_WARTIME, "Война (часов)" },
        { UI_CLANCHALLENGE_SELMAX, "Игроки (выбрано/макс)" },
        { UI_CLANCHALLENGE_CHALLENGE, "Вызвать" },
        { UI_CLANCHALLENGE_DECLINE, "Отказаться" },
        { UI_CLANCHALLENGE_ACCEPT, "Принять" },

        { UI_MESSAGES_BATTLES, "Битвы" },
        { UI_MESSAGES_CLANS, "Кланы" },
        { UI_MESSAGES_GIFTS, "Подарки" },
        { UI_MESSAGES_REPLAY, "Повтор" },
        { UI_MESSAGES_REVENGE, "Месть" },

        { UI_SETTINGS_MUSICSOUNDS, "Музыка и звуки:" },
        { UI_SETTINGS_LANG, "Язык:" },
        { UI_SETTINGS_FB, "Facebook:" },
        { UI_SETTINGS_MUSIC, "Музыка" },
        { UI_SETTINGS_SOUNDS, "Звуки" },
        { UI_SETTINGS_CONNECT, "Подключить" },
        { UI_SETTINGS_CONNECTED, "Подключено" },
        { UI_SETTINGS_CREW, "Авторы..." },

        { BUTTON_ATTACK, "В бой!" },
        { BUTTON_STORE, "Магазин" },
        { UI_MISSIONS_HELP, "Показать" },
        { UI_MISSIONS_FINISH, "Завершить" },
        { UI_BOTTOMBAR_COLLECT, "Собрать" },
        { UI_BOTTOMBAR_UPGRADE, "Улучшить" },
        { UI_BOTTOMBAR_BUY_TERRITORY, "Расширить" },
        { UI_BOTTOMBAR_HIRE, "Найм войск" },
        { UI_BOTTOMBAR_UPGRADE_ARMY, "Апгрейд войск" },
        { UI_BOTTOMBAR_ARMY, "Армия" },
        { UI_BOTTOMBAR_RESEARCH_SPELL, "Заклинания" },
        { UI_BOTTOMBAR_BOOST, "Ускорить" },
        { UI_BOTTOMBAR_OK, "Ok" },
        { UI_BOTTOMBAR_CANCEL, "Отмена" },
        { UI_BOTTOMBAR_SELECT_ROW, "Выбрать ряд" },
        { UI_BOTTOMBAR_SELECT_SINGLE, "Выбрать стену" },
        { UI_BOTTOMBAR_SWITCH_DIRECTION, "Сменить направление" },
        { UI_BOTTOMBAR_ROTATE_ROW, "Повернуть ряд" },

        { UI_HIRE_HIRE, "Найм войск" },
        { UI_HIRE_BOOST, "Ускорить" },
        { FIND_VICTIM, "Найти жертву" },
        { YOUR_ARMY, "Армия" },
        { SKIP_BATTLE, "Пропустить" },

        { UI_CHAT_TAB, "Чат" },
        { UI_CLANS_SEND, "Отправить" },
        { UI_CLANS_MESSAGE, "Сообщение:" },
        { UI_CLANS_MESSAGE_PLACEHOLDER, "Введите текст сообщения..." },
        { UI_CLANS_FIND_PLACEHOLDER, "Введите название клана..." },

        { UI_FENCE_HP_SUFFIX, " {1}хп(+{2}хп после улучшения)" },

        { WARNING_CHAT_CONNECTION_FAIL, "К сожалению, чат недоступен. Сообщение не отправлено." },
        
        { PERSONAL_OFFER_TITLE, "Персональное предложение" },
        { OFFER_ITEM_FOOD, "Провизия"},
        { OFFER_ITEM_COINS, "Золото"},
        { OFFER_ITEM_REAL, "Рубины"},
        { OFFER_ITEM_SHIELD_3, "Щит на 7 дней"},
        { OFFER_BUTTON_ONLY, "ВСЕГО" },
        { OFFER_VALID_TILL, "Предложение доступно до {1} (осталось: {2})" },
        { TIME_LEFT_HOURS, "часов" },
        { TIME_LEFT_HOUR2, "часа" },
        { TIME_LEFT_HOUR1, "час" }, 
        { TIME_LEFT_MINUTES, "минут" },
        { TIME_LEFT_MINUTE2, "минуты" },
        { TIME_LEFT_MINUTE1, "минута" },
        { DISCOUNT_TITLE, "Распродажа" },
        { DISCOUNT_RUBIES_TITLE, "Больше рубинов!" },
        { DISCOUNT_RUBIES_BUTTON, "Купить" },
        { DISCOUNT_WORKERS_TITLE, "Cкидка на рабочего" },
        
        { TOURNAMENT_PARTICIPATE_PANEL_TITLE, "Начался Турнир" },
        { TOURNAMENT_PARTICIPATE_PANEL_MESSAGE, "Турнир в самом разгаре! Прими участие в соперничестве с другими кланами! Время проведения с {1} по {2}." },
        { TOURNAMENT_PARTICIPATE_PANEL_BUTTON, "Участвовать" },
        
        { TOURNAMENT_TAB_CHALLENGE, "Задания" },
        { TOURNAMENT_TAB_TABLE, "Таблица" },
        { TOURNAMENT_PANEL_TITLE, "Турнир" },
        { TOURNAMENT_POINTS_LABEL, "Оч." },
        { TOURNAMENT_LABEL, "Турнир:" },
        { TOURNAMENT_CLAN_POSITION, "Положение клана в турнире:" },
        { TOURNAMENT_ENDS_IN, "Турнир закончится через:" },
        { TOURNAMENT_MISSION_REWARD, "Награда" },
        { TOURNAMENT_MISSION_SKIP, "Отказ" },
        
    };
    /// <summary>
    /// English table, shaped like RU and keyed by the same constants. It is selected for every
    /// Language value other than "ru", and also by Get when Get runs before any Language was set. A
    /// key has to be present here as well as in RU, or lookups fail while English is active. Static
    /// field initializers run in textual order, so RU and EN both exist before _strings can be
    /// assigned.
    /// </summary>
    static Dictionary<string, string> EN = new Dictionary<string, string> {
        { NEED_RESOURCES_C1, "You need more {1}" },
        { NEED_RESOURCES_C2, "Do you want to buy missing {1} ({2})?" },
        { COINS, "coins" },
        { FOOD, "food" },
        { REAL, "rubies" },
        { SAND, "opals" },
        { BUY_REAL_TITLE, "Add Rubies" }, 
        { BUY_EXTENSION_TITLE, "Expand territory" }, 
        { BUY_EXTENSION_TEXT, "Buy extra territory for gold" }, 
        { MISSION_COMPLETE_TITLE, "Mission complete" },
        { DECLARE_WAR_TITLE, "Declare the war against the clan " },
        { CLAN_DISBAND_SUCCESS, "This clan doesn't exists anymore." },
        { WAR_DECLARED_ON_US_TITLE, "Clan {1} declared the war on us" },
        { CLAN_CHALLENGE_CREATE_SELECTED_LESS_MIN, "Too few members are selected. Add some more." },
        { CLAN_CHALLENGE_CREATE_SELECTED_MORE_MAX, "Too much members are selected. Maximum exceeded." },
        { CLAN_WAR_ACCEPTED, "The clan {1} has accepted the challenge!" },
        { CLAN_WAR_FINISHED, "The war against the clan {1} is over." },
        { CLAN_WAR_STARTED, "The war against the clan {1} began. The war will last {2} hour(s)." },

        { CLAN_WAR_UPDATED1, "The war against the clan {1}" },
        { CLAN_WAR_UPDATED2, "{1} vs {2}" },
        { CLAN_WAR_UPDATED3, "+{1} pts" },
        { CLAN_WAR_CHALLENGE, "Clan {1} declares the war on you."},
        { CLAN_CHALLENGE_REJECT_WARNING, "If you decline, your clan will not be allowed to battle {1}h.\n The clan will also lose {2} points of rating."},
        { CLAN_CHALLENGE_REJECT_WARNING2, "If you decline, your clan will not be allowed to battle {1}h."},
        { CLAN_CHALLENGE_REJECT_SUCCESS, "Your reject is accepted."},
        { CLAN_CHALLENGE_ACCEPTED_AB_NOTIFICATION, "We are preparing for the war against the clan {1}. Preparation will last {2} hour(s)."},
        { CLAN_CHALLENGE_A_NOTIFICATION, "We declare the war against the clan {1}."},
        { CLAN_CHALLENGE_B_NOTIFICATION, "The clan {1} declared the war on us."},
        { CLAN_CHALLENGE_REJECTED_NOTIFICATION, "Clan {1} has declined the challenge."},
        { CLAN_CHALLENGE_REJECTED_A_NOTIFICATION, "The clan {1} has rejected our challenge."},
        { CLAN_CHALLENGE_REJECTED_B_NOTIFICATION, "We have rejected the challenge from the clan {1}."},
        { CLAN_CHALLENGE_ACCEPT_SUCCESS, "You have accepted the challenge."},
        { CLAN_CHALLENGE_CREATE_SENT, "Challenge sent."},
        { CLAN_WAR_TIMEOUT, "Clan {1} didn't answer for your challenge."},
        { CLAN_DISBAND_WARNING, "You will be unable to restore the clan if you shut it down. Are you sure?" },
        { VILLAGE_TITLE_ERROR_1, "No more then 32 letters, please." },
        { VILLAGE_TITLE_ERROR_2, "More then 5 letters, please." },
        { VILLAGE_TITLE_ERROR_3, "The name can contain only latin characters numbers and spaces" },
        { VILLAGE_TITLE_ERROR_4, "The name can not contain double spaces" },
        { CLAN_KICK_NOTIFICATION, "You kicked out of the clan {1}." },
        { CLAN_CLOSED_JOIN_REQUEST, "The request sent to the clan owner. Wait for the response." },
        { MESSAGE_CLAN_NEW_MEMBER, "joined your clan" },
        { MESSAGE_CLAN_LEAVE_MEMBER, "left the clan." },
        { MESSAGE_CLAN_JOIN_REQUEST, "is asking to join your clan." },
        { FRIENDS_ACTION_INVITE_SENT, "Invitation sent" },
        { CLAN_INVITE_NOTIFICATION, "You are invited to join the clan {1}!" },
        { CLAN_JOIN_SUCCESS, "You have joined the clan!" },
        { CLAN_LEAVE_SUCCESS, "You have left the clan." },
        { CLAN_UPDATE_SUCCESS, "You have successfully updated your clan" },
        { CLAN_CREATE_SUCCESS, "Clan created successfully!" },
        { CLAN_INFO_ROLE_OWNER, "Owner" },
        { CLAN_INFO_ROLE_COLEADER, "Deputy leader" },
        { CLAN_WINDOW_BTN_DOWNGRADE, "Demote" },
        { CLAN_WINDOW_BTN_UPGRADE, "Promote" },
        { CLAN_SET_ROLE_COLEADER, "You are assigned to be a deputy leader." },
        { CLAN_SET_ROLE_MEMBER, "You are not a deputy leader of the clan anymore." },

        { CREATE_SPELLS_TITLE, "Create Spells" },
        { CREATE_SPELLS_BUTTON_CREATE, "Create" },
        { CREATE_SPELLS_BUTTON_UPGRADE, "Upgrade" },
        { CREATE_SPELLS_BUTTON_UPGRADE_SPEEDUP, "Finish" },
        { UPGRADE_ARMY_TITLE, "Upgrade Army" },
        { UPGRADE_ARMY_BUTTON_START, "Upgrade" },
        { UPGRADE_ARMY_BUTTON_FINISH, "Finish" },
        { INTRO_NPC_TEXT1, "Loomis, the Defilement is creeping from the Iron Tower like a plague, poisoning the earth and driving people mad. Look to the east -- the further you go, the more apparent its influence becomes." },
        { INTRO_NPC_TEXT2, "I hoped that, until our meadows are transformed into rivers of lava and fetid bogs, we didn't need to fear the madness, but I was wrong, Tranar." },
        { INTRO_NPC_TEXT3, "Soon the Tower's magic will drive people mad, and they will attack us. We need to prepare supplies and build fortifications in case of a siege." },
        { INTRO_NPC_TEXT4, "It's too late, Tranar. We're going to have to attack them ourselves right now, before they rain burning arrows down upon our homes." },
        { FINISH, "Finish" },
        { SEND_MANA_MAIL_MESSAGE, "The gift from {1}: Tear of the Dragon" },
        { SEND_MANA_BUTTON_TAKE, "Receive" },
        { SEND_MANA_MESSAGE, "I send you the Tears of the Dragon. Use it to create a spell." },
        { SEND_MANA_TEXT, "Help your friends. Send them Tears of the Dragon." },
        { SEND_MANA_BUTTON_SEND_HELP, "Send Dragon's tears" },
        { SEND_MANA_WINDOW_TITLE, "Send mana" },
        { SEND_MANA_EXTRA_FRIENDS, "and {1} more friends are waiting for your help" },
        { CONFIRM_ACCOUNT_CONNECTION_TEXT, "There is a saved game in your facebook account. Do you wish to use it?" },
        { BUY_MANA_TITLE_0, "Dragon's tears" },

        { RATINGS_TITLE, "Rating" },
        { RATINGS_USERS_TAB, "Players" },
        { RATINGS_CLANS_TAB, "Clans" },
        { RATINGS_INDEX, "#" },
        { RATINGS_VILLAGE_TITLE, "Village name" },
        { RATING_LEVEL, "Level" },
        { RATING_SCORE, "Score" },

        { CLAN_WINDOW_SEARCH_HEADER_CLAN, "Clan" },
        { CLAN_WINDOW_SEARCH_HEADER_MEMBERS_COUNT, "Members" },
        { CLAN_WINDOW_SEARCH_HEADER_RATING, "ClanBR" },
        { CLAN_WINDOW_SEARCH_HEADER_MEMBERS_RATING, "MembBR" },
        { CLAN_WINDOW_SEARCH_HEADER_MEMBERS_LEVEL, "MembLVL" },
        { CLAN_WINDOW_SELECT_MORE_MEMBERS, "You must select at least one clan member." },

        { CLAN_STATUS_ATTACKS, "Attacks:" },

        { WORLD_MAP_TOP_CAPTION, "The Map of the World" },

        { ATTACK_WINDOW_PVP_CAPTION, "Attack the random player, destroy his village, get the resources." },
        { ATTACK_WINDOW_PVP_ATTACKBUTTON_CAPTION, "Attack!" },

        { ATTACK_WINDOW_PVE_CAPTION, "Liberate the lands and get to the Iron Tower" },
        { ATTACK_WINDOW_MAP_BUTTON, "Go!" },

        { ATTACK_WINDOW_CLANWAR, "Attack the enemy clan" },
        { ATTACK_WINDOW_CLANWAR_ATTACK_BTN, "Attack!" },

        { ATTACK_WND_TITLE, "Attack" },
        { CLANWAR_WND_ATTACKS_LEFT, "Attacks left:" },

        { CLAN_TYPE_CLOSED, "Closed" },
        { CLAN_TYPE_OPEN, "Open" },

        { HEADQUARTERS_WND_TITLE, "Headquarters" },
        { MESSAGES_WND_TITLE, "Messages" },
        { MESSAGE_ATTACK_ATTACKED, "attacked you" },
        { MESSAGE_ATTACK_AVENGED, "avenged you" },
        { DEFENCE_LOST, "Your defence lost." },
        { DEFENCE_WON, "Your defence won!" },

        { SHOP_TITLE, "Store" },
        { SHOP_TAB_BUILDINGS, "Buildings" },
        { SHOP_TAB_DECOR, "Decor" },
        { SHOP_TAB_DEFENSE, "Defense" },
        { SHOP_TAB_RESOURCES, "Resources" },
        { SHOP_TAB_SHIELDS, "Shields" },
        { FILL_BARN_FULL, "Fill the Barn" },
        { FILL_BARN_HALF, "Fill one half of the Barn" },
        { FILL_BARN_TEN_PERCENTS, "Fill 10% of the Barn" },
        { FILL_OPALS_STORE_FULL, "Fill Opal Store by 100%" },
        { FILL_OPALS_STORE_HALF, "Fill Opal Store by half" },
        { FILL_OPALS_STORE_TEN_PERCENTS, "Fill Opal Store by 10%" },
        { FILL_TREASURY_FULL, "Fill the Treasury" },
        { FILL_TREASURY_HALF, "Fill one half of the Treasury" },
        { FILL_TREASURY_TEN_PERCENTS, "Fill 10% of the Treasury" },
        { SHOP_SHIELD_1_DAY, "Shield for one day" },
        { SHOP_SHIELD_2_DAYS, "Shield for three days" },
        { SHOP_SHIELD_3_DAYS, "Shield for seven days" },

        { MISSIONS_PANEL_TITLE, "Quests" },
        { MAGE_BUSY, "The Mage is busy..." },
        { UI_SPELLS_DAMAGE, "Damage:" },
        { UI_SPELLS_RADIUS, "Radius:" },
        { UI_SPELLS_TIME, "Time:" },
        { UI_SPELLS_UPGRADE_TIME, "Upgrade time:" },
        { UI_SPELLS_RESEARCH_PROGRESS, "Researching..." },
        { UI_SPELLS_RESEARCH_TIMELEFT, "Time left: " },
        { UI_SPELLS_SPELL_BEING_CREATED, "The spell is being created..." },
        { UI_SPELLS_MAGEHOUSE_MIN, "Mage House minimum level:" },
        { UI_SPELLS_MAGEHOUSE_REQ, "Mage House required level:" },

        { FOLLOW_TUTORIAL, "Follow the instructions" },
        { BARRACKS_FULL, "Barracks are full. Upgrade or build new" },
        { UI_UNITS_HEALTH, "Health" },
        { UI_UNITS_DAMAGE, "Damage" },
        { UI_UNITS_DISTANCE, "Distance" },
        { UI_UNITS_SPEED, "Speed" },
        { UI_UNITS_WEIGHT, "Weight" },
        { UI_UNITS_MAXIMUM_LEVEL_REACHED, "Maximum level reached" },
        { UI_UNITS_UPGRADETIME, "Upgrade time: " },
        { UI_UNITS_FORGE_MIN, "Forge minimum level: " },
        { UI_UNITS_RESEARCHING, "The unit is being researched..." },
        { UI_UNITS_RESEARCH_TIMELEFT, "Time left: " },

        { UI_BUILDING_UPGRADE_TITLE, "Upgrade" },
        { UI_BUILDING_UPGRADE_BUTTON, "Upgrade" },
        { UI_BUILDING_UPGRADE_HEALTH, "Health" },
        { UI_BUILDING_UPGRADE_STORAGE, "Storage" },
        { UI_BUILDING_UPGRADE_PRODUCTION, "Production" },
        { UI_BUILDING_UPGRADE_ATTACK, "Attack" },
        { UI_BUILDING_UPGRADE_WORKERS, "Workers:" },

        { BATTLE_FINISHED_PANEL_TITLE_VICTORY, "Victory!" },
        { BATTLE_FINISHED_PANEL_TITLE_DEFEAT, "Defeat" },

        { UI_CLAN_PANEL_TITLE, "Clan" },

        { SHIELD_ACTIVE, "The shield is already active" },

        { NOT_ENOUGH_RUBIES, "Not enough rubies" },

        { BUILDINGTYPE_LIMIT_REACHED, "Could not build more of this type" },

        { NO_FREE_WORKERS, "No free workers right now." },

        { MAXIMUM_LEVEL_REACHED, "Maximum level reached" },
        { UPGRADE_THE_CASTLE, "Please upgrade the Castle first" },

        { NOT_ENOUGH_STORAGE, "The storage is full. Please upgrade or build new" },

        { MAXIMUM_SPELLS_REACHED, "You have maximum amount of spells" },
        { NEED_MAGE_HOUSE, "You have to build the Mage House first" },
        { NEED_UPGRADE_MAGEHOUSE, "You have to upgrade the Mage House" },
        { SPELL_MAXIMUM_LEVEL_REACHED, "This spell can't be upgraded anymore" },

        { NO_ARMY, "You have no army. Hire the warriors in Barracks." },
        
        { UI_CLAN_FIND, "Find" },
        { UI_CLAN_CREATE, "Create" },
        { UI_CLAN_MY, "My Clan" },
        { UI_CLAN_MEMBERS, "Members" },
        { UI_CLAN_CHALLENGE, "Challenge" },
        { UI_CLAN_WAR, "War" },

        { UI_CLANS_FINDACLAN, "Find a clan" },

        { UI_CLAN_CLANNAME, "Clan Name" },
        { UI_CLAN_CLAN_DETAILS, "Clan Description" },
        { UI_CLAN_TAP_TO_CHOOSE, "Tap to choose..." },
        { UI_CLAN_CLANTYPE, "Clan type: " },
        { UI_CLAN_CLANTYPE_OPEN, "Open" },
        { UI_CLAN_CLANTYPE_CLOSED, "Closed (by request)" },
        { UI_CLAN_MINLEVEL, "Minimum level" },
        { UI_CLAN_MINBR, "Minimum BR" },
        { UI_CLAN_UPDATE, "Update" },
        { UI_CLAN_CANCEL, "Cancel" },

        { UI_MYCLAN_BR, "Clan Battle Rating" },
        { UI_MYCLAN_TYPE, "Clan type" },
        { UI_MYCLAN_REQS, "Requirements" },
        { UI_MYCLAN_LEVEL, "Clan level" },
        { UI_MYCLAN_JOIN, "Join" },
        { UI_MYCLAN_LEAVE, "Leave" },
        { UI_MYCLAN_SHUTDOWN, "Shut down" },
        { UI_MYCLAN_CHALLENGE, "Challenge" },
        { UI_MYCLAN_CHANGE, "Change" },
        { UI_MYCLAN_TOURNAMENT, "Tournament" },

        { UI_CLANWAR_PREPARE, "Prepare for the war!" },
        
        { UI_CLANICON_SHIELD, "Select shield:" },
        { UI_CLANICON_EMBLEM, "Select emblem:" },
        { UI_CLANICON_COLOR, "Select color:" },
        { UI_CLANICON_CREATE, "Create" },
        { UI_CLANICON_CANCEL, "Cancel" },
        
        { UI_CLANCHALLENGE_PREPTIME, "Preparation time (hours)" },
        { UI_CLANCHALLENGE_WARTIME, "Time for the War (hours)" },
        { UI_CLANCHALLENGE_SELMAX, "Players selected/max" },
        { UI_CLANCHALLENGE_CHALLENGE, "Challenge" },
        { UI_CLANCHALLENGE_DECLINE, "Decline" },
        { UI_CLANCHALLENGE_ACCEPT, "Accept" },

        { UI_MESSAGES_BATTLES, "Battles" },
        { UI_MESSAGES_CLANS, "Clans" },
        { UI_MESSAGES_GIFTS, "Gifts" },
        { UI_MESSAGES_REPLAY, "Replay" },
        { UI_MESSAGES_REVENGE, "Revenge" },

        { UI_SETTINGS_MUSICSOUNDS, "Music and sounds:" },
        { UI_SETTINGS_LANG, "Language:" },
        { UI_SETTINGS_FB, "Facebook:" },
        { UI_SETTINGS_MUSIC, "Music" },
        { UI_SETTINGS_SOUNDS, "Sounds" },
        { UI_SETTINGS_CONNECT, "Connect" },
        { UI_SETTINGS_CONNECTED, "Connected" },
        { UI_SETTINGS_CREW, "Crew..." },

        { BUTTON_ATTACK, "Attack" },
        { BUTTON_STORE, "Store" },

        { UI_MISSIONS_HELP, "Help" },
        { UI_MISSIONS_FINISH, "Finish" },
        { UI_BOTTOMBAR_COLLECT, "Collect" },
        { UI_BOTTOMBAR_UPGRADE, "Upgrade" },
        { UI_BOTTOMBAR_BUY_TERRITORY, "Expand" },
        { UI_BOTTOMBAR_HIRE, "Hire" },
        { UI_BOTTOMBAR_UPGRADE_ARMY, "Upgrade Units" },
        { UI_BOTTOMBAR_ARMY, "Army" },
        { UI_BOTTOMBAR_RESEARCH_SPELL, "Spells" },
        { UI_BOTTOMBAR_BOOST, "Boost" },
        { UI_BOTTOMBAR_OK, "Ok" },
        { UI_BOTTOMBAR_CANCEL, "Cancel" },
        { UI_BOTTOMBAR_SELECT_ROW, "Select row" },
        { UI_BOTTOMBAR_SELECT_SINGLE, "Select wall" },
        { UI_BOTTOMBAR_SWITCH_DIRECTION, "Switch direction" },
        { UI_BOTTOMBAR_ROTATE_ROW, "Rotate row" },

        { UI_HIRE_HIRE, "Hire" },
        { UI_HIRE_BOOST, "Boost" },
        { FIND_VICTIM, "Find a rival" },
        { YOUR_ARMY, "Army" },
        { SKIP_BATTLE, "Find next" },

        { UI_CHAT_TAB, "Chat" },
        { UI_CLANS_SEND, "Send" },
        { UI_CLANS_MESSAGE, "Message:" },
        { UI_CLANS_MESSAGE_PLACEHOLDER, "Start typing a message..." },
        { UI_CLANS_FIND_PLACEHOLDER, "Start typing a clan name..." },

        { UI_FENCE_HP_SUFFIX, " {1}hp(+{2}hp next level)" },

        { WARNING_CHAT_CONNECTION_FAIL, "Unfortunately, chat unavailable. Message not sended." },

        { PERSONAL_OFFER_TITLE, "Personal offer" },
        { OFFER_ITEM_FOOD, "Food"},
        { OFFER_ITEM_COINS, "Gold"},
        { OFFER_ITEM_REAL, "Rubies"},
        { OFFER_ITEM_SHIELD_3, "7-days shield"},
        { OFFER_BUTTON_ONLY, "ONLY" },
        { OFFER_VALID_TILL, "Offer valid till {1} ({2} left)" },
        { TIME_LEFT_HOURS, "hours" },
        { TIME_LEFT_HOUR2, "hours" },
        { TIME_LEFT_HOUR1, "hour" }, 
        { TIME_LEFT_MINUTES, "minutes" },
        { TIME_LEFT_MINUTE2, "minutes" },
        { TIME_LEFT_MINUTE1, "minute" },
        { DISCOUNT_TITLE, "Sale" },
        { DISCOUNT_RUBIES_TITLE, "Get more rubies today!" },
        { DISCOUNT_RUBIES_BUTTON, "Buy" },
        { DISCOUNT_WORKERS_TITLE, "Discount on worker" },
        
        { TOURNAMENT_PARTICIPATE_PANEL_TITLE, "The Tournament Began" },
        { TOURNAMENT_PARTICIPATE_PANEL_MESSAGE, "Welcome to the Clans Tournament!!! From {1} till {2}." },
        { TOURNAMENT_PARTICIPATE_PANEL_BUTTON, "Participate" },
        
        { TOURNAMENT_TAB_CHALLENGE, "Challenge" },
        { TOURNAMENT_TAB_TABLE, "Table" },
        { TOURNAMENT_PANEL_TITLE, "Tournament" },
        { TOURNAMENT_POINTS_LABEL, "Pts." },
        { TOURNAMENT_LABEL, "Tournament:" },
        { TOURNAMENT_CLAN_POSITION, "Clan tournament position:" },
        { TOURNAMENT_ENDS_IN, "Tournament ends in:" },
        { TOURNAMENT_MISSION_REWARD, "Reward" },
        { TOURNAMENT_MISSION_SKIP, "Skip" },
    };

    /// <summary>
    /// Lowercased form of the last value given to Language. It stays null until Language is first
    /// set, so the Language getter returns null until a set or Get's fallback happens.
    /// </summary>
    private static string _language;
    /// <summary>
    /// The active table: a reference to RU or EN itself, not a separate dictionary. Null until
    /// Language is set, and never null afterwards, because every set assigns one of the two tables.
    /// All callers in the process share this one reference, so changing Language changes the text
    /// every later Get returns, anywhere.
    /// </summary>
    private static Dictionary<string, string> _strings;
    /// <summary>
    /// Shared forwarding object, created during static initialization after the two tables. It
    /// holds no state of its own, so it can be used before or after Language is set with the same
    /// results as the static Get.
    /// </summary>
    public static Strings.BackwardCompatibilityStrings instance = new Strings.BackwardCompatibilityStrings();

    /// <summary>
    /// Wrapper that lets code holding an object call Get on it instead of the static method. Every
    /// call goes to Strings.Get, so it shares the active language, the fallback and the exception
    /// behaviour.
    /// </summary>
    public class BackwardCompatibilityStrings {
        /// <summary>
        /// Passes the key through unchanged. Case-sensitive matching, the warning on an unset
        /// language and the exception for an unknown key all come from Strings.Get.
        /// </summary>
        public string Get(string key) {
            return Strings.Get(key);
        }
    }

    /// <summary>
    /// Selects the active table for the whole process. The getter reports the stored lowercased
    /// text, not which table is active.
    /// </summary>
    public static string Language {
        get {
            // Returns the lowercased stored value, so after Language = "RU" the getter returns
            // "ru".
            return _language;
        }
        // Any value other than "ru" after lowercasing selects English. "RU", "Ru" and "ru" select
        // RU, while "en", "EN", "de" and "" all select EN. For "de", Language then reports "de"
        // even though English text is served, so the getter cannot tell which table is active.
        set {
            // ToLower is called on the value before anything is assigned, so setting null throws
            // NullReferenceException and leaves both fields as they were. ToLower uses the current
            // culture's casing rules.
            _language = value.ToLower();
            // Compared after lowercasing, so callers may pass any casing of "ru".
            if (_language == "ru") {
                _strings = RU;
            } else {
                // English is the fallback for every non-"ru" value, including unknown codes and
                // the empty string.
                _strings = EN;
            }
        }
    }

    /// <summary>
    /// Looks up the display text for a key in the active table. If no language was set yet, it logs
    /// a warning and switches to English first. An unknown key throws instead of returning null or
    /// the key. The result is the raw template: markers such as {1} and {2} are returned as they
    /// are, and filling them is left to the caller. Strings are immutable, so a caller cannot
    /// change the table through the returned text.
    /// </summary>
    public static string Get(string key) {
        // _strings is null only before the first Language set, because the setter always assigns a
        // table. So this branch runs at most once per process unless nothing ever sets Language,
        // and even then the line below sets it on that first call.
        if (_strings == null) {
            // Logged through Unity's debug log as a warning, not an error. Execution continues
            // into the English fallback, so text still shows but may be in the wrong language for
            // the player.
            UnityEngine.Debug.LogWarning("Strings not initialized or language not set!");
            // Goes through the setter, so _language becomes "en" and _strings becomes EN. Later
            // calls skip this branch, and Language now returns "en" instead of null.
            Language = "EN";
        }
        // Uses the dictionary's default comparer, which matches exactly and case-sensitively. A
        // null key makes ContainsKey throw ArgumentNullException before this message can be built.
        // A key that exists only in the other language's table also ends up here.
        if (!_strings.ContainsKey(key)) {
            // The message names the missing key, for example "String for UI_CHAT_TAB not found!".
            // It is a plain Exception, so callers that catch only more specific types will not
            // catch it.
            throw new Exception("String for " + key + " not found!");
        }
        // Second lookup of the same key, safe to index because the check above succeeded. It
        // returns the stored text, for example "Attack!" for
        // ATTACK_WINDOW_PVP_ATTACKBUTTON_CAPTION while English is active.
        return _strings[key];
    }


}
