/*
 * Pools effect and shot instances per prefab, so repeated effects reuse finished objects instead
 * of instantiating new ones. Every public getter goes through Get, which pops a finished instance
 * or creates one. Shot getters then hand the shot its origin, target and damage, and some effect
 * getters add components their callers use. Each item is created with ReturnToPool as its finish
 * callback, so it goes back to the pool of the prefab it came from. Shots and long-lived effects
 * are asked for with a lifetime of 0, one-shot effects with EFFECT_TIME_TO_LIVE.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Effects
{
    /// <summary>
    /// Hands out pooled effects and shots. Each kind comes from its prefab (a slot here or in
    /// PrefabsList): a new instance is made with Instantiate only when no finished one of that
    /// prefab waits in the pool. A finished effect goes back to its pool, inactive, under the factory.
    /// </summary>
    public class EffectFactory : Singleton<EffectFactory>
    {
        /// <summary>
        /// Lifetime of one-shot effects whose prefab is a blank placeholder without its own setting.
        /// </summary>
        private const float EFFECT_TIME_TO_LIVE = 2f;

        /// <summary>
        /// Shot getters pass a lifetime of 0, so unless the prefab sets its own lifetime, a shot
        /// stays out until Finish is called.
        /// </summary>
        [SerializeField, Header("Shots")]
        private GameObject _arrowShot;
        [SerializeField]
        private GameObject _cannonShot;
        [SerializeField]
        private GameObject _mortarShot;
        [SerializeField]
        private GameObject _fireShot;
        [SerializeField]
        private GameObject _lightningShot;
        [SerializeField]
        private GameObject _scumExplosion;
        [SerializeField]
        private GameObject _shotWithFinalFrame;
        [SerializeField]
        private GameObject _fireBallShot;
        [SerializeField]
        private GameObject _stoneFallShot;
        [SerializeField]
        private GameObject _stoneShot;
        [SerializeField]
        private GameObject _hurricaneShot;

        /// <summary>
        /// Effects asked for with EFFECT_TIME_TO_LIVE get it only when the prefab's own _timeToLive
        /// is 0 or less.
        /// </summary>
        [SerializeField, Header("Effects")]
        private GameObject _dustExplosion;
        [SerializeField]
        private GameObject _dustExplosionSmall;
        [SerializeField]
        private GameObject _effectRuinFire;
        [SerializeField]
        private GameObject _effectRuinSmoke;
        [SerializeField]
        private GameObject _effectBuildingDamage;
        [SerializeField]
        private GameObject _effectMagicAttack;
        [SerializeField]
        private GameObject _effectCrater2x2;
        [SerializeField]
        private GameObject _effectCrater3x3;
        [SerializeField]
        private GameObject _effectCrater4x4;
        [SerializeField]
        private GameObject _effectCrater5x5;
        [SerializeField]
        private GameObject _effectFlyingIcon;
        [SerializeField]
        private GameObject _effectGUIFlyingText;
        [SerializeField]
        private GameObject _effectUnitDeploy;
        [SerializeField]
        private GameObject _collectProductText;
        [SerializeField]
        private GameObject _finishBuildingEffect;
        [SerializeField]
        private GameObject _refillResourcesEffect;

        /// <summary>
        /// Keyed by the prefab asset, not the instance; each stack holds that prefab's finished,
        /// inactive instances. An entry is made the first time a prefab is asked for and is never
        /// removed.
        /// </summary>
        private readonly Dictionary<GameObject, Stack<EffectFactoryItem>> _pools = new Dictionary<GameObject, Stack<EffectFactoryItem>>();

        #region Shots

        public ArrowShot GetArrowShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
        {
            // OnCreateShot runs after Get has shown the item, on every hand-out, so a reused shot
            // gets a fresh origin, target and damage.
            ArrowShot shot = Get<ArrowShot>(_arrowShot, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage);
            return shot;
        }

        public CannonShot GetCannonShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
        {
            CannonShot shot = Get<CannonShot>(_cannonShot, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage);
            return shot;
        }

        public MortarShot GetMortarShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage, float radius)
        {
            MortarShot shot = Get<MortarShot>(_mortarShot, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage, radius);
            return shot;
        }

        public FireShot GetFireShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
        {
            FireShot shot = Get<FireShot>(_fireShot, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage);
            return shot;
        }

        public LightningShot GetLightningShot(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
        {
            LightningShot shot = Get<LightningShot>(_lightningShot, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage);
            return shot;
        }

        public ScumExplosion GetScumExplosion(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage)
        {
            ScumExplosion shot = Get<ScumExplosion>(_scumExplosion, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage);
            return shot;
        }

        public ShotWithFinalFrame GetShotWithFinalFrame(Vector3 originPoint, IFieldObject origin, IFieldObject target, int damage, int finalFrame)
        {
            ShotWithFinalFrame shot = Get<ShotWithFinalFrame>(_shotWithFinalFrame, 0f);
            shot.OnCreateShot(originPoint, origin, target, damage, finalFrame);
            return shot;
        }

        public FireBallShot GetFireBallShot(BaseSpell origin, IFieldObject target, int damage)
        {
            FireBallShot shot = Get<FireBallShot>(_fireBallShot, 0f);
            shot.OnCreateShot(origin, target, damage);
            return shot;
        }

        public StoneFallShot GetStoneFallShot(BaseSpell origin, List<IsoPoint> damageZone, IBattleController battleController, int damage, int duration, int initialFrame)
        {
            StoneFallShot shot = Get<StoneFallShot>(_stoneFallShot, 0f);
            shot.OnCreateShot(origin, damageZone, battleController, damage, duration, initialFrame);
            return shot;
        }

        public StoneShot GetStoneShot(IFieldObject origin, IsoPoint offset)
        {
            StoneShot shot = Get<StoneShot>(_stoneShot, 0f);
            shot.OnCreateShot(origin, offset);
            return shot;
        }

        public HurricaneShot GetHurricaneShot(BaseSpell origin, List<IsoPoint> damageZone, IBattleController battleController, int damage, int duration, int initialFrame)
        {
            HurricaneShot shot = Get<HurricaneShot>(_hurricaneShot, 0f);
            shot.OnCreateShot(origin, damageZone, battleController, damage, duration, initialFrame);
            return shot;
        }

        #endregion

        #region Battle effects

        public EffectFactoryItem GetExplosionEffect()
        {
            // The explosion prefab comes from PrefabsList rather than a slot here; its pool is
            // still keyed by that prefab.
            return Get<EffectFactoryItem>(Singleton<PrefabsList>.Instance.buildingExplosion, EFFECT_TIME_TO_LIVE);
        }

        public EffectFactoryItem GetDustExplosionEffect()
        {
            return Get<EffectFactoryItem>(_dustExplosion, EFFECT_TIME_TO_LIVE);
        }

        public EffectFactoryItem GetDustExplosionSmallEffect()
        {
            return Get<EffectFactoryItem>(_dustExplosionSmall, EFFECT_TIME_TO_LIVE);
        }

        /// <summary>
        /// Ruin fire and smoke burn until the battle finishes them.
        /// </summary>
        public EffectFactoryItem GetEffectRuinFire()
        {
            return Get<EffectFactoryItem>(_effectRuinFire, 0f);
        }

        public EffectRuinSmoke GetEffectRuinSmoke()
        {
            return Get<EffectRuinSmoke>(_effectRuinSmoke, 0f);
        }

        /// <summary>
        /// Debris finishes itself when its flight ends.
        /// </summary>
        public EffectBuildingDamage GetEffectBuildingDamage()
        {
            return Get<EffectBuildingDamage>(_effectBuildingDamage, 0f);
        }

        public EffectMagicAttack GetEffectMagicAttack()
        {
            return Get<EffectMagicAttack>(_effectMagicAttack, EFFECT_TIME_TO_LIVE);
        }

        public EffectCrater GetEffectCrater2x2()
        {
            return Get<EffectCrater>(_effectCrater2x2, EFFECT_TIME_TO_LIVE);
        }

        public EffectCrater GetEffectCrater3x3()
        {
            return Get<EffectCrater>(_effectCrater3x3, EFFECT_TIME_TO_LIVE);
        }

        public EffectCrater GetEffectCrater4x4()
        {
            return Get<EffectCrater>(_effectCrater4x4, EFFECT_TIME_TO_LIVE);
        }

        public EffectCrater GetEffectCrater5x5()
        {
            return Get<EffectCrater>(_effectCrater5x5, EFFECT_TIME_TO_LIVE);
        }

        public EffectGUIFlyingText GetEffectGUIFlyingText()
        {
            return Get<EffectGUIFlyingText>(_effectGUIFlyingText, EFFECT_TIME_TO_LIVE);
        }

        public EffectFactoryItem GetEffectUnitDeploy()
        {
            // Goes through GetParticles, so it gets EFFECT_TIME_TO_LIVE and a ParticleSystem if
            // its prefab has none.
            return GetParticles(_effectUnitDeploy);
        }

        #endregion

        #region Village effects

        public EffectFactoryItem GetCollectCoinsEffect()
        {
            return GetParticles(Singleton<PrefabsList>.Instance.ParticlesCollectCoins);
        }

        public EffectFactoryItem GetLinesGlowEffect()
        {
            return GetParticles(Singleton<PrefabsList>.Instance.ParticlesLinesGlow);
        }

        public EffectFactoryItem GetRefillResourcesEffect()
        {
            return GetParticles(_refillResourcesEffect);
        }

        public EffectFlyingIcon GetEffectFlyingIcon()
        {
            return Get<EffectFlyingIcon>(_effectFlyingIcon, EFFECT_TIME_TO_LIVE);
        }

        /// <summary>
        /// Amount and resource icon; a blank placeholder prefab gets the Text and Image children the
        /// caller fills.
        /// </summary>
        public EffectFactoryItem GetCollectProductText()
        {
            // The checks run on every hand-out, but added children stay on the pooled instance, so
            // each is added only once per instance.
            EffectFactoryItem item = Get<EffectFactoryItem>(_collectProductText, EFFECT_TIME_TO_LIVE);
            if (item.GetComponentInChildren<Text>() == null)
                AddChild(item).AddComponent<Text>();
            if (item.GetComponentInChildren<Image>() == null)
                AddChild(item).AddComponent<Image>();
            return item;
        }

        public EffectFactoryItem GetFinishBuildingEffect()
        {
            EffectFactoryItem item = Get<EffectFactoryItem>(_finishBuildingEffect, EFFECT_TIME_TO_LIVE);
            // Added once; the component stays on the pooled instance for later hand-outs.
            if (item.GetComponent<UpgradeFinishedEffect>() == null)
                item.gameObject.AddComponent<UpgradeFinishedEffect>();
            return item;
        }

        #endregion

        /// <summary>
        /// A particle effect; a blank placeholder prefab gets the (blank) ParticleSystem the callers play.
        /// </summary>
        private EffectFactoryItem GetParticles(GameObject prefab)
        {
            EffectFactoryItem item = Get<EffectFactoryItem>(prefab, EFFECT_TIME_TO_LIVE);
            // As with the children above, the component added here stays with the pooled instance.
            if (item.GetComponent<ParticleSystem>() == null)
                item.gameObject.AddComponent<ParticleSystem>();
            return item;
        }

        private static GameObject AddChild(EffectFactoryItem item)
        {
            // Named after the item and parented with worldPositionStays false, so it sits at the
            // item's local origin.
            GameObject child = new GameObject(item.name);
            child.transform.SetParent(item.transform, false);
            return child;
        }

        /// <summary>
        /// Takes a finished instance of the prefab from its pool (skipping any destroyed with a
        /// parent meanwhile) or instantiates a new one; a prefab without the component gets it, with
        /// the given lifetime. The instance is activated and shown.
        /// </summary>
        private T Get<T>(GameObject prefab, float timeToLive) where T : EffectFactoryItem
        {
            Stack<EffectFactoryItem> pool;
            // A prefab seen for the first time gets an empty pool, so ReturnToPool always finds a
            // stack for the item's sourcePrefab.
            if (!_pools.TryGetValue(prefab, out pool))
            {
                pool = new Stack<EffectFactoryItem>();
                _pools.Add(prefab, pool);
            }

            T item = null;
            // Popped entries are dropped when Unity reports them destroyed (its == null gives
            // true) or when they are not a T, as when the same prefab was asked for under another
            // type. Dropped entries are not put back.
            while (item == null && pool.Count > 0)
                item = pool.Pop() as T;

            if (item == null)
            {
                // Instantiated without a parent; it goes under the factory only when returned.
                GameObject instance = Instantiate(prefab);
                item = instance.GetComponent<T>();
                if (item == null)
                    item = instance.AddComponent<T>();
                // A prefab's own lifetime wins; the argument only fills a zero or negative one,
                // and only at creation. A reused instance keeps that lifetime: _dustExplosion with
                // _timeToLive 0 lives 2 s, while one set to 5 keeps 5.
                if (item.timeToLive <= 0f)
                    item.timeToLive = timeToLive;
                // Registers ReturnToPool as the Finish callback and records prefab as
                // sourcePrefab, the pool key ReturnToPool uses.
                item.OnCreate(prefab, ReturnToPool);
            }

            // Activated before OnShow because Finish left the instance inactive; OnShow then
            // restarts its lifetime count.
            item.gameObject.SetActive(true);
            item.OnShow();
            return item;
        }

        private void ReturnToPool(EffectFactoryItem item)
        {
            // Moved under the factory, keeping its local values; it is already inactive, because
            // Finish deactivates it before calling back.
            item.transform.SetParent(transform, false);
            _pools[item.sourcePrefab].Push(item);
        }
    }
}
