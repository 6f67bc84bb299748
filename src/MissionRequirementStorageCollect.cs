/*
 * Adds collected amounts for the product whose id equals value; other products return false. There
 * is no cap on the total.
 */
using Library;

public class MissionRequirementStorageCollect : MissionRequirement
{
    public const string TYPE_STR = "storageCollect";

    #region public methods
    public MissionRequirementStorageCollect(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    public bool onStorageCollect(string productId, long cnt)
    {
        if (productId == this.value)
        {
            count += cnt;
            return true;
        }
        return false;
    }
    #endregion
}
