namespace StorePermits
{
    /// <summary>
    /// A store offer and the permit last worked out for it by PermitsChecker.
    /// </summary>
    public interface IItemForBuy
    {
        LibraryItem LibraryItem { get; }
        Permits.ItemBuy Permit { get; }
    }
}
