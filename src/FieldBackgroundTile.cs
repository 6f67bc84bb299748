/*
 * Places one background tile of a field built from 10-by-10 iso cells, scatters decoration objects
 * over it and switches them on and off with the tile's visibility and its Opened flag. Initialize
 * must run before FillWithRandomDecor, Tint or Opened, because it creates the decor list they
 * walk. Decor is created inactive. OnBecameVisible and OnBecameInvisible enable the component and
 * show or hide the decor, while an opened tile keeps its decor hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FieldBackgroundTile : MonoBehaviour
{
    private Transform _transform;
    private Vector3 _basePoint;
    private List<FieldBackgroundDecor> _decorList;
    private bool _opened;
    /// <summary>
    /// Pushes the tile 10 units along z; FillWithRandomDecor subtracts the same vector from each
    /// decor's local position.
    /// </summary>
    private readonly Vector3 _offsetZ = new Vector3(0, 0, 10);

    protected Color _tint = Color.white;
    public virtual Color Tint
    {
        get { return _tint; }
        set
        {
            _tint = value;
            for (int i = 0; i < _decorList.Count; i++)
                _decorList[i].Tint = _tint;
        }
    }
    /// <summary>
    /// Not read here; FieldBackgroundTileSprite sends it to the shader as _Mult.
    /// </summary>
    protected float _multiplyer = 1f;

    public bool Opened
    {
        get { return _opened; }
        set
        {
            _opened = value;
            // Closing a tile shows decor only while the component is enabled, which the visibility
            // callbacks tie to being on screen.
            if (_opened)
                HideDecor();
            else if (!_opened && enabled)
                ShowDecor();
        }
    }

    protected virtual void Start()
    {
        _transform = gameObject.transform;
    }

    public virtual void Initialize(int tileX, int tileY)
    {
        _decorList = new List<FieldBackgroundDecor>();

        // Tile indices scale by 10 iso units, so tile (2, 3) starts at iso point (20, 30).
        var x = tileX * 10;
        var y = tileY * 10;
        _basePoint = IsoMath.isoToWorld2(x, y);

        _transform = gameObject.transform;
        _transform.position = _basePoint + _offsetZ;
        // Stays disabled until OnBecameVisible turns it on.
        enabled = false;
    }

    public void FillWithRandomDecor(FieldBackgroundDecor[] prefabs)
    {
        var center = IsoMath.isoToWorld2(1, 1);

        // Makes five attempts, each picking a cell from {0, 2, 4, 6} on both iso axes; a cell
        // already taken is skipped, so a tile may get fewer than five decorations.
        if (prefabs.Length > 0)
        {
            // 5 decorations per tile
            for (int i = 0; i < 5; i++)
            {
                // Take random decor object
                var dPrefab = prefabs[UnityEngine.Random.Range(0, prefabs.Length)];
                // Random position on iso grid
                var isoPos = new IsoPoint(UnityEngine.Random.Range(0, 4) * 2, UnityEngine.Random.Range(0, 4) * 2, 0);
                // if position busy -> skip
                if (!IsDecorPlaceFree(isoPos))
                    continue;
                // Set world position
                var worldPos = IsoMath.isoToWorld2(isoPos);
                // Depth grows with the tile's world y plus the decor's local y, so decor placed
                // higher gets a larger z.
                worldPos.z = _basePoint.y + worldPos.y + center.y; // Z order (as in Y of world)
                // Instantiate object, fit to local position with offset
                var nd = Instantiate(dPrefab, _transform, false);
                nd.transform.localPosition = worldPos + nd.SpriteOffset - _offsetZ; // Only localPosition can be for same rotation
                // Kept hidden until the tile is shown.
                nd.gameObject.SetActive(false);
                // Set iso-"properties"
                nd.IsoPosition = isoPos;
                _decorList.Add(nd);
            }
        }
    }

    private bool IsDecorPlaceFree(IsoPoint isoPos)
    {
        foreach (var e in _decorList)
        {
            if (e.IsoPosition.Equals(isoPos))
                return false;
        }
        return true;
    }

    void OnBecameVisible()
    {
        enabled = true;
        // An opened tile stays without decor even when it comes into view.
        if (!_opened)
            Invoke("ShowDecor", 0);
    }

    void OnBecameInvisible()
    {
        enabled = false;
        Invoke("HideDecor", 0);
    }

    void ShowDecor()
    {
        SetDecorActive(true);
    }

    void HideDecor()
    {
        SetDecorActive(false);
    }

    void SetDecorActive(bool value)
    {
        for (int i = 0; i < _decorList.Count; i++)
            _decorList[i].gameObject.SetActive(value);
    }
}
