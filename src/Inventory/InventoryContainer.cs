using System.Collections.Generic;

namespace Inventory
{
    /// <summary>
    /// The player's resources by id: real (rubies), coins, food, opals, morale, mana, level and xp.
    /// The game makes a new one on every load, which replaces the last one as current.
    /// </summary>
    public class InventoryContainer
    {
        private static readonly string[] ItemIds = { "real", "coins", "food", "opals", "morale", "mana", "level", "xp" };

        private readonly Dictionary<string, InventoryItem> _items;

        /// <summary>
        /// The latest inventory, for Player to read and mirror into without reaching for Game.
        /// </summary>
        internal static InventoryContainer current { get; private set; }

        public InventoryContainer()
        {
            current = this;
            _items = new Dictionary<string, InventoryItem>();
            foreach (var itemId in ItemIds)
            {
                _items.Add(itemId, new InventoryItem(itemId));
            }
        }

        /// <summary>
        /// Null for an id that is not a resource.
        /// </summary>
        public InventoryItem GetItemById(string id)
        {
            InventoryItem item;
            if (id != null && _items.TryGetValue(id, out item))
            {
                return item;
            }
            return null;
        }
    }
}
