/// <summary>
/// Marks one world map location as done. With "pve", finishing a battle there counts whatever the
/// outcome; any other type, such as "pveWin", needs a win. Count is set to 1, not incremented.
/// </summary>
public class MissionRequirementPVE : MissionRequirement
{
    public const string TYPE_STR = "pve";
    public const string TYPE_STR_ALTER = "pveWin";

    #region public methods
    public MissionRequirementPVE(MissionRequirement.Attrs attrs)
        : base(attrs)
    {
    }

    /// <summary>
    /// Creates a "pve" requirement for one location, with count and total both 1.
    /// </summary>
    public MissionRequirementPVE(string locationId)
        : base(TYPE_STR, locationId, 1, 1)
    { }

    public bool OnPVEBattleFinished(WorldMapItem mapItem, bool win)
    {
        if (mapItem.id == value && (type == TYPE_STR || win))
        {
            count = 1;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the location's stored state: Completed or CompletedFinal sets count to 1. Returns
    /// true only when count actually changes, so repeat calls report nothing. An unknown location
    /// returns false.
    /// </summary>
    public bool CheckLocationFinished()
    {
        WorldMapItem location = WorldMap.instance.GetWorldItemById(this.value);
        if (location != null)
        {
            WorldMapItem.State locationStatus = WorldMap.instance.GetStateOfLocationById(location.id);
            if (locationStatus == WorldMapItem.State.Completed ||
                locationStatus == WorldMapItem.State.CompletedFinal)
            {
                if (count != 1)
                {
                    count = 1;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A location already finished at registration is recorded at once and pushed to the server.
    /// </summary>
    public override void OnRegister()
    {
        base.OnRegister();

        if (CheckLocationFinished())
        {
            Game.missions.MarkMissionModified(this.mission, onServer: true);
            Game.missions.UpdateOnServer();
        }
    }
    #endregion
}
