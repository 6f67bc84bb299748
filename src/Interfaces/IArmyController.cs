namespace Interfaces
{
    /// <summary>
    /// The army as seen by Game and by billing: purchased units are validated and added through it.
    /// </summary>
    public interface IArmyController
    {
        void ReInitialize();
        bool IsValidArmyUnit(string unitId);
        void AddUnits(string unitId, int count);
    }
}
