namespace Inventory
{
    /// <summary>
    /// Grants resources bought with real money.
    /// </summary>
    public interface IInventoryController
    {
        bool IsValidInventoryItem(string resourceId);

        void AddResource(string resourceId, long amount);
    }
}
