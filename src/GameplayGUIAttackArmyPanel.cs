/*
 * Shows the attacking army as a row of clickable slots, one per army entry, and tracks which slot
 * is selected. OnCreate must run first, because it builds the item pool and parks the template
 * item in it. OnShow takes items from the pool, fills them from the army holder and wires their
 * clicks to the selection setter. OnHide returns them to the pool. Spare items and the hidden
 * selection frame sit under _containerCache, while visible ones sit under _container, whose
 * horizontal offset OnShow resets to zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameplayGUIAttackArmyPanel : MonoBehaviour
{
    [SerializeField]
    private GameplayGUIAttackArmyPanelItem _firstArmyPanelItem;

    [SerializeField]
    private GameObject _selectionFrame;

    [SerializeField]
    private RectTransform _container;
    [SerializeField]
    private RectTransform _containerCache;

    /// <summary>
    /// Pool of spare items, last in first out, so the most recently hidden item is reused first.
    /// </summary>
    private Stack<GameplayGUIAttackArmyPanelItem> _cachedItems;
    private GameplayGUIAttackArmyPanelItem[] _items;

    private int _selectedItemIdx;
    private bool _isShowed;
    private IBattleArmyItemsHolder _army;

    /// <summary>
    /// Remembers whether spells were castable when the panel was shown, so the pass that grays out
    /// every spell slot runs at most once per showing.
    /// </summary>
    private bool _isSpellsAvailable;

    public void OnCreate()
    {
        _cachedItems = new Stack<GameplayGUIAttackArmyPanelItem>();
        AddToCache(_firstArmyPanelItem);

        // -1 means nothing is selected; the setter treats any out-of-range index the same way.
        _selectedItemIdx = -1;
        _isShowed = false;
    }

    public void Refresh(IBattleArmyItemsHolder army)
    {
    }

    public void OnShow(IBattleArmyItemsHolder army)
    {
        // Showing again while already shown first returns the current items to the pool, so the
        // block below always runs.
        if (_isShowed)
        {
            OnHide();
        }
        if (!_isShowed)
        {
            _army = army;
            _isSpellsAvailable = _army.spellsNumAvailable > 0;

            GameplayGUIAttackArmyPanelItem item = null;
            int numOfTypes = army.numOfArmyItems;
            _items = new GameplayGUIAttackArmyPanelItem[numOfTypes];
            for (int i = 0; i < numOfTypes; ++i)
            {
                item = GetFromCache();
                item.index = i;
                item.libraryItem = army.GetLibraryItemOfUnitByIdx(i);
                item.count = army.GetNumOfUnitByIdx(i);
                item.onClick = HandlerItemClick;
                _items[i] = item;
            }

            _isShowed = true;

            var anchoredPosition = _container.anchoredPosition;
            anchoredPosition.x = 0;
            _container.anchoredPosition = anchoredPosition;
        }
    }

    private IEnumerator ResetContainerPosition()
    {
        yield return null;

        var contentPosition = _container.position;
        contentPosition.x = 0;
        _container.position = contentPosition;
    }

    public void OnHide()
    {
        if (_isShowed)
        {
            for (int i = 0; i < _items.Length; i++)
            {
                AddToCache(_items[i]);
            }

            // The selection must be cleared before _items is nulled, because the setter reads
            // _items.Length.
            selectedItemIdx = -1;
            _items = null;

            _isShowed = false;
        }
    }

    /// <summary>
    /// Updates the count for one slot and grays the slot out once it can't be used: a unit slot at
    /// zero, every spell slot once the army has no spells left, or a single spell slot at zero
    /// while other spells remain.
    /// </summary>
    public void RefreshArmyItemByIndex(int idx)
    {
        if (idx > -1 && idx < _army.numOfArmyItems)
        {
            _items[idx].count = _army.GetNumOfUnitByIdx(idx);
            if (_items[idx].libraryItem.unit != null)
            {
                if (_items[idx].count == 0 && _items[idx].ItemEnabled)
                {
                    _items[idx].ItemEnabled = false;
                }
            }
            else if (_items[idx].libraryItem.magic != null)
            {
                // When no spells remain, all enabled spell slots are disabled together; for
                // example, casting the last spell grays out every spell slot, not only the one
                // used.
                if (_army.spellsNumAvailable == 0)
                {
                    if (_isSpellsAvailable)
                    {
                        _isSpellsAvailable = false;
                        foreach (var item in _items)
                        {
                            if (item.libraryItem.magic != null && item.ItemEnabled)
                            {
                                item.ItemEnabled = false;
                            }
                        }
                    }
                }
                else if (_items[idx].count == 0 && _items[idx].ItemEnabled)
                {
                    _items[idx].ItemEnabled = false;
                }
            }
        }
    }

    /// <summary>
    /// This only changes the shown number and, unlike RefreshArmyItemByIndex, never disables the
    /// slot.
    /// </summary>
    public void SetAmountOfArmyItemByIdx(int idx, int amount)
    {
        if (idx > -1 && idx < _items.Length)
        {
            _items[idx].count = amount;
        }
    }

    private void HandlerItemClick(GameplayGUIAttackArmyPanelItem item)
    {
        selectedItemIdx = item.index;
    }

    /// <summary>
    /// A pooled item is reparented with worldPositionStays false, so it keeps its layout values. A
    /// fresh clone of the template gets its scale reset to one after it is reparented.
    /// </summary>
    private GameplayGUIAttackArmyPanelItem GetFromCache()
    {
        GameplayGUIAttackArmyPanelItem item = null;
        if (_cachedItems.Count > 0)
        {
            item = _cachedItems.Pop();
            item.gameObject.transform.SetParent(_container, false);
        }
        else
        {
            GameObject go = Instantiate(_firstArmyPanelItem.gameObject);
            go.transform.SetParent(_container);
            go.transform.localScale = Vector2.one;
            item = go.GetComponent<GameplayGUIAttackArmyPanelItem>();
        }
        return item;
    }

    private void AddToCache(GameplayGUIAttackArmyPanelItem item)
    {
        item.transform.SetParent(_containerCache);
        _cachedItems.Push(item);
    }

    public int selectedItemIdx
    {
        get { return _selectedItemIdx; }
        set 
        {
            // An index inside the item array moves the frame onto that item. Any other value, such
            // as -1, hides the frame by parking it under _containerCache.
            if (value > -1 && value < _items.Length)
            {
                // The frame is moved into the container only when no slot was selected before. It
                // goes first among the siblings so the items draw over it.
                if (_selectedItemIdx < 0 || _selectedItemIdx >= _items.Length)
                {
                    _selectionFrame.transform.SetParent(_container, false);
                    _selectionFrame.transform.SetAsFirstSibling();
                }
                _selectionFrame.transform.position = _items[value].transform.position;

            }
            else
            {
                _selectionFrame.transform.SetParent(_containerCache);
            }
            _selectedItemIdx = value;
        }
    }

    public bool isShowed 
    {
        get { return _isShowed; }
    }
}
