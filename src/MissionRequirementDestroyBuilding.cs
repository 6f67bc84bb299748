/*
 * Counts destroyed buildings that match the required one, which is looked up from value. A
 * destroyed building counts when it has the same mostParent and its level is at least the required
 * level.
 */
using Library;

public class MissionRequirementDestroyBuilding : MissionRequirement
{
    public const string TYPE_STR = "destroyBuilding";

    #region fields

    public LibraryItem building { get; private set; }

    #endregion

    #region public methods
    public MissionRequirementDestroyBuilding(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
        building = string.IsNullOrEmpty(value) ? null : LibraryContainer.instance.GetItemById(value);
    }

    /// <summary>
    /// Example: with level 3 required, destroying level 5 of the same family adds one, while level
    /// 2 does not. Unknown ids or an empty value never count.
    /// </summary>
    public bool OnDestroyBuilding(string destroyedBuildingId)
    {
        LibraryItem destroyedBuilding = LibraryContainer.instance.GetItemById(destroyedBuildingId);

        if (building != null && destroyedBuilding != null
            && building.level <= destroyedBuilding.level
            && building.mostParent == destroyedBuilding.mostParent)
        {
            count++;
            return true;
        }
        return false;
    }
    #endregion
}
