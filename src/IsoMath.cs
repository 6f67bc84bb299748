using UnityEngine;

/// <summary>
/// Iso grid to world projection. Iso (0, 0) is the top corner of the field at world (0, 0); iso x
/// runs to the screen's lower right and iso y to its lower left. One cell is a diamond sqrt(2)/3
/// world units wide with a true isometric height (width / sqrt(3)), so the 100-cell outer field
/// (-10..89) fills the camera border that Simulator sets: about 47.1 units wide, 2.7 above the top.
/// </summary>
public static class IsoMath
{
    private const float HALF_WIDTH = 0.23570226f;  // sqrt(2) / 6
    private const float HALF_HEIGHT = 0.13608276f; // HALF_WIDTH / sqrt(3)

    public static Vector3 isoToWorld(Vector3 iso)
    {
        return new Vector3((iso.x - iso.y) * HALF_WIDTH, -(iso.x + iso.y) * HALF_HEIGHT, iso.z);
    }

    public static Vector3 isoToWorld2(float x, float y)
    {
        return new Vector3((x - y) * HALF_WIDTH, -(x + y) * HALF_HEIGHT, 0f);
    }

    public static Vector3 isoToWorld2(IsoPoint point)
    {
        return isoToWorld2(point.x, point.y);
    }

    /// <summary>
    /// Rounds to the nearest cell corner, so a world point made by isoToWorld2 from a cell gives
    /// that cell back. Subtract isoToWorld2(0.5f, 0.5f) first to get the cell under a point.
    /// </summary>
    public static IsoPoint worldToIso2(Vector3 world)
    {
        float sum = -world.y / HALF_HEIGHT;
        float diff = world.x / HALF_WIDTH;
        return new IsoPoint(Mathf.RoundToInt((sum + diff) * 0.5f), Mathf.RoundToInt((sum - diff) * 0.5f), 0);
    }
}
