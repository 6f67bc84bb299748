/*
 * Counts buildings destroyed by a unit under two type strings. With "destroyAnyUsing", value is a
 * unit id and any destruction by a matching unit counts. With "destroyBuildingUsing", value is
 * "buildingId|unitId" and both the building and the unit must match. An item matches when it has
 * the same mostParent and a level at or above the required one.
 */
using Library;

public class MissionRequirementDestroyUsing : MissionRequirement
{
    public const string TYPE_STR = "destroyAnyUsing";
    public const string TYPE_STR_2 = "destroyBuildingUsing";

    #region fields

    public LibraryItem buildingLibraryItem { get; private set; }
    public LibraryItem unitLibraryItem { get; private set; }

    #endregion

    #region public methods
    public MissionRequirementDestroyUsing(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        // For TYPE_STR_2, value must have two parts separated by '|', otherwise values[1] throws.
        // Any other type reads all of value as a unit id.
        if (type.Equals(TYPE_STR_2))
        {
            string[] values = value.Split('|');
            buildingLibraryItem = LibraryContainer.instance.GetItemById(values[0]);
            unitLibraryItem = LibraryContainer.instance.GetItemById(values[1]);
        }
        else
        {
            unitLibraryItem = LibraryContainer.instance.GetItemById(value);
        }
    }

    /// <summary>
    /// The parameters and locals shadow the properties: this. refers to the required items, and the
    /// locals to the destroyed building and the acting unit. A null id leaves its local null, which
    /// fails the match. A type other than the two constants never counts.
    /// </summary>
    public bool OnBuildingDestroyedBy(string buildingLibraryItemId, string unitLibraryItemId)
    {
        LibraryItem buildingLibraryItem = null;
        LibraryItem unitLibraryItem = null;

        if (unitLibraryItemId != null)
        {
            unitLibraryItem = LibraryContainer.instance.GetItemById(unitLibraryItemId);
        }
        if (buildingLibraryItemId != null)
        {
            buildingLibraryItem = LibraryContainer.instance.GetItemById(buildingLibraryItemId);
        }

        if (this.type.Equals(MissionRequirementDestroyUsing.TYPE_STR))
        {

            // destroyAnyUsing does not check the building at all.
            if (this.unitLibraryItem != null && unitLibraryItem != null && this.unitLibraryItem.level <= unitLibraryItem.level && this.unitLibraryItem.mostParent == unitLibraryItem.mostParent)
            {
                count++;
                return true;
            }
        }
        else if (this.type.Equals(MissionRequirementDestroyUsing.TYPE_STR_2))
        {
            // Example: a required unit at level 2 and building at level 4 are met by a unit at
            // level 3 and a building at level 4 of the same families.
            if (this.unitLibraryItem != null && this.buildingLibraryItem != null && unitLibraryItem != null && buildingLibraryItem != null &&
                this.unitLibraryItem.level <= unitLibraryItem.level && this.unitLibraryItem.mostParent == unitLibraryItem.mostParent &&
                this.buildingLibraryItem.level <= buildingLibraryItem.level && this.buildingLibraryItem.mostParent == buildingLibraryItem.mostParent)
            {
                count++;
                return true;
            }
        }

        return false;
    }
    #endregion
}
