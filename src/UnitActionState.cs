/// <summary>
/// The values follow declaration order, so New is 0 and Killed is 3.
/// </summary>
public enum UnitActionState
{
    New,
    Active,
    Finished,
    Killed
}
