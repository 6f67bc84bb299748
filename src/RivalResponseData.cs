/// <summary>
/// Read-only response data holding the attacker profile, the defender profile and the defender-side
/// objects array, all set once in the constructor.
/// </summary>
public class RivalResponseData : IResponseData
{
    public RivalResponseData(ProfileData attacker, ProfileData defender, ObjectData[] objects)
    {
		this.attacker = attacker;
		this.defender = defender;
        this.objects = objects;
    }

	public ProfileData attacker { get; private set; }

	public ProfileData defender { get; private set; }

    public ObjectData[] objects { get; private set; }
}
