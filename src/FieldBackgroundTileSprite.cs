/*
 * Feeds the tile's tint and multiplier to its sprite's shader every frame.
 */
using UnityEngine;

public class FieldBackgroundTileSprite : FieldBackgroundTile
{
    SpriteRenderer _renderer;
    MaterialPropertyBlock _pblock;


    protected override void Start()
    {
        base.Start();

        _renderer = GetComponent<SpriteRenderer>();
        _pblock = new MaterialPropertyBlock();
    }

    void Update()
    {
        // Reads the current block first, so other properties already in it are kept.
        _renderer.GetPropertyBlock(_pblock);
        _pblock.SetColor("_TintColor", _tint);
        _pblock.SetFloat("_Mult", _multiplyer);
        _renderer.SetPropertyBlock(_pblock);
    }
}
