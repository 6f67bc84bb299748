/*
 * Keeps the catalogue twice, in a dictionary for lookup by id and a list for lookup by index in
 * insertion order, and sorts each base item into a unit or spell list as it is added. Init has to
 * run before a second load, because AddItem uses Dictionary.Add and throws on an id already
 * present. The linked object lists are kept per id apart from the catalogue, so objects can be
 * registered for ids that were never added.
 */
using System.Collections.Generic;

namespace Library
{
    /// <summary>
    /// Catalogue of every library item by id, kept in the order items were added, plus the field
    /// objects currently placed for each item id.
    /// </summary>
    public class LibraryContainer : Singleton<LibraryContainer>, ILibrary
    {
        private readonly Dictionary<string, LibraryItem> _itemsById = new Dictionary<string, LibraryItem>();
        private readonly List<LibraryItem> _items = new List<LibraryItem>();
        /// <summary>
        /// Filled only by AddItem; read by index through the NumOfMostParent members and copied by
        /// GetUnits.
        /// </summary>
        private readonly List<LibraryItem> _baseUnits = new List<LibraryItem>();
        private readonly List<LibraryItem> _baseSpells = new List<LibraryItem>();
        private readonly Dictionary<string, List<object>> _linkedObjects = new Dictionary<string, List<object>>();

        /// <summary>
        /// Empties the catalogue and the linked objects, ready for a fresh load.
        /// </summary>
        public void Init()
        {
            _itemsById.Clear();
            _items.Clear();
            _baseUnits.Clear();
            _baseSpells.Clear();
            _linkedObjects.Clear();
        }

        public void AddItem(LibraryItem item)
        {
            _itemsById.Add(item.id, item);
            _items.Add(item);
            // The split is decided once, from mostParent as it stands when the item is added; an
            // item with a mostParent goes to neither list.
            if (GetBaseItem(item) == item)
            {
                if (IsArmyUnit(item))
                {
                    _baseUnits.Add(item);
                }
                else if (IsSpell(item))
                {
                    _baseSpells.Add(item);
                }
            }
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public LibraryItem GetItemById(string id)
        {
            LibraryItem item;
            // TryGetValue throws on a null id, where InventoryContainer.GetItemById returns null.
            if (_itemsById.TryGetValue(id, out item))
            {
                return item;
            }
            return null;
        }

        public LibraryItem GetBaseItem(LibraryItem item)
        {
            return item.mostParent ?? item;
        }

        public bool IsArmyUnit(LibraryItem item)
        {
            // A null item, a type other than Unit, missing unit data or isArmyUnit false each give
            // false.
            return item != null && item.type == LibraryItem.Type.Unit && item.unit != null && item.unit.isArmyUnit;
        }

        public bool IsSpell(LibraryItem item)
        {
            return item != null && item.type == LibraryItem.Type.Magic && item.magic != null;
        }

        public List<LibraryItem> GetUnits()
        {
            // A new list on each call, so callers may change it without touching the catalogue.
            return new List<LibraryItem>(_baseUnits);
        }

        public int NumOfItems
        {
            get { return _items.Count; }
        }

        public LibraryItem GetItemByIndex(int index)
        {
            // Out-of-range indexes throw; valid ones run from 0 to NumOfItems - 1.
            return _items[index];
        }

        public int NumOfMostParentUnits
        {
            get { return _baseUnits.Count; }
        }

        public LibraryItem GetMostParentUnitItemByIndex(int index)
        {
            return _baseUnits[index];
        }

        public int NumOfMostParentSpells
        {
            get { return _baseSpells.Count; }
        }

        public LibraryItem GetMostParentSpellItemByIndex(int index)
        {
            return _baseSpells[index];
        }

        /// <summary>
        /// Records a placed object of the item.
        /// </summary>
        public void RegisterLinkedObject(string id, object linkedObject)
        {
            List<object> list;
            if (!_linkedObjects.TryGetValue(id, out list))
            {
                list = new List<object>();
                _linkedObjects.Add(id, list);
            }
            list.Add(linkedObject);
        }

        public void UnregisterLinkedObject(string id, object linkedObject)
        {
            List<object> list;
            if (_linkedObjects.TryGetValue(id, out list))
            {
                // Remove takes out one matching reference and ignores a missing one; an emptied
                // list stays, so the count drops to 0.
                list.Remove(linkedObject);
            }
        }

        public int GetNumOfLinkedObjects(string id)
        {
            List<object> list;
            // An id never registered counts 0.
            return _linkedObjects.TryGetValue(id, out list) ? list.Count : 0;
        }
    }
}
