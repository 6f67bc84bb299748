/*
 * Lists an army's units as pooled BattleFinishArmyPanelItem tiles. OnCreate seeds the pool with
 * _firstItem and hides the cache container. OnShow takes a tile for each unit type with a positive
 * count, and OnHide returns every shown tile to the cache, so tiles are reused rather than
 * destroyed. OnCreate must run first because it creates both stacks.
 */
using System.Collections;
using System.Collections.Generic;
using GUI.ArmyPanels;
using UnityEngine;
using UnityEngine.UI;

namespace GUI.ArmyPanels
{
    public class BattleFinishArmyPanel : MonoBehaviour
    {
        [SerializeField]
        private BattleFinishArmyPanelItem _firstItem;
        [SerializeField]
        private RectTransform _container;
        [SerializeField]
        private RectTransform _containerCache;

        // private
        private Stack<BattleFinishArmyPanelItem> _items;
        /// <summary>
        /// Parked tiles under the hidden cache container; _items holds the tiles currently under
        /// _container.
        /// </summary>
        private Stack<BattleFinishArmyPanelItem> _cachedItems;

        public void OnCreate()
        {
            _cachedItems = new Stack<BattleFinishArmyPanelItem>();
            _items = new Stack<BattleFinishArmyPanelItem>();
            _containerCache.gameObject.SetActive(false);
            AddToCache(_firstItem);
        }

        public void OnShow(IBattleArmyItemsHolder army, bool showAll)
        {
            for (int i = 0; i < army.numOfArmyItems; ++i)
            {
                // With showAll false, the count is total minus GetNumOfUnitByIdx; for example 10
                // and 3 give 7. Types whose count is zero or less get no tile.
                int num = showAll ? army.GetTotalNumOfUnitByIdx(i) : army.GetTotalNumOfUnitByIdx(i) - army.GetNumOfUnitByIdx(i);
                if (num > 0)
                {
                    BattleFinishArmyPanelItem armyPanelItem = GetFromCache();
                    armyPanelItem.LibraryItem = army.GetLibraryItemOfUnitByIdx(i);
                    armyPanelItem.Count = num;
                    _items.Push(armyPanelItem);
                }
            }
        }

        public void OnHide()
        {
            while (_items.Count > 0)
            {
                BattleFinishArmyPanelItem item = _items.Pop();
                AddToCache(item);
            }
        }

        private BattleFinishArmyPanelItem GetFromCache()
        {
            BattleFinishArmyPanelItem panelItem;
            if (_cachedItems.Count > 0)
            {
                panelItem = _cachedItems.Pop();
                panelItem.gameObject.transform.SetParent(_container);
                // SetParent keeps the world transform by default, which can change the local
                // scale, so the scale is reset to one.
                panelItem.gameObject.transform.localScale = Vector2.one;
            }
            else
            {
                // When the cache is empty, a clone of _firstItem is made. The caller then
                // overwrites LibraryItem and Count, so whatever the clone copied is replaced.
                var instance = Instantiate(_firstItem.gameObject);
                instance.transform.SetParent(_container);
                instance.transform.localScale = Vector2.one;
                panelItem = instance.GetComponent<BattleFinishArmyPanelItem>();
            }

            return panelItem;
        }

        private void AddToCache(BattleFinishArmyPanelItem item)
        {
            // Parenting under the inactive cache container hides the tile without deactivating it.
            item.transform.SetParent(_containerCache);
            _cachedItems.Push(item);
        }
    }
}
