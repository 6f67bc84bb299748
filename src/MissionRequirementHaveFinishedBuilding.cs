/*
 * Tracks how many finished buildings of the id in value exist, taking the number from
 * HomeSimulation instead of counting events.
 */
using Library;
using Assets.Scripts.Simulation;

public class MissionRequirementHaveFinishedBuilding : MissionRequirement
{
    public const string TYPE_STR = "haveFinishedObjectById";

    #region public methods
    public MissionRequirementHaveFinishedBuilding(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    /// <summary>
    /// Overwrites count with the real number, so count can also go down. Returns true only when the
    /// number changed.
    /// </summary>
    public bool OnFinishedBuildingsChanged()
    {
        long realCount = HomeSimulation.GetNumOfBuildings(value, false);

        if (realCount != count)
        {
            count = realCount;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Syncs at mission start and marks the mission modified locally only.
    /// </summary>
    public override void OnMissionStartedCallback()
    {
        if (OnFinishedBuildingsChanged())
        {
            Game.missions.MarkMissionModified(this.mission, onServer: false);
        }
    }

    #endregion
}
