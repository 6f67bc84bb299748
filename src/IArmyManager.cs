/*
 * Declares the army's read side in groups: looking up items and counting units and spells,
 * training queues found by oid or listed whole, a battle army handed out as the concrete
 * BattleArmyItemsHolder but taken back through IBattleArmyItemsHolder, level, capacity and weight
 * figures, and three one-at-a-time jobs for upgrades and research.
 */
using System.Collections.Generic;

/// <summary>
/// Read and query side of the army (ArmyManager) used by the panels, permits and battle mediators.
/// </summary>
public interface IArmyManager
{
    LibraryItem GetActualLibraryItem(LibraryItem libraryItem);
    int GetAmountOfUnit(LibraryItem libraryItem);
    int GetAmountOfSpell(LibraryItem libraryItem);
    List<LibraryItem> GetUnlockedUnits();

    IArmyProductionProcess GetHiringProcessByOid(int oid);
    IArmyProductionProcess[] GetHiringProcesses();

    BattleArmyItemsHolder GetBattleArmyItemsHolder();
    void ApplyBattleArmyItemsHolder(IBattleArmyItemsHolder battleArmyHolder);

    int blacksmithLevel { get; }
    int mageHouseLevel { get; }
    int capacity { get; }
    int weight { get; }
    int totalWeight { get; }
    int freeSpace { get; }
    int numSpells { get; }
    LibraryItem[] libraryItemsOfUnits { get; }

    IArmyProductionSingleProcess upgradingUnitProcess { get; }
    IArmyProductionSingleProcess upgradingSpellProcess { get; }
    IArmyProductionSingleProcess researchingSpellProcess { get; }
}
