namespace StorePermits
{
    /// <summary>
    /// A store offer and the permit last worked out for it by PermitsChecker.
    /// </summary>
    public interface IUnitForHire
    {
        Permits.UnitHire Permit { get; }
    }
}
