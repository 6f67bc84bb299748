/*
 * Ice tower with a 20-frame attack and a 40-frame reload. On firing, it asks the battle controller
 * for units within 1.8 of the target's iso position and creates a separate damage-carrying shot
 * for each one.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingTowerOfIce : BuildingTower
{
	public const float ATTACK_AREA_RADIUS = 1.8f;
	
	public BuildingTowerOfIce()
		: base() {}
	
	#region Public
	
	public override void OnPopFromCache(LibraryItem libraryItem) {
		base.OnPopFromCache( libraryItem );
		
		_attackDuration = 20;
		_reloadDuration = 40;
		// The cycle is 60 frames: dps 10 gives 10*60/30 = 20 per shot, and each unit found in the
		// area gets its own shot.
		_shotDamage = Mathf.FloorToInt( _libraryItem.tower.dps * (_attackDuration + _reloadDuration) / 30f );
	}
	
	#endregion
	
	#region Protected

	protected override void CreateShot( Vector3 originPoint, IFieldObject target, int damage ) {
		if ( _battleController != null ) {
			ShotWithFinalFrame shot = null;
			// The area is centred on the target's corner position, not its footprint centre. If no
			// unit is near, no shot is made.
			List<BaseUnit> units = _battleController.GetUnitsNearPoint( new Vector2(target.positionIso.x, target.positionIso.y), ATTACK_AREA_RADIUS );
			foreach (BaseUnit unit in units) {
				shot = Singleton<Effects.EffectFactory>.Instance.GetShotWithFinalFrame(originPoint, this, unit, damage, 10);
				_battleController.AddShot(shot);
			}
		}
	}

	#endregion
}
