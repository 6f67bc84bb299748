/*
 * Runs the clan-war challenge pane in two modes. In showOurChallenge the player picks members and
 * adjusts preparation and war values to challenge another clan; in showChallenge an incoming
 * challenge is shown with fixed times and Accept/Decline buttons. Both modes rebuild the member
 * list from pooled UserListEntry rows and track picked members in one shared list, whose size is
 * checked against a maximum taken from the enemy clan or from the request. OnCreate and initialize
 * must both run before either show method: the first creates the selection list and seeds the time
 * labels, the second wires the buttons and builds the row cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Clans;
using Utils.JSON;
using Utils;


public class ChallengePane : ClanPanelPane
{


    /// <summary>
    /// Reply window in seconds, added to the request time in showChallenge.
    /// </summary>
    private const int REPLY_TIME_LIMIT = 12 * 60 * 60; //12 hours
    private Clan _myClan;
    private Clan _enemyClan;
    [SerializeField] private Text _declareWarText;
    [SerializeField] private Text _t1;
    [SerializeField] private Text _t2;
    [SerializeField] private Text _selmax;
    [SerializeField] private ClanSign _enemySign;
    [SerializeField] private Transform _membersListCont;
    [SerializeField] private UserListEntry _userListEntryPrefab;
    [SerializeField] private Button _btnChallenge;
    [SerializeField] private Button _btnAccept;
    [SerializeField] private Button _btnDecline;
    [SerializeField] private Button _btnPrepTimePlus;
    [SerializeField] private Button _btnPrepTimeMinus;
    [SerializeField] private Button _btnWarTimePlus;
    [SerializeField] private Button _btnWarTimeMinus;
    [SerializeField] private Text _txtChallengedPrepTime;
    [SerializeField] private Text _txtChallengedWarTime;
    [SerializeField] private Transform _t1Mod;
    [SerializeField] private Transform _t2Mod;
    [Header("Labels")]
    [SerializeField] private Text _lbPrepTime;
    [SerializeField] private Text _lbWarTime;
    [SerializeField] private Text _lbPlayersSelMax;
    [SerializeField] private Text _lbChallenge;
    [SerializeField] private Text _lbDecline;
    [SerializeField] private Text _lbAccept;
    [Header("Cache")]
    [SerializeField] private RectTransform _cache;
    private int _requestTime;
    private string _warId;
    /// <summary>
    /// Member count checked on submit: an upper bound when challenging, an exact count when
    /// accepting.
    /// </summary>
    private int _maxMembersInChallenge;
    /// <summary>
    /// Null until OnCreate runs, so any selection or refresh call before that fails.
    /// </summary>
    private List<ClanMember> _selectedMembers;
    private Cache<UserListEntry> _listCache;

    private void Awake()
    {
        _lbPrepTime.text = Strings.Get("UI_CLANCHALLENGE_PREPTIME");
        _lbWarTime.text = Strings.Get("UI_CLANCHALLENGE_WARTIME");
        _lbPlayersSelMax.text = Strings.Get("UI_CLANCHALLENGE_SELMAX");
        _lbChallenge.text = Strings.Get("UI_CLANCHALLENGE_CHALLENGE");
        _lbDecline.text = Strings.Get("UI_CLANCHALLENGE_DECLINE");
        _lbAccept.text = Strings.Get("UI_CLANCHALLENGE_ACCEPT");
       
    }

    /// <summary>
    /// Clears the selection and seeds both time labels with defaults through the range-checked
    /// setters; a default outside 1..max would leave a label unchanged.
    /// </summary>
    public void OnCreate(Clan myClan)
    {
        _myClan = myClan;
        _selectedMembers = new List<ClanMember>();
        prepareTime = GlobalParams.DEFAULT_CLANWAR_PREP_TIME;
        warTime = GlobalParams.DEFAULT_CLANWAR_ACTIVE_TIME;
    }

    /// <summary>
    /// Returns early once Initialized is true, so repeated calls add no duplicate listeners and
    /// keep the first cache.
    /// </summary>
    public override void initialize(ClanPanel cp)
    {
        if (Initialized)
        {
            return;
        }
        base.initialize(cp);
        _btnChallenge.onClick.AddListener(handlerChallenge);
        _btnAccept.onClick.AddListener(handlerAccept);
        _btnDecline.onClick.AddListener(handlerDecline);
        _btnPrepTimeMinus.onClick.AddListener(handlerPrepMinus);
        _btnPrepTimePlus.onClick.AddListener(handlerPrepPlus);
        _btnWarTimeMinus.onClick.AddListener(handlerWarMinus);
        _btnWarTimePlus.onClick.AddListener(handlerWarPlus);

        _listCache = new Cache<UserListEntry>(_userListEntryPrefab, _cache);
    }

    /*
     * Hanlers
     */
    private void handlerWarPlus()
    {
        // Each plus/minus press moves the label value by one; the setter ignores values outside
        // the allowed range, so at a limit the press does nothing.
        warTime = warTime + 1;
    }

    private void handlerWarMinus()
    {
        warTime = warTime - 1;
    }

    private void handlerPrepPlus()
    {
        prepareTime = prepareTime + 1;
    }

    private void handlerPrepMinus()
    {
        prepareTime = prepareTime - 1;
    }

    /*
     * Interface handlers
     */
    public void showOurChallenge(Clan enemyClan)
    {
        Singleton<AudioManager>.Instance.PlayChallengeMusicRepeatedly();

        _enemyClan = enemyClan;
        _declareWarText.text = Strings.instance.Get("DECLARE_WAR_TITLE") + enemyClan.name;
        _enemySign.DrawSign(_enemyClan.icon);
        fillOurClanMembersList();



        _t1Mod.gameObject.SetActive(true);
        _t2Mod.gameObject.SetActive(true);
        _txtChallengedPrepTime.gameObject.SetActive(false);
        _txtChallengedWarTime.gameObject.SetActive(false);

        _btnChallenge.gameObject.SetActive(true);
        _btnAccept.gameObject.SetActive(false);
        _btnDecline.gameObject.SetActive(false);

        _maxMembersInChallenge = _enemyClan.membersCount;
    }

    /// <summary>
    /// Returns every row to the cache, takes one per clan member and parents it without keeping
    /// world position, then refreshes the marks and counter. Does nothing when the clan or its
    /// member list is null. The selection list is not cleared, so members chosen earlier stay
    /// marked after a rebuild.
    /// </summary>
    private void fillOurClanMembersList()
    {
        if ((_myClan != null) && (_myClan.members != null))
        {
            if (_membersListCont.transform.childCount > 0) {
                _listCache.ReturnToCacheAll();
            }
          
            //заполнение списка всеми доступными членами клана бойцами
            foreach (var member in _myClan.members)
            {
                var ul = _listCache.GetFromCache();
                ul.OnCreate(member, false);
                ul.transform.SetParent(_membersListCont.transform, false);
            }
            OnWarMembersChanged();
        }
    }


    /// <summary>
    /// Incoming-challenge mode: times arrive in seconds and are shown as whole hours,
    /// Accept/Decline replace Challenge, and numMembers becomes the exact count Accept requires.
    /// </summary>
    public void showChallenge(Clan enemyClan, int preparationTime, int warTime, int numMembers, string warId, int requestTime)
    {
        Singleton<AudioManager>.Instance.PlayChallengeMusicRepeatedly();

        _enemyClan = enemyClan;
        _declareWarText.text = Strings.instance.Get("WAR_DECLARED_ON_US_TITLE").Replace("{1}", enemyClan.name);
        _enemySign.DrawSign(_enemyClan.icon);
        fillOurClanMembersList();

        _t1Mod.gameObject.SetActive(false);
        _t2Mod.gameObject.SetActive(false);
        _txtChallengedPrepTime.gameObject.SetActive(true);
        // Integer division truncates, so 5400 seconds shows as 1h.
        _txtChallengedPrepTime.text = (preparationTime / 3600).ToString() + "h." ;
        _txtChallengedWarTime.gameObject.SetActive(true);
        _txtChallengedWarTime.text = (warTime / 3600).ToString() + "h.";

        _btnChallenge.gameObject.SetActive(false);
        _btnAccept.gameObject.SetActive(true);
        _btnDecline.gameObject.SetActive(true);

        _requestTime = requestTime;

        // Example: a request at 1000 with current Unix time 40000 leaves 1000 + 43200 - 40000 =
        // 4200 seconds.
        var _time = _requestTime + REPLY_TIME_LIMIT - Game.time.GetUnixTime();

        if (_time > 0)
        {
        }


        _warId = warId;
        _maxMembersInChallenge = numMembers;
        OnWarMembersChanged();
    }




    /*
     * User Interface Actions
     */
    public void OnWarMembersChanged()
    {
        foreach (Transform t in _membersListCont)
        {
            UserListEntry entry = t.GetComponent<UserListEntry>();
            entry.SetSelectedForClanWar(_selectedMembers.Contains(entry.ClanMember));
        }

        _selmax.text = _selectedMembers.Count.ToString() + "/" + _maxMembersInChallenge.ToString();
    }

    /// <summary>
    /// Add does not check for duplicates, so a repeated select call adds the member twice and
    /// raises the count; Remove drops only one occurrence.
    /// </summary>
    public void onClanMemberSelected(ClanMember clanMember, bool selected)
    {
        if (selected)
        {
            _selectedMembers.Add(clanMember);
        }
        else
        {
            _selectedMembers.Remove(clanMember);

        }
       OnWarMembersChanged();
    }

    //Challenge
    private void handlerChallenge()
    {
        // Sends only with 1 to max members selected; with a max of 5, 0 selected asks for more
        // members and 6 warns that the maximum is exceeded. The times sent are the current label
        // values.
        if ((_selectedMembers.Count > 0) && (_selectedMembers.Count <= _maxMembersInChallenge))
        {
            Singleton<ClansManager>.Instance.sendChallenge(_enemyClan, _selectedMembers, prepareTime, warTime);

        }
        else if (_selectedMembers.Count > _maxMembersInChallenge)
        {
            GameGUI.instance.MessageBox(Strings.instance.Get("CLAN_CHALLENGE_CREATE_SELECTED_MORE_MAX"));
        }
        else
        {
            GameGUI.instance.MessageBox(Strings.instance.Get("CLAN_WINDOW_SELECT_MORE_MEMBERS"));
        }
        
        

    }

    private void handlerDecline()
    {
        // Passes the war id stored by showChallenge and the enemy clan's morale to the clans
        // manager.
        Singleton<ClansManager>.Instance.rejectClanWar(_warId, _enemyClan.morale);
        
    }

    private void handlerAccept()
    {
        // Needs exactly the requested count: with 5 required, 5 accepts, 4 shows the too-few
        // message and 6 the too-many one.
        if (_selectedMembers.Count - _maxMembersInChallenge == 0)
        {
            Singleton<ClansManager>.Instance.acceptClanWar(_warId, _selectedMembers);

        }
        else if (_selectedMembers.Count < _maxMembersInChallenge)
        {
            GameGUI.instance.MessageBox(Strings.instance.Get("CLAN_CHALLENGE_CREATE_SELECTED_LESS_MIN"));

        }
        else
        {
            GameGUI.instance.MessageBox(Strings.instance.Get("CLAN_CHALLENGE_CREATE_SELECTED_MORE_MAX"));

        }
    }

    /// <summary>
    /// Backed by the label text, so int.Parse throws if the label holds non-numeric text; the
    /// setter ignores values outside 1..MAX_CLANWAR_PREP_TIME.
    /// </summary>
    private int prepareTime
    {
        get { return int.Parse(_t1.text); }
        set { if ((value >= 1) && (value <= GlobalParams.MAX_CLANWAR_PREP_TIME)) { _t1.text = value.ToString(); } }
    }

    /// <summary>
    /// Same label-backed pattern as prepareTime, bounded by MAX_CLANWAR_ACTIVE_TIME.
    /// </summary>
    private int warTime
    {
        get { return int.Parse(_t2.text); }
        set { if ((value >= 1) && (value <= GlobalParams.MAX_CLANWAR_ACTIVE_TIME)) { _t2.text = value.ToString(); } }
    }
}
