/*
 * Attack-choice window with three entries: player, map and clan war. Each entry is an
 * AttackPanelItem, and all their clicks route to one handler that publishes the matching
 * GUIEventAggregator event. OnCreate sets the captions and the title once. Initialize runs per
 * opening and can take a tutorial mission requirement, which limits which entries react and blocks
 * closing. The clan-war entry appears only while ClansManager reports a started war in progress.
 * For that war, Update recomputes the remaining time each frame; at zero it tells ClansManager the
 * war finished and reruns Initialize.
 */
using Assets.Scripts.Utils.GameEvents;
using Clans;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class AttackPanel : AbstractWindow
{
    [SerializeField]
    private RectTransform _contentTransform;
    [SerializeField]
    private WindowTitle _titlePrefab;
    [SerializeField]
    private AttackPanelItem _playersAttackItem;
    [SerializeField]
    private AttackPanelItem _mapsAttackItem;
    [SerializeField]
    private AttackPanelItem _clanwarAttackItem;
    [SerializeField]
    private Transform _warTimer;
    [SerializeField]
    private Text _timeLeft;

    /// <summary>
    /// The war fetched in Initialize; Update reads the war duration from it.
    /// </summary>
    private ClanWarData _currentClanWar;
    /// <summary>
    /// Set in Initialize. While it is false, Update returns at once, so _currentClanWar is read
    /// only after it was found non-null.
    /// </summary>
    private bool _clanAttackEnabled;
    private WindowTitle _title;
    /// <summary>
    /// Non-null while a tutorial step is active. Update passes it back into Initialize, and OnClose
    /// clears it.
    /// </summary>
    private MissionRequirement _tutorialMissionReq;

    public override void OnCreate()
    {
        _playersAttackItem.OnAdd(
            Strings.Get("ATTACK_WINDOW_PVP_CAPTION"),
            Strings.Get("ATTACK_WINDOW_PVP_ATTACKBUTTON_CAPTION"),
            HandlerClickAttackItem);

        _mapsAttackItem.OnAdd(
            Strings.Get("ATTACK_WINDOW_PVE_CAPTION"),
            Strings.Get("ATTACK_WINDOW_MAP_BUTTON"),
            HandlerClickAttackItem);

        _clanwarAttackItem.OnAdd(
            Strings.Get("ATTACK_WINDOW_CLANWAR"),
            Strings.Get("ATTACK_WINDOW_CLANWAR_ATTACK_BTN"),
            HandlerClickAttackItem);

        _title = Instantiate(_titlePrefab);
        _title.transform.SetParent(transform, false);
        _title.Text = Strings.Get("ATTACK_WND_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);
        _tutorialMissionReq = null;
    }

    public void Initialize(MissionRequirement tutorialMissionReq = null)
    {
        _tutorialMissionReq = tutorialMissionReq;
        if (_tutorialMissionReq != null)
        {
            if (_tutorialMissionReq is MissionRequirementPVE)
            {
                _mapsAttackItem.ShowHelpArrow();
            }
        }
        _currentClanWar = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        // Requires a current war, ClansManager saying it is in progress, and a start time above
        // zero.
        _clanAttackEnabled = _currentClanWar != null && Singleton<ClansManager>.Instance.ClanWarInProgress() && _currentClanWar.getTimeStart() > 0;
        _clanwarAttackItem.gameObject.SetActive(_clanAttackEnabled);

        var data = Singleton<ClansManager>.Instance.GetCurrentClanWar();
        // The button is greyed when there is no war or when the war's isAlreadyBattle returns
        // true, even if the entry is visible.
        bool canAttack = data != null && !data.isAlreadyBattle();
        _clanwarAttackItem.EnableButton(canAttack);
    }

    public void Update()
    {
        if (!_clanAttackEnabled)
            return;
        // Remaining time is the war duration minus the seconds elapsed since its start; for
        // example duration 3600, start 1000 and now 1600 give 3000.
        long time_left = _currentClanWar.getTimeForWar() - (Game.time.GetUnixTimeInt32() - Singleton<ClansManager>.Instance.GetCurrentClanWar().getTimeStart());
        _timeLeft.text = Game.time.getBeautifulTimeString((int)time_left);
        // Once time left runs out this marks the war finished and sets the window up again without it.
        if (time_left <= 0)
        {
            _clanAttackEnabled = false;
            Singleton<ClansManager>.Instance.ClanWarFinished();
            Initialize(_tutorialMissionReq);
        }
    }

    private void HandlerClickAttackItem(AttackPanelItem item)
    {
        if (item == _playersAttackItem)
        {
            // During a tutorial, an entry publishes only when the requirement type matches it;
            // other clicks are ignored. The clan-war entry publishes only when there is no
            // tutorial.
            if (_tutorialMissionReq == null || _tutorialMissionReq is MissionRequirementPVP)
            {
                GUIEventAggregator.ClickAttackPlayerButton.Push(GameEventArgs.Empty);
            }
        }
        else if (item == _mapsAttackItem)
        {
            if (_tutorialMissionReq == null || _tutorialMissionReq is MissionRequirementPVE)
            {
                GUIEventAggregator.ClickAttackMapsButton.Push(GameEventArgs.Empty);
            }
        }
        else if (item == _clanwarAttackItem)
        {
            if (_tutorialMissionReq == null)
            {
                GUIEventAggregator.ClickAttackClanButton.Push(GameEventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A tutorial keeps the window open until the requirement is cleared.
    /// </summary>
    public override bool CanClose => _tutorialMissionReq == null;

    public override void OnClose()
    {
        // Clearing the requirement also hides the help arrow that Initialize may have shown on the
        // map entry.
        if (_tutorialMissionReq != null)
        {
            _tutorialMissionReq = null;
            GameGUI.instance.HideHelpArrow();
        }
        base.OnClose();
    }
}
