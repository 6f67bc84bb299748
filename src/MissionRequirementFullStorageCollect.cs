/*
 * Adds one for each full-storage collection whose product id equals value exactly; other products
 * return false and leave count unchanged.
 */
using Library;

public class MissionRequirementFullStorageCollect : MissionRequirement
{
    public const string TYPE_STR = "fullStorageCollect";

    #region public methods
    public MissionRequirementFullStorageCollect(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    public bool OnFullStorageCollect(string productId)
    {
        if (productId == this.value)
        {
            count++;
            return true;
        }
        return false;
    }
    #endregion
}
