/*
 * Sorts every library entry once into buildings, units and spells that can be bought, hired or
 * upgraded, then on each query works out a permit: either the action is allowed, or the reason it
 * is refused. Each category keeps two parallel arrays: an id array searched with Array.IndexOf and
 * a wrapper array at the same index. Initialize must run before any getter, because the getters
 * read those arrays and the inventory, sim-container and army references stored there. Building
 * and unit getters rewrite the Permit of the stored wrapper and return that same object. A result
 * held by a caller therefore changes whenever a later call recomputes it.
 */
using System;
using System.Collections.Generic;
using Inventory;
using Library;

namespace StorePermits
{
    public class PermitsChecker
    {
        private static PermitsChecker _instance;

        // Buildings
        private String[] _itemForBuyIds;
        /// <summary>
        /// Index i here belongs to the id at index i of _itemForBuyIds; both lists are filled in
        /// the same branch, so they stay aligned.
        /// </summary>
        private ItemForBuy[] _itemsForBuy;
        private String[] _itemForUpgradeIds;
        private ItemForUpgrade[] _itemsForUpgrade;

        // Units
        private String[] _unitForHireIds;
        private UnitForHire[] _unitsForHire;
        private String[] _unitForUpgradeIds;
        private UnitForUpgrade[] _unitsForUpgrade;

        // Magic
        private String[] _spellForBuyIds;
        private SpellForBuy[] _spellsForBuy;
        private String[] _spellForUpgradeIds;
        private SpellForUpgrade[] _spellsForUpgrade;

        private InventoryContainer _inventory;
        private ISimContainerInfo _simContainerInfo;
        private IArmyManager _army;

        /// <summary>
        /// Private, so instances are created only through Instance.
        /// </summary>
        private PermitsChecker()
        {
        }

        /// <summary>
        /// Stores the three state sources that the permit checks read, then rebuilds every category
        /// from the library. Calling it again creates new wrappers, and wrappers returned before
        /// that are no longer updated.
        /// </summary>
        public void Initialize(InventoryContainer inventory, ISimContainerInfo simContainerInfo, IArmyManager army)
        {
            _inventory = inventory;
            _simContainerInfo = simContainerInfo;
            _army = army;
            List<String> itemForBuyIds = new List<String>();
            List<ItemForBuy> itemsForBuy = new List<ItemForBuy>();
            List<String> itemForUpgradeIds = new List<String>();
            List<ItemForUpgrade> itemsForUpgrade = new List<ItemForUpgrade>();

            List<String> unitForHireIds = new List<String>();
            List<UnitForHire> unitsForHire = new List<UnitForHire>();
            List<String> unitForUpgradeIds = new List<String>();
            List<UnitForUpgrade> unitsForUpgrade = new List<UnitForUpgrade>();

            List<String> spellForBuyIds = new List<String>();
            List<SpellForBuy> spellsForBuy = new List<SpellForBuy>();
            List<String> spellForUpgradeIds = new List<String>();
            List<SpellForUpgrade> spellsForUpgrade = new List<SpellForUpgrade>();

            LibraryContainer libraryContainer = LibraryContainer.instance;

            // Each entry lands in at most one category because the branches are if/else if. A
            // building-type entry that also carries unit data is treated only as a building.
            int num = libraryContainer.NumOfItems;
            for (int i = 0; i < num; i++)
            {
                LibraryItem libraryItem = libraryContainer.GetItemByIndex(i);

                if (libraryItem.type == LibraryItem.Type.Storage
                    || libraryItem.type == LibraryItem.Type.Building
                    || libraryItem.type == LibraryItem.Type.Production
                    || libraryItem.type == LibraryItem.Type.Tower
                    || libraryItem.type == LibraryItem.Type.Fence)
                {
                    // Only an entry that has a next level (child) is upgradeable. The wrapper
                    // holds the current level, and the check reads the child's requirements.
                    if (libraryItem.child != null)
                    {
                        itemForUpgradeIds.Add(libraryItem.id);
                        itemsForUpgrade.Add(new ItemForUpgrade(libraryItem));

                    }
                    // Only the first level of a chain, where mostParent is the entry itself, is
                    // offered for purchase; higher levels are reached by upgrading. An entry with
                    // a null mostParent is not buyable.
                    if (libraryItem.mostParent != null && libraryItem.mostParent.id == libraryItem.id)
                    {
                        itemForBuyIds.Add(libraryItem.id);
                        itemsForBuy.Add(new ItemForBuy(libraryItem));
                    }

                }
                else if (libraryItem.unit != null && libraryItem.unit.trainingPrices.Length > 0)
                {
                    // A unit qualifies only if it has at least one training price. Every such unit
                    // is hireable at any level, and it is upgradeable as well when it has a child.
                    unitForHireIds.Add(libraryItem.id);
                    unitsForHire.Add(new UnitForHire(libraryItem));

                    if (libraryItem.child != null)
                    {
                        unitForUpgradeIds.Add(libraryItem.id);
                        unitsForUpgrade.Add(new UnitForUpgrade(libraryItem));
                    }
                }
                else if (libraryItem.magic != null)
                {
                    // Any entry with magic data that is neither a building type nor a hireable
                    // unit becomes a purchasable spell.
                    spellForBuyIds.Add(libraryItem.id);
                    spellsForBuy.Add(new SpellForBuy(libraryItem));

                    if (libraryItem.child != null)
                    {
                        spellForUpgradeIds.Add(libraryItem.id);
                        spellsForUpgrade.Add(new SpellForUpgrade(libraryItem));
                    }
                }
            }

            // The ToArray calls keep list order, so id and wrapper arrays remain index-aligned.
            _itemForBuyIds = itemForBuyIds.ToArray();
            _itemsForBuy = itemsForBuy.ToArray();
            _itemForUpgradeIds = itemForUpgradeIds.ToArray();
            _itemsForUpgrade = itemsForUpgrade.ToArray();

            _unitForHireIds = unitForHireIds.ToArray();
            _unitsForHire = unitsForHire.ToArray();
            _unitForUpgradeIds = unitForUpgradeIds.ToArray();
            _unitsForUpgrade = unitsForUpgrade.ToArray();

            _spellForBuyIds = spellForBuyIds.ToArray();
            _spellsForBuy = spellsForBuy.ToArray();
            _spellForUpgradeIds = spellForUpgradeIds.ToArray();
            _spellsForUpgrade = spellsForUpgrade.ToArray();
        }

        /// <summary>
        /// Linear lookup by id. It returns null when the id is not a first-level building;
        /// otherwise it refreshes the permit from current inventory and castle level.
        /// </summary>
        public IItemForBuy GetItemForBuy(string libItemId)
        {
            int index = Array.IndexOf(_itemForBuyIds, libItemId);
            if (index < 0)
            {
                return null;
            }

            _itemsForBuy[index].Permit = CheckItemForBuyPermit(_itemsForBuy[index].LibraryItem);
            return _itemsForBuy[index];
        }

        /// <summary>
        /// The array is new, but its elements are the stored wrappers, each with a freshly computed
        /// permit. If no buildings are buyable, it is empty.
        /// </summary>
        public IItemForBuy[] GetItemsForBuy()
        {
            IItemForBuy[] itemForBuy = new IItemForBuy[_itemsForBuy.Length];
            for (int i = 0; i < _itemsForBuy.Length; i++)
            {
                _itemsForBuy[i].Permit = CheckItemForBuyPermit(_itemsForBuy[i].LibraryItem);
                itemForBuy[i] = _itemsForBuy[i];
            }

            return itemForBuy;
        }

        /// <summary>
        /// Returns null when the id has no next level, since only such entries were registered.
        /// </summary>
        public IItemForUpgrade GetItemForUpgrade(string libItemId)
        {
            int index = Array.IndexOf(_itemForUpgradeIds, libItemId);
            if (index < 0)
            {
                return null;
            }

            _itemsForUpgrade[index].Permit = CheckItemForUpgradePermit(_itemsForUpgrade[index].LibraryItem);
            return _itemsForUpgrade[index];
        }

        public IItemForUpgrade[] GetItemsForUpgrade()
        {
            IItemForUpgrade[] itemForUpgrade = new IItemForUpgrade[_itemsForUpgrade.Length];
            for (int i = 0; i < _itemsForUpgrade.Length; i++)
            {
                _itemsForUpgrade[i].Permit = CheckItemForUpgradePermit(_itemsForUpgrade[i].LibraryItem);
                itemForUpgrade[i] = _itemsForUpgrade[i];
            }

            return itemForUpgrade;
        }

        /// <summary>
        /// Uses the barracks level of the active sim container. GetUnitForHire accepts a different
        /// level for other contexts.
        /// </summary>
        public IUnitForHire GetUnitForHireActiveSimContainer(String libraryItemId)
        {
            return GetUnitForHire(libraryItemId, _simContainerInfo.barracksLevel);
        }

        public IUnitForHire GetUnitForHire(String libraryItemId, int barrackLevel)
        {
            int index = Array.IndexOf(_unitForHireIds, libraryItemId);
            if (index < 0)
            {
                return null;
            }

            // The barracks level passed in is used only for the level requirement. Resources and
            // free space still come from the stored inventory and army.
            _unitsForHire[index].Permit = CheckUnitForHirePermit(_unitsForHire[index].LibraryItem, barrackLevel);
            return _unitsForHire[index];
        }

        /// <summary>
        /// The same barrackLevel is applied to every hireable unit.
        /// </summary>
        public IUnitForHire[] GetUnitsForHire(int barrackLevel)
        {
            IUnitForHire[] unitForHire = new IUnitForHire[_unitsForHire.Length];
            for (int i = 0; i < _unitsForHire.Length; i++)
            {
                _unitsForHire[i].Permit = CheckUnitForHirePermit(_unitsForHire[i].LibraryItem, barrackLevel);
                unitForHire[i] = _unitsForHire[i];
            }

            return unitForHire;
        }

        /// <summary>
        /// Returns null for units without a next level. The permit is judged against the child's
        /// barracks, forge and price requirements.
        /// </summary>
        public IUnitForUpgrade GetUnitForUpgrade(string libraryItemId)
        {
            int index = Array.IndexOf(_unitForUpgradeIds, libraryItemId);
            if (index < 0)
            {
                return null;
            }

            _unitsForUpgrade[index].Permit = CheckUnitForUpgradePermit(_unitsForUpgrade[index].LibraryItem);
            return _unitsForUpgrade[index];
        }

        public IUnitForUpgrade[] GetUnitsForUpgrade()
        {
            IUnitForUpgrade[] unitForUpgrade = new IUnitForUpgrade[_unitsForUpgrade.Length];
            for (int i = 0; i < _unitsForUpgrade.Length; i++)
            {
                _unitsForUpgrade[i].Permit = CheckUnitForUpgradePermit(_unitsForUpgrade[i].LibraryItem);
                unitForUpgrade[i] = _unitsForUpgrade[i];
            }

            return unitForUpgrade;
        }

        public ISimContainerInfo SimContainerInfo
        {
            get { return _simContainerInfo; }
        }

        /// <summary>
        /// Creates the instance on first access. Initialize must still be called before the getters
        /// are usable.
        /// </summary>
        public static PermitsChecker Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PermitsChecker();
                }

                return _instance;
            }
        }


        /// <summary>
        /// Wrappers start as Error, so an entry whose permit was never computed reports Error
        /// rather than Allow.
        /// </summary>
        private class ItemForBuy : IItemForBuy
        {
            public ItemForBuy(LibraryItem libraryItem)
            {
                LibraryItem = libraryItem;
                Permit = Permits.ItemBuy.Error;
            }

            public LibraryItem LibraryItem { get; private set; }
            /// <summary>
            /// The public setter is how the checker writes its result into the shared wrapper.
            /// </summary>
            public Permits.ItemBuy Permit { get; set; }
        }

        private class ItemForUpgrade : IItemForUpgrade
        {
            public ItemForUpgrade(LibraryItem libraryItem)
            {
                LibraryItem = libraryItem;
                Permit = Permits.ItemUpgrade.Error;
            }

            public LibraryItem LibraryItem { get; private set; }
            public Permits.ItemUpgrade Permit { get; set; }
        }

        private class UnitForHire : IUnitForHire
        {
            public UnitForHire(LibraryItem libraryItem)
            {
                LibraryItem = libraryItem;
                Permit = Permits.UnitHire.Error;
            }

            public LibraryItem LibraryItem { get; private set; }
            public Permits.UnitHire Permit { get; set; }
        }

        private class UnitForUpgrade : IUnitForUpgrade
        {
            public UnitForUpgrade(LibraryItem libraryItem)
            {
                LibraryItem = libraryItem;
                Permit = Permits.UnitUpgrade.Error;
            }

            public LibraryItem LibraryItem { get; private set; }
            public Permits.UnitUpgrade Permit { get; set; }
        }

        private class SpellForBuy : ISpellForBuy
        {
            public SpellForBuy(LibraryItem libraryItem)
            {
                LibraryItem = libraryItem;
                Permit = Permits.SpellBuy.Error;
            }

            public LibraryItem LibraryItem { get; private set; }
            public Permits.SpellBuy Permit { get; set; }
        }

        private class SpellForUpgrade : ISpellForUpgrade
        {
            public SpellForUpgrade(LibraryItem libraryItem)
            {
                LibraryItem = libraryItem;
                Permit = Permits.SpellUpgrade.Error;
            }

            public LibraryItem LibraryItem { get; private set; }
            public Permits.SpellUpgrade Permit { get; set; }
        }

        #region CheckPermission

        /// <summary>
        /// Resources are checked before the limit. A building that is both unaffordable and at its
        /// limit reports NotEnoughResource. Example: a cost of 100 of a product with 80 in
        /// inventory returns NotEnoughResource. Price entries of zero or less are skipped and need
        /// no inventory lookup.
        /// </summary>
        private Permits.ItemBuy CheckItemForBuyPermit(LibraryItem item)
        {
            Price[] prices = item.building.constructionPrices;
            for (int i = 0; i < prices.Length; i++)
            {
                if (prices[i].value > 0 && _inventory.GetItemById(prices[i].productId).value < prices[i].value)
                {
                    return Permits.ItemBuy.NotEnoughResource;
                }
            }

            if (IsBuildingLimitReached(item, _simContainerInfo.castleLevel))
            {
                return Permits.ItemBuy.ReachedLimit;
            }

            return Permits.ItemBuy.Allow;
        }

        /// <summary>
        /// Checks run in this order: max level, castle level, then resources for the child level.
        /// Example: the child needs castle 3 while the current castle is 2, so the result is
        /// NeedToUpgradeCastle even when resources suffice.
        /// </summary>
        private Permits.ItemUpgrade CheckItemForUpgradePermit(LibraryItem item)
        {
            // Entries registered by Initialize always had a child when they were added, so this
            // guard covers a chain whose child is absent at check time.
            if (item.child == null)
            {
                return Permits.ItemUpgrade.ReachedMaxLevel;
            }

            if (item.child.building.castleLevel > _simContainerInfo.castleLevel)
            {
                return Permits.ItemUpgrade.NeedToUpgradeCastle;
            }

            Price[] prices = item.child.building.constructionPrices;
            for (int i = 0; i < prices.Length; i++)
            {
                if (prices[i].value > 0 && _inventory.GetItemById(prices[i].productId).value < prices[i].value)
                {
                    return Permits.ItemUpgrade.NotEnoughResource;
                }
            }

            return Permits.ItemUpgrade.Allow;
        }

        /// <summary>
        /// Checks run in this order: max level, the child's barracks requirement, the child's forge
        /// level against the army's blacksmith level, then one price.
        /// </summary>
        private Permits.UnitUpgrade CheckUnitForUpgradePermit(LibraryItem libraryItem)
        {
            if (libraryItem.child == null)
            {
                return Permits.UnitUpgrade.ReachedMaxLevel;
            }

            if (libraryItem.child.unit.barrackLevel > _simContainerInfo.barracksLevel)
            {
                return Permits.UnitUpgrade.WrongBarracksLevel;
            }

            if (libraryItem.child.unit.forgeLevel > _army.blacksmithLevel)
            {
                return Permits.UnitUpgrade.WrongBlacksmithLevel;
            }

            // Only the first upgrade price is checked, so upgradePrices must have at least one
            // element or indexing throws. A null first price passes.
            Price price = libraryItem.child.unit.upgradePrices[0];
            if (price != null && price.value > 0 && _inventory.GetItemById(price.productId).value < price.value)
            {
                return Permits.UnitUpgrade.NotEnoughResource1;
            }

            return Permits.UnitUpgrade.Allow;
        }

        /// <summary>
        /// Checks run in this order: barracks level, every training price, then army free space
        /// against the unit's weight. Example: freeSpace 5 and weight 6 return NotEnoughFreeSpace
        /// once level and resources pass.
        /// </summary>
        private Permits.UnitHire CheckUnitForHirePermit(LibraryItem libraryItem, int barrackLevel)
        {
            if (libraryItem.unit.barrackLevel > barrackLevel)
            {
                return Permits.UnitHire.WrongBarrackLevel;
            }

            Price[] prices = libraryItem.unit.trainingPrices;
            for (int i = 0; i < prices.Length; i++)
            {
                if (prices[i].value > 0 && _inventory.GetItemById(prices[i].productId).value < prices[i].value)
                {
                    return Permits.UnitHire.NotEnoughResource;
                }
            }

            if (_army.freeSpace < libraryItem.unit.weight)
            {
                return Permits.UnitHire.NotEnoughFreeSpace;
            }

            return Permits.UnitHire.Allow;
        }

        /// <summary>
        /// Any negative limit for the castle level means unlimited. Placed objects are counted
        /// across every level of the chain, so upgraded copies still count toward the limit of the
        /// buyable first level.
        /// </summary>
        private bool IsBuildingLimitReached(LibraryItem libraryItem, int castleLevel)
        {
            int limit = libraryItem.building.GetLimitByCastleLevel(castleLevel);
            if (limit <= -1)
            {
                return false;
            }

            int numBuilding = 0;
            // Starts at the chain root, or at the entry itself when mostParent is null, and
            // follows child links to the end.
            for (LibraryItem currLevel = libraryItem.mostParent ?? libraryItem; currLevel != null; currLevel = currLevel.child)
            {
                numBuilding += LibraryContainer.instance.GetNumOfLinkedObjects(currLevel.id);
            }

            // Example: with a limit of 2 and one level-1 plus one level-2 building placed, 2 >= 2
            // means the limit is reached. A limit of 0 is always reached.
            return numBuilding >= limit;
        }

        #endregion
    }
}
