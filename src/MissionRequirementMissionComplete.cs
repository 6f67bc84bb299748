/// <summary>
/// Set to 1, not incremented, when a mission whose id equals value finishes, so repeats add nothing
/// more.
/// </summary>
public class MissionRequirementMissionComplete : MissionRequirement
{
    public const string TYPE_STR = "missionComplete";

    #region public methods
    public MissionRequirementMissionComplete(MissionRequirement.Attrs attrs)
        : base(attrs)
    {

    }

    public bool OnMissionFinished(Mission mission)
    {
        if (mission.id == value)
        {
            count = 1;
            return true;
        }

        return false;
    }
    #endregion
}
