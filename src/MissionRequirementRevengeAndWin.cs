/// <summary>
/// Adds one per revenge battle win, with no filter, so it always returns true.
/// </summary>
public class MissionRequirementRevengeAndWin : MissionRequirement
{
    public const string TYPE_STR = "revengeAndWin";

    #region public methods
    public MissionRequirementRevengeAndWin(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    public bool OnRevengeBattleWin()
    {
        count++;
        return true;
    }
    #endregion
}
