/// <summary>
/// A cell of the iso grid. A value type, so copies never share state and Equals compares cells.
/// The third constructor argument (height) is accepted and not kept: every caller passes 0.
/// </summary>
public struct IsoPoint
{
    public static readonly IsoPoint zero = new IsoPoint(0, 0);

    public readonly int x;
    public readonly int y;

    public IsoPoint(int x, int y, int z = 0)
    {
        this.x = x;
        this.y = y;
    }
}
