/*
 * Base object on the isometric field. It holds library data, footprint size, hit points, iso
 * position and world bounds, and updates the transform whenever the iso or world position is set.
 * It calls OnDead when damage brings hit points to zero. OnCreate must run first because it caches
 * the transform that every position setter uses.
 */
using UnityEngine;

public class FieldObject : MonoBehaviour, IFieldObject
{
	protected LibraryItem _libraryItem;
	protected int _sizeX;
	protected int _sizeY;
	protected int _hp;
	protected int _hpMax;
	
	protected Transform _transform;
	
	protected IsoPoint _positionIso;
	protected Bounds _boundsWorld;
	
	public FieldObject() {
	}
	
	#region Core
	
	public virtual void OnCreate( LibraryItem libraryItem ) {
		_libraryItem = libraryItem;
		_sizeX = _sizeY = 0;
		_hp = _hpMax = 0;
		_transform = transform;
		_positionIso = IsoPoint.zero;
		_boundsWorld = new Bounds();
	}

	public virtual void OnUpdate() {
		
	}

	public virtual void AddDamage( int damage ) {
		// Damage is capped at the remaining hp, so hp never goes below zero. With hp 5 and damage
		// 8, 5 is taken and OnDead runs; at hp 0, damage becomes 0 and OnDead is not called again.
		damage = ( _hp <= damage ) ? _hp : damage;
		_hp -= damage;
		if ( _hp == 0 && damage > 0 ) {
			OnDead();
		}
	}

	protected virtual void OnDead() {

	}
	
	#endregion
	
	#region Properties

	public LibraryItem libraryItem {
		get { return _libraryItem; }
	}
	
	public bool isDead { 
		// An object never given hp reads as dead, because OnCreate sets hp to 0.
		get { return _hp == 0; }
	}

	public int sizeX {
		get { return _sizeX; }
	}
	
	public int sizeY {
		get { return _sizeY; }
	}

	public int hp {
		get { return _hp; }
	}
	
	public int hpMax {
		get { return _hpMax; }
	}
	
	public virtual IsoPoint positionIso {
		get { return _positionIso; }
		set {
			 _positionIso = value;
			_transform.position = IsoMath.isoToWorld2( _positionIso );
		}
	}
	
	public virtual Vector2 centerIso {
		get { return new Vector2(_positionIso.x + _sizeX * 0.5f, _positionIso.y + _sizeY * 0.5f); }
	}

	public virtual Vector3 positionWorld {
		get { return _transform.position; }
		set {
			// The round trip through iso coordinates snaps the given world position to the grid,
			// so the transform can end up away from the value set.
			_positionIso = IsoMath.worldToIso2( value );
			_transform.position = IsoMath.isoToWorld2( _positionIso );
		}
	}
	
	public virtual Vector3 centerWorld {
		get {
			Vector3 p = positionWorld;
			// Moves the position down by half the bounds height and keeps x and z.
			return new Vector3( p.x, positionWorld.y - _boundsWorld.extents.y, positionWorld.z );
		}
	}

	#endregion
	
	protected void RefreshBounds() {
		// Bounds come from the four footprint corners mapped to world space from the origin, so
		// they are local to the object and need refreshing after the size changes.
		Vector3 v1 = IsoMath.isoToWorld2( new IsoPoint(0, 0) );
		Vector3 v2 = IsoMath.isoToWorld2( new IsoPoint(_sizeX, 0) );
		Vector3 v3 = IsoMath.isoToWorld2( new IsoPoint(_sizeX, _sizeY) );
		Vector3 v4 = IsoMath.isoToWorld2( new IsoPoint(0, _sizeY) );
		Vector3 min = new Vector3( Mathf.Min( new float[]{ v1.x, v2.x, v3.x, v4.x } ),
		                           Mathf.Min( new float[]{ v1.y, v2.y, v3.y, v4.y } ),
		                           0.0f );
		Vector3 max = new Vector3( Mathf.Max( new float[]{ v1.x, v2.x, v3.x, v4.x } ),
		                           Mathf.Max( new float[]{ v1.y, v2.y, v3.y, v4.y } ),
		                           0.0f );
		_boundsWorld.SetMinMax(min, max);
	}
}
