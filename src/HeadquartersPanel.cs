/*
 * Shows a window that lists the army's unit types and their counts, one page of up to MAX_ON_PAGE
 * rows. Empty placeholders pad the page so the grid always looks full. Rows and placeholders are
 * pooled: Initialize pops them from the inactive stacks, or instantiates new ones, and parents
 * them to the container. OnClose moves every active one to the cache and pushes it back onto the
 * inactive stacks. OnCreate must run first to build the stacks. isShown makes Initialize fill the
 * window only once until OnClose clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Assets.Scripts.Utils;
using UnityEngine.EventSystems;

public class HeadquartersPanel : AbstractWindow
{
    public const int MAX_ON_PAGE = 12;

    [SerializeField]
    private WindowTitle _titlePrefab;

    [SerializeField]
    private Text _textCapacity;

    [SerializeField]
    private HeadquartersPanelItem _prefabItem;

    [SerializeField]
    private GameObject _prefabEmptyItem;

    [SerializeField]
    private RectTransform _container;

    /// <summary>
    /// Holds pooled rows and placeholders while they are not shown in the container.
    /// </summary>
    [SerializeField]
    private RectTransform _cache;

    private Stack<HeadquartersPanelItem> _itemsActive;

    private Stack<HeadquartersPanelItem> _itemsInactive;

    private Stack<GameObject> _emptyItemsActive;

    private Stack<GameObject> _emptyItemsInactive;

    private WindowTitle _title;

    /// <summary>
    /// Page offset into the unit list. It is set only to 0 here, so the first page is always shown.
    /// </summary>
    private int _idxPage;

    public bool isShown
    {
        get;
        private set;
    }

    public override void OnCreate()
    {
        //Create title
        _title = GameObject.Instantiate(_titlePrefab, transform, false);
        _title.Text = Strings.Get("HEADQUARTERS_WND_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);

        _itemsActive = new Stack<HeadquartersPanelItem>();
        _itemsInactive = new Stack<HeadquartersPanelItem>();
        _emptyItemsActive = new Stack<GameObject>();
        _emptyItemsInactive = new Stack<GameObject>();

        _idxPage = 0;
        isShown = false;
    }

    public void Initialize(IArmyManager army)
    {
        if (!isShown)
        {
            // Shows used weight over capacity, for example "35/50".
            _textCapacity.text = army.totalWeight.ToString() + '/' + army.capacity.ToString();
            
            var unitLibraryItemsThemselfDeleted = army.libraryItemsOfUnits;
            HeadquartersPanelItem item = null;
            GameObject emptyItem = null;

            int idx;
            int limit;
            // The range runs from page start to the end of the page or of the list, whichever
            // comes first. Page 0 with 5 units covers 0 to 5. Page 1 with 20 units covers 12 to
            // 20.
            for (idx = _idxPage * MAX_ON_PAGE, limit = (unitLibraryItemsThemselfDeleted.Length > idx + MAX_ON_PAGE) ? idx + MAX_ON_PAGE : unitLibraryItemsThemselfDeleted.Length;
                idx < limit;
                ++idx)
            {
                // A pooled row is reused before a new one is instantiated from the prefab.
                item = (_itemsInactive.Count > 0) ? _itemsInactive.Pop() : GameObject.Instantiate(_prefabItem);
                item.transform.SetParent(_container, false);
                item.LibraryItem = unitLibraryItemsThemselfDeleted[idx];
                item.Count = army.GetAmountOfUnit(unitLibraryItemsThemselfDeleted[idx]);
                _itemsActive.Push(item);
            }

            // Pads the page up to the next multiple of MAX_ON_PAGE. With 5 units, idx runs from 5
            // to 11 and adds 7 placeholders. With 20 units on page 1, it adds 4. An empty army
            // leaves idx at 0, so no placeholders are added.
            while ((idx) % MAX_ON_PAGE != 0)
            {
                emptyItem = (_emptyItemsInactive.Count > 0) ? _emptyItemsInactive.Pop() : GameObject.Instantiate(_prefabEmptyItem);
                emptyItem.transform.SetParent(_container, false);
                _emptyItemsActive.Push(emptyItem);
                ++idx;
            }

            isShown = true;
        }
    }

    public override void OnClose()
    {
        // Skipped while the window is not shown, so the pools are never returned twice.
        if (isShown) 
        {
            HeadquartersPanelItem head = null;
            while (_itemsActive.Count > 0)
            {
                head = _itemsActive.Pop();
                head.transform.SetParent(_cache, false);
                _itemsInactive.Push(head);
            }

            GameObject emptyHead = null;
            while(_emptyItemsActive.Count > 0) 
            {
                emptyHead = _emptyItemsActive.Pop();
                emptyHead.transform.SetParent(_cache, false);
                _emptyItemsInactive.Push(emptyHead);
            }
            
            isShown = false;
        }
    }
}
