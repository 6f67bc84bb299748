/*
 * Shows one clan's details and members and offers only the actions the viewer's relation to that
 * clan allows. UpdateData works out Mode from ClansManager's current clan, the viewer's role and
 * whether a war is running. It then fills the texts, toggles the buttons by Mode and rebuilds the
 * member rows from a pooled cache. Most click handlers play a sound, raise the please-wait overlay
 * and send a packet whose reply goes to a ClansManager handler; the edit and challenge buttons
 * hand the step to the clans panel instead. _clan holds the shown clan for the handlers and is
 * null after ShowDefaults.
 */
using Clans;
using Network.Packets;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// Details of a clan (the viewer's own or another) with its members and the actions the viewer has
/// on it: edit and disband for the owner, leave for a member, join (a request for a closed clan)
/// without a clan, challenge for a leader or co-leader whose clan is at peace.
/// </summary>
public class MyClanPane : ClanPanelPane
{
    /// <summary>
    /// Set in UpdateData and ShowDefaults. The first two apply only to the viewer's own clan, split
    /// by the leader check. OtherClanChallenge applies only when the viewer may challenge the shown
    /// clan.
    /// </summary>
    public enum ClanPaneConfigMode
    {
        MyClanOwner,
        MyClanMember,
        OtherClan,
        OtherClanChallenge
    }

    [SerializeField] private Text _clanName;
    [SerializeField] private Text _clanDescription;
    [SerializeField] private Text _clanLevel;
    [SerializeField] private Text _clanBR;
    [SerializeField] private Text _clanType;
    [SerializeField] private Text _clanReqs;
    [SerializeField] private Text _membersCount;
    [SerializeField] private Transform _membersListCont;
    [SerializeField] private UserListEntry _userListEntryPrefab;
    [SerializeField] private Button _btnJoin;
    [SerializeField] private Button _btnLeave;
    [SerializeField] private Button _btnDisband;
    [SerializeField] private Button _btnChange;
    [SerializeField] private Button _btnChallenge;
    [Header("Labels")]
    [SerializeField] private Text _lbLevel;
    [SerializeField] private Text _lbBR;
    [SerializeField] private Text _lbType;
    [SerializeField] private Text _lbReqs;
    [SerializeField] private Text _lbMembers;
    [SerializeField] private Text _lbJoin;
    [SerializeField] private Text _lbLeave;
    [SerializeField] private Text _lbDisband;
    [SerializeField] private Text _lbChange;
    [SerializeField] private Text _lbChallenge;
    [Header("Cache")]
    [SerializeField] private RectTransform _cache;

    private Clan _clan;
    /// <summary>
    /// Created on first use by ListCache.
    /// </summary>
    private Cache<UserListEntry> _listCache;

    public ClanPaneConfigMode Mode { get; private set; }

    /// <summary>
    /// Labels and listeners are set once here, so UpdateData can run many times without stacking
    /// click handlers.
    /// </summary>
    private void Awake()
    {
        _lbLevel.text = Strings.Get("UI_MYCLAN_LEVEL");
        _lbBR.text = Strings.Get("UI_MYCLAN_BR");
        _lbType.text = Strings.Get("UI_MYCLAN_TYPE");
        _lbReqs.text = Strings.Get("UI_MYCLAN_REQS");
        _lbMembers.text = Strings.Get("UI_CLAN_MEMBERS");
        _lbJoin.text = Strings.Get("UI_MYCLAN_JOIN");
        _lbLeave.text = Strings.Get("UI_MYCLAN_LEAVE");
        _lbDisband.text = Strings.Get("UI_MYCLAN_SHUTDOWN");
        _lbChange.text = Strings.Get("UI_MYCLAN_CHANGE");
        _lbChallenge.text = Strings.Get("UI_MYCLAN_CHALLENGE");

        _btnJoin.onClick.AddListener(HandlerJoinClick);
        _btnLeave.onClick.AddListener(HandlerLeaveClick);
        _btnDisband.onClick.AddListener(HandlerDisbandClick);
        _btnChange.onClick.AddListener(HandlerChangeClick);
        _btnChallenge.onClick.AddListener(HandlerChallengeClick);
    }

    /// <summary>
    /// A null clan (the viewer has none) shows the empty pane.
    /// </summary>
    public void UpdateData(Clan clan)
    {
        if (clan == null)
        {
            ShowDefaults();
            return;
        }
        _clan = clan;

        ClansManager manager = Singleton<ClansManager>.Instance;
        Clan own = manager.CurrentClan;
        // Clans are compared by id rather than by reference, so a separately fetched copy of the
        // viewer's own clan still counts as their own.
        if (own != null && own.id == clan.id)
        {
            // Anyone for whom isViewerClanLeader is false gets MyClanMember, which shows Leave
            // instead of edit and disband.
            Mode = manager.isViewerClanLeader() ? ClanPaneConfigMode.MyClanOwner : ClanPaneConfigMode.MyClanMember;
        }
        else
        {
            // The viewer's entry in their own clan supplies the role. With no clan or no loaded
            // member list it is null, and the viewer cannot challenge.
            ClanMember me = own != null && own.members != null ? own.getClanMemberWithId(Singleton<Social.SocialManager>.Instance.viewerId) : null;
            // Any role other than Member may challenge, but only while GetCurrentClanWar returns
            // null.
            bool canChallenge = me != null && me.role != ClanRole.Member && manager.GetCurrentClanWar() == null;
            Mode = canChallenge ? ClanPaneConfigMode.OtherClanChallenge : ClanPaneConfigMode.OtherClan;
        }

        _clanName.text = clan.name;
        _clanDescription.text = clan.description;
        _clanLevel.text = clan.level.ToString();
        _clanBR.text = clan.morale.ToString();
        _clanType.text = Strings.Get(clan.closed ? "CLAN_TYPE_CLOSED" : "CLAN_TYPE_OPEN");
        _clanReqs.text = Strings.Get("UI_CLAN_MINLEVEL") + ": " + clan.minLevel + "\n" + Strings.Get("UI_CLAN_MINBR") + ": " + clan.minMorale;
        _membersCount.text = clan.membersCount + "/" + clan.membersMax;

        _btnChange.gameObject.SetActive(Mode == ClanPaneConfigMode.MyClanOwner);
        _btnDisband.gameObject.SetActive(Mode == ClanPaneConfigMode.MyClanOwner);
        _btnLeave.gameObject.SetActive(Mode == ClanPaneConfigMode.MyClanMember);
        // Join appears only for a viewer with no clan. A member of another clan sees no action
        // here, and a leader or co-leader sees Challenge unless a war is running.
        _btnJoin.gameObject.SetActive(Mode == ClanPaneConfigMode.OtherClan && own == null);
        _btnChallenge.gameObject.SetActive(Mode == ClanPaneConfigMode.OtherClanChallenge);

        // Every row returns to the pool before the new members are added, so rows from the
        // previously shown clan never linger.
        ListCache.ReturnToCacheAll();
        if (clan.members != null)
        {
            foreach (ClanMember member in clan.members)
            {
                UserListEntry entry = ListCache.GetFromCache();
                entry.OnCreate(member, false);
                // Passing false keeps the prefab's local layout instead of its world position.
                entry.transform.SetParent(_membersListCont, false);
            }
        }
    }

    /// <summary>
    /// Empty pane with no actions, shown while a clan's details are on their way.
    /// </summary>
    public void ShowDefaults()
    {
        _clan = null;
        // OtherClan with every button hidden offers no action until UpdateData runs with a clan.
        Mode = ClanPaneConfigMode.OtherClan;
        _clanName.text = string.Empty;
        _clanDescription.text = string.Empty;
        _clanLevel.text = string.Empty;
        _clanBR.text = string.Empty;
        _clanType.text = string.Empty;
        _clanReqs.text = string.Empty;
        _membersCount.text = string.Empty;
        _btnJoin.gameObject.SetActive(false);
        _btnLeave.gameObject.SetActive(false);
        _btnDisband.gameObject.SetActive(false);
        _btnChange.gameObject.SetActive(false);
        _btnChallenge.gameObject.SetActive(false);
        ListCache.ReturnToCacheAll();
    }

    private Cache<UserListEntry> ListCache
    {
        get
        {
            if (_listCache == null)
            {
                _listCache = new Cache<UserListEntry>(_userListEntryPrefab, _cache);
            }
            return _listCache;
        }
    }

    private void HandlerJoinClick()
    {
        // Clicks are ignored while no clan is shown.
        if (_clan == null)
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlayClick();
        GameGUI.instance.isPleaseWaitShown = true;
        // A closed clan gets a join request packet and an open clan a direct join, and each reply
        // goes to its own ClansManager handler.
        if (_clan.closed)
        {
            Game.network.SendPacket(new ClanClosedJoinRequest(_clan.id), Singleton<ClansManager>.Instance.handlerJoinClanRequest);
        }
        else
        {
            Game.network.SendPacket(new ClanJoin(_clan.id), Singleton<ClansManager>.Instance.handlerJoinClanResult);
        }
    }

    private void HandlerLeaveClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // The overlay blocks input until the reply handler runs.
        GameGUI.instance.isPleaseWaitShown = true;
        Game.network.SendPacket(new ClanLeave(), Singleton<ClansManager>.Instance.handlerLeaveClanResult);
    }

    /// <summary>
    /// A disbanded clan cannot be restored, so the player confirms first.
    /// </summary>
    private void HandlerDisbandClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        GameGUI.instance.MessagePromt(Strings.Get("CLAN_DISBAND_WARNING"), () =>
        {
            // The overlay and packet are only sent from the prompt's confirm action.
            GameGUI.instance.isPleaseWaitShown = true;
            Game.network.SendPacket(new ClanDisband(), Singleton<ClansManager>.Instance.handlerDisbandClanResult);
        });
    }

    private void HandlerChangeClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        // Editing is left to the clans panel; this pane sends nothing.
        GameGUI.instance.ClansPanel.OnChangeClanClicked();
    }

    /// <summary>
    /// A clan under a penalty for a declined challenge is told how long it still lasts instead.
    /// </summary>
    private void HandlerChallengeClick()
    {
        if (_clan == null)
        {
            return;
        }
        Singleton<AudioManager>.Instance.PlayClick();
        // The penalty check runs first, so a clan under penalty never reaches OnClanPreChallenge.
        if (Singleton<ClansManager>.Instance.isPenaltyActive())
        {
            Singleton<ClansManager>.Instance.showPenaltyMessage();
        }
        else
        {
            GameGUI.instance.ClansPanel.OnClanPreChallenge(_clan);
        }
    }
}
