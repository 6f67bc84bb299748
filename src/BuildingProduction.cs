/*
 * Production building that plays a short robbery effect when damaged: a glow particle and a flying
 * icon of the produced resource over the building, plus a steal sound. A coroutine handle allows
 * only one effect at a time; the handle is cleared one second after the effect starts, so hits
 * within that second add nothing. It can also start and stop animation on its multi-frame sprite
 * layers.
 */
using UnityEngine;
using System.Collections;
using Effects;

public class BuildingProduction : BaseBuilding
{
	private Coroutine _crtRobberyEffect = null;
	
	public BuildingProduction() : base() {}
	
	#region Public
	
	public override void AddDamage( int damage ) {
		base.AddDamage(damage);
		
		if ( _crtRobberyEffect == null ) {
			_crtRobberyEffect = StartCoroutine( CrtRobberyEffect() );
		}
	}
	
	private IEnumerator CrtRobberyEffect() {
		Vector3 pos = centerWorld;
		// Z takes the building's sorting value less 0.01, which places the effect against the
		// building's own layers.
		pos.z += _visualObject.zSortingValue - 0.01f;
		
		EffectFactoryItem effect = Singleton<EffectFactory>.Instance.GetLinesGlowEffect();
		effect.transform.SetParent( _transform );
		effect.transform.position = pos;
		
		ParticleSystem ps  = effect.gameObject.GetComponent<ParticleSystem>();
		ps.Play();

		EffectFlyingIcon iconEffect = Singleton<EffectFactory>.Instance.GetEffectFlyingIcon();
		iconEffect.sprite = Singleton<SerializedSpritesList>.Instance.GetResourceIcon( libraryItem.production.productId );
		iconEffect.transform.SetParent( _transform );
		
		pos.y += 1.0f;
		iconEffect.transform.position = pos;
		
		Singleton<AudioManager>.Instance.PlaySteal( libraryItem.production.productId );

		yield return new WaitForSeconds(1.0f);
		
		// Clearing the handle lets the next AddDamage start a new effect.
		_crtRobberyEffect = null;
	}

	public void AnimationPlay() {
		if ( _visualObject != null ) {
			foreach ( SpriteRendererObject layer in _visualObject.layers ) {
				// Only layers with more than one frame are animated; single-frame layers stay
				// static.
				if ( layer.totalFrames > 1 )
					layer.Play();
			}
		}
	}

	public void AnimationStop() {
		if ( _visualObject != null ) {
			foreach ( SpriteRendererObject layer in _visualObject.layers ) {
				if ( layer.playing )
					layer.Stop();
			}
		}
	}
	
	#endregion
	
	#region Properties
	
	public int capacity {
		get { return _libraryItem.storage.capacity; }
	}
	
	public string productId {
		get { return _libraryItem.production.productId; }
	}
	
	#endregion
}
