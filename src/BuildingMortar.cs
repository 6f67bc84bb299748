/*
 * Mortar tower that fires only at ground units, with a 20-frame attack and a 50-frame reload. Each
 * shot is a mortar shell that hits an area of radius 1.8 around the target.
 */
using UnityEngine;

public class BuildingMortar : BuildingTower
{
	private const float ATTACK_AREA_RADIUS = 1.8f;

	public BuildingMortar()
		: base() {}
	
	#region Public
	
	public override void OnPopFromCache(LibraryItem libraryItem) {
		base.OnPopFromCache( libraryItem );
		
		_attackDuration = 20;
		_reloadDuration = 50;
		// Damage per shot is dps times the cycle length in frames, divided by 30: dps 30 gives
		// 30*70/30 = 70.
		_shotDamage = Mathf.FloorToInt( _libraryItem.tower.dps * (_attackDuration + _reloadDuration) / 30f );
	}
	
	#endregion
	
	#region Protected

	protected override void CreateShot( Vector3 originPoint, IFieldObject target, int damage ) {
		if ( _battleController != null ) {
			// Passes the stored _shotDamage, not the damage argument.
			MortarShot shot = Singleton<Effects.EffectFactory>.Instance.GetMortarShot(originPoint, this, target, _shotDamage, ATTACK_AREA_RADIUS);
			_battleController.AddShot(shot);
		}
	}
	
	public override LibraryItemComponentUnit.UnitType targetUnitType {
		get { return LibraryItemComponentUnit.UnitType.Ground; }
	}
	
	#endregion
}
