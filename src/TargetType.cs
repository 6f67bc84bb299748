/// <summary>
/// A unit's preferred target, read from the library's "target" attribute (case-insensitive).
/// </summary>
public enum TargetType
{
    Any,
    Defense,
    Resources,
    Fence
}
