namespace StorePermits
{
    /// <summary>
    /// A store offer and the permit last worked out for it by PermitsChecker.
    /// </summary>
    public interface IUnitForUpgrade
    {
        Permits.UnitUpgrade Permit { get; }
    }
}
