/*
 * Keeps one instance each of the home, battle and visit simulations, each on its own child game
 * object, and tracks which one is active by which transform it is parented to. OnCreate must run
 * first because it builds the dictionary that every other method reads. ExtractSimulation moves an
 * instance under the simulator transform, and ReturnSimulation moves it back under this object.
 * Because this object deactivates itself after setup, a simulation parked here is inactive in the
 * hierarchy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Scripts.Simulation.Abstract;

namespace Assets.Scripts.Simulation
{
    public class SimulationsCache : MonoBehaviour
    {
        #region Private Fields

        /// <summary>
        /// The _transform cache.
        /// </summary>
        private Transform _transformCache;

        /// <summary>
        /// The _transform simulator.
        /// </summary>
        private Transform _transformSimulator;

        /// <summary>
        /// The _cache.
        /// </summary>
        private Dictionary<Type, AbstractSimulation> _cache;

        #endregion

        #region Operation Methods

        /// <summary>
        /// Call once to create cache.
        /// </summary>
        /// <param name="transformSimulator">Transform simulator.</param>
        public void OnCreate(Transform transformSimulator)
        {
            _transformSimulator = transformSimulator;
            _transformCache = this.transform;
            _cache = new Dictionary<Type, AbstractSimulation>();

            // init _home simulation
            Type smtype = typeof(HomeSimulation);
            // Every simulation lives on a fresh game object under this cache. Home is prepared
            // through Initialize, while battle and visit are prepared through OnCreate.
            GameObject smgo = new GameObject("Simulation_" + smtype);
            smgo.transform.SetParent(_transformCache);
            var newsm = smgo.AddComponent<HomeSimulation>();
            newsm.Initialize();

            // Dictionary.Add throws on a duplicate key, so each type can be registered only once
            // per OnCreate call.
            _cache.Add(smtype, newsm);

            // init Battle simulation
            smtype = typeof(BattleSimulation);
            smgo = new GameObject("Simulation_" + smtype);
            smgo.transform.SetParent(_transformCache);
            var newsmII = smgo.AddComponent<BattleSimulation>();
            newsmII.OnCreate();

            _cache.Add(smtype, newsmII);

            // init Visit simulation
            smtype = typeof(VisitSimulation);
            smgo = new GameObject("Simulation_" + smtype);
            smgo.transform.SetParent(_transformCache);
            var simVisit = smgo.AddComponent<VisitSimulation>();
            simVisit.OnCreate();

            _cache.Add(smtype, simVisit);
            // Deactivating the cache makes every child simulation inactive in the hierarchy until
            // it is extracted.
            this.gameObject.SetActive(false);
        }

        public T ExtractSimulation<T>() 
            where T : AbstractSimulation
        {
            // The casts in both generic wrappers pass a null from a missing type through as null.
            return (T)ExtractSimulation(typeof(T));
        }

        public T GetSimulation<T>()
            where T : AbstractSimulation
        {
            return (T)GetSimulation(typeof(T));
        }

        /// <summary>
        /// Entries are never removed, so each extract of the same type hands out the same instance
        /// again. An unregistered type returns null.
        /// </summary>
        public AbstractSimulation ExtractSimulation(Type type)
        {
            if (_cache.ContainsKey(type))
            {
                var sim = _cache[type];
                sim.transform.SetParent(_transformSimulator);
                return sim;
            }

            return null;
        }

        /// <summary>
        /// Unlike ExtractSimulation, this leaves the parent unchanged, so data can be set on a
        /// simulation while it is still parked.
        /// </summary>
        public AbstractSimulation GetSimulation(Type type)
        {
            if (_cache.ContainsKey(type))
            {
                return _cache[type];
            }

            return null;
        }

        public void ReturnSimulation(AbstractSimulation simulation)
        {
            // Accepts any simulation; it does not check that the instance came from this cache.
            simulation.transform.SetParent(_transformCache);
        }

        #endregion
    }
}
