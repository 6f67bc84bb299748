/*
 * Holds three FinishBattlePanel instances for victory, defeat and replay and shows at most one of
 * them at a time. OnCreate prepares and deactivates all three. Initialize first clears whatever
 * panel is showing, then activates the panel matching the requested type, plays the win or lose
 * sound for Victory or Defeat, and passes the battle data on. Clear, used by both Initialize and
 * OnClose, finds the showing panel, hides it and deactivates its GameObject.
 */
#region

using UnityEngine;

#endregion

public class FinishBattlePanelsContainer : AbstractWindow
{
    #region Inspector variables

    /// <summary>
    ///     Панель победы.
    /// </summary>
    [SerializeField]
    private FinishBattlePanel _finishVictoryPanel;

    /// <summary>
    ///     Панель поражения.
    /// </summary>
    [SerializeField]
    private FinishBattlePanel _finishDefeatPanel;

    /// <summary>
    ///     Панель реплея.
    /// </summary>
    [SerializeField]
    private FinishBattlePanel _finishReplayPanel;

    #endregion

    #region Properties

    /// <summary>
    /// Set only when Initialize found a panel for the type. Clear does nothing while it is false.
    /// </summary>
    public bool isShowed { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    ///     Создание интерфейса.
    /// </summary>
    public override void OnCreate()
    {
        _finishVictoryPanel.OnCreate();
        _finishVictoryPanel.gameObject.SetActive(false);
        _finishDefeatPanel.OnCreate();
        _finishDefeatPanel.gameObject.SetActive(false);
        _finishReplayPanel.OnCreate();
        _finishReplayPanel.gameObject.SetActive(false);
        isShowed = false;
    }

    /// <summary>
    ///     Открытие интерфейса.
    /// </summary>
    public void Initialize(FinishBattlePanel.TypeOfPanel type, string defender, string attacker, long defenderLevel,
        long attackerLevel, int damagePercents, int stars, IBattleArmyItemsHolder army, long morale, long coins,
        long food, long opals, bool replay)
    {
        // Clearing first keeps at most one panel shown, even when Initialize is called twice in a
        // row.
        Clear();
        FinishBattlePanel panel = null;
        if (type == FinishBattlePanel.TypeOfPanel.Replay)
        {
            panel = _finishReplayPanel;
        }
        else if (type == FinishBattlePanel.TypeOfPanel.Victory)
        {
            panel = _finishVictoryPanel;
            Singleton<AudioManager>.Instance.PlayWin();
        }
        else if (type == FinishBattlePanel.TypeOfPanel.Defeat)
        {
            panel = _finishDefeatPanel;
            Singleton<AudioManager>.Instance.PlayLose();
        }
        if (panel != null)
        {
            panel.gameObject.SetActive(true);
            // The panel is activated before OnShow because Unity cannot start a coroutine, as
            // SetAvatarUrl may, on an inactive GameObject.
            panel.OnShow(attacker, defender, defenderLevel, attackerLevel, damagePercents, stars, army, morale, coins,
                food, opals, replay);
            isShowed = true;
        }
    }

    /// <summary>
    ///     Закрытие интерфейса.
    /// </summary>
    public override void OnClose()
    {
        Clear();
    }

    private void Clear()
    {
        if (isShowed)
        {
            FinishBattlePanel panel = null;
            // Checked in the order replay, victory, defeat, and only the first showing panel is
            // hidden. Initialize's own Clear call keeps that panel the only one shown.
            if (_finishReplayPanel.isShowed)
            {
                panel = _finishReplayPanel;
            }
            else if (_finishVictoryPanel.isShowed)
            {
                panel = _finishVictoryPanel;
            }
            else if (_finishDefeatPanel.isShowed)
            {
                panel = _finishDefeatPanel;
            }
            if (panel != null)
            {
                panel.OnHide();
                panel.gameObject.SetActive(false);
            }
            isShowed = false;
        }
    }

    #endregion

    /// <summary>
    /// Returns false whichever panel is shown.
    /// </summary>
    public override bool CanClose
    {
        get { return false; }
    }
}
