/// <summary>
/// Reports satisfied regardless of count or value by overriding IsSatisfied.
/// </summary>
public class MissionRequirementStart : MissionRequirement
{
    public const string TYPE_STR = "start";

    public MissionRequirementStart(MissionRequirement.Attrs attrs)
        : base(attrs) { }

    public override bool IsSatisfied
    {
        get { return true; }
    }
}
