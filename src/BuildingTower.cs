/*
 * Base defensive tower run each frame by OnUpdate as a small state machine. It waits in
 * WaitForTarget until outside code sets target and calls AttackTarget. Attack then counts
 * _attackDuration frames and fires through CreateShot, and Reload counts _reloadDuration frames
 * before waiting again. Subclasses change the timings in OnPopFromCache and the shot through
 * CreateShot; the shown subclasses add shots only once SetBattleController has supplied a
 * controller. A tower whose state becomes Destroyed is deactivated and stops acting.
 */
using UnityEngine;

public class BuildingTower : BaseBuilding
{
	public enum DefendState
	{
		WaitForTarget,
		Attack,
		Reload		
	}
	
	private bool _active;
	private DefendState _defendState;
	/// <summary>
	/// The Attack and Reload phases share this counter; it is reset when an attack starts and when
	/// reload starts.
	/// </summary>
	private int _frames = 0;
	
	protected IBattleController _battleController;
	protected IFieldObject _target;
	
	protected int _attackDuration;
	protected int _reloadDuration;
	protected int _shotDamage;
	protected float _targetAngle;
	
	public BuildingTower() : base() {}

	
	#region Properties
	
	public int attackDistance { get; private set; }
	public int damagePerSecond { get; private set; }
	
	#endregion
	
	#region OverrideBehaviour
	
	public override void OnPopFromCache(LibraryItem libraryItem) {
		base.OnPopFromCache( libraryItem );
		
		_attackDuration = 15;
		_reloadDuration = 26;
		// The default cycle is 15+26 = 41 frames: dps 30 gives FloorToInt(30*41/30) = 41 damage
		// per shot.
		_shotDamage = Mathf.FloorToInt( _libraryItem.tower.dps * (_attackDuration + _reloadDuration) / 30f );
		_target = null;
		_frames = 0;
		Activate();
	}

	public void OnBehaviorUpdate() {
		
	}

	public void OnBehaviorAttack() {
		
	}

	public override void OnUpdate() {
		base.OnUpdate();
		
		if ( _active ) {
			if ( _defendState == DefendState.Attack ) {
			
				// Requires _target to be set while in Attack. A dead target sends the tower back
				// to waiting without firing.
				if ( !_target.isDead ) {
					_frames ++;
					
					// The shot fires on the last attack frame: with duration 15, the 15th update
					// in Attack creates it, and reload then counts from zero.
					if ( _frames >= _attackDuration ) {
						_defendState = DefendState.Reload;
						_frames = 0;
						
						CreateShot( shotStartPosition, _target, _shotDamage );
						AfterShot();
					}
				}
				else {
					_target = null;
					_defendState = DefendState.WaitForTarget;
				}
		
			}
			else if ( _defendState == DefendState.Reload ) {
				_frames ++;
				
				// Leaving Reload keeps _target, so the same target stays held until it is replaced
				// or cleared.
				if ( _frames >= _reloadDuration ) {
					_defendState = DefendState.WaitForTarget;
				}
			}
		}
	}
	
	public override void SetState(BuildingState state, int time) {
		base.SetState(state, time);
		
		// Only a Destroyed state deactivates the tower; it is reactivated by OnPopFromCache or a
		// direct Activate call.
		if ( _active && _state == BuildingState.Destroyed ) {
			Deactivate();
		}
	}
	
	public virtual void AttackTarget() {
		_defendState = DefendState.Attack;
		_frames = 0;
		
		// Stores the angle between the centres of the tower's footprint and the target's
		// footprint, in iso coordinates, in the protected _targetAngle.
		_targetAngle = MathUtil.AngleInDegrees(
			new Vector2 (positionIso.x + _libraryItem.building.sizeX * 0.5f,
			             positionIso.y + _libraryItem.building.sizeY * 0.5f),
			new Vector2 (_target.positionIso.x + _target.sizeX * 0.5f,
			             _target.positionIso.y + _target.sizeY * 0.5f)
		);
	}

	public virtual void Activate() {
		_active = true;
		_defendState = DefendState.WaitForTarget;
	}
	
	public virtual void Deactivate() {
		_active = false;
	}
	
	#endregion
	
	#region Properties

	public bool active {
		get { return _active; }
	}
	
	public int attackDuration {
		get { return _attackDuration; }
	}
	
	public int reloadDuration {
		get { return _reloadDuration; }
	}
	
	public virtual LibraryItemComponentUnit.UnitType targetUnitType {
		get { return LibraryItemComponentUnit.UnitType.All; }
	}
	
	public DefendState defendState {
		get { return _defendState; }
	}
	
	public virtual int minRadius {
		get { return 0; }
	}

	public virtual int maxRadius {
		get { return 12; }
	}

	public void SetBattleController( IBattleController battleController ) {
		_battleController = battleController;
	}
	
	public virtual Vector3 shotStartPosition {
		get { return positionWorld; }
	}

	public virtual IFieldObject target {
		get { return _target;}
		set {
			// Clearing a held target returns the tower to WaitForTarget. Setting a new target does
			// not start an attack; AttackTarget does.
			if ( _target != null && value == null )
				_defendState = DefendState.WaitForTarget; 
			_target = value;
		}
	}
	
	#endregion

	#region Protected
	protected virtual void CreateShot( Vector3 originPoint, IFieldObject target, int damage ) {
	}
	
	protected virtual void AfterShot() {}
	#endregion
}
