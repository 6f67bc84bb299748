/*
 * Bundles the inputs for one battle simulation: defender and attacker profiles, the objects, and
 * mode-specific extras. Each constructor fixes the mode and fills only the fields that mode uses,
 * setting the rest to null. The setters are private, so the values cannot change after
 * construction.
 */
using Data.Messages;

namespace Assets.Scripts.Simulation {
  public class BattleSimulationData {
    #region BattleSimulationType
    public enum Type {
      Battle,
      BattleClan,
      BattleReplay,
      BattleMission,
      PeacefulVisit
    }
    #endregion

    #region Properties
    /// <summary>
    /// Callers should check this before reading a mode-specific property, since properties a mode
    /// does not use are null.
    /// </summary>
    public Type type { get; private set; }
    public ProfileData profileAttacker { get; private set; }
    public ProfileData profileDefender { get; private set; }
    public ObjectData[] objects { get; private set; }
    public ArmyItemData[] armyItems { get; private set; }
    public BattleLogEntryData[] battleLogEntries { get; private set; }
    public WorldMapItem mapItem { get; private set; }
    public AttackMessage message { get; private set; }
    #endregion

    /// <summary>
    /// For a mission, the attacker profile stays null and the map item carries the target.
    /// </summary>
    public BattleSimulationData(ProfileData profileDefender, ObjectData[] objects, WorldMapItem mapItem) {
      type = Type.BattleMission;
      this.profileDefender = profileDefender;
      this.objects = objects;
      this.mapItem = mapItem;
      profileAttacker = null;
      battleLogEntries = null;
      armyItems = null;
      message = null;
    }

    public BattleSimulationData(ProfileData profileDefender, ProfileData profileAttacker, ObjectData[] objects, bool clanWar) {
      // The flag picks the mode: true gives BattleClan, false gives Battle.
      type = clanWar ? Type.BattleClan : Type.Battle;
      this.profileDefender = profileDefender;
      this.profileAttacker = profileAttacker;
      this.objects = objects;
      armyItems = null;
      mapItem = null;
      battleLogEntries = null;
      message = null;
    }

    /// <summary>
    /// A replay keeps the recorded log entries and the attack message, and has no map item.
    /// </summary>
    public BattleSimulationData(ProfileData profileDefender, ProfileData profileAttacker, ObjectData[] objects, BattleLogEntryData[] battleLog, AttackMessage message) {
      type = Type.BattleReplay;
      this.profileDefender = profileDefender;
      this.profileAttacker = profileAttacker;
      this.objects = objects;
      battleLogEntries = battleLog;
      this.message = message;
      armyItems = null;
      mapItem = null;
    }
  }
}
