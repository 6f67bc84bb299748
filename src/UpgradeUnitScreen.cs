/*
 * Runs the unit upgrade window: a list of base unit tiles, an info block for the selected unit,
 * timer texts, start and finish buttons, and food and real resources. Awake builds the tiles once.
 * Initialize binds an army, selects a tile, adopts a running upgrade and subscribes to its
 * progress and completion events, which OnClose removes again. While an upgrade runs, Process
 * locks the list to the upgrading unit, and the progress handler refreshes the remaining time and
 * finish price. Start and finish clicks are pushed as GUI events rather than acting on the army
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using StorePermits;
using UnityEngine;
using UnityEngine.UI;
using Library;

public class UpgradeUnitScreen : AbstractWindow
{
    [SerializeField]
    private WindowTitle _titlePrefab;

    #region Units List

    [Header("Units List")]

    [SerializeField]
    private ScrollRect _unitsContainerScrollRect;

    [SerializeField]
    private Transform _unitsContainer;

    [SerializeField]
    private Transform _unitsCacheContainer;

    [SerializeField]
    private UpgradeUnitScreenItem _unitPrefab;

    [SerializeField]
    private Transform _selectionObject;

    /// <summary>
    /// Pooled tiles, one per base unit, in the order FillUnitsList adds them. Indexes in this list
    /// drive the initial selection and the scroll position.
    /// </summary>
    private Utils.Cache<UpgradeUnitScreenItem> _unitsCache;
    private List<UpgradeUnitScreenItem> _unitsList;

    #endregion

    #region Title, Level And Avatar

    [Header("Title, Level And Avatar")]

    [SerializeField]
    private Image _imageUnit;

    [SerializeField]
    private Text _textTitle;

    [SerializeField]
    private Text _textLevel;

    #endregion

    #region Gauges And Info Rows

    [Header("Gauges And Info Rows")]

    [SerializeField]
    private Transform _gaugesContainer;

    [SerializeField]
    private Transform _gaugesCacheContainer;

    [SerializeField]
    private UpgradeBuildingPanelProcessItem _gaugePrefab;

    [SerializeField]
    private UpgradeBuildingPanelRowItem _infoRowPrefab;

    [SerializeField]
    private Text _descriptionText;

    /// <summary>
    /// Gauges and info rows share one parent and one cache container, so their on-screen order is
    /// the order of the AddGauge and AddInfoRow calls.
    /// </summary>
    private Utils.Cache<UpgradeBuildingPanelProcessItem> _gaugesCache;
    private Utils.Cache<UpgradeBuildingPanelRowItem> _infoRowsCache;

    #endregion

    #region Texts Block

    [Header("Texts Block")]

    [SerializeField]
    private Text _textTimer1;

    [SerializeField]
    private Text _textTimer2;

    [SerializeField]
    private Text _textTimerValue;

    #endregion

    #region Buttons

    [Header("Buttons")]

    [SerializeField]
    private ButtonWithPrice _startButton;

    [SerializeField]
    private ButtonWithPrice _finishButton;

    #endregion

    #region Resources Block

    [Header("Resources Block")]

    [SerializeField]
    private TextAndIcon _resourceReal;

    [SerializeField]
    private TextAndIcon _resourceFood;

    #endregion


    WindowTitle _title;

    IArmyManager _army;

    /// <summary>
    /// The upgrade currently shown, or null when idle. It is changed only through the Process
    /// property, so the tiles are locked or refreshed along with it.
    /// </summary>
    IArmyProductionSingleProcess _process;

    UpgradeUnitScreenItem _selectedItem;

    // help
    LibraryItem _targetHelpItem;

    #region Mono Behaviour

    private void Awake()
    {
        // The caches are created first because the SelectedItem setter and FillUnitsList below
        // take objects from them.
        _unitsCache = new Utils.Cache<UpgradeUnitScreenItem>(_unitPrefab, _unitsCacheContainer, true, false);
        _gaugesCache = new Utils.Cache<UpgradeBuildingPanelProcessItem>(_gaugePrefab, _gaugesCacheContainer, true, false);
        _infoRowsCache = new Utils.Cache<UpgradeBuildingPanelRowItem>(_infoRowPrefab, _gaugesCacheContainer, true, false);

        _unitsList = new List<UpgradeUnitScreenItem>();

        _title = Instantiate(_titlePrefab, transform, false);
        _title.Text = Strings.Get("UPGRADE_ARMY_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);

        _startButton.Title = Strings.Get("UPGRADE_ARMY_BUTTON_START");
        _startButton.gameObject.SetActive(false);

        _finishButton.Title = Strings.Get("UPGRADE_ARMY_BUTTON_FINISH");
        _finishButton.gameObject.SetActive(false);

        // Clearing the selection hides the marker and empties the info block. With null, the
        // setter never reaches FillInfoBlock, which needs _army.
        SelectedItem = null;

        _targetHelpItem = null;

        FillUnitsList();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Must run before OnClose and before any upgrade event, since those use the army set here.
    /// Every tile is refreshed first, so the list shows current levels and permits before a tile is
    /// selected.
    /// </summary>
    public void Initialize(IArmyManager army, LibraryItem target = null)
    {
        _army = army;

        foreach (var item in _unitsList)
        {
            item.OnShow();
        }

        this.SelectedItem = _unitsList.Count > 0 ? _unitsList[0] : null;
        // Adopting a working process locks the list and reselects the upgrading unit, overriding
        // the first-tile selection just made.
        Process = _army.upgradingUnitProcess.isWorking ? _army.upgradingUnitProcess : null;

        _army.upgradingUnitProcess.OnProgress += HandlerUpgradeProgress;
        _army.upgradingUnitProcess.OnComplete += HandlerUpgradeComplete;

        RefreshButtonBlock();

        _targetHelpItem = target;
        if (_targetHelpItem != null)
        {
            // Points the help arrow at the first tile whose base item equals the given target, if
            // there is one.
            foreach (var armyItem in _unitsList)
            {
                if (armyItem.libraryItem == _targetHelpItem)
                {
                    GameGUI.instance.ShowHelpArrowOn(armyItem.transform as RectTransform, true);
                    break;
                }
            }
        }

        // frame up
        int paginationValue = 2;
        {
            // Counts two tiles per row using integer division. With 7 tiles and index 4 selected,
            // start is 2, end is 3 and the position is 1/3; index 0 gives 1, the top. Max(…, 1)
            // avoids dividing by zero when there are one or two tiles.
            int startValue = Mathf.FloorToInt(Mathf.Max(_unitsList.IndexOf(this.SelectedItem), 0) / paginationValue);
            int endValue = Mathf.FloorToInt((_unitsList.Count - 1) / paginationValue);

            _unitsContainerScrollRect.verticalNormalizedPosition = (float) (endValue - startValue) / Mathf.Max(endValue, 1);
        }
    }

    public override void OnClose()
    {
        foreach (var item in _unitsList)
        {
            item.OnHide();
        }

        _army.upgradingUnitProcess.OnProgress -= HandlerUpgradeProgress;
        _army.upgradingUnitProcess.OnComplete -= HandlerUpgradeComplete;

        this.SelectedItem = null;
        // If an upgrade was being shown, setting Process to null re-runs Refresh on every tile.
        Process = null;

        HideHelpArrow();
    }

    #endregion

    #region Upgrade Handlers

    private void HandlerUpgradeProgress()
    {
        // Handles the first progress tick after an upgrade begins while the window is open: it
        // adopts the army's process and switches the buttons to the in-progress state.
        if (Process == null)
        {
            if (_army.upgradingUnitProcess.isWorking)
            {
                Process = _army.upgradingUnitProcess;
                RefreshButtonBlock();
            }
        }
        else 
        {
            // Recomputes the speedup cost and time, then shows the stored time left and cost.
            Process.StoreSpeedupCostAndTime();

            _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(Process.StoredSpeedupTimeLeft);

            _finishButton.UpdatePriceValue(0, Process.StoredSpeedupCost);
        }
    }

    private void HandlerUpgradeComplete()
    {
        // Reads the finished item from Process, so Process must already have been set by
        // Initialize or by the progress handler. The tile whose base item matches takes the new
        // level.
        LibraryItem upgradedItem = Process.libraryItem;

        foreach (var item in _unitsList)
        {
            if (item.libraryItem == upgradedItem.mostParent)
            {
                item.Level = upgradedItem.level;
            }
        }

        // Process is cleared before the rebuild, so the tiles refresh and the button block shows
        // the idle state.
        Process = null;

        ClearInfoBlock();
        FillInfoBlock();

        RefreshButtonBlock();
    }

    #endregion

    #region Properties

    private IArmyProductionSingleProcess Process
    {
        get
        {
            return _process;
        }
        set
        {
            // Assigning the same process again does nothing, which skips the per-tile work.
            if (value != _process)
            {
                _process = value;

                if (_process != null)
                {
                    foreach (var item in _unitsList)
                    {
                        // While an upgrade runs, only the upgrading unit's tile stays selectable,
                        // and it becomes the selection; every other tile is greyed out.
                        if (item.libraryItem != _process.libraryItem.mostParent)
                        {
                            item.canSelect = false;
                        }
                        else 
                        {
                            SelectedItem = item;
                            item.canSelect = true;
                        }
                    }
                }
                else
                {
                    foreach (var item in _unitsList)
                    {
                        // Back in the idle state, each tile recomputes whether it is selectable
                        // from its own permit.
                        item.Refresh();
                    }
                }
            }
        }
    }

    private UpgradeUnitScreenItem SelectedItem 
    {
        get 
        {
            return _selectedItem;
        }
        set 
        {
            // The marker is hidden and the old info cleared before the new item is stored; null
            // leaves both hidden.
            _selectionObject.gameObject.SetActive(false);

            ClearInfoBlock();
            _selectedItem = value;

            if (_selectedItem != null)
            {
                FillInfoBlock();
                // The marker is placed by copying the tile's localPosition only after a one-frame
                // yield.
                StartCoroutine(DelayForLocateSelectionObject());
            }
        }
    }

    #endregion

    #region SelectedItem Related

    private IEnumerator DelayForLocateSelectionObject()
    {
        yield return null;
        LocateSelectionObject();
    }

    private void LocateSelectionObject()
    {
        _selectionObject.gameObject.SetActive(true);
        _selectionObject.transform.localPosition = _selectedItem.transform.localPosition;
    }

    #endregion

    #region Init Blocks

    /// <summary>
    /// Collects every base unit from the library, sorts them with LibraryItem's default comparison
    /// and creates one tile per unit in that order. Tiles always hold the base item, and the actual
    /// level is looked up later.
    /// </summary>
    private void FillUnitsList()
    {
        int countOfUnits = LibraryContainer.instance.NumOfMostParentUnits;
        LibraryContainer libContainer = LibraryContainer.instance;

        LibraryItem[] sortedArr = new LibraryItem[countOfUnits];

        for (int i = 0; i < countOfUnits; i++)
        {
            sortedArr[i] = libContainer.GetMostParentUnitItemByIndex(i);
        }

        System.Array.Sort(sortedArr);

        for (int i = 0; i < countOfUnits; i++)
        {
            UpgradeUnitScreenItem itemView = _unitsCache.GetFromCache();
            itemView.transform.SetParent(_unitsContainer, false);
            itemView.OnCreate(sortedArr[i], HandlerClickArmyItem);
            _unitsList.Add(itemView);
        }
    }

    /// <summary>
    /// Returns every pooled gauge and row to the cache and hides the description and avatar; the
    /// title and level texts are left as they were.
    /// </summary>
    private void ClearInfoBlock()
    {
        _gaugesCache.ReturnToCacheAll();
        _infoRowsCache.ReturnToCacheAll();
        _descriptionText.gameObject.SetActive(false);
        _imageUnit.gameObject.SetActive(false);
    }

    private void FillInfoBlock()
    {
        // current is the army's actual level of the unit. next is its child, or current itself at
        // maximum level. max is the end of the child chain. For levels 1..3 at level 1, next is
        // level 2 and max is level 3; at level 3 all three are the same item.
        LibraryItem currentItem = _army.GetActualLibraryItem(_selectedItem.libraryItem);
        LibraryItem nextItem = currentItem != null ? currentItem.child : null;

        if (nextItem == null)
        {
            nextItem = currentItem;
        }

        if (nextItem != null && currentItem != null)
        {
            _textTitle.text = currentItem.title;
            _textLevel.text = currentItem.level.ToString();
            _imageUnit.sprite = Singleton<SerializedSpritesList>.Instance.UnitAvatarClassName(currentItem.id);
            _imageUnit.gameObject.SetActive(true);

            LibraryItem maxItem = nextItem;
            while (maxItem.child != null)
            {
                maxItem = maxItem.child;
            }

            // The gauges compare current, next and maximum health and damage, while the rows below
            // show only the next level's distance, speed and weight.
            AddGauge(Strings.Get("UI_UNITS_HEALTH"), currentItem.unit.hp, nextItem.unit.hp, maxItem.unit.hp);
            AddGauge(Strings.Get("UI_UNITS_DAMAGE"), currentItem.unit.dps, nextItem.unit.dps, maxItem.unit.dps);

            AddInfoRow(Strings.Get("UI_UNITS_DISTANCE"), nextItem.unit.attackDistance.ToString());
            AddInfoRow(Strings.Get("UI_UNITS_SPEED"), nextItem.unit.speed.ToString());
            AddInfoRow(Strings.Get("UI_UNITS_WEIGHT"), nextItem.unit.weight.ToString());

            _descriptionText.text = nextItem.mostParent.description;
            _descriptionText.gameObject.SetActive(true);
            _descriptionText.transform.SetAsLastSibling();

            // Filling also refreshes the buttons, so every selection change updates them.
            RefreshButtonBlock();
        }
    }

    private void AddGauge(string title, long currentValue, long nextValue, long maxValue)
    {
        // Takes a pooled item, fills it, then reparents it and puts it last, so items appear in
        // call order.
        UpgradeBuildingPanelProcessItem item = _gaugesCache.GetFromCache();
        item.OnShow(title, currentValue, nextValue, maxValue);
        item.transform.SetParent(_gaugesContainer, false);
        item.transform.SetAsLastSibling();
    }

    private void AddInfoRow(string title, string value)
    {
        UpgradeBuildingPanelRowItem item = _infoRowsCache.GetFromCache();
        item.OnShow(title, value);
        item.transform.SetParent(_gaugesContainer, false);
        item.transform.SetAsLastSibling();
    }

    #endregion

    #region RefreshButtonBlock

    private void RefreshButtonBlock()
    {
        // Both buttons and all three texts are reset first, so each branch only turns on what
        // applies; with no selection the block stays empty.
        _startButton.gameObject.SetActive(false);
        _finishButton.gameObject.SetActive(false);

        _textTimer1.text = string.Empty;
        _textTimer2.text = string.Empty;
        _textTimerValue.text = string.Empty;

        if (this.SelectedItem == null)
        {
        }
        else if (Process == null)
        {

            LibraryItem actualItem = _army.GetActualLibraryItem(_selectedItem.libraryItem);

            // A null entry means the unit has no further level.
            IUnitForUpgrade unit = PermitsChecker.Instance.GetUnitForUpgrade(actualItem.id);

            if (unit == null)
            {
                _textTimer2.text = Strings.Get("UI_UNITS_MAXIMUM_LEVEL_REACHED");
            }
            else
            {
                // These three permits show the next level's upgrade time and price along with the
                // start button. A wrong blacksmith level shows the required forge level instead,
                // and any other permit leaves the block empty.
                if (unit.Permit == Permits.UnitUpgrade.Allow || unit.Permit == Permits.UnitUpgrade.NotEnoughResource1 || unit.Permit == Permits.UnitUpgrade.WrongBarracksLevel)
                {
                    _textTimer2.text = Strings.Get("UI_UNITS_UPGRADETIME");
                    _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(actualItem.child.unit.upgradeTime);

                    _startButton.gameObject.SetActive(true);
                    _startButton.SetPrice(actualItem.child.unit.upgradePrices);
                }
                else if (unit.Permit == Permits.UnitUpgrade.WrongBlacksmithLevel)
                {
                    _textTimer2.text = Strings.Get("UI_UNITS_FORGE_MIN");
                    _textTimerValue.text = actualItem.child.unit.forgeLevel.ToString();
                }
            }
        }
        else
        {
            // During an upgrade, the stored speedup time and price feed the timer and the finish
            // button.
            Process.StoreSpeedupCostAndTime();

            _textTimer1.text = Strings.Get("UI_UNITS_RESEARCHING");
            _textTimer2.text = Strings.Get("UI_UNITS_RESEARCH_TIMELEFT");
            _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(Process.StoredSpeedupTimeLeft);

            _finishButton.gameObject.SetActive(true);
            _finishButton.SetPrice(Process.StoredSpeedupPrice);
        }

        RefreshResourcesBlock();
    }

    private void RefreshResourcesBlock()
    {
        // Resources are shown only when the game and its inventory exist; each is looked up by its
        // "food" or "real" id.
        if (Game.instance != null && Game.inventory != null)
        {
            InventoryItem item = Game.inventory.GetItemById("food");
            _resourceFood.SetSpriteAndText(Singleton<SerializedSpritesList>.Instance.GetResourceIcon(item.id), item.value.ToString());

            item = Game.inventory.GetItemById("real");
            _resourceReal.SetSpriteAndText(Singleton<SerializedSpritesList>.Instance.GetResourceIcon(item.id), item.value.ToString());
        }
    }
    #endregion

    #region Handlers

    private void HandlerClickArmyItem(UpgradeUnitScreenItem item)
    {
        // Clicks are ignored during an upgrade because the list is locked to the upgrading unit.
        // Selecting a unit other than the help target dismisses the help arrow.
        if (Process != null)
        {
            return;
        }

        SelectedItem = item;

        // help 
        if (_targetHelpItem != this.SelectedItem.libraryItem)
        {
            HideHelpArrow();
        }
    }

    public void HandlerClickButtonStart()
    {
        // Sends the army's actual level of the unit, not its next level. Process is not set here;
        // HandlerUpgradeProgress adopts it once the army reports the upgrade working.
        if (_selectedItem != null && Process == null)
        {
            Singleton<AudioManager>.Instance.PlayClick();

            LibraryItem actualItem = _army.GetActualLibraryItem(_selectedItem.libraryItem);
            GUIEventAggregator.ClickUnitUpgradeStart.Push(new GameEventArgs<LibraryItem>(actualItem));

            // help
            HideHelpArrow();
        }
    }

    public void HandlerClickButtonFinish()
    {
        // Checks the backing field directly, so the request goes out only while an upgrade is
        // shown.
        if (_process != null)
        {
            GUIEventAggregator.ClickUnitUpgradeFinish.Push(GameEventArgs.Empty);

            // help
            HideHelpArrow();
        }
    }
    #endregion

    #region Help
    private void HideHelpArrow()
    {
        // Only the first call after a target was set hides the arrow; clearing the target turns
        // later calls into no-ops.
        if (_targetHelpItem != null)
        {
            _targetHelpItem = null;
            GameGUI.instance.HideHelpArrow();
        }
    }
    #endregion
}
