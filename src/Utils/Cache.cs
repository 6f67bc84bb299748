using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Pool of prefab copies. GetFromCache reuses a returned copy (newest first) or instantiates a
    /// new one under the container; returned copies are switched off and, when parkOnReturn is set,
    /// moved back under the container. ActiveItems lists the handed-out copies in hand-out order.
    /// </summary>
    public class Cache<T> where T : Component
    {
        private readonly T _prefab;
        private readonly Transform _container;
        private readonly bool _parkOnReturn;
        private readonly bool _worldPositionStays;
        private readonly Stack<T> _freeItems = new Stack<T>();

        public List<T> ActiveItems { get; private set; }

        public Cache(T prefab, Transform container, bool parkOnReturn = true, bool worldPositionStays = false)
        {
            _prefab = prefab;
            _container = container;
            _parkOnReturn = parkOnReturn;
            _worldPositionStays = worldPositionStays;
            ActiveItems = new List<T>();
        }

        public T GetFromCache()
        {
            T item = _freeItems.Count > 0 ? _freeItems.Pop() : Object.Instantiate(_prefab, _container, _worldPositionStays);
            item.gameObject.SetActive(true);
            ActiveItems.Add(item);
            return item;
        }

        public void ReturnToCache(T item)
        {
            ActiveItems.Remove(item);
            item.gameObject.SetActive(false);
            if (_parkOnReturn)
            {
                item.transform.SetParent(_container, _worldPositionStays);
            }
            _freeItems.Push(item);
        }

        public void ReturnToCacheAll()
        {
            for (int i = ActiveItems.Count - 1; i >= 0; i--)
            {
                ReturnToCache(ActiveItems[i]);
            }
        }
    }
}
