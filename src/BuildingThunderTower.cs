/*
 * Thunder tower that targets only air units, with a 10-frame attack and a 50-frame reload. It
 * fires lightning shots from a point raised 0.7 above its world position.
 */
using UnityEngine;

public class BuildingThunderTower : BuildingTower
{
	public BuildingThunderTower()
		: base() {}
	
	#region Public
	
	public override void OnPopFromCache(LibraryItem libraryItem) {
		base.OnPopFromCache( libraryItem );
		
		_attackDuration = 10;
		_reloadDuration = 50;
		// The cycle is 60 frames: dps 15 gives 15*60/30 = 30 per shot.
		_shotDamage = Mathf.FloorToInt( _libraryItem.tower.dps * (_attackDuration + _reloadDuration) / 30f );
	}
	
	protected override void CreateShot( Vector3 originPoint, IFieldObject target, int damage ) {
		if ( _battleController != null ) {
			// Uses the damage argument, which the base OnUpdate fills with _shotDamage.
			LightningShot shot = Singleton<Effects.EffectFactory>.Instance.GetLightningShot(originPoint, this, target, damage);
			_battleController.AddShot(shot);
		}
	}
	
	public override Vector3 shotStartPosition {
		get {
			Vector3 pos = positionWorld;
			// Only x and y are given, so the returned z is 0.
			return new Vector3( pos.x, positionWorld.y + 0.7f );
		}
	}
	
	public override LibraryItemComponentUnit.UnitType targetUnitType {
		get { return LibraryItemComponentUnit.UnitType.Air; }
	}
	
	#endregion
}
