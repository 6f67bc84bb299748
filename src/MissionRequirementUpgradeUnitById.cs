/*
 * Reuses the hire-unit match for upgrades: an upgrade counts when the unit has the same mostParent
 * and a level at or above the required one.
 */
using Library;
using Assets.Scripts.Simulation;

public class MissionRequirementUpgradeUnitById : MissionRequirementHireUnitById
{
    public const string TYPE_STR = "upgradeUnitById";

    public MissionRequirementUpgradeUnitById(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    public bool OnUnitUpgradeComplete(string unitId)
    {
        return base.OnTrainingComplete(unitId);
    }

    /// <summary>
    /// Expects unit to be set, since it reads this.unit.mostParent directly. If the player's
    /// current unit of that family already meets the level, it counts now and the mission is marked
    /// modified locally.
    /// </summary>
    public override void OnMissionStartedCallback()
    {
        LibraryItem actualUnit = HomeSimulation.GetActualLibraryItem(this.unit.mostParent);
        if (actualUnit != null && OnUnitUpgradeComplete(actualUnit.id))
        {
            Game.missions.MarkMissionModified(this.mission, onServer: false);
        }
    }
}
