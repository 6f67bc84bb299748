/*
 * Battle HUD that shows both sides' resource counters, in-action and killed unit counts, a timer,
 * attack progress and stars, an army item panel, and end-battle and skip buttons. OnCreate runs
 * once to reset state and initialise the child panels. Show and Hide switch on isShowed, so the
 * end-battle listener is added and removed once per visible period. Button clicks are not handled
 * here; they are pushed as events through GUIEventAggregator. Most properties pass values straight
 * to or from child counters and panels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GameplayGUIAttack : MonoBehaviour {

    /// <summary>
    /// Tracks the Show/Hide state set by this class, and is used to guard against subscribing
    /// twice.
    /// </summary>
    public bool isShowed {
        get;
        private set;
    }

    [HeaderAttribute("Player Info")]
    [SerializeField]
    private Image _avatarPlayer;
    [SerializeField]
    private Text _textTitlePlayer;
    [SerializeField]
    private GUI.ResourceCounter _counterMoralePlayer;
    [SerializeField]
    private GUI.ResourceCounter _counterCoinsPlayer;
    [SerializeField]
    private GUI.ResourceCounter _counterFoodPlayer;
    [SerializeField]
    private GUI.ResourceCounter _counterOpalsPlayer;

    [HeaderAttribute("Rival Info")]
    [SerializeField]
    private Image _avatarRival;
    [SerializeField]
    private Text _textTitleRival;
    [SerializeField]
    private GUI.ResourceCounter _counterMoraleRival;
    [SerializeField]
    private GUI.ResourceCounter _counterCoinsRival;
    [SerializeField]
    private GUI.ResourceCounter _counterFoodRival;
    [SerializeField]
    private GUI.ResourceCounter _counterOpalsRival;

    [HeaderAttribute("Progress")]
    [SerializeField]
    private AttackProgressPanel _attackProgress;

    [HeaderAttribute("Panels")]
    [SerializeField]
    private GameplayGUIAttackArmyPanel _armyPanel;
    [SerializeField]
    private Text _textInActionCount;
    [SerializeField]
    private Text _textKilledCount;
    [SerializeField]
    private Text _textTimer;
    [SerializeField]
    private GameObject _topPanel;
    [SerializeField]
    private GameObject _bottomPanel;

    [HeaderAttribute("Buttons")]
    [SerializeField]
    private Button _buttonEndBattle;    
    [SerializeField]
    private ButtonWithPrice _buttonSkipBattle;

    /// <summary>
    /// OnCreate resets these without touching the labels; Show resets them through the properties
    /// so the texts update too.
    /// </summary>
    int _armyInAction;
    int _armyKilled;

    public void OnCreate() {
        _armyInAction = 0;
        _armyKilled = 0;
        isShowed = false;
        _attackProgress.OnCreate();
        _armyPanel.OnCreate();
    }

    /// <summary>
    /// Only a transition from hidden activates the object, subscribes the end-battle listener,
    /// zeroes both counters and hides the skip button. Repeated calls while shown only reset the
    /// skip title.
    /// </summary>
    public void Show() {
        if(isShowed == false) {
            isShowed = true;
            // subscribe on events

            gameObject.SetActive(true);
            _buttonEndBattle.onClick.AddListener(HandlerOnClickButtonEndBattle);

            armyInAction = 0;
            armyKilled = 0;
            HideSkipButton();
        }

        // Runs on every call, even when already shown, so the localized skip title is restored.
        _buttonSkipBattle.Title = Strings.Get("SKIP_BATTLE");
    }

    /// <summary>
    /// Removes the same handler that Show added; a call while already hidden does nothing.
    /// </summary>
    public void Hide() {
        if(isShowed == true) {
            _buttonEndBattle.onClick.RemoveListener(HandlerOnClickButtonEndBattle);

            isShowed = false;
            gameObject.SetActive(false);
            HideSkipButton();
        }
    }

    /// <summary>
    /// Activates the button if needed and sets its price. The title is then replaced with a fixed
    /// literal, overriding the localized text that Show sets.
    /// </summary>
    public void ShowSkipButton(Price price) {
        if (!_buttonSkipBattle.gameObject.activeSelf) {
            _buttonSkipBattle.gameObject.SetActive(true);
        }

        _buttonSkipBattle.SetPrice(price);
        _buttonSkipBattle.Title = "Пропустить";
    }

    public void HideSkipButton() {
        if (_buttonSkipBattle.gameObject.activeSelf) {
            _buttonSkipBattle.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ends the battle only indirectly, by publishing ClickSurrenderButton for whatever subscribes
    /// to it.
    /// </summary>
    void HandlerOnClickButtonEndBattle() {
        Singleton<AudioManager>.Instance.PlayClick();
        GUIEventAggregator.ClickSurrenderButton.Push(Assets.Scripts.Utils.GameEvents.GameEventArgs.Empty);
    }

    /// <summary>
    /// Public and not subscribed inside this class, so it has to be wired to the skip button
    /// elsewhere.
    /// </summary>
    public void HandlerOnClickButtonSkipBattle() {
        Singleton<AudioManager>.Instance.PlayClick();
        GUIEventAggregator.ClickSkipBattleButton.Push(Assets.Scripts.Utils.GameEvents.GameEventArgs.Empty);
    }

    /// <summary>
    /// Takes a seconds value and shows it formatted by TimeUtil.
    /// </summary>
    public void SetTime(int time) {
        _textTimer.text = TimeUtil.SecondsLeftToHuman4(time);
    }

    // army panel
    public void ShowArmyItemsPanel(IBattleArmyItemsHolder army) {
        if (!_armyPanel.isShowed) {
            _armyPanel.gameObject.SetActive(true);
        }
        _armyPanel.OnShow(army);
    }

    public void HideArmyItemsPanel() {
        if (_armyPanel.isShowed) {
            _armyPanel.OnHide();
            _armyPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ignored while the army panel is hidden; the amount setter below follows the same rule.
    /// </summary>
    public void RefreshArmyItemByIndex(int idx) {
        if (_armyPanel.isShowed) {
            _armyPanel.RefreshArmyItemByIndex(idx);
        }
    }

    public void SetAmountOfArmyItemByIdx(int idx, int amount) {
        if (_armyPanel.isShowed) {
            _armyPanel.SetAmountOfArmyItemByIdx(idx, amount);
        }
    }

    /// <summary>
    /// Reads -1 while the army panel is hidden, and writes are dropped in that state.
    /// </summary>
    public int selectedArmyItemIdx {
        get { return _armyPanel.isShowed ? _armyPanel.selectedItemIdx : -1; }
        set { if(_armyPanel.isShowed)_armyPanel.selectedItemIdx = value; }
    }

    //counters
    public int armyInAction {
        get { return _armyInAction; }
        set { _armyInAction = value; _textInActionCount.text = _armyInAction.ToString(); }
    }
    
    public int armyKilled {
        get { return _armyKilled; }
        set { _armyKilled = value; _textKilledCount.text = _armyKilled.ToString(); }
    }

    // player stats
    public long playerMorale {
        get { return _counterMoralePlayer.Value; }
        set { _counterMoralePlayer.Value = value; }
    }

    public long playerMoraleLimit {
        get { return _counterMoralePlayer.Limit; }
        set { _counterMoralePlayer.Limit = value; }
    }

    public long playerCoins {
        get { return _counterCoinsPlayer.Value; }
        set { _counterCoinsPlayer.Value = value; }
    }

    public long playerCoinsLimit {
        get { return _counterCoinsPlayer.Limit; }
        set { _counterCoinsPlayer.Limit = value; }
    }

    public long playerFood {
        get { return _counterFoodPlayer.Value; }
        set { _counterFoodPlayer.Value = value; }
    }

    public long playerFoodLimit {
        get { return _counterFoodPlayer.Limit; }
        set { _counterFoodPlayer.Limit = value; }
    }

    public long playerOpals {
        get { return _counterOpalsPlayer.Value; }
        set { _counterOpalsPlayer.Value = value; }
    }

    public long playerOpalsLimit {
        get { return _counterOpalsPlayer.Limit; }
        set { _counterOpalsPlayer.Limit = value; }
    }

    public string attackerTitle {
        get { return _textTitlePlayer.text; }
        set { _textTitlePlayer.text = value; }
    }

    // rival stats
    public long rivalMorale {
        get { return _counterMoraleRival.Value; }
        set { _counterMoraleRival.Value = value; }
    }

    public long rivalMoraleLimit {
        get { return _counterMoraleRival.Limit; }
        set { _counterMoraleRival.Limit = value; }
    }

    public long rivalCoins {
        get { return _counterCoinsRival.Value; }
        set { _counterCoinsRival.Value = value; }
    }

    public long rivalCoinsLimit {
        get { return _counterCoinsRival.Limit; }
        set { _counterCoinsRival.Limit = value; }
    }

    public long rivalFood {
        get { return _counterFoodRival.Value; }
        set { _counterFoodRival.Value = value; }
    }

    public long rivalFoodLimit {
        get { return _counterFoodRival.Limit; }
        set { _counterFoodRival.Limit = value; }
    }

    public long rivalOpals {
        get { return _counterOpalsRival.Value; }
        set { _counterOpalsRival.Value = value; }
    }

    public long rivalOpalsLimit {
        get { return _counterOpalsRival.Limit; }
        set { _counterOpalsRival.Limit = value; }
    }

    public string defenderTitle {
        get { return _textTitleRival.text; }
        set { _textTitleRival.text = value; }
    }

    // battle progress
    public float attackProgress {
        get { return _attackProgress.progress; }
        set { _attackProgress.progress = value; }
    }

    public int stars {
        get { return _attackProgress.stars; }
        set { _attackProgress.stars = value; }
    }
}
