/*
 * Wraps one InventoryContainer, and an id is valid exactly when its GetItemById finds an item, so
 * null and unknown ids fail.
 */
namespace Inventory
{
    /// <summary>
    /// Purchase grants over an inventory: only ids the inventory holds are accepted.
    /// </summary>
    public class InventoryController : IInventoryController
    {
        private readonly InventoryContainer _inventory;

        public InventoryController(InventoryContainer inventory)
        {
            _inventory = inventory;
        }

        public bool IsValidInventoryItem(string resourceId)
        {
            return _inventory.GetItemById(resourceId) != null;
        }

        public void AddResource(string resourceId, long amount)
        {
            InventoryItem item = _inventory.GetItemById(resourceId);
            // An unknown id throws instead of being skipped.
            if (item == null)
            {
                throw new System.Exception("Invalid resourceId " + resourceId);
            }
            // Goes through the value setter, so the change event fires, and the limit is not
            // applied: 900 plus 300 under limit 1000 gives 1200.
            item.value += amount;
        }
    }
}
