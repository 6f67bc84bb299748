/*
 * Moves a unit by _vector over _duration Update calls. Each frame sets the unit's iso offset to a
 * linear fraction of the vector. Finish snaps the position to the rounded destination and clears
 * the offset.
 */
using UnityEngine;
using Library;

public class BaseUnitMoveAction : BaseUnitAction
{
	protected Vector3 _origin;
	protected Vector2 _vector;
	protected Direction _direction;
    protected int _duration;
	protected int _frames;
	
	public BaseUnitMoveAction( BaseUnit unit ) : base( unit ) {
		_direction = null;
		_duration = 1;
		_frames = 0;
		_origin = new Vector2(unit.positionIso.x, unit.positionIso.y);
		_vector = Vector2.zero;
	}

	public override void Start() {
		base.Start();
		if ( _duration == 0 ) {
			_duration = 1;
			Debug.LogWarning("Zero divide");
		}
	}

	public override void Update() {
		_frames ++;
		// With _duration 4, p runs 0.25, 0.5, 0.75, 1.0, so the last frame puts the full vector
		// into the offset.
		float p = (float)_frames / (float)_duration;
		unit.offsetIso = _vector * p;

		if ( _frames >= _duration && state != UnitActionState.Finished ) {
			Finish();
		}
	}

	public override void Finish() {
		base.Finish();
		// Rounding turns the float destination back into a whole-grid IsoPoint; z of _origin plays
		// no part.
		unit.positionIso = new IsoPoint( Mathf.RoundToInt(_origin.x + _vector.x), Mathf.RoundToInt(_origin.y + _vector.y) );
		unit.offsetIso = Vector2.zero;
	}
}
