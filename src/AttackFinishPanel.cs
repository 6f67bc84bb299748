/*
 * Fills the post-battle result screen. OnShow writes the title, names, levels, progress
 * percentage, rewards and star colours. It hands the attacking army to BattleFinishArmyPanel and
 * wires the OK button, which plays a click and publishes an event through GUIEventAggregator.
 * OnCreate must run first so the army panel has its item stacks. isShowed records whether the OK
 * listener is attached, so repeated OnShow calls add it only once and OnHide removes it only when
 * it is attached.
 */
using GUI.ArmyPanels;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;
using UnityEngine.UI;

public class AttackFinishPanel : MonoBehaviour
{
    [SerializeField]
    private Text _playerNameText;
    [SerializeField]
    private Text _enemyNameText;
    [SerializeField]
    private Text _playerLevelText;
    [SerializeField]
    private Text _enemyLevelText;
    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Text _progressText;
    [SerializeField]
    private BattleFinishArmyPanel _armyPanel;
    [SerializeField]
    private Button _okButton;
    [SerializeField]
    private Text _textRewardMorale;
    [SerializeField]
    private Text _textRewardCoins;
    [SerializeField]
    private Text _textRewardFood;
    [SerializeField]
    private Image _star1;
    [SerializeField]
    private Image _star2;
    [SerializeField]
    private Image _star3;
    [SerializeField]
    private Color _colorStarA;
    [SerializeField]
    private Color _colorStarB;

    /// <summary>
    /// True between OnShow and OnHide. It also guards adding and removing the listener, so the
    /// button never holds two copies of the handler.
    /// </summary>
    public bool isShowed { get; private set; }

    public void OnCreate()
    {
        isShowed = false;
        _armyPanel.OnCreate();
    }

    public void OnShow(string playerName,
        string enemyName,
        int playerLvl,
        int enemyLvl,
        int rewardMorale,
        int rewardCoins,
        int rewardFood,
        float attackProgress,
        int stars,
        bool isWon,
        // offence
        IBattleArmyItemsHolder army)
    {
        // title
        _titleText.text = isWon ? Strings.Get("BATTLE_FINISHED_PANEL_TITLE_VICTORY") : Strings.Get("BATTLE_FINISHED_PANEL_TITLE_DEFEAT");

        _playerNameText.text = playerName;
        _enemyNameText.text = enemyName;

        _playerLevelText.text = playerLvl.ToString();
        _enemyLevelText.text = enemyLvl.ToString();

        // attackProgress is a fraction; for example 0.456 becomes 46 and shows as "46 %".
        _progressText.text = (Mathf.RoundToInt(attackProgress * 100)).ToString() + " %";

        // битва закончилась, покажем что осталось от атакующих войск
        _armyPanel.OnShow(army, false);

        // Positive morale gets a leading "+", while zero and negatives show their plain ToString;
        // for example 5 gives "+5", -3 gives "-3" and 0 gives "0".
        _textRewardMorale.text = (rewardMorale <= 0 ? string.Empty : "+") + rewardMorale.ToString();
        _textRewardCoins.text = rewardCoins.ToString();
        _textRewardFood.text = rewardFood.ToString();

        // Star n takes the second colour once stars reaches n; for example stars = 2 colours stars
        // 1 and 2 with _colorStarB and star 3 with _colorStarA.
        _star1.color = stars < 1 ? _colorStarA : _colorStarB;
        _star2.color = stars < 2 ? _colorStarA : _colorStarB;
        _star3.color = stars < 3 ? _colorStarA : _colorStarB;

        if (!isShowed)
        {
            _okButton.onClick.AddListener(OnClickOkButton);
        }

        isShowed = true;
    }

    public void OnHide()
    {
        if (isShowed)
        {
            _okButton.onClick.RemoveListener(OnClickOkButton);
        }
        _armyPanel.OnHide();
        isShowed = false;
    }

    /// <summary>
    /// Clears the title, name and progress texts and sets all three stars back to the first colour.
    /// </summary>
    public void Reset()
    {
        _titleText.text = string.Empty;
        _playerNameText.text = string.Empty;
        _enemyNameText.text = string.Empty;
        _progressText.text = string.Empty;

        // stars
        _star1.color = _colorStarA;
        _star2.color = _colorStarA;
        _star3.color = _colorStarA;
    }

    private void OnClickOkButton()
    {
        AudioManager.Instance.PlayClick();
        GUIEventAggregator.ClickAttackFinishPanelOkButton.Push(GameEventArgs.Empty);
    }
}
