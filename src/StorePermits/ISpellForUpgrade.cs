namespace StorePermits
{
    /// <summary>
    /// A spell offer of PermitsChecker; nothing reads it through this interface yet.
    /// </summary>
    public interface ISpellForUpgrade
    {
    }
}
