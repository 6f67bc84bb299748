using UnityEngine;

/// <summary>
/// One of the eight steps between neighbouring cells. Names are screen directions, as used in
/// frameset ids ("walk_se"): iso +x goes to the screen's lower right (SE), iso +y to its lower
/// left (SW). Instances are built once by Directions.Init and compared by reference.
/// </summary>
public class Direction
{
    public static Direction NN;
    public static Direction NE;
    public static Direction EE;
    public static Direction SE;
    public static Direction SS;
    public static Direction SW;
    public static Direction WW;
    public static Direction NW;

    /// <summary>
    /// Clockwise on screen, starting at north.
    /// </summary>
    public static Direction[] All;

    public readonly string name;
    public readonly int offsetX;
    public readonly int offsetY;
    private readonly float _angle;
    private int _index;

    private Direction(string name, int offsetX, int offsetY)
    {
        this.name = name;
        this.offsetX = offsetX;
        this.offsetY = offsetY;
        _angle = Mathf.Atan2(offsetY, offsetX) * Mathf.Rad2Deg;
    }

    internal static void Build()
    {
        All = new Direction[]
        {
            NN = new Direction("n", -1, -1),
            NE = new Direction("ne", 0, -1),
            EE = new Direction("e", 1, -1),
            SE = new Direction("se", 1, 0),
            SS = new Direction("s", 1, 1),
            SW = new Direction("sw", 0, 1),
            WW = new Direction("w", -1, 1),
            NW = new Direction("nw", -1, 0)
        };
        for (int i = 0; i < All.Length; i++)
        {
            All[i]._index = i;
        }
    }

    /// <summary>
    /// The direction with its two rotational neighbours: { left, itself, right }. Null gives All.
    /// </summary>
    public static Direction[] GetCloseDirections(Direction direction)
    {
        if (direction == null)
        {
            return All;
        }
        int n = All.Length;
        return new Direction[] { All[(direction._index + n - 1) % n], direction, All[(direction._index + 1) % n] };
    }

    /// <summary>
    /// The step that best points along the iso vector (dx, dy); null for (0, 0).
    /// </summary>
    public static Direction GetDirectionByCoord(int dx, int dy)
    {
        if (dx == 0 && dy == 0)
        {
            return null;
        }
        return GetDirectionByAngle(Mathf.Atan2(dy, dx) * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Angle in degrees in iso space, measured as atan2(dy, dx): 0 is SE (+x), 90 is SW (+y). The
    /// nearest direction wins; on a tie the earlier one in All.
    /// </summary>
    public static Direction GetDirectionByAngle(float angle)
    {
        Direction best = null;
        float bestDiff = float.MaxValue;
        foreach (var direction in All)
        {
            float diff = Mathf.Abs((angle - direction._angle) % 360f);
            if (diff > 180f)
            {
                diff = 360f - diff;
            }
            if (diff < bestDiff - 0.001f)
            {
                bestDiff = diff;
                best = direction;
            }
        }
        return best;
    }
}
