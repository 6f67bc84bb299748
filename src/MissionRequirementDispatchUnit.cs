/*
 * Counts dispatches of units that match the required unit from value: same mostParent and a level
 * at or above the required one.
 */
using Library;

public class MissionRequirementDispatchUnit : MissionRequirement
{
    public const string TYPE_STR = "dispatchUnit";

    #region fields

    public LibraryItem unit { get; private set; }

    #endregion

    #region public methods
    public MissionRequirementDispatchUnit(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        unit = string.IsNullOrEmpty(value) ? null : LibraryContainer.instance.GetItemById(value);
    }

    /// <summary>
    /// An empty value leaves unit null, so nothing ever counts. Example: a required level 2 is met
    /// by level 2 or level 4 of the same family.
    /// </summary>
    public bool OnDispatchUnit(string unitId)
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
