/// <summary>
/// Read-only data for a replay: the defender and attacker profiles, the objects on the field and
/// the battle log entries, all set in the constructor. Note that the constructor takes the defender
/// first.
/// </summary>
public class ReplayResponseData : IResponseData
{
    public ReplayResponseData(ProfileData defenderProfile, ProfileData attackerProfile, ObjectData[] objects, BattleLogEntryData[] battleLogEntries)
    {
		this.profileDefender = defenderProfile;
		this.profileAttacker = attackerProfile;
        this.objects = objects;
		this.battleLogEntries = battleLogEntries;
    }

	public ProfileData profileDefender { get; private set; }

	public ProfileData profileAttacker { get; private set; }

    public ObjectData[] objects { get; private set; }

	public BattleLogEntryData[] battleLogEntries { get; private set; }
}
