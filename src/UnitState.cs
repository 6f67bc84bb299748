/// <summary>
/// A unit's animation state. The name is the first part of a frameset id ("walk_s"), so the
/// states are objects compared by reference rather than enum values.
/// </summary>
public sealed class UnitState
{
    public static readonly UnitState Idle = new UnitState("idle");
    public static readonly UnitState Walk = new UnitState("walk");
    public static readonly UnitState Jump = new UnitState("jump");
    public static readonly UnitState Attack = new UnitState("attack");
    public static readonly UnitState Tilt = new UnitState("tilt");
    public static readonly UnitState Work = new UnitState("work");

    public readonly string name;

    private UnitState(string name)
    {
        this.name = name;
    }
}
