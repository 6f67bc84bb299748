/*
 * Draws a tile as a single quad mesh whose corners are the iso points (0,0), (10,0), (10,10) and
 * (0,10), colored per vertex so Tint can recolor it. The vertex, UV, color and index arrays are
 * static and built once for all instances. Initialize then adds a MeshFilter and a MeshCollider.
 */
using UnityEngine;

public class FieldBackgroundTileMesh : FieldBackgroundTile
{
    private static Vector3[] _vertices;
    private static Vector2[] _uvs;
    private static Color[] _colors;
    private static int[] _triangles; 

    private Mesh _mesh;

    private static void InitializeMeshData()
    {
        if (_vertices != null)
            return;

        _vertices = new Vector3[4];
        _uvs = new Vector2[4];
        _colors = new Color[4];
        // Two triangles sharing the diagonal from vertex 1 to vertex 3.
        _triangles = new int[6]{ 0, 1, 3, 3, 1, 2 };

        // Fill default vertices
        _vertices[0] = IsoMath.isoToWorld2(0, 0);
        _vertices[1] = IsoMath.isoToWorld2(10, 0);
        _vertices[2] = IsoMath.isoToWorld2(10, 10);
        _vertices[3] = IsoMath.isoToWorld2(0, 10);

        // UV
        _uvs[0] = new Vector2(0.5f, 0f);
        _uvs[1] = new Vector2(1f, 0.5f);
        _uvs[2] = new Vector2(0.5f, 1f);
        _uvs[3] = new Vector2(0f, 0.5f);

        // Default colors
        _colors[0] = Color.white;
        _colors[1] = Color.white;
        _colors[2] = Color.white;
        _colors[3] = Color.white;
    }

    public override void Initialize(int tileX, int tileY)
    {
        base.Initialize(tileX, tileY);

        InitializeMeshData();

        _mesh = gameObject.AddComponent<MeshFilter>().mesh;

        _mesh.vertices = _vertices;
        _mesh.uv = _uvs;
        _mesh.colors = _colors;
        _mesh.triangles = _triangles;
        gameObject.AddComponent<MeshCollider>();
    }

    public override Color Tint
    {
        get
        {
            return base.Tint;
        }
        set
        {
            base.Tint = value;
            // Needs Initialize first, which creates _mesh.
            _mesh.colors = new Color[] { _tint, _tint, _tint, _tint };
        }
    }
}
