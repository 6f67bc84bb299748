/*
 * Records a battle as an ordered list of dispatch, spell and destruction entries, plus the
 * defender's buildings as field objects, for BattleAnalyzer to scan.
 */
using System.Collections.Generic;

public class BattleLog
{
    public bool IsRevenge;

    public Location AttackerLocation = new Location();
    public Location DefenderLocation = new Location();

    public List<BattleLogEntryData> entries              = new List<BattleLogEntryData>();  
    public List<BattleLogEntryData> fieldObjects         = new List<BattleLogEntryData>();  

    private List<int> destroyedOids = new List<int>();

    public BattleLog()
    {
    }

    public void AddBuilding(ObjectData buildingData)
    {
        fieldObjects.Add(new BattleLogEntryData(BattleLogEntryData.Type.Unknown, 0, buildingData.libraryItem, buildingData.oid, 0, 0));

        // Logging a castle sets the defender's castle level, and a later castle overwrites it.
        if (buildingData.libraryItem.building.isCastle)
            DefenderLocation.castleLevel = buildingData.libraryItem.level;
    }

    public void DispatchUnit(LibraryItem unitLibraryItem, int unitId)
    {
        entries.Add(new BattleLogEntryData(BattleLogEntryData.Type.Dispatch, 0, unitLibraryItem, unitId, 0, 0));
    }
    
    public void CastSpell(LibraryItem unitLibraryItem, int unitId)
    {
        entries.Add(new BattleLogEntryData(BattleLogEntryData.Type.CastSpell, 0, unitLibraryItem, unitId, 0, 0));
    }    

    /// <summary>
    /// Only the first destruction reported for a target oid is logged; later reports are ignored,
    /// so the first source keeps the credit.
    /// </summary>
    public void BuildingDestroyed(int source, int target, LibraryItem building)
    {
        if (!destroyedOids.Contains(target))
        {
            entries.Add(new BattleLogEntryData(BattleLogEntryData.Type.BuildingDestroyed, 0, building, source, target));
            destroyedOids.Add(target);
        }
    }
}
