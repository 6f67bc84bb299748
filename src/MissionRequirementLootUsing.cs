/*
 * Adds loot amounts taken by a matching unit for one resource. value is "resourceId|unitId": the
 * resource must match exactly, and the unit must have the same mostParent and a level at or above
 * the required one.
 */
using Library;

public class MissionRequirementLootUsing : MissionRequirement
{
    public const string TYPE_STR = "lootUsing";

    #region fields

    public string expectedResourceId { get; private set; }
    public LibraryItem expectedUnit { get; private set; }

    #endregion

    #region public methods
    public MissionRequirementLootUsing(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        // value without '|' makes values[1] throw.
        string[] values = value.Split('|');
		expectedResourceId = values[0];
		expectedUnit = LibraryContainer.instance.GetItemById(values[1]);
    }

    /// <summary>
    /// Here value is the looted amount and shadows the requirement's value property. It is added
    /// without a cap.
    /// </summary>
    public bool OnUnitLoot(string unitLibraryItemId, string resourceId, long value)
    {
        if (expectedResourceId == resourceId)
        {
            LibraryItem unitLibraryItem = LibraryContainer.instance.GetItemById(unitLibraryItemId);
            if (unitLibraryItem != null && expectedUnit != null
                && expectedUnit.level <= unitLibraryItem.level && expectedUnit.mostParent == unitLibraryItem.mostParent)
            {
                count += value;
                return true;
            }
        }
        return false;
    }
    #endregion
}
