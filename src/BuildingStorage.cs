/*
 * Storage building with the same one-at-a-time robbery effect on damage, keyed to the stored
 * resource rather than a produced one. It also has a fill display that maps a 0–1 value to a frame
 * on each multi-frame sprite layer.
 */
using UnityEngine;
using System.Collections;
using Effects;

public class BuildingStorage : BaseBuilding
{
	private Coroutine _crtRobberyEffect = null;
	
	public BuildingStorage() : base() {}
	
	#region Public
	
	public override void AddDamage( int damage ) {
		base.AddDamage(damage);
		
		// A non-null handle means an effect is still inside its one-second window, so further hits
		// start nothing.
		if ( _crtRobberyEffect == null ) {
			_crtRobberyEffect = StartCoroutine( CrtRobberyEffect() );
		}
	}
	
	private IEnumerator CrtRobberyEffect() {
		Vector3 pos = centerWorld;
		pos.z += _visualObject.zSortingValue - 0.01f;
		
		EffectFactoryItem effect = Singleton<EffectFactory>.Instance.GetLinesGlowEffect();
		effect.transform.SetParent( _transform );
		effect.transform.position = pos;
		
		ParticleSystem ps  = effect.gameObject.GetComponent<ParticleSystem>();
		ps.Play();
		
		EffectFlyingIcon iconEffect = Singleton<EffectFactory>.Instance.GetEffectFlyingIcon();
		iconEffect.sprite = Singleton<SerializedSpritesList>.Instance.GetResourceIcon( libraryItem.storage.productId );
		iconEffect.transform.SetParent( _transform );
		
		pos.y += 1.0f;
		iconEffect.transform.position = pos;
		
		Singleton<AudioManager>.Instance.PlaySteal( libraryItem.storage.productId );

		yield return new WaitForSeconds(1.0f);
		
		_crtRobberyEffect = null;
	}

	public void RefreshFillProgress( float value ) {
		foreach ( SpriteRendererObject layer in _visualObject.layers ) {
			if ( layer.totalFrames > 1 ) {
				// Scales value to the frame range: 0.5 on an 11-frame layer gives (int)(0.5*10) =
				// 5, and 1 gives the last frame, 10. Truncation keeps 0.99 at frame 9.
				layer.currentFrame = (int)(value * (layer.totalFrames - 1));
			}
		}
	}

	#endregion

	#region Properties
	public int capacity {
		get { return _libraryItem.storage.capacity; }
	}
	
	public string productId {
		get { return _libraryItem.storage.productId; }
	}
	#endregion
}
