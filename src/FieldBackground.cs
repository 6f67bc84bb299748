/*
 * Builds a grid of background tiles under this object, leaves out a triangle at each corner, and
 * shades each tile by how near it is to opened territory. Initialize creates the tile prefab
 * copies in the flat _tiles array and fills _tileColors through ResetTileColors. OpenTerritory
 * then marks one tile and spreads brightness outward through SetTileColorRecursive. TransformColor
 * tints the prefab's shared material with one of the static matrix and offset pairs, which are
 * built lazily and shared by all instances.
 */
using System;
using UnityEngine;

public class FieldBackground : MonoBehaviour
{
	[SerializeField]
	private FieldBackgroundTile _tileBackground;
    
	[SerializeField]
	private FieldBackgroundDecor[] _fieldBackgroundDecor;
    
    [SerializeField]
    private int _offsetX = 0;
    [SerializeField]
    private int _offsetY = 0;

	[SerializeField]
	private int _totalSizeX = 10;
    [SerializeField]
    private int _totalSizeY = 10;
    [SerializeField]
    private int _cropCorners = 0;
	
	[SerializeField]
	private float _darkTilesColor;
	
	private Transform _transform;
	/// <summary>
	/// Indexed as localX + _totalSizeX * localY. Slots for cropped corners stay null, so the
	/// methods that read it check for null.
	/// </summary>
	private FieldBackgroundTile[] _tiles = null;
    /// <summary>
    /// Holds the brightness last applied to each tile. SetTileColorRecursive only ever raises it,
    /// and ResetTileColors sets every entry back to _darkTilesColor.
    /// </summary>
    private float[] _tileColors = null;

    static Matrix4x4[] matrixes;
    static Vector4[] colors;

    private void InitializeColorTransformMatrixes()
    {
        matrixes = new Matrix4x4[5];

        // identity
        matrixes[0].m00=1; matrixes[0].m11=1; matrixes[0].m22=1; matrixes[0].m33=1;
        // R -> GB
        matrixes[1].m00=0.5f;   matrixes[1].m01=0.1f;   matrixes[1].m02=0.5f;
        matrixes[1].m10=0.2f;   matrixes[1].m11=0.5f;   matrixes[1].m12=0.5f;
        matrixes[1].m20=0.2f;   matrixes[1].m21=0.1f;   matrixes[1].m22=0.5f;
        matrixes[1].m33=1;
        // G -> RB
        matrixes[2].m00=0.9f;   matrixes[2].m01=0.5f;   matrixes[2].m02=0.5f;
        matrixes[2].m10=0.5f;   matrixes[2].m11=0.9f;   matrixes[2].m12=0.5f;
        matrixes[2].m20=0.5f;   matrixes[2].m21=0.5f;   matrixes[2].m22=0.9f;
        matrixes[2].m33=1;
        // B -> RG
        matrixes[3].m00=1;                              matrixes[3].m02=0.5f;
                                matrixes[3].m11=0.9f;   matrixes[3].m12=0.5f;
                                                        matrixes[3].m22=0.9f;
        matrixes[3].m33=1;
        // RB -> G
        matrixes[4].m00=0.8f;   matrixes[4].m01=0.4f;   matrixes[4].m02=0.4f;
        matrixes[4].m10=0.4f;   matrixes[4].m11=0.8f;   matrixes[4].m12=0.2f;
        matrixes[4].m20=0.2f;   matrixes[4].m21=0.4f;   matrixes[4].m22=0.8f;
        matrixes[4].m33=1;

        colors = new Vector4[5];
        
        colors[2].x =-0.4f;
        colors[2].y =-0.4f;
        colors[2].z =-0.4f;
            
        colors[3].x=-0.2f;
        colors[3].y=-0.2f;
        colors[3].z=-0.2f;

        colors[4].x =-0.13f;
        colors[4].y =-0.13f;
        colors[4].z =-0.13f;
    }

	public void Initialize()
	{
		_transform = transform;
        
		// Tiles are built only once. Repeat calls skip this block and only refresh _transform, and
		// _tileColors if it is still null.
		if (_tiles == null)
		{
            // The global Random state is saved here and restored after the loop, so the per-tile
            // seeding below doesn't disturb other users of Random.
            var rndState = UnityEngine.Random.state;
			_tiles = new FieldBackgroundTile[_totalSizeX * _totalSizeY];
			
            for (int j = 0; j < _totalSizeY; j++)
            {
                for (int i = 0; i < _totalSizeX; i++)
                {
                    // The four tests cut a triangle from each corner by grid distance to that
                    // corner. With a 10x10 grid and _cropCorners 2, i + j < 2 skips (0,0), (1,0)
                    // and (0,1), and three tiles are skipped the same way at each other corner.
                    if (i + j < _cropCorners || _totalSizeX - i + j - 1 < _cropCorners ||
                        _totalSizeY - j + i - 1 < _cropCorners ||
                        _totalSizeX + _totalSizeY - i - j - 2 < _cropCorners) continue;
                    
                    int realI = i + _offsetX;
                    int realJ = j + _offsetY;
                    
					FieldBackgroundTile tile = GameObject.Instantiate(_tileBackground, _transform, false) as FieldBackgroundTile;
                    tile.name = "Tile_" + i.ToString("D2") + "_" + j.ToString("D2");
                    
					tile.Initialize(realI, realJ);
                    // Seeding from the local index gives each tile the same decor on every build.
                    UnityEngine.Random.InitState(i + j * _totalSizeX);
					tile.FillWithRandomDecor(_fieldBackgroundDecor);
                    
					_tiles[i + _totalSizeX * j] = tile;

				}
			}
            UnityEngine.Random.state = rndState;

		}

        if (_tileColors == null)
        {
            _tileColors = new float[_totalSizeX * _totalSizeY];
            ResetTileColors();
        }
	}

    public void ResetTileColors()
    {
        for(int j = 0; j < _totalSizeY; ++j)
        {
            for(int i = 0; i < _totalSizeX; ++i)
            {
                var id = i + _totalSizeX * j;
                _tileColors[id] = _darkTilesColor;
                if (_tiles[id] != null)
                {
                    _tiles[id].Opened = false;
                    _tiles[id].Tint = new Color(_darkTilesColor, _darkTilesColor, _darkTilesColor);
                }
            }
        }
    }

	/// <summary>
	/// Takes world tile coordinates and subtracts the offsets. With offsets 5,5 on a 10-wide grid,
	/// (7,6) maps to local (2,1), which is index 12.
	/// </summary>
	public void OpenTerritory(int tileX, int tileY) 
	{
		FieldBackgroundTile tile = _tiles[tileX - _offsetX + _totalSizeX * (tileY - _offsetY)];
        if (tile != null)
        {
		    tile.Opened = true;
        }
        SetTileColorRecursive(tileX - _offsetX, tileY - _offsetY, 1f, 0.7f);
	}

    /// <summary>
    /// Works in local coordinates. A tile takes brightness c only if c exceeds its stored value and
    /// the tile isn't cropped; each neighbour is then tried with c * k. With _darkTilesColor 0.3
    /// and k 0.7, the values run 1, 0.7, 0.49, 0.343 and stop at 0.24, so the light reaches three
    /// steps out. Cropped tiles block the spread.
    /// </summary>
    public void SetTileColorRecursive(int tileX, int tileY, float c, float k)
    {
        int chk = tileX + tileY * _totalSizeX;
        if (c > _tileColors[chk] && _tiles[chk] != null)
        {
            _tileColors[chk] = c;
            _tiles[chk].Tint = new Color(c, c, c);
            if (tileX > 0)
            {
                SetTileColorRecursive(tileX - 1, tileY, c * k, k);
            }
            if (tileX < _totalSizeX - 1)
            {
                SetTileColorRecursive(tileX + 1, tileY, c * k, k);
            }
            if (tileY > 0)
            {
                SetTileColorRecursive(tileX, tileY - 1, c * k, k);
            }
            if (tileY < _totalSizeY - 1)
            {
                SetTileColorRecursive(tileX, tileY + 1, c * k, k);
            }
        }
    }

    public void OnTerritoryUpdated()
    {

    }
    
    /// <summary>
    /// Writes to the prefab's sharedMaterial, so every tile using that material changes at once.
    /// Random.Range with ints excludes the upper bound, so a non-default call picks index 1, 2 or 3
    /// from the current global Random state.
    /// </summary>
    public void TransformColor(bool defaultColor)
    {
        if(_tileBackground != null)
        {
            var renderer = _tileBackground.GetComponent<Renderer>();
            if(renderer != null && renderer.sharedMaterial != null)
            {
                if(matrixes == null || colors == null)
                {
                    InitializeColorTransformMatrixes();
                }

                int id = defaultColor ? 0 : UnityEngine.Random.Range(1, 4);

                renderer.sharedMaterial.SetMatrix("_ColorMatrixTransform", matrixes[id]);
                renderer.sharedMaterial.SetVector("_ColorOffset", colors[id]);
            }
        }
    }

}
