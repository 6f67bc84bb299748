/*
 * Answers questions about a finished battle by combining the BattleLog's entries and field
 * objects, the BattleStatistics results and the unlocked units from IArmyManager. Properties built
 * from the log rescan it on every read and cache nothing, so they reflect entries added since the
 * last call. Dispatched units, cast spells and destroyed buildings all come from one filter over
 * entries by type. The remaining properties pass statistics through or compare the two castle
 * levels.
 */
using System.Linq;
using System.Collections.Generic;
using System;
public class BattleAnalyzer : IBattleAnalyzer
{
    private BattleLog _log;
    private BattleStatistics _statistics;
    private IArmyManager _armyManager;

    public BattleAnalyzer(BattleLog log, BattleStatistics statistics, IArmyManager armyManager)
    {
        _log = log;
        _statistics = statistics;
        _armyManager = armyManager;
    }

    public bool battleWin
    { get { return _statistics.battleWin; } }

    public bool isRevenge
    { get { return _log.IsRevenge; }}

    /// <summary>
    /// Pairs each destroyed building with the unit or spell that destroyed it by mapping
    /// field-object oids and dispatch/cast source ids to their library items. Entries are walked in
    /// order, so a destruction matches only if its source was dispatched or cast earlier;
    /// destructions that do not match are dropped.
    /// </summary>
    public DestroyedBuildingInfo[] destroyedBuildingsByUnit
    {
        get
        {
            List<DestroyedBuildingInfo> resultList = new List<DestroyedBuildingInfo>();

            Dictionary<int, LibraryItem> buildingsLibDict = new Dictionary<int, LibraryItem>();
            Dictionary<int, LibraryItem> unitsLibDict = new Dictionary<int, LibraryItem>();

            // Dictionary.Add throws ArgumentException on a repeated key, so field objects need
            // distinct oids.
            foreach (BattleLogEntryData fieldObject in _log.fieldObjects)
                buildingsLibDict.Add(fieldObject.source, fieldObject.libraryItem);

            foreach (BattleLogEntryData logEntry in _log.entries)
            {
                // The same holds here: dispatch and cast source ids must be distinct across the
                // whole log.
                if (logEntry.type == BattleLogEntryData.Type.Dispatch || logEntry.type == BattleLogEntryData.Type.CastSpell)
                    unitsLibDict.Add(logEntry.source, logEntry.libraryItem);
                if (logEntry.type == BattleLogEntryData.Type.BuildingDestroyed)
                {
                    LibraryItem building;
                    LibraryItem unit;
                    if (buildingsLibDict.TryGetValue(logEntry.target, out building) && unitsLibDict.TryGetValue(logEntry.source, out unit))
                        resultList.Add(new DestroyedBuildingInfo(building.id, unit.id));
                }
            }
            return resultList.ToArray();
        }
    }

    /// <summary>
    /// True only when every unlocked unit line has at least five dispatches, each dispatch counted
    /// under its mostParent. Example: unlocked [A, B] with tallies [5, 4] gives false, and [5, 7]
    /// gives true. With no unlocked units the loop is empty and the result is true; dispatches
    /// whose mostParent is not unlocked are ignored.
    /// </summary>
    public bool isItStyleFiveBattle
    {
        get
        {
            List<LibraryItem> unlockedUnits = _armyManager.GetUnlockedUnits();
            int[] dispatchedByStyleOrder = new int[unlockedUnits.Count];

            foreach (LibraryItem dispatchedUnit in dispatchedUnits)
            {
                int index = unlockedUnits.IndexOf(dispatchedUnit.mostParent);
                if (index >= 0)
                    dispatchedByStyleOrder[index]++;
            }
            for (int i = 0; i < dispatchedByStyleOrder.Length; i++)
            {
                int value = dispatchedByStyleOrder[i];
                if (value < 5)
                    return false;
            }
            return true;
        }
    }

    public bool isCastleLevelsGreaterOrEqual
    {
        // True when the defender's castle level is at least the attacker's; the defender's level
        // is set by BattleLog.AddBuilding when a castle is logged.
        get { return _log.AttackerLocation.castleLevel <= _log.DefenderLocation.castleLevel; }
    }

    public int stars
    { get { return _statistics.stars; } }

    public LibraryItem[] castedSpells { get { return getItemsByEntryType(BattleLogEntryData.Type.CastSpell); } }

    public LibraryItem[] dispatchedUnits { get { return getItemsByEntryType(BattleLogEntryData.Type.Dispatch); } }

    private LibraryItem[] getItemsByEntryType(BattleLogEntryData.Type type)
    {
        List<LibraryItem> libItems = new List<LibraryItem>();
        foreach (BattleLogEntryData logEntry in _log.entries)
        {
            if (logEntry.type == type)
                libItems.Add(logEntry.libraryItem);
        }
        return libItems.ToArray();
    }

    /// <summary>
    /// Keeps the first occurrence of each item in dispatch order, comparing with List.IndexOf and
    /// so with the item's equality.
    /// </summary>
    public LibraryItem[] dispatchedUnitTypes
    {
        get
        {
            List<LibraryItem> result = new List<LibraryItem>();
            foreach (LibraryItem item in dispatchedUnits)
            {
                if (result.IndexOf(item) < 0)
                    result.Add(item);
            }
            return result.ToArray();
        }
    }

    public LibraryItem[] destroyedBuildings { get { return getItemsByEntryType(BattleLogEntryData.Type.BuildingDestroyed); } }

    public Price[] loot
    {
        get
        {
            List<Price> resultList = new List<Price>() ;

            // Only positive amounts are listed, in coins, food, opals order, so a battle with no
            // loot yields an empty array.
            if (_statistics.attackerCoins > 0)
                resultList.Add(new Price("coins", _statistics.attackerCoins));
            if (_statistics.attackerFood > 0)
                resultList.Add(new Price("food", _statistics.attackerFood));
            if (_statistics.attackerOpals > 0)
                resultList.Add(new Price("opals", _statistics.attackerOpals));

            return resultList.ToArray();
        }
    }

    public UnitLootInfo[] lootByUnits
    { 
        get { return _statistics.LootByUnits; }
    }

}
