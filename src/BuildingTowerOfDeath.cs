/*
 * Tower of death with a long 70-frame attack and a 150-frame reload. Its shots are made as shots
 * with a final frame, with 15 passed as the extra argument.
 */
using UnityEngine;

public class BuildingTowerOfDeath : BuildingTower
{
	public BuildingTowerOfDeath() : base() {}
	
	#region Public
	
	public override void OnPopFromCache(LibraryItem libraryItem) {
		base.OnPopFromCache( libraryItem );
		
		_attackDuration = 70;
		_reloadDuration = 150;
		// The cycle is 220 frames: dps 3 gives 3*220/30 = 22 per shot.
		_shotDamage = Mathf.FloorToInt( _libraryItem.tower.dps * (_attackDuration + _reloadDuration) / 30f );
	}
	
	#endregion
	
	protected override void CreateShot( Vector3 originPoint, IFieldObject target, int damage ) {
		if ( _battleController != null ) {
			BaseShot shot = Singleton<Effects.EffectFactory>.Instance.GetShotWithFinalFrame(originPoint, this, target, damage, 15);
			_battleController.AddShot(shot);
		}
	}
}
