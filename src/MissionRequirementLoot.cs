/// <summary>
/// Adds looted amounts of the resource whose id equals value, capped at int.MaxValue. Example: a
/// count of int.MaxValue - 10 plus 50 becomes int.MaxValue instead of going past it.
/// </summary>
public class MissionRequirementLoot : MissionRequirement
{
    public const string TYPE_STR = "loot";

    #region public methods
    public MissionRequirementLoot(MissionRequirement.Attrs attrs)
        : base(attrs)
    {

    }

    public bool OnLoot(string resourceId, long count)
    {
        if (resourceId == this.value)
        {
            if (this.count > int.MaxValue - count)
            {
                this.count = int.MaxValue;
            }
            else
            {
                this.count += count;
            }
            return true;
        }
        return false;
    }
    #endregion
}
