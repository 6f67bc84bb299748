/*
 * Clan war screen showing both clans' names, signs, attacks left and progress, the score, a
 * countdown and the list of battles. UpdateWarData is the entry point: it waits for enemy details,
 * parses the battles, fills the header and calls UpdateBattles, which recycles rows from a cache.
 * OnShow switches between the preparation notice and the battle list according to the war state.
 * Update refreshes the countdown each frame from the war held by ClansManager.
 */
using UnityEngine;
using UnityEngine.UI;
using Clans;

public class ClanWarPane : ClanPanelPane
{
    [SerializeField]
    private Transform _battlesCont;

    [SerializeField]
    private ClanSign _clan1sign;
    [SerializeField]
    private ClanSign _clan2sign;

    [SerializeField]
    private Text _clan1name;
    [SerializeField]
    private Text _clan2name;

    [SerializeField]
    private Text _clan1AttacksLeft;
    [SerializeField]
    private Text _clan2AttacksLeft;

    [SerializeField] private Slider _clan1Progress;
    [SerializeField]
    private Slider _clan2Progress;

    [SerializeField]
    private Text _count;
    [SerializeField]
    private Text _timeleft;
    [SerializeField]
    private Text _prepare;

    [SerializeField] private RectTransform _cache;

	[SerializeField] private Text _lbPrepare;

    /// <summary>
    /// Holds the war last passed to UpdateBattles or UpdateWarData, or the one OnShow took from
    /// ClansManager when nothing was set.
    /// </summary>
    private ClanWarData _currentWar;

    private Utils.Cache<BattlesListEntry> _listCache; 


    public override void initialize(ClanPanel cp)
    {
        if (Initialized)
        {
            return;
        }
        base.initialize(cp);
        // The row prefab comes from the PrefabsList singleton.
        _listCache = new Utils.Cache<BattlesListEntry>(Singleton<PrefabsList>.Instance.battlesListEntry, _cache);
    }

    private void Awake()
    {
		_lbPrepare.text = Strings.Get ("UI_CLANWAR_PREPARE");
    }

    public void UpdateBattles(ClanWarData warData)
    {
        _currentWar = warData;
        // Every row is returned before refilling, so the list matches the new set of battles.
        _listCache.ReturnToCacheAll();
        foreach(var battle in warData.getBattles())
        {
            var entry = _listCache.GetFromCache();
            entry.OnCreate(battle.leftMember.title, battle.rightMember.title, battle.leftMember.level, battle.rightMember.level);
            entry.SetBattleDetails(battle);
            entry.transform.SetParent(_battlesCont.transform, false);
            entry.gameObject.SetActive(true);
            // Shows the attack button only where the viewer is the left member and the battle has
            // no statistics yet.
            var needAttackButton = battle.leftMember.id == Singleton<Social.SocialManager>.Instance.viewerId && !battle.enableStatistics;
            entry.ShowAttackButton(needAttackButton);
        }
    }

    public void Update()
    {
        // The state is read from _currentWar, but the times come from ClansManager's current war.
        if (_currentWar == null || Singleton<ClansManager>.Instance.GetCurrentClanWar() == null)
        {
            return;
        }
        if (_currentWar.isStatePreparation())
        {
            // Remaining time is the preparation length minus the time since the response. For
            // example, a length of 3600, a response at 1000 and now at 1600 give 3000. A negative
            // value leaves the previous text in place.
            var remain = _currentWar.getTimeForPreparation() - ((int)Game.time.GetUnixTime() - Singleton<ClansManager>.Instance.GetCurrentClanWar().getTimeResponse());
            if (remain >= 0)
            {
                _timeleft.text = Game.time.getBeautifulTimeString(remain);
            }
        }
        if (_currentWar.isStateWar())
        {
            // Until a start time is set, the full war length is shown.
            if (Singleton<ClansManager>.Instance.GetCurrentClanWar().getTimeStart() > 0)
            {
                int remain = Singleton<ClansManager>.Instance.GetCurrentClanWar().getTimeForWar() - ((int)Game.time.GetUnixTime() - Singleton<ClansManager>.Instance.GetCurrentClanWar().getTimeStart());
                _timeleft.text = Game.time.getBeautifulTimeString(remain);
            }
            else
            {
                _timeleft.text = Game.time.getBeautifulTimeString(Singleton<ClansManager>.Instance.GetCurrentClanWar().getTimeForWar());
            }
        }
    }

    /// <summary>
    /// Expects ClansManager to hold a current war. A state that is neither preparation nor war
    /// leaves visibility unchanged.
    /// </summary>
    public override void OnShow()
    {
        var clanWar = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        if (_currentWar == null)
        {
            _currentWar = clanWar;
        }
        if (clanWar.isStatePreparation())
        {
            _battlesCont.gameObject.SetActive(false);
            _count.gameObject.SetActive(false);
            _prepare.gameObject.SetActive(true);
        } else if (clanWar.isStateWar())
        {
            _battlesCont.gameObject.SetActive(true);
            _count.gameObject.SetActive(true);
            _prepare.gameObject.SetActive(false);
        }
    }

    public void UpdateWarData(ClanWarData warData)
    {
        // Until the enemy details load, a wait indicator shows and this method is subscribed to
        // run again when the network queue empties.
        if (!warData.EnemyDetailsLoaded)
        {
            GameGUI.instance.isPleaseWaitShown = true;
            Game.network.OnQueueEmpty += ()=>UpdateWarData(warData);
            return;
        }
        GameGUI.instance.isPleaseWaitShown = false;
        _currentWar = warData;
        warData.parseBattlesData();
        Clan cl1 = ClansManager.Instance.GetClanById(warData.getClanAId());
        Clan cl2 = ClansManager.Instance.GetClanById(warData.getClanBId());
        _clan1name.text = cl1.name;
        _clan2name.text = cl2.name;
        _clan1sign.DrawSign(cl1.icon);
        _clan2sign.DrawSign(cl2.icon);
        int num = warData.getNumWarMembers();
        // Attacks left is the member count minus progress, so 10 members with progress 3 shows 7.
        // The sliders use the same 0..num range.
        _clan1AttacksLeft.text = Strings.Get("CLANWAR_WND_ATTACKS_LEFT") + (num - warData.getClanAProgress()).ToString();
        _clan2AttacksLeft.text = Strings.Get("CLANWAR_WND_ATTACKS_LEFT") + (num - warData.getClanBProgress()).ToString();
        _clan1Progress.maxValue = num;
        _clan1Progress.minValue = 0;
        _clan1Progress.value = warData.getClanAProgress();

        _clan2Progress.maxValue = num;
        _clan2Progress.minValue = 0;
        _clan2Progress.value = warData.getClanBProgress();

        // Shows the score as A points, a colon, then B points, for example "12:9".
        _count.text = $"{warData.getClanAPoints()}:{warData.getClanBPoints()}";
        UpdateBattles(warData);
    }
}
