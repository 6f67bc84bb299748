/*
 * Base unit action with a lifecycle of New → Active (Start) → Finished (Finish) or Killed (Kill);
 * subclasses override the virtual steps and call base to keep the state current.
 */
using UnityEngine;

// Базовый класс действия юнита в игре
public class BaseUnitAction
{
	private BaseUnit _unit;
	private UnitActionState _state;
	
	public BaseUnitAction( BaseUnit unit ) {
		_unit = unit;
		_state = UnitActionState.New;
	}
	
	public virtual void Start() {
		_state = UnitActionState.Active;
	}
	
	public virtual void Update() {
		
	}
	
	public virtual void Finish() {
		_state = UnitActionState.Finished;
	}

	public virtual void Kill() {
		_state = UnitActionState.Killed;
		// After Kill, the unit property returns null.
		_unit = null;
	}
	
	public BaseUnit unit {
		get { return _unit; }
	}
	public virtual UnitActionState state {
		get { return _state; }
	}
}
