using UnityEngine;

/// <summary>
/// A width x height block of iso cells drawn as one mesh of diamonds. Only cells inside the draw
/// zones are drawn; the colour tells the state (default, selected, wrong position, forbidden).
/// </summary>
public class GridGraphic : MonoBehaviour
{
    private static readonly Color ColorDefault = new Color(1f, 1f, 1f, 0.25f);
    private static readonly Color ColorSelected = new Color(0.3f, 1f, 0.3f, 0.5f);
    private static readonly Color ColorWrong = new Color(1f, 0.2f, 0.2f, 0.5f);

    private int _width;
    private int _height;
    private bool[] _cells = new bool[0];
    private Color _color = ColorDefault;
    private Mesh _mesh;

    /// <summary>
    /// Sets the size and clears every draw zone; a pooled grid may be re-created with a new size.
    /// </summary>
    public void OnCreate(int width, int height)
    {
        _width = Mathf.Max(0, width);
        _height = Mathf.Max(0, height);
        _cells = new bool[_width * _height];
        Refill();
    }

    /// <summary>
    /// Marks the cells from (x1, y1) to (x2, y2), both ends included, clipped to the grid.
    /// </summary>
    public void AddDrawZone(int x1, int y1, int x2, int y2)
    {
        for (int y = Mathf.Max(0, y1); y <= Mathf.Min(_height - 1, y2); y++)
        {
            for (int x = Mathf.Max(0, x1); x <= Mathf.Min(_width - 1, x2); x++)
            {
                _cells[x + y * _width] = true;
            }
        }
        Refill();
    }

    public void SetDefault()
    {
        SetColor(ColorDefault);
    }

    public void SetSelected()
    {
        SetColor(ColorSelected);
    }

    public void SetWrongPosition()
    {
        SetColor(ColorWrong);
    }

    public void SetForbiddenZone()
    {
        SetColor(ColorWrong);
    }

    public int width
    {
        get { return _width; }
    }

    public int height
    {
        get { return _height; }
    }

    private void SetColor(Color color)
    {
        _color = color;
        Refill();
    }

    /// <summary>
    /// One quad per drawn cell, its corners projected from the cell's iso corners.
    /// </summary>
    private void Refill()
    {
        if (_mesh == null)
        {
            var filter = GetComponent<MeshFilter>();
            _mesh = (filter != null ? filter : gameObject.AddComponent<MeshFilter>()).mesh;
        }
        int count = 0;
        foreach (bool cell in _cells)
        {
            count += cell ? 1 : 0;
        }
        var vertices = new Vector3[count * 4];
        var colors = new Color[count * 4];
        var triangles = new int[count * 6];
        int v = 0;
        int t = 0;
        for (int i = 0; i < _cells.Length; i++)
        {
            if (!_cells[i])
            {
                continue;
            }
            int x = i % _width;
            int y = i / _width;
            vertices[v] = IsoMath.isoToWorld2(x, y);
            vertices[v + 1] = IsoMath.isoToWorld2(x + 1, y);
            vertices[v + 2] = IsoMath.isoToWorld2(x + 1, y + 1);
            vertices[v + 3] = IsoMath.isoToWorld2(x, y + 1);
            for (int k = 0; k < 4; k++)
            {
                colors[v + k] = _color;
            }
            triangles[t++] = v;
            triangles[t++] = v + 1;
            triangles[t++] = v + 3;
            triangles[t++] = v + 3;
            triangles[t++] = v + 1;
            triangles[t++] = v + 2;
            v += 4;
        }
        _mesh.triangles = new int[0];
        _mesh.vertices = vertices;
        _mesh.colors = colors;
        _mesh.triangles = triangles;
    }
}
