using UnityEngine;

/// <summary>
/// The cells a tower reaches: every cell whose centre lies within the radius of the area's centre.
/// The object is placed at the tower's centre.
/// </summary>
public class GridTowerAttackArea : MonoBehaviour
{
    private GridGraphic _grid;
    private int _radius = -1;

    public void OnCreate(int radius)
    {
        if (_grid == null)
        {
            var go = new GameObject("grid_graphic");
            go.transform.SetParent(transform, false);
            _grid = go.AddComponent<GridGraphic>();
        }
        if (radius == _radius)
        {
            return;
        }
        _radius = radius;
        int size = radius * 2;
        _grid.OnCreate(size, size);
        for (int y = 0; y < size; y++)
        {
            // Span of the row y whose cell centres are within the radius of the grid's centre.
            float dy = y + 0.5f - radius;
            float half = Mathf.Sqrt(Mathf.Max(0f, radius * radius - dy * dy));
            int x1 = Mathf.CeilToInt(radius - half - 0.5f);
            int x2 = Mathf.FloorToInt(radius + half - 0.5f);
            if (x1 <= x2)
            {
                _grid.AddDrawZone(x1, y, x2, y);
            }
        }
        _grid.SetSelected();
        _grid.transform.localPosition = IsoMath.isoToWorld2(-radius, -radius);
    }
}
