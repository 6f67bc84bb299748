#region

using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.GameEvents;
using GUI.ArmyPanels;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
///     окно, показываемое после нажатия кнопки нападения в окне списка соперников
/// </summary>
public class FindVictimScreen : AbstractWindow
{
    #region Constants

    /// <summary>
    ///     Максимальное состояние полоски морали
    /// </summary>
    private const float MORALE_MAX = 2000;

    #endregion

    #region Inspector variables

    /// <summary>
    ///     заголовок
    /// </summary>
    [SerializeField]
    private Text _textTitle;

    /// <summary>
    ///     подпись кнопки
    /// </summary>
    [SerializeField]
    private Text _textButtonTitle;

    /// <summary>
    ///     стоимость поиска
    /// </summary>
    [SerializeField]
    private Text _textButtonCost;

    /// <summary>
    ///     подпись заголовка контейнера армии
    /// </summary>
    [SerializeField]
    private Text _textYourArmy;

    /// <summary>
    ///     кнопка OK
    /// </summary>
    [SerializeField]
    private Button _buttonOk;

    /// <summary>
    ///     кнопка закрыть
    /// </summary>
    [SerializeField]
    private Button _buttonClose;

    /// <summary>
    ///     контейнер для элементов, отображающих состав армии
    /// </summary>
    [SerializeField]
    private RectTransform _armyItemsContainer;

    /// <summary>
    ///     кеширующий контейнер для элементов, отображающих состав армии
    /// </summary>
    [SerializeField]
    private RectTransform _armyItemsCacheContainer;

    /// <summary>
    ///     прототип для элементов, отображающих состав армии
    /// </summary>
    [SerializeField]
    private FindVictimScreenArmyItem _armyItemInst;

    /// <summary>
    ///     прогресс бар оценки морали игрока (уровня атаки игрока)
    /// </summary>
    [SerializeField]
    private Slider _progressSlider;

    /// <summary>
    ///     контейнер для маркеров оценки морали
    /// </summary>
    [SerializeField]
    private RectTransform _progressMarkersContainer;

    /// <summary>
    ///     маркер для уровня морали противника
    /// </summary>
    [SerializeField]
    private FindVictimScreenProgressMarker _progressMarkerInst;

    /// <summary>
    ///     анимация стрелочки
    /// </summary>
    [SerializeField]
    private GameObject _animationObject;

    /// <summary>
    ///     объект для анимации
    /// </summary>
    [SerializeField]
    private RectTransform _animationArrow;

    #endregion

    #region Fields

    /// <summary>
    ///     стек элементов, отображающих состав армии
    ///     (чтобы срабатывал порядок появления элементов
    ///     снизу вверх, используем стек)
    /// </summary>
    private Stack<FindVictimScreenArmyItem> _armyItems;

    /// <summary>
    ///     кеширующий стек для элементов, отображающих состав армии
    ///     (чтобы срабатывал порядок появления элементов
    ///     снизу вверх, используем стек)
    /// </summary>
    private Stack<FindVictimScreenArmyItem> _armyItemsCache;

    /// <summary>
    ///     список маркеров, отображающих оценку морали
    /// </summary>
    private Stack<FindVictimScreenProgressMarker> _progressMarkers;

    /// <summary>
    ///     заполнено?
    /// </summary>
    private bool _isShowed;

    /// <summary>
    ///     признак, что кнопки находятся в актвном состоянии
    /// </summary>
    private bool _isButtonsEnabled;

    /// <summary>
    ///     признак, что анимация стрелки была запущена
    /// </summary>
    private bool _isArrowAnimationStarted;

    /// <summary>
    ///     длина контейнера морали
    /// </summary>
    private float _progressContainerWidth;

    /// <summary>
    ///     отступ с обеих сторон контейнера морали,
    ///     необходимо для стандартизации отображения
    ///     интервала морали у разных интерфейсов
    /// </summary>
    private float _progressOffset;

    #endregion

    #region Methods

    /// <summary>
    ///     Создать GUI
    /// </summary>
    public override void OnCreate()
    {
        // Starts false so the first Initialize always fills the window; OnClose resets it so the
        // next Initialize refills.
        _isShowed = false;
        _isButtonsEnabled = false;
        // Starts true so the first Initialize or OnClose switches the arrow object off.
        _isArrowAnimationStarted = true;
        _armyItems = new Stack<FindVictimScreenArmyItem>();
        _armyItemsCache = new Stack<FindVictimScreenArmyItem>();
        // The inspector prototype is itself the first cached item, so the first army row reuses it
        // instead of cloning.
        _armyItemsCache.Push(_armyItemInst);
        _progressMarkers = new Stack<FindVictimScreenProgressMarker>();
        _progressOffset = 60.0f;
        // Read once here, so later layout changes to the marker container do not move the markers
        // or rescale the slider.
        _progressContainerWidth = _progressMarkersContainer.rect.width;
        // создание маркеров оценки морали
        var markerInst1 = Object.Instantiate(_progressMarkerInst.gameObject);
        // Markers sit at fraction f of the width left after the offset, plus the offset. With
        // width 460 and offset 60, f = 0.05 gives 0.05*400+60 = 80.
        markerInst1.transform.position =
            new Vector3(0.05f * (_progressContainerWidth - _progressOffset) + _progressOffset, 0, 0);
        markerInst1.transform.SetParent(_progressMarkersContainer, false);
        var marker = markerInst1.GetComponent<FindVictimScreenProgressMarker>();
        // The second value, 100, is 0.05 of MORALE_MAX (2000), matching the 0.05 position.
        marker.Refresh(10, 100, true);
        _progressMarkers.Push(marker);
        var markerInst2 = Object.Instantiate(_progressMarkerInst.gameObject);
        markerInst2.transform.position =
            new Vector3(0.25f * (_progressContainerWidth - _progressOffset) + _progressOffset, 0, 0);
        markerInst2.transform.SetParent(_progressMarkersContainer, false);
        marker = markerInst2.GetComponent<FindVictimScreenProgressMarker>();
        // 500 is 0.25 of MORALE_MAX, matching the 0.25 position.
        marker.Refresh(50, 500, true);
        _progressMarkers.Push(marker);
        var markerInst3 = Object.Instantiate(_progressMarkerInst.gameObject);
        markerInst3.transform.position =
            new Vector3(0.5f * (_progressContainerWidth - _progressOffset) + _progressOffset, 0, 0);
        markerInst3.transform.SetParent(_progressMarkersContainer, false);
        marker = markerInst3.GetComponent<FindVictimScreenProgressMarker>();
        // 1000 is 0.5 of MORALE_MAX, matching the 0.5 position.
        marker.Refresh(200, 1000, true);
        _progressMarkers.Push(marker);
        var markerInst4 = Object.Instantiate(_progressMarkerInst.gameObject);
        markerInst4.transform.position =
            new Vector3(_progressContainerWidth - _progressOffset + _progressOffset, 0, 0);
        markerInst4.transform.SetParent(_progressMarkersContainer, false);
        marker = markerInst4.GetComponent<FindVictimScreenProgressMarker>();
        // Only the last marker hides its image.
        marker.Refresh(500, 2000, false);
        _progressMarkers.Push(marker);
        // удалим прототип, он больше не нужен
        Object.DestroyObject(_progressMarkerInst.gameObject);
        // Markers are only built in OnCreate, so after this the prototype is never needed again.
        _progressMarkerInst = null;
    }

    /// <summary>
    ///     Заполнить GUI
    /// </summary>
    /// <param name="coinsCost">Стоимость добычи в монетах</param>
    /// <param name="morale">Уровень морали (уровень атаки) игрока</param>
    /// <param name="army">Армия игрока</param>
    public void Initialize(long coinsCost, long morale, IBattleArmyItemsHolder army)
    {
        // A second call while filled does nothing; OnClose must run first, or the army rows would
        // stack up twice.
        if (!_isShowed)
        {
            _isShowed = true;
            if (_isArrowAnimationStarted)
            {
                _isArrowAnimationStarted = false;
                _animationObject.SetActive(_isArrowAnimationStarted);
            }
            // Listeners are added only when the buttons are hidden, so OK and Close each have one
            // listener.
            if (!_isButtonsEnabled) ShowButtons();
            _textButtonTitle.text = Strings.Get("FIND_VICTIM");
            _textTitle.text = Strings.Get("ATTACK_WINDOW_PVP_CAPTION");
            _textYourArmy.text = Strings.Get("YOUR_ARMY");
            _textButtonCost.text = coinsCost.ToString();
            FindVictimScreenArmyItem item = null;
            LibraryItem unit = null;
            var amount = 0;
            // Row numbers shown are 1-based (i + 1). An army with zero items shows no rows.
            for (var i = 0; i < army.numOfArmyItems; i++)
            {
                unit = army.GetLibraryItemOfUnitByIdx(i);
                amount = army.GetNumOfUnitByIdx(i);
                // Reused rows are popped from the cache first; new ones are cloned from the
                // prototype.
                item = GetArmyItem();
                item.gameObject.transform.SetParent(_armyItemsContainer, false);
                item.Refresh(unit, i + 1, amount);
                _armyItems.Push(item);
            }
            // Same mapping as the markers. With width 460, offset 60 and morale 500: 400*0.25+60 =
            // 160, so the slider is 160/460 ≈ 0.35. Morale of 0 still leaves the bar at
            // offset/width; morale above 2000 gives a value above 1, which the slider clamps.
            var width = (_progressContainerWidth - _progressOffset) * (morale / MORALE_MAX) +
                        _progressOffset;
            _progressSlider.value = width / _progressContainerWidth;
        }
    }

    /// <summary>
    ///     Закрыть окно
    /// </summary>
    public override void OnClose()
    {
        // Clearing only runs for a filled window, so repeated closes are harmless.
        if (_isShowed)
        {
            _isShowed = false;
            // Stops the OnArrowAnimation loop, which checks this flag every frame.
            if (_isArrowAnimationStarted)
            {
                _isArrowAnimationStarted = false;
                _animationObject.SetActive(_isArrowAnimationStarted);
            }
            if (_isButtonsEnabled) HideButtons();
            FindVictimScreenArmyItem item = null;
            while (_armyItems.Count > 0)
            {
                item = _armyItems.Pop();
                // Rows are blanked before caching so a reused row never shows an old unit.
                item.Refresh(null, 0, 0);
                // No worldPositionStays argument here, unlike the false used when rows are added
                // to the visible container.
                item.gameObject.transform.SetParent(_armyItemsCacheContainer);
                AddArmyItemToCache(item);
            }
        }
    }

    /// <summary>
    ///     Активировать кнопки
    /// </summary>
    private void HandlerButtonClick()
    {
        // The price is taken again from the current level here, not from the coinsCost shown in
        // Initialize.
        var level = Game.inventory.GetItemById("level");
        var price = GlobalParams.GetRandomRivalPrice(level.value);
        // Only on a successful withdrawal are the buttons hidden and the arrow spun. The click
        // sound and the OK event below fire even if the payment fails.
        if (Game.instance.WithdrawPrice(price, true, true))
        {
            //Даём закрыться окну FIND VICTIM и из состояния 'find victim' кнопка переключается
            // в информационное состояние ‘fight’;
            if (_isButtonsEnabled) HideButtons();

            //Заставляем стрелочки главного экрана поворачиваться;
            if (!_isArrowAnimationStarted)
            {
                _isArrowAnimationStarted = true;
                _animationObject.SetActive(_isArrowAnimationStarted);
                // The coroutine runs while _isArrowAnimationStarted stays true; OnClose or the
                // next Initialize clears it.
                StartCoroutine(OnArrowAnimation());
            }
        }

        Singleton<AudioManager>.Instance.PlayClick();
        // отправим событие: нажат OK
        GUIEventAggregator.ClickFindVictimScreenOk.Push(GameEventArgs.Empty);
    }

    /// <summary>
    ///     Анимация стрелки
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnArrowAnimation()
    {
        while (_isArrowAnimationStarted)
        {
            // Turns 15 degrees clockwise every frame, so the speed depends on frame rate.
            _animationArrow.Rotate(0, 0, -15);
            yield return null;
        }
    }

    /// <summary>
    ///     Показать кнопки
    /// </summary>
    private void ShowButtons()
    {
        _buttonOk.gameObject.SetActive(true);
        _buttonClose.gameObject.SetActive(true);
        // Must stay paired with HideButtons, which removes the same handlers, so listeners never
        // pile up.
        _buttonOk.onClick.AddListener(HandlerButtonClick);
        _buttonClose.onClick.AddListener(HandlerCloseButtonClick);
        _isButtonsEnabled = true;
    }

    /// <summary>
    ///     Скрыть кнопки
    /// </summary>
    private void HideButtons()
    {
        _buttonOk.onClick.RemoveListener(HandlerButtonClick);
        _buttonClose.onClick.RemoveListener(HandlerCloseButtonClick);
        _buttonOk.gameObject.SetActive(false);
        _buttonClose.gameObject.SetActive(false);
        _isButtonsEnabled = false;
    }

    /// <summary>
    ///     Получить элемент, отображающий персонажа из кэша
    /// </summary>
    /// <returns></returns>
    private FindVictimScreenArmyItem GetArmyItem()
    {
        // Rows come back in LIFO order, so the last cached row is reused first.
        if (_armyItemsCache.Count > 0) return _armyItemsCache.Pop();

        var go = Object.Instantiate(_armyItemInst.gameObject);
        return go.GetComponent<FindVictimScreenArmyItem>();
    }

    /// <summary>
    ///     Добавить в кэш элемент, отображающий персонажа
    /// </summary>
    /// <param name="item"></param>
    private void AddArmyItemToCache(FindVictimScreenArmyItem item)
    {
        _armyItemsCache.Push(item);
    }


    #endregion

    #region Properties

    /// <summary>
    ///     Окно заполнено?
    /// </summary>
    public bool isShowed
    {
        get { return _isShowed; }
    }

    #endregion
}
