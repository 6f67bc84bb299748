/*
 * Holds game-wide settings as statics and constants: frame rates, field sizes, sorting layer
 * names, cell weights, battle timers, clan limits, service endpoints and purchase catalogues. It
 * also converts between experience and level through a fixed threshold table. Fixed formulas price
 * resources, mana, time speedups and rival searches as Real amounts.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalParams
{
    public enum SocialNetwork
    {
        Dev,
        FB
    }

    /// <summary>
    /// The language that currently used in the game.
    /// </summary>
    public static string LANGUAGE = "en";
    public static string BASE_NETWORK_ID;
    /// <summary>
    /// BaseSpell and BaseUnit scale by 30 in step with this rate when converting durations and
    /// attack damage.
    /// </summary>
    public const int FIXED_FPS = 30;
    public const int APPLICATION_FPS = 60;

    public const int GAME_FIELD_SIZE_IN_ISO = 80;
    public const int GAME_FIELD_SIZE_OUT_ISO = 100;
    /// <summary>
    /// With the current values, 80 and 100 split into 8 and 10 territories of 10 cells each.
    /// </summary>
    public const int GAME_FIELD_TERRITORY_SIZE_ISO = 10; // should be divisor of sizeIn and sizeOut
    public const int HIRE_UNIT_QUEUE_MAX_LENGTH = 7;

    //system objects oid always <= 10000
    public const int MAX_SYSTEM_OID = 10000;

    //it is forbidden to use Oid with this value
    public const int EMPTY_OID = 0;

    public static string UserId;
    public static string OneSignalUserId;
    public static string OneSignalPushToken;
    public static Dictionary<string, object> OneSignalTags;
    public static bool DeveloperModeEnabled = false;

    public static string VERSION;
    public static int VERSION_LIBRARY = 0;
    public static int VERSION_MISSIONS = 0;
    public static int VERSION_MAP = 0;

    public static string DEBUG_PLAYER_ID;
    public static string DEBUG_PLAYER_AUTH;
    public static SocialNetwork DEBUG_SOCIAL_NETWORK = SocialNetwork.Dev;

    /// <summary>
    /// Pixels per world unit; BaseUnit uses it to turn library origins into offsets and world y
    /// into sorting orders.
    /// </summary>
    public static float PIX_PER_UNT = 100f;
    public static float GAME_WIDTH_UT;   // worlds width
    public static float GAME_HEIGHT_UT;  // worlds height
    public static int GAME_WIDTH_PX;
    public static int GAME_HEIGHT_PX;

    public static string FILEPATH_PREFIX;

    public static float CAMERA_POSITION_Z = -900;

    // ZSortingLayer: strings for ZSortingLayer class -- Values define order
    public const string SORT_LAYER_FIELD_GUI = "FieldGUI";
    public const string SORT_LAYER_PARTICLES = "Particles";
    public const string SORT_LAYER_OBJECTS_ON_AIR = "ObjectsAir";
    public const string SORT_LAYER_OBJECTS_MOVE = "ObjectsMove";
    public const string SORT_LAYER_OBJECTS_ON_GROUND = "ObjectsGround";
    public const string SORT_LAYER_OBJECTS_GRID = "ObjectsGrid";
    public const string SORT_LAYER_FIELD_GRID = "FieldGrid";
    public const string SORT_LAYER_OBJECTS_3 = "Objects3";
    public const string SORT_LAYER_BACKGROUND = "Background";
    public const string SORT_LAYER_DEFAULT = "Default";

    // Layers of cameras
    public const string LAYER_FIELD_OBJECTS = "FieldObjects";
    public const string LAYER_FIELD_TERRITORIES = "FieldTerritories";

    // Cell weights
    public const float WEIGHT_CELL_EMPTY = 0f;
    public const float WEIGHT_CELL_BUILDING = -1f;
    public const float WEIGHT_CELL_FENCE_SIMPLE = 5f;

    // Environment
    public const int TIME_FOR_BATTLE_PREVIEW = 30; // seconds
    public const int TIME_FOR_BATTLE = 120; // seconds

    // constants
    public const float LOOTING_MULTIPLIER = 0.25f;

    // Backend
    public string LocalCurrency;
    /// <summary>
    /// Each option grants BaseAmount plus BonusAmount, so real_50 gives 55 and real_1000 gives
    /// 1500.
    /// </summary>
    public static Dictionary<string, Billing.PurchaseOption> PurchaseOptions = new Dictionary<string, Billing.PurchaseOption>() {
        {"real_30", new Billing.PurchaseOption() {BaseAmount=30, BonusAmount=0, AppleProductId="com.example.landsofwar.30rubies"}},
        {"real_50", new Billing.PurchaseOption() {BaseAmount=50, BonusAmount=5, AppleProductId="com.example.landsofwar.55rubies"}},
        {"real_100", new Billing.PurchaseOption() {BaseAmount=100, BonusAmount=20, AppleProductId="com.example.landsofwar.120rubies"}},
        {"real_250", new Billing.PurchaseOption() {BaseAmount=250, BonusAmount=75, AppleProductId="com.example.landsofwar.325rubies"}},
        {"real_500", new Billing.PurchaseOption() {BaseAmount=500, BonusAmount=200, AppleProductId="com.example.landsofwar.700rubies"}},
        {"real_1000", new Billing.PurchaseOption() {BaseAmount=1000, BonusAmount=500, AppleProductId="com.example.landsofwar.1500rubies"}}
    };

    public static Dictionary<string, Billing.Offer> Offers = new Dictionary<string, Billing.Offer>()
    {
        {"offer0", new Billing.Offer("offer0", "com.example.landsofwar.offer0")},
        {"offer1", new Billing.Offer("offer1", "com.example.landsofwar.offer1")},
        {"offer2", new Billing.Offer("offer2", "com.example.landsofwar.offer2")},
        {"offer3", new Billing.Offer("offer3", "com.example.landsofwar.offer3")},
        {"offer4", new Billing.Offer("offer4", "com.example.landsofwar.offer4")}
    };

    /// <summary>
    /// Cumulative experience thresholds: index i holds the experience at which level i + 1 begins,
    /// with level 1 starting at 0.
    /// </summary>
    private static long[] XP_TABLE = new long[] { 0, 10, 40, 80, 160, 300, 600, 900, 1300, 2000, 3000, 4000, 5500, 7000, 9500, 12000, 16000, 20000, 25000, 31000, 40000, 46000, 57000, 69000, 85000, 100000, 115000, 140000, 165000, 200000, 240000, 270000, 320000, 370000, 420000, 490000, 560000, 650000, 740000, 850000, 970000, 1200000, 1400000, 1500000, 1700000, 1900000, 2200000, 2500000, 2800000, 3100000, 3500000, 4000000, 4500000, 5100000, 5700000, 6400000, 7200000, 8000000, 9000000, 11000000, 12000000, 14000000, 15000000, 17000000, 19000000, 21000000, 23000000, 26000000, 28000000, 32000000, 35000000, 39000000, 43000000, 48000000, 53000000, 59000000, 66000000, 73000000, 81000000, 90000000, 100000000, 120000000, 130000000, 140000000, 160000000, 180000000, 190000000, 210000000, 240000000, 260000000, 290000000, 320000000, 350000000, 380000000, 420000000, 470000000, 520000000, 570000000, 630000000, 690000000, 760000000, 840000000 };

    public static long GetExperienceForLevel(long level)
    {
        // Valid levels run from 1 to one below the table length, and any other level returns -1;
        // level 3 returns 40.
        return (level <= 0 || level >= XP_TABLE.Length) ? -1 : XP_TABLE[level - 1];
    }

    public static int GetLevelByExperience(long xp)
    {
        // Returns the first index whose threshold is above xp: 50 gives 3 because 80 is the first
        // entry above it, and exactly 40 also gives 3. Negative xp gives 0, and xp at or past the
        // last entry returns the table length.
        for (var i = 0; i < XP_TABLE.Length; ++i)
        {
            if (XP_TABLE[i] - xp > 0)
            {
                return i;
            }
        }
        return XP_TABLE.Length;
    }

    public static long getManaPriceInReal(long resourceValue) 
    {
        return resourceValue * 5;
    }

    public static long getResourcePriceInReal(long resourceValue)
    {
        // Three linear tiers, each floored after dividing by 1.5. The tiers meet at their limits,
        // so 149999 and 150000 both give 62, and 100000 gives 42.
        if (resourceValue < 150000)
        {
            return Mathf.FloorToInt((0.0006f * resourceValue + 4) / 1.5f);
        }
        else if (resourceValue < 1500000)
        {
            return Mathf.FloorToInt((0.0002f * resourceValue + 64) / 1.5f);
        }
        else
        {
            return Mathf.FloorToInt((0.00002f * resourceValue + 334) / 1.5f);
        }
    }

    public static long getOpalsPriceInReal(long amount)
    {
        // Rounds up, so 100 costs 2 and 60 costs 1.
        return (long)Mathf.Ceil(amount / 60f);
    }

    public static long GetHireUnitSpeedupCost(int timeLeft)
    {
        // Cost rises linearly with time left and rounds up; 0 gives 2 and 600 gives 3.
        return (long)Mathf.Ceil(0.0016f * timeLeft + 1.4884f);
    }

    public static long GetUnitUpgradeSpeedupCost(int timeLeft)
    {
        // 0 left gives 1 and 1000 gives 3; GetBuildSpeedupCost uses the same formula.
        return (long)Mathf.Ceil(0.0013f * timeLeft + 1);
    }

    public static long GetBuildSpeedupCost(int timeLeft)
    {
        return (long)Mathf.Ceil(0.0013f * timeLeft + 1);
    }

    // Clans

    public const int SEARCH_RECT_WIDTH = 16;

    public const string URL_CONTENT = "https://content.example/ef/content/";
    public const string URL_API_DEV = "https://dev-api.example/ef/apidev/api.php";
    public const string URL_API_FB_DEV = "https://dev-api.example/ef/apifb/api.php";
    public const string URL_API_FB_PROD = "https://api.example/ef/apifb/api.php";
    public static string URL_CHAT = "wss://chat.example/";

    public const bool CLANS_ENABLED = true;
    public const long CLAN_CREATE_PRICE = 60000;
    
    public const int DEFAULT_CLANWAR_PREP_TIME = 1; // hours
    public const int MAX_CLANWAR_PREP_TIME = 2; // hours
    public const int DEFAULT_CLANWAR_ACTIVE_TIME = 1; // hours
    public const int MAX_CLANWAR_ACTIVE_TIME = 24; // hours

    public const int MANA_LIMIT = 50;

    public static Price GetRandomRivalPrice(long level)
    {
        // Linear in level: level 2 costs 60 coins.
        return new Price("coins", 30 + 15*level);
    }
}
