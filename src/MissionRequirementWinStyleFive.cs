/// <summary>
/// Adds one per win of this battle style, with no filter, so it always returns true.
/// </summary>
public class MissionRequirementWinStyleFive : MissionRequirement
{
    public const string TYPE_STR = "winStyleFive";

    #region public methods
    public MissionRequirementWinStyleFive(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    public bool onWinStyleFiveBattle()
    {
        count++;
        return true;
    }
    #endregion
}
