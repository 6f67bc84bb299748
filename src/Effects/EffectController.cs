/*
 * Puts visual effects on the field. Each Show method takes an item from the effect factory
 * singleton, parents it under the serialized container and sets its world position, with z chosen
 * for depth. Callers reach the controller through the static instance set in Awake, and the last
 * controller to run Awake becomes that instance. The explosion methods also play a sound through
 * the audio manager and shake the camera held by the game instance. Fire and smoke are scattered
 * at random inside a building's isometric footprint, while craters always go to a fixed depth.
 */
using UnityEngine;

namespace Effects
{
    /// <summary>
    /// Display effects on the field
    /// </summary>
    public class EffectController : MonoBehaviour
    {
        /// <summary> Singleton instance </summary>
        public static EffectController instance {
            // Null until Awake runs, so callers that run earlier see no controller.
            get;
            private set;
        }

        [SerializeField]
        private Transform _transform;
        [SerializeField]
        private EffectFactory _factory;

        private void Awake()
        {
            instance = this;
        }

        public void OnCreate()
        {}

        /// <summary>
        /// Display the effect of dust from construction
        /// </summary>
        /// <returns>The effect construction dust.</returns>
        /// <param name="positionIso">Isometric coordinates</param>
        /// <param name="sizeX">Size X.</param>
        /// <param name="sizeY">Size Y.</param>
        public GameObject ShowEffectConstructionDust (IsoPoint positionIso, int sizeX, int sizeY)
        {
            return null;
        }

        /// <summary>
        /// Display the effect of fire on destroyed buildings
        /// </summary>
        /// <returns>The effect ruin fire.</returns>
        /// <param name="positionIso">Position iso.</param>
        /// <param name="sizeX">Size x.</param>
        /// <param name="sizeY">Size y.</param>
        public EffectFactoryItem ShowEffectRuinFire (IsoPoint positionIso, int sizeX, int sizeY)
        {
            EffectFactoryItem obj = Singleton<Effects.EffectFactory>.Instance.GetEffectRuinFire();
            // With worldPositionStays false the item keeps its local values. The world position is
            // then set explicitly, so placement does not depend on the container's transform.
            obj.transform.SetParent (_transform, false);

            // Picks a random point set 0.3 in from each edge of the footprint. For positionIso
            // (10, 20) and size 3×3, x falls in 10.3..12.7 and y in 20.3..22.7.
            Vector2 pos = new Vector2 (
                Random.Range (positionIso.x + 0.3f, positionIso.x + sizeX - 0.3f),
                Random.Range (positionIso.y + 0.3f, positionIso.y + sizeY - 0.3f));

            Vector3 vec = IsoMath.isoToWorld2 (pos.x, pos.y);
            // z follows world y, so depth order tracks height on screen. The 0.1 makes z slightly
            // lower than that of anything else placed at the same y.
            obj.transform.position = new Vector3 (vec.x, vec.y, vec.y - 0.1f);
            return obj;
        }

        /// <summary>
        /// Display the effect of smoke on destroyed buildings
        /// </summary>
        /// <returns>The effect ruin smoke.</returns>
        /// <param name="positionIso">Position iso.</param>
        /// <param name="sizeX">Size x.</param>
        /// <param name="sizeY">Size y.</param>
        public EffectRuinSmoke ShowEffectRuinSmoke (IsoPoint positionIso, int sizeX, int sizeY)
        {
            EffectRuinSmoke obj = Singleton<Effects.EffectFactory>.Instance.GetEffectRuinSmoke();
            obj.transform.SetParent (_transform, false);

            // Uses the same inset scatter and z rule as ShowEffectRuinFire.
            Vector2 pos = new Vector2 (
                              Random.Range (positionIso.x + 0.3f, positionIso.x + sizeX - 0.3f),
                              Random.Range (positionIso.y + 0.3f, positionIso.y + sizeY - 0.3f));
            
            Vector3 vec = IsoMath.isoToWorld2 (pos.x, pos.y);
            obj.transform.position = new Vector3 (vec.x, vec.y, vec.y - 0.1f);
            return obj;
        }

        public EffectBuildingDamage ShowParticleHitBuilding(Vector3 positionWorld)
        {
            EffectBuildingDamage obj = Singleton<Effects.EffectFactory>.Instance.GetEffectBuildingDamage();
            obj.transform.SetParent (_transform, false);

            // Hit particles take z equal to world y with no offset. EffectBuildingDamage reads
            // this position again one frame after it is shown.
            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, positionWorld.y);
            return obj;
        } 

        public EffectFactoryItem ShowBigExplosionEffect (Vector3 positionWorld)
        {
            EffectFactoryItem obj = Singleton<Effects.EffectFactory>.Instance.GetExplosionEffect();
            obj.transform.SetParent (_transform, false);
            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, positionWorld.y);
            // Shake(strength, duration) keeps the camera's current amplitudes and speeds. Big
            // explosions use strength 6 for 1 second, while the small and cannon-core ones use 4.
            Singleton<AudioManager>.Instance.PlayExplosion ();
            // Game.instance and its CameraShaker must exist here, or the call throws.
            Game.instance.CameraShaker.Shake (6f, 1f);
            return obj;
        }

        public EffectFactoryItem ShowSmallExplosionEffect (Vector3 positionWorld)
        {
            EffectFactoryItem obj = Singleton<Effects.EffectFactory>.Instance.GetDustExplosionEffect();
            obj.transform.SetParent (_transform, false);
            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, positionWorld.y);
            Singleton<AudioManager>.Instance.PlaySmallExplosion ();
            Game.instance.CameraShaker.Shake (4f, 1f);
            return obj;
        }

        public EffectFactoryItem ShowCannonCoreExplosionEffect (Vector3 positionWorld)
        {
            EffectFactoryItem obj = Singleton<Effects.EffectFactory>.Instance.GetDustExplosionSmallEffect();
            obj.transform.SetParent (_transform, false);
            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, positionWorld.y);
            Singleton<AudioManager>.Instance.PlaySmallExplosion ();
            Game.instance.CameraShaker.Shake (4f, 1f);
            return obj;
        }

        /// <summary>
        /// Display the effect when deploy military units
        /// </summary>
        /// <returns>The effect deploy unit.</returns>
        /// <param name="positionWorld">Position world.</param>
		public GameObject ShowEffectDeployUnit(Vector3 positionWorld)
		{
			return null;
		}

		/// <summary>
		/// Display the effect of a magical attack
		/// </summary>
		/// <returns> The effects magic attack.</returns>
		/// <param name="positionOrigin">Position origin.</param>
		/// <param name="positionTarget">Position target.</param>
        public EffectMagicAttack ShowEffectMagicAttack(Vector3 positionOrigin, Vector3 positionTarget)
		{
            EffectMagicAttack obj = Singleton<Effects.EffectFactory>.Instance.GetEffectMagicAttack();
            obj.transform.SetParent (_transform, false);
            // Only the start point is applied to the returned effect.
            obj.transform.position = positionOrigin;

            return obj;
		}
     
		#region Effect Skeleton Crater 

        public EffectCrater ShowEffectCrater2x2 (Vector3 positionWorld)
		{
            EffectCrater obj = Singleton<Effects.EffectFactory>.Instance.GetEffectCrater2x2();
            obj.transform.SetParent (_transform, false);

            // Craters ignore world y for depth and sit at z 9, so every crater shares one depth
            // whatever its height on screen.
            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, 9);

            return obj;
        }

        public EffectCrater ShowEffectCrater3x3 (Vector3 positionWorld)
        {
            EffectCrater obj = Singleton<Effects.EffectFactory>.Instance.GetEffectCrater3x3();
            obj.transform.SetParent (_transform, false);

            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, 9);

            return obj;
        }

        public EffectCrater ShowEffectCrater4x4 (Vector3 positionWorld)
        {
            EffectCrater obj = Singleton<Effects.EffectFactory>.Instance.GetEffectCrater4x4();
            obj.transform.SetParent (_transform, false);

            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, 9);

            return obj;
        }

        public EffectCrater ShowEffectCrater5x5 (Vector3 positionWorld)
        {
            EffectCrater obj = Singleton<Effects.EffectFactory>.Instance.GetEffectCrater5x5();
            obj.transform.SetParent (_transform, false);

            obj.transform.position = new Vector3 (positionWorld.x, positionWorld.y, 9);

            return obj;
        }

        #endregion
    }
}
