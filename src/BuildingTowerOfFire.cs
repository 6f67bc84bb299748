/*
 * Tower of fire with a 20-frame attack and a 70-frame reload. Its reach is capped at 9 instead of
 * 12, and its fire shots are created without a target object.
 */
using UnityEngine;

public class BuildingTowerOfFire : BuildingTower
{
	public BuildingTowerOfFire()
		: base() {}
	
	#region Public
	
	public override void OnPopFromCache(LibraryItem libraryItem) {
		base.OnPopFromCache( libraryItem );
		
		_attackDuration = 20;
		_reloadDuration = 70;
		_shotDamage = Mathf.FloorToInt( _libraryItem.tower.dps * (_attackDuration + _reloadDuration) / 30f );
	}

	protected override void CreateShot( Vector3 originPoint, IFieldObject target, int damage ) {
		if ( _battleController != null ) {
			// The target is passed as null, so the shot gets only its origin, its owner and the
			// damage.
			FireShot shot = Singleton<Effects.EffectFactory>.Instance.GetFireShot(originPoint, this, null, damage);
			_battleController.AddShot(shot);
		}
	}
	
	public override int maxRadius {
		get { return 9; }
	}
	
	#endregion
}
