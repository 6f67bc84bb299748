/*
 * Pushes a per-object tint and multiplier into the object's SpriteRenderer every frame through a
 * MaterialPropertyBlock, so instances can differ without separate materials. A new Tint or
 * Multiplyer value takes effect on the next Update.
 */
using UnityEngine;

public class FieldBackgroundDecor : MonoBehaviour
{
	[SerializeField]
	private Vector3 _spriteOffset;

    private SpriteRenderer _renderer;
    private MaterialPropertyBlock _pblock;

    private Color _tint = Color.white;
    private float _multiplyer = 1f;

	public IsoPoint IsoPosition { get; set; }
	
	public Vector3 SpriteOffset 
    {
		get { return _spriteOffset;}
	}

    public Color Tint
    {
        get
        {
            return _tint;
        }

        set
        {
            _tint = value;
        }
    }

    public float Multiplyer
    {
        get
        {
            return _multiplyer;
        }

        set
        {
            _multiplyer = value;
        }
    }
    
	private void Start()
    {
        _renderer = GetComponent<SpriteRenderer>();
        _pblock = new MaterialPropertyBlock();
    }

    void Update()
    {
        // Start creates the block, so any frame before Start runs is skipped.
        if(_pblock == null) return;
        _renderer.GetPropertyBlock(_pblock);

        _pblock.SetColor("_TintColor", _tint);
        _pblock.SetFloat("_Mult", _multiplyer);

        _renderer.SetPropertyBlock(_pblock);
    }
}
