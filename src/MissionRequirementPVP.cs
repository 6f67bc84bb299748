/// <summary>
/// Adds one per PVP battle: with "pvp" every finished battle counts, with any other type such as
/// "pvpWin" only wins count.
/// </summary>
public class MissionRequirementPVP : MissionRequirement
{
    public const string TYPE_STR = "pvp";
	public const string TYPE_STR_ALTER = "pvpWin";

    #region public methods
    public MissionRequirementPVP(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    public bool OnPVPBattleFinished(bool win)
    {
        if (type == TYPE_STR || win)
        {
            count++;
            return true;
        }

        return false;
    }
    #endregion
}
