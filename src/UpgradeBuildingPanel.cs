/*
 * Window that previews upgrading a building to its next library level. OnCreate must run first: it
 * builds the pooled caches for gauge rows, info rows, available-building entries and resource
 * entries, and it instantiates the title. Initialize then reads the building's library item and
 * its child, fills the title, image, stat rows, the castle-only unlock list and the time row, and
 * sets the upgrade button's price and discount. Each Fill method first returns its rows to their
 * cache, so calling Initialize again rebuilds the panel instead of adding more rows. Pressing the
 * upgrade button only raises an event that carries the building.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Library;
using Utils;
using Assets.Scripts.Utils.GameEvents;
using GUI.UpgradeBuilding;
using Discounts;

public class UpgradeBuildingPanel : AbstractWindow
{
    [SerializeField]
    private WindowTitle _titlePrefab;

    [Header("Object Title And Image")]
    [SerializeField]
    private Text _objectName;
    [SerializeField]
    private Text _textLevel;
    [SerializeField]
    private ImageOfFieldObject _image;

    [Header("Gauges And Info Block")]
    [SerializeField]
    private Transform _gaugesContainer;
    [SerializeField]
    private Transform _gaugesCacheContainer;
    [SerializeField]
    private UpgradeBuildingPanelProcessItem _gaugePrefab;
    [SerializeField]
    private UpgradeBuildingPanelRowItem _infoRowPrefab;
    [SerializeField]
    private Text _textDescription;

    /// <summary>
    /// Gauge rows and info rows share one cache holder and one display container, so their order is
    /// set by sibling index.
    /// </summary>
    private Cache<UpgradeBuildingPanelProcessItem> _cacheOfGauges;
    private Cache<UpgradeBuildingPanelRowItem> _cacheOfInfoRows;

    [Header("Available Building Block")]
    [SerializeField]
    private Text _availableBuildingsTitle;
    [SerializeField]
    private Transform _availableBuildingsContainer;
    [SerializeField]
    private Transform _availableBuildingsCacheContainer;
    [SerializeField]
    private UpgradeBuildingPanelAvailableItem _availableBuildingPrefab;
    private Cache<UpgradeBuildingPanelAvailableItem> _cacheOfAvailableItems2;

    [Header("Resources Block")]
    [SerializeField]
    private Transform _resourcesContainer;
    [SerializeField]
    private Transform _resourcesCacheConteiner;
    [SerializeField]
    private TextAndIcon _resourcePrefab;
    private Cache<TextAndIcon> _cacheOfResources;

    [Header("Buttons Block")]
    [SerializeField]
    private ButtonWithPrice _upgradeButton;

    /// <summary>
    /// The building last passed to Initialize; the upgrade click does nothing while it is null.
    /// </summary>
    private BaseBuilding _building;
    private WindowTitle _title;

    public override void OnCreate()
    {
        // Caches are created once here and reused by the Fill methods on every Initialize.
        _cacheOfGauges          = new Cache<UpgradeBuildingPanelProcessItem>(_gaugePrefab, _gaugesCacheContainer, true, false);
        _cacheOfInfoRows        = new Cache<UpgradeBuildingPanelRowItem>(_infoRowPrefab, _gaugesCacheContainer, true, false);
        _cacheOfAvailableItems2 = new Cache<UpgradeBuildingPanelAvailableItem>(_availableBuildingPrefab, _availableBuildingsCacheContainer, true, false);
        _cacheOfResources       = new Cache<TextAndIcon>(_resourcePrefab, _resourcesCacheConteiner, true, false);

        // The title is instantiated under this window with worldPositionStays false, and its close
        // button is wired to HandlerCloseButtonClick.
        _title = Instantiate(_titlePrefab, transform, false);
        _title.addCloseListener(HandlerCloseButtonClick);
    }

    public void Initialize(BaseBuilding building)
    {
        // Stat rows are inserted from sibling index 1 upward, leaving index 0 of the gauges
        // container in front of them.
        int siblingIndex = 1;
        _building = building;

        LibraryItem libraryItem = _building.libraryItem;
        // The child is the next level; the panel compares its stats against its parent, the
        // current level.
        LibraryItem nextLibraryItem = _building.libraryItem.child;

        _title.Text = Strings.Get("UI_BUILDING_UPGRADE_TITLE");

        // A building at its last level, or a child with no parent link, cannot be previewed and
        // makes Initialize throw.
        if (nextLibraryItem == null || nextLibraryItem.parent == null)
        {
            throw new System.Exception("Field object cannot be upgraded");
        }

        if (nextLibraryItem != null && nextLibraryItem.parent != null)
        {
            FillObjectTitle(libraryItem);
            FillObjectImage(nextLibraryItem);
            FillGaugesAndInfo(nextLibraryItem, ref siblingIndex);
            FillAvailableBuildings(nextLibraryItem);
            FillResourcesBlock(nextLibraryItem);

            Discount worker2Discount = null;
            Price[] constructionPrices = nextLibraryItem.building.constructionPrices;
            // Worker houses get a class-based discount: a next level of 2 looks up "worker2", and
            // level 3 or higher looks up "worker3". Other levels and non-worker buildings get
            // none.
            if (DiscountsController.Instance.HasActiveDiscounts)
            {
                if (nextLibraryItem.building.isWorkerHouse)
                {
                    if (nextLibraryItem.level == 2)
                        worker2Discount = DiscountsController.Instance.GetActiveDiscountByClass("worker2");
                    else if (nextLibraryItem.level >= 3)
                        worker2Discount = DiscountsController.Instance.GetActiveDiscountByClass("worker3");
                }
                // A found discount is kept only if the controller reports that it can be used;
                // otherwise the button shows no discount.
                worker2Discount = (worker2Discount != null && DiscountsController.Instance.CanUseDiscount(worker2Discount)) ? worker2Discount : null;
            }
            

            _upgradeButton.Title = Strings.Get("UI_BUILDING_UPGRADE_BUTTON");
            // The price shown is the construction price of the next level.
            _upgradeButton.SetPrice(nextLibraryItem.building.constructionPrices);
            _upgradeButton.SetDiscount(worker2Discount);
        }
    }

    private void FillObjectTitle(LibraryItem libraryItem)
    {
        _objectName.text = libraryItem.title;
        _textLevel.text = libraryItem.level.ToString();
    }

    private void FillObjectImage(LibraryItem nextLibraryItem)
    {
        _image.libraryItem = nextLibraryItem;
        _image.transform.localScale = new Vector3(2f, 2f);
    }

    private void FillGaugesAndInfo(LibraryItem nextLibraryItem, ref int siblingIndex)
    {
        _cacheOfGauges.ReturnToCacheAll();
        _cacheOfInfoRows.ReturnToCacheAll();

        // Walks the child chain to the last level, so every gauge is scaled against the highest
        // reachable value.
        LibraryItem maxLibraryItem = nextLibraryItem;
        while (maxLibraryItem.child != null) maxLibraryItem = maxLibraryItem.child;

        // Each row gets the current (parent), next and max values; e.g. hp of 100, 150 and 300
        // shows 100, "+50" and bars at 1/3 and 1/2.
        AddProgressRow(Strings.Get("UI_BUILDING_UPGRADE_HEALTH"), nextLibraryItem.parent.building.hp,
            nextLibraryItem.building.hp, maxLibraryItem.building.hp, siblingIndex++);

        // Optional rows appear only when the next level has that component; they then read the
        // same component from the current level and the last level.
        if (nextLibraryItem.storage != null)
        {
            AddProgressRow(Strings.Get("UI_BUILDING_UPGRADE_STORAGE"), nextLibraryItem.parent.storage.capacity,
                nextLibraryItem.storage.capacity, maxLibraryItem.storage.capacity, siblingIndex++);
        }

        if (nextLibraryItem.production != null)
        {
            AddProgressRow(Strings.Get("UI_BUILDING_UPGRADE_PRODUCTION"), nextLibraryItem.parent.production.productionPerHour,
                nextLibraryItem.production.productionPerHour, maxLibraryItem.production.productionPerHour, siblingIndex++);
        }

        if (nextLibraryItem.tower != null)
        {
            AddProgressRow(Strings.Get("UI_BUILDING_UPGRADE_ATTACK"), nextLibraryItem.parent.tower.dps,
                nextLibraryItem.tower.dps, maxLibraryItem.tower.dps, siblingIndex++);
        }

        // Worker houses get a fixed "+1" info row instead of a gauge.
        if (nextLibraryItem.building != null && nextLibraryItem.building.isWorkerHouse)
        {
            AddInfoRow(Strings.Get("UI_BUILDING_UPGRADE_WORKERS"), "+1", siblingIndex++);
        }

        // The description comes from the root of the level chain, or is empty when there is no
        // root.
        _textDescription.text = (nextLibraryItem.mostParent == null) ? string.Empty : nextLibraryItem.mostParent.description;
    }

    private void FillAvailableBuildings(LibraryItem nextLibraryItem)
    {
        _cacheOfAvailableItems2.ReturnToCacheAll();

        // Only castle upgrades list newly available buildings; for anything else the title and the
        // list are hidden.
        if (!nextLibraryItem.building.isCastle)
        {
            _availableBuildingsTitle.gameObject.SetActive(false);
            _availableBuildingsContainer.gameObject.SetActive(false);
            return;
        }

        _availableBuildingsTitle.gameObject.SetActive(true);
        _availableBuildingsContainer.gameObject.SetActive(true);
        Dictionary<string, LibraryItem> availableBuildings = new Dictionary<string, LibraryItem>();

        LibraryContainer libraryContainer = LibraryContainer.instance;
        // Scans every library item for building-like types that unlock at exactly the castle's
        // next level.
        for (int i = 0, count = libraryContainer.NumOfItems; i < count; i++)
        {
            LibraryItem libraryItem = libraryContainer.GetItemByIndex(i);

            if (libraryItem.type == LibraryItem.Type.Building
                || libraryItem.type == LibraryItem.Type.Fence
                || libraryItem.type == LibraryItem.Type.Production
                || libraryItem.type == LibraryItem.Type.Storage
                || libraryItem.type == LibraryItem.Type.Tower)
            {

                if (libraryItem.building.castleLevel == nextLibraryItem.level)
                {
                    // Items are grouped by their root's id, or by their own id when they have no
                    // root, and only the highest level in each group is kept.
                    string parentId = (libraryItem.mostParent == null) ? libraryItem.id : libraryItem.mostParent.id;

                    if (!availableBuildings.ContainsKey(parentId))
                    {
                        availableBuildings.Add(parentId, libraryItem);
                    }
                    else if (libraryItem.level > availableBuildings[parentId].level)
                    {
                        availableBuildings[parentId] = libraryItem;
                    }
                }
            }
        }

        foreach (KeyValuePair<string, LibraryItem> kv in availableBuildings)
        {
            LibraryItem libraryItem = kv.Value;
            int limitDelta = 0;
            // The shown value is the change in build limit between the previous and the next
            // castle level; e.g. a limit of 3 at level 4 and 2 at level 3 gives "+1".
            int limit = libraryItem.building.GetLimitByCastleLevel(nextLibraryItem.level);

            if (limit > -1)
            {
                // At castle level 0 or below, the previous limit is taken as 0.
                int oldLimit = (nextLibraryItem.level <= 0) ? 0
                    : libraryItem.building.GetLimitByCastleLevel(nextLibraryItem.level - 1);
                limitDelta = limit - oldLimit;
                // No change, or a limit of -1 at the new level, becomes -1, and the entry then
                // shows without a "+N" label.
                if (limitDelta == 0) limitDelta = -1;
            }
            else
            {
                limitDelta = -1;
            }

            if (limitDelta != 0)
            {
                AddAvailableBuilding(libraryItem, limitDelta);
            }
        }
    }

    private void FillResourcesBlock(LibraryItem nextLibraryItem)
    {
        // Only a construction-time entry is added, and only when the next level takes more than
        // zero seconds.
        _cacheOfResources.ReturnToCacheAll();

        if (nextLibraryItem != null)
        {
            Price[] constructionPrices = nextLibraryItem.building.constructionPrices;
            int constructionTime = nextLibraryItem.building.constructionTime;
            Discount worker2Discount = null;

            if (DiscountsController.Instance.HasActiveDiscounts && nextLibraryItem.building.isWorkerHouse)
            {
                if (nextLibraryItem.level == 2)
                    worker2Discount = DiscountsController.Instance.GetActiveDiscountByClass("worker2");
                else if (nextLibraryItem.level >= 3)
                    worker2Discount = DiscountsController.Instance.GetActiveDiscountByClass("worker3");
            }

            if (constructionTime > 0)
            {
                TextAndIcon resource = _cacheOfResources.GetFromCache();
                Sprite sprite = SerializedSpritesList.Instance.TimeIcon;
                // The seconds are formatted by TimeUtil and paired with the shared time icon.
                string text = TimeUtil.SecondsLeftToHuman4(constructionTime);
                resource.SetSpriteAndText(sprite, text);
                resource.transform.SetParent(_resourcesContainer, false);
            }
        }
    }

    private void AddProgressRow(string title, long currentValue, long nextValue, long maxValue, int siblingIndex)
    {
        UpgradeBuildingPanelProcessItem processRow = _cacheOfGauges.GetFromCache();
        // worldPositionStays false keeps the prefab's local layout when the pooled row moves from
        // the cache holder into the visible container.
        processRow.transform.SetParent(_gaugesContainer, false);
        // Placing each row by index keeps gauge and info rows in the order the Fill method added
        // them, even though they come from two caches.
        processRow.transform.SetSiblingIndex(siblingIndex);

        processRow.OnShow(title, currentValue, nextValue, maxValue);
    }

    private void AddInfoRow(string title, string value, int siblingIndex)
    {
        UpgradeBuildingPanelRowItem infoRow = _cacheOfInfoRows.GetFromCache();
        infoRow.transform.SetParent(_gaugesContainer, false);
        infoRow.transform.SetSiblingIndex(siblingIndex);

        infoRow.OnShow(title, value);
    }

    private void AddAvailableBuilding(LibraryItem libraryItem, int limitDelta)
    {
        UpgradeBuildingPanelAvailableItem item = _cacheOfAvailableItems2.GetFromCache();
        // Entries get no sibling index, so they follow the enumeration order of the grouped
        // dictionary.
        item.transform.SetParent(_availableBuildingsContainer, false);
        item.Refresh(libraryItem, limitDelta);
    }

    public void HandlerOnClickButtonUpgrade()
    {
        if (_building != null)
        {
            AudioManager.Instance.PlayClick();
            // The panel does not upgrade anything itself; listeners of ClickUpgradeBuildingPanelOk
            // receive the building.
            GUIEventAggregator.ClickUpgradeBuildingPanelOk.Push(new GameEventArgs<BaseBuilding>(_building));
        }
    }
}
