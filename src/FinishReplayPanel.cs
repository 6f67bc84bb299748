#region

using GUI.ArmyPanels;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class FinishReplayPanel : MonoBehaviour
{
    #region Inspector variables

    /// <summary>
    ///     Поле с именем защищающегося.
    /// </summary>
    [SerializeField]
    private Text _playerNameText;

    /// <summary>
    ///     Поле с именем атакующего.
    /// </summary>
    [SerializeField]
    private Text _enemyNameText;

    /// <summary>
    ///     Поле с уровнем защищающегося.
    /// </summary>
    [SerializeField]
    private Text _playerLevelText;

    /// <summary>
    ///     Поле с уровнем атакующего.
    /// </summary>
    [SerializeField]
    private Text _enemyLevelText;

    /// <summary>
    ///     Поле с уровнем нанесённого ущерба.
    /// </summary>
    [SerializeField]
    private Text _damageProgressText;

    /// <summary>
    ///     Контейнер армии атакующего.
    /// </summary>
    [SerializeField]
    private BattleFinishArmyPanel _armyPanel;

    /// <summary>
    ///     Кнопка ОК.
    /// </summary>
    [SerializeField]
    private Button _okButton;

    [SerializeField]
    private Text _textAvailableMorale;

    [SerializeField]
    private Text _textAvailableCoins;

    [SerializeField]
    private Text _textAvailableFood;

    [SerializeField]
    private Text _textGainedMorale;

    [SerializeField]
    private Text _textGainedCoins;

    [SerializeField]
    private Text _textGainedFood;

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

    #endregion

    #region Fields

    /// <summary>
    ///     Показан ли интерфейс.
    /// </summary>
    private bool _isShowed;

    #endregion

    #region Properties

    /// <summary>
    ///     Показан ли интерфейс.
    /// </summary>
    public bool isShowed
    {
        get { return _isShowed; }
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Создание интерфейса.
    /// </summary>
    public void OnCreate()
    {
        _isShowed = false;
        _armyPanel.OnCreate();
    }

    /// <summary>
    ///     Открытие интерфейса.
    /// </summary>
    public void OnShow(string playerName, int playerLevel, string enemyName, int enemyLevel, int progressPercents,
        int stars, IBattleArmyItemsHolder army, int availableCoins, int availableFood, int gainedCoins, int gainedFood)
    {
        if (!_isShowed)
        {
            _playerNameText.text = playerName;
            _enemyNameText.text = enemyName;
            _playerLevelText.text = playerLevel.ToString();
            _enemyLevelText.text = enemyLevel.ToString();
            // The percentage is shown with " %" added; FinishBattlePanel prints the bare number.
            _damageProgressText.text = progressPercents + " %";

            // Always false for the replay flag here, whatever the caller's mode.
            _armyPanel.OnShow(army, false);

            // Stars here are tinted, not hidden: _colorStarB marks each earned star and
            // _colorStarA each missing one.
            _star1.color = stars < 1 ? _colorStarA : _colorStarB;
            _star2.color = stars < 2 ? _colorStarA : _colorStarB;
            _star3.color = stars < 3 ? _colorStarA : _colorStarB;

            // Paired with RemoveListener in OnHide, so repeated shows do not stack handlers.
            _okButton.onClick.AddListener(OnClickOkButton);
            _isShowed = true;
        }
    }

    /// <summary>
    ///     Скрытие интерфейса окончания битвы
    /// </summary>
    public void OnHide()
    {
        if (_isShowed)
        {
            _armyPanel.OnHide();
            _okButton.onClick.RemoveListener(OnClickOkButton);
            _isShowed = false;
        }
    }

    /// <summary>
    ///     Сброс всех значений и состояния интерфейса на первоначальное.
    /// </summary>
    public void Reset()
    {
        // Does not touch _isShowed or the listener; OnHide still has to run to close the panel.
        _playerNameText.text = string.Empty;;
        _enemyNameText.text = string.Empty;;
        _playerLevelText.text = string.Empty;;
        _enemyLevelText.text = string.Empty;;
        _damageProgressText.text = string.Empty;;
        _star1.color = _colorStarA;
        _star2.color = _colorStarA;
        _star3.color = _colorStarA;
    }

    #endregion

    private void OnClickOkButton()
    {
    }
}
