namespace Interfaces
{
    /// <summary>
    /// Grants shields bought with real money; a shield resource id is "shield_&lt;id&gt;", e.g. "shield_3".
    /// </summary>
    public interface IShieldController
    {
        bool IsValidShieldId(string resourceId);

        void AddShield(string resourceId);
    }
}
