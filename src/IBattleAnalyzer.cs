/// <summary>
/// Results of a finished PvP battle, read by the missions.
/// </summary>
public interface IBattleAnalyzer
{
    bool battleWin { get; }
    bool isRevenge { get; }
    bool isItStyleFiveBattle { get; }
    bool isCastleLevelsGreaterOrEqual { get; }
    int stars { get; }
    LibraryItem[] castedSpells { get; }
    LibraryItem[] dispatchedUnitTypes { get; }
    LibraryItem[] destroyedBuildings { get; }
    DestroyedBuildingInfo[] destroyedBuildingsByUnit { get; }
    Price[] loot { get; }
    UnitLootInfo[] lootByUnits { get; }
}
