using UnityEngine;

/// <summary>
/// Grid and plane distances used by targeting and pathfinding.
/// </summary>
public static class MathUtil
{
    public static float SqrDistBetweenPointAndPoint(float x1, float y1, float x2, float y2)
    {
        float dx = x2 - x1;
        float dy = y2 - y1;
        return dx * dx + dy * dy;
    }

    public static float ManhattanDistance(float x1, float y1, float x2, float y2)
    {
        return Mathf.Abs(x2 - x1) + Mathf.Abs(y2 - y1);
    }

    /// <summary>
    /// Distance on a grid where a diagonal step costs the same as a straight one (Chebyshev): the
    /// wave fronts from a cell are squares. It never overestimates the pathfinder's step costs.
    /// </summary>
    public static float SquareWaveDistance(float x1, float y1, float x2, float y2)
    {
        return Mathf.Max(Mathf.Abs(x2 - x1), Mathf.Abs(y2 - y1));
    }

    /// <summary>
    /// Angle of the direction from one point to another, in degrees from the x axis, in (-180, 180].
    /// </summary>
    public static float AngleInDegrees(Vector2 from, Vector2 to)
    {
        return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
    }
}
