/*
 * Shows one end-of-battle result. OnShow fills in the names, levels, damage percent, signed loot
 * values and up to three stars, hands the army to a BattleFinishArmyPanel and subscribes the OK
 * button. OnHide undoes the army display and the subscription. The _isShowed flag pairs the two
 * calls: a repeated OnShow or OnHide does nothing until the other one has run, so the OK listener
 * is added only once. Clicking OK plays a click sound and raises a GUI event, and the panel does
 * not hide itself.
 */
#region

using System.Collections;
using Assets.Scripts.Utils.GameEvents;
using GUI.ArmyPanels;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class FinishBattlePanel : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Prefixed only to loot values above zero, so 150 reads "+150" while 0 and -20 stay "0" and
    /// "-20".
    /// </summary>
    private const char CHAR_PLUS = '+';

    #endregion

    #region Enums

    /// <summary>
    /// Chosen per panel in the inspector through _type. Victory and Defeat pick the title text, and
    /// Replay leaves the title text unchanged.
    /// </summary>
    public enum TypeOfPanel
    {
        Victory, //Если атака прошла успешно
        Defeat, //Если атака прошла неуспешно
        Replay //Если это не атака, а просмотр реплея
    }

    #endregion

    #region Inspector variables

    /// <summary>
    ///     Заголовок.
    /// </summary>
    [SerializeField]
    private Text _titleText;

    /// <summary>
    ///     Поле с именем защищающегося.
    /// </summary>
    [SerializeField]
    private Text _defenderNameText;

    /// <summary>
    ///     Поле с уровнем защищающегося.
    /// </summary>
    [SerializeField]
    private Text _defenderLevelText;

    /// <summary>
    ///     Поле с именем атакующего.
    /// </summary>
    [SerializeField]
    private Text _attackerNameText;

    /// <summary>
    ///     Поле с уровнем атакующего.
    /// </summary>
    [SerializeField]
    private Text _attackerLevelText;

    [SerializeField]
    private Image _attackerAvatar;

    [SerializeField]
    private Image _defenderAvatar;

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
    private Text _textLootMorale;

    [SerializeField]
    private Text _textLootCoins;

    [SerializeField]
    private Text _textLootFood;

    [SerializeField]
    private Text _textLootOpals;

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

    [SerializeField]
    private TypeOfPanel _type;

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
        // Called by the container once when it is created, before any OnShow, so the army panel is
        // prepared ahead of being filled.
        _isShowed = false;
        _armyPanel.OnCreate();
    }

    /// <summary>
    ///     Открытие интерфейса.
    /// </summary>
    public void OnShow(string defender, string attacker, long defenderLevel, long attackerLevel, int damagePercents,
        int stars, IBattleArmyItemsHolder army, long morale, long coins, long food, long opals, bool replay)
    {
        // Guarded so a second OnShow without an OnHide in between changes nothing and does not add
        // the OK listener twice.
        if (!_isShowed)
        {
            // Both names are needed to show the participant block. If either is null, all six
            // name, level and avatar objects are hidden together, while damage, loot and stars
            // below are still filled.
            if (attacker != null && defender != null)
            {
                //Если имена не null-ы значит все значения нормальные
                _defenderNameText.gameObject.SetActive(true);
                _attackerNameText.gameObject.SetActive(true);
                _defenderLevelText.gameObject.SetActive(true);
                _attackerLevelText.gameObject.SetActive(true);
                _defenderAvatar.gameObject.SetActive(true);
                _attackerAvatar.gameObject.SetActive(true);
                _defenderNameText.text = defender;
                _attackerNameText.text = attacker;
                _defenderLevelText.text = defenderLevel.ToString();
                _attackerLevelText.text = attackerLevel.ToString();
            }
            else
            {
                _defenderNameText.gameObject.SetActive(false);
                _attackerNameText.gameObject.SetActive(false);
                _defenderLevelText.gameObject.SetActive(false);
                _attackerLevelText.gameObject.SetActive(false);
                _defenderAvatar.gameObject.SetActive(false);
                _attackerAvatar.gameObject.SetActive(false);
            }
            _damageProgressText.text = damagePercents.ToString();
            _textLootMorale.text = morale <= 0 ? morale.ToString() : CHAR_PLUS + morale.ToString();
            _textLootCoins.text = coins <= 0 ? coins.ToString() : CHAR_PLUS + coins.ToString();
            _textLootFood.text = food <= 0 ? food.ToString() : CHAR_PLUS + food.ToString();
            _textLootOpals.text = opals <= 0 ? opals.ToString() : CHAR_PLUS + opals.ToString();
            // Both avatars get null, so SetAvatarUrl falls back to the default avatar here and no
            // download starts.
            SetAvatarUrl(_attackerAvatar, null);
            SetAvatarUrl(_defenderAvatar, null);

            // Each star shows once the count reaches its position: stars = 2 shows the first two
            // and hides the third, 0 or less hides all three, and anything above 3 shows all
            // three.
            _star1.gameObject.SetActive(stars >= 1);
            _star2.gameObject.SetActive(stars >= 2);
            _star3.gameObject.SetActive(stars >= 3);

            // With a null army the army panel is left unfilled; otherwise the replay flag is
            // passed through to it.
            if (army != null)
            {
                _armyPanel.OnShow(army, replay);
            }
            // The title text is optional per panel, and a panel of type Replay sets no title.
            if (!(_titleText == null))
            {
                if (_type == TypeOfPanel.Victory)
                {
                    _titleText.text = Strings.Get("BATTLE_FINISHED_PANEL_TITLE_VICTORY");
                }
                else if (_type == TypeOfPanel.Defeat)
                {
                    _titleText.text = Strings.Get("BATTLE_FINISHED_PANEL_TITLE_DEFEAT");
                }
            }
            // Removed again in OnHide. _isShowed is set last, so the guard above only closes once
            // everything is filled.
            _okButton.onClick.AddListener(HandlerOkButtonClick);
            _isShowed = true;
        }
    }

    /// <summary>
    /// A non-empty value starts a download into img; null or empty sets the shared default avatar
    /// at once.
    /// </summary>
    public void SetAvatarUrl(Image img, string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            StartCoroutine(FetchProfilePic(img, value));
        }
        else
        {
            img.sprite = Singleton<SerializedSpritesList>.Instance.DefaultUserAvatar;
        }
    }

    /// <summary>
    /// Waits for the WWW request to finish, then builds a sprite from the 100 by 100 region at the
    /// texture's lower-left corner, with a centered pivot.
    /// </summary>
    private IEnumerator FetchProfilePic(Image img, string url)
    {
        WWW www = new WWW(url);
        yield return www;
        img.sprite = Sprite.Create(www.texture, new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Mirrors OnShow: it does nothing unless the panel is shown, hides the army panel and drops
    /// the OK listener so the next OnShow can add it again.
    /// </summary>
    public void OnHide()
    {
        if (_isShowed)
        {
            _armyPanel.OnHide();
            _okButton.onClick.RemoveListener(HandlerOkButtonClick);
            _isShowed = false;
        }
    }

    /// <summary>
    /// Plays a click and pushes the attack-finish OK event for other code to act on; the panel
    /// stays shown.
    /// </summary>
    private void HandlerOkButtonClick()
    {
        Singleton<AudioManager>.Instance.PlayClick();
        GUIEventAggregator.ClickAttackFinishPanelOkButton.Push(GameEventArgs.Empty);
    }

    #endregion
}
