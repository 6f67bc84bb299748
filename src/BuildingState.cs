/// <summary>
/// The int values travel to and from the server (object strings, build, upgrade, build_finish).
/// </summary>
public enum BuildingState
{
    None = 0,
    Building = 1,
    Idle = 2,
    Upgrading = 3,
    Destroyed = 4,
    BuildingSpeedup = 5,
    UpgradingSpeedup = 6
}
