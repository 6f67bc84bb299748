namespace StorePermits
{
    /// <summary>
    /// A store offer and the permit last worked out for it by PermitsChecker.
    /// </summary>
    public interface IItemForUpgrade
    {
        LibraryItem LibraryItem { get; }
        Permits.ItemUpgrade Permit { get; }
    }
}
