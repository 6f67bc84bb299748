/*
 * Counts completed unit training that matches the required unit from value: same mostParent and a
 * level at or above the required one. The upgrade requirement reuses this matching.
 */
using Library;

public class MissionRequirementHireUnitById : MissionRequirement
{
    public const string TYPE_STR = "hireUnitById";

    #region fields

    public LibraryItem unit { get; private set; }

    #endregion

    #region public methods
    /// <summary>
    /// Builds a requirement straight from a unit id, with explicit count and total, under TYPE_STR.
    /// </summary>
    public MissionRequirementHireUnitById(string unitId, long count, long total)
        : base(TYPE_STR, unitId, count, total)
    {
        this.unit = string.IsNullOrEmpty(value) ? null :
            LibraryContainer.instance.GetItemById(value);
    }

    public MissionRequirementHireUnitById(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        this.unit = string.IsNullOrEmpty(value) ? null :
            LibraryContainer.instance.GetItemById(value);
    }

    /// <summary>
    /// Adds one on a match. If unit is null because value was empty or unknown, nothing ever
    /// counts.
    /// </summary>
    public bool OnTrainingComplete(string unitId)
    {
        LibraryItem unitLibraryItem = Library.LibraryContainer.instance.GetItemById(unitId);

        if (unit != null && unitLibraryItem != null
            && unit.level <= unitLibraryItem.level
            && unit.mostParent == unitLibraryItem.mostParent)
        {
            count++;
            return true;
        }
        return false;
    }
    #endregion
}
