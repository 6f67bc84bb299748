/*
 * Runs the store window with its buildings, defense, shield and resource tabs. OnCreate splits the
 * buyable items from PermitsChecker into buildings and defenses, takes three fixed shields and all
 * refills, and makes one TabItemsHolder per tab. Each tab's entries are instantiated the first
 * time SetTab shows that tab and are kept, then toggled through the holder's active flag. Either
 * Initialize overload opens the window once until OnClose; purchases only push events on
 * GUIEventAggregator. A help target highlights one item, and when it is obligatory it locks tab
 * switching, scrolling, other purchases and closing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using StorePermits;

public class StorePanelScript : AbstractWindow
{
	/// <summary>
	/// Keeps the instantiated entries of one tab; only one of the three arrays is ever set, because
	/// the first Init call wins and later ones are ignored.
	/// </summary>
	private class TabItemsHolder
	{
		public TabItemsHolder(StoreScreenTab.Type type)
		{
			this.type = type;
			_inited = false;
			// Starts true, so the active = true in the first SetTab changes nothing for the
			// entries created right after it.
			_active = true;
			_items = null;
			_shields = null;
			_resourceRefills = null;
		}

		private bool _inited;
		private bool _active;
		private StoreScreenLibraryItem[] _items;
		private StoreScreenShieldItem[] _shields;
		private StoreScreenResourceItem[] _resourceRefills;

		public StoreScreenTab.Type type { get; private set; }

		public void Init(StoreScreenLibraryItem[] items)
		{
			if (!_inited)
			{
				_inited = true;
				_items = items;
			}
		}
		public void Init(StoreScreenShieldItem[] shields)
		{
			if (!_inited)
			{
				_inited = true;
				_shields = shields;
			}
		}
		public void Init(StoreScreenResourceItem[] resourceRefills)
		{
			if (!_inited)
			{
				_inited = true;
				_resourceRefills = resourceRefills;
			}
		}

		public StoreScreenLibraryItem[] items
		{
			get { return _items; }
		}
		public StoreScreenShieldItem[] shields
		{
			get { return _shields; }
		}
		public StoreScreenResourceItem[] resourceRefills
		{
			get { return _resourceRefills; }
		}
		public bool inited
		{
			get { return _inited; }
		}
		public bool active
		{
			get { return _active; }
			set
			{
				// Only a real change is pushed to the entries, as the showed flag of every entry
				// in whichever array was set.
				if (_active != value)
				{
					int i = 0;
					if (_items != null)
					{
						for (i = 0; i < _items.Length; i++)
							_items[i].showed = value;
					}
					if (_shields != null)
					{
						for (i = 0; i < _shields.Length; i++)
							_shields[i].showed = value;
					}
					if (_resourceRefills != null)
					{
						for (i = 0; i < _resourceRefills.Length; i++)
							_resourceRefills[i].showed = value;
					}
				}
				_active = value;
			}
		}
	}

	[SerializeField] 
	private StoreScreenLibraryItem _storeLibraryItemPrefab;
	[SerializeField] 
	private StoreScreenShieldItem _storeShieldItemPrefab;
	[SerializeField]
	private StoreScreenResourceItem _storeResourceItemPrefab;
	[SerializeField] 
	private HorizontalLayoutGroup _layoutGroup;
	[SerializeField] 
	private RectTransform _contentRect;
	[SerializeField] 
	private ScrollRect _scrollRect;
	[SerializeField]
	private WindowTitle _titlePrefab;
	[SerializeField] 
	private StoreScreenTab[] _tabs;
	[SerializeField]
	private Text _textResReal;
	[SerializeField]
	private Text _textResCoins;
	[SerializeField]
	private Text _textResFood;
	[SerializeField]
	private Text _textResOpals;

	private StoreScreenTab _currTab;
	private Dictionary<StoreScreenTab.Type, TabItemsHolder> _tabHolders;
	private List<LibraryItem> _libraryItemsBuildings;
	private List<LibraryItem> _libraryItemsDefenses;
	private Shield[] _shields;
	private ResourcesRefill[] _resourceRefills;
	private PermitsChecker _permitsChecker;
	/// <summary>
	/// Guards both Initialize overloads so the tabs are shown only once per opening.
	/// </summary>
	private bool _showed;
	private WindowTitle _title;
	/// <summary>
	/// Set only when the help target is actually found among the current tab's entries; CanClose
	/// and the click handlers read it together with the obligatory flag.
	/// </summary>
	private LibraryItem _helpTargetLibraryItem;
	private bool _isHelpTargetObligatory;

	public override void OnCreate()
	{
		_permitsChecker = PermitsChecker.Instance;
		_tabHolders = null;
		_showed = false;

		IItemForBuy[] checkItems = _permitsChecker.GetItemsForBuy();

		LibraryItem item;
		_libraryItemsBuildings = new List<LibraryItem>();
		_libraryItemsDefenses = new List<LibraryItem>();
		for (int i = 0; i < checkItems.Length; i++)
		{
			item = checkItems[i].LibraryItem;

			// Storage, Building and Production items go to buildings, except castles and worker
			// houses; Tower and Fence go to defenses, and every other type goes to neither list.
			if (item.type == LibraryItem.Type.Storage || item.type == LibraryItem.Type.Building || item.type == LibraryItem.Type.Production)
			{
				if (!item.building.isCastle && !item.building.isWorkerHouse)
					_libraryItemsBuildings.Add(item);
			}
			else if (item.type == LibraryItem.Type.Tower || item.type == LibraryItem.Type.Fence)
				_libraryItemsDefenses.Add(item);
		}

		Shield shl1 = Shield.GetShieldById(1);
		Shield shl2 = Shield.GetShieldById(2);
		Shield shl3 = Shield.GetShieldById(3);
		_shields = new Shield[3] {shl1, shl2, shl3};

		_resourceRefills = ResourcesRefill.All;

		_title = Instantiate(_titlePrefab);
		_title.transform.SetParent(transform, false);
		_title.Text = Strings.instance.Get("SHOP_TITLE");
		_title.addCloseListener(HandlerCloseButtonClick);

		// Dictionary.Add throws on a repeated key, so every tab needs its own type.
		_tabHolders = new Dictionary<StoreScreenTab.Type, TabItemsHolder>(_tabs.Length);
		for (int i = 0; i < _tabs.Length; ++i)
		{
			_tabs[i].OnCreate();
			_tabs[i].HandlerClick += HandlerTabButtonClick;
			_tabHolders.Add(_tabs[i].type, new TabItemsHolder(_tabs[i].type));
		}

		_helpTargetLibraryItem = null;
		_isHelpTargetObligatory = false;
	}
	/// <summary>
	/// Returns before refreshing resources if the window is already shown. The chosen tab is the
	/// last one whose type matches helpTarget; without a match the first tab is used and the help
	/// target is dropped.
	/// </summary>
	public void Initialize(LibraryItem helpTarget, bool obligatory = false)
	{
		if (_showed) return;

		_showed = true;

		if (_tabs.Length > 0)
		{
			StoreScreenTab beTab = null;
			for (int i = 0; i < _tabs.Length; i++)
			{
				_tabs[i].OnShow();
				// Для табики со зданиями и защитой (пока что)
				if ((_tabs[i].type == StoreScreenTab.Type.BuildingsTab && 
					(
					helpTarget.type == LibraryItem.Type.Building ||
					helpTarget.type == LibraryItem.Type.Magic ||
					helpTarget.type == LibraryItem.Type.Production ||
					helpTarget.type == LibraryItem.Type.Storage
					)) 
					||
					(_tabs[i].type == StoreScreenTab.Type.DefenseTab &&
					(
					helpTarget.type == LibraryItem.Type.Tower ||
					helpTarget.type == LibraryItem.Type.Fence
					)))
				{
					beTab = _tabs[i];
				}
			}
			if (beTab == null)
			{
				beTab = _tabs[0];
				helpTarget = null;
			}

			// Forced, so a tab selected before the last close is still redrawn and its scroll
			// position reset.
			SetTab(beTab, true);

			if (helpTarget != null && _tabHolders.ContainsKey(_currTab.type))
			{
				TabItemsHolder holder = _tabHolders[_currTab.type];
				if (holder.items != null)
				{
					float normalizedPosition = 0;
					StoreScreenLibraryItem[] items = holder.items;
					for (int i = 0; i < items.Length; i++)
					{
						if (items[i].libraryItem == helpTarget)
						{
							_helpTargetLibraryItem = helpTarget;
							_isHelpTargetObligatory = obligatory;

							// Example: target at index 2 of 5 entries gives 2/4 = 0.5; with one
							// entry Max keeps the divisor at 1 and the position at 0.
							normalizedPosition = ((float)i) / Mathf.Max(items.Length - 1, 1);

							GameGUI.instance.ShowHelpArrowOn(items[i].transform as RectTransform, !_isHelpTargetObligatory);

							break;
						}
					}
					if (_helpTargetLibraryItem != null)
					{
						_scrollRect.horizontalNormalizedPosition = normalizedPosition;

						// Scrolling is turned off for an obligatory target so the entry stays
						// under the arrow.
						_scrollRect.horizontal = !_isHelpTargetObligatory;
					}
				}
			}
		}

		RefreshResources();
	}
	/// <summary>
	/// Falls back to the first tab when none has the requested type, and refreshes resources even
	/// when the window is already shown.
	/// </summary>
	public void Initialize(StoreScreenTab.Type tab)
	{
		if (!_showed)
		{
			_showed = true;

			if (_tabs.Length > 0)
			{
				StoreScreenTab beTab = _tabs[0];
				for (int i = 0; i < _tabs.Length; i++)
				{
					_tabs[i].OnShow();
					if (_tabs[i].type == tab)
						beTab = _tabs[i];
				}

				SetTab(beTab, true);
			}
		}
		RefreshResources();
	}

	public override void OnClose()
	{
		if (_showed)
		{
			_showed = false;
			for (int i = 0; i < _tabs.Length; i++)
				_tabs[i].OnHide();

			// Also clears the help target, so CanClose and the click handlers stop blocking on the
			// next opening.
			HideHelpArrow();
		}
	}

	public override bool CanClose
	{
		get
		{
			return _helpTargetLibraryItem == null || !_isHelpTargetObligatory;
		}
	}

	/// <summary>
	/// Restores horizontal scrolling, which Initialize may have turned off.
	/// </summary>
	private void HideHelpArrow()
	{
		GameGUI.instance.HideHelpArrow();
		_helpTargetLibraryItem = null;
		_isHelpTargetObligatory = false;
		_scrollRect.horizontal = true;
	}

	private void HandlerTabButtonClick(StoreScreenTab tab)
	{
		Singleton<AudioManager>.Instance.PlayClick();

		// While an obligatory target is set, tab clicks only play the sound.
		if (_helpTargetLibraryItem == null || !_isHelpTargetObligatory)
		{ 
			HideHelpArrow();
			SetTab(tab, false);
		}
	}
	private void HandlerButtonClickBuy(StoreScreenLibraryItem storeItem)
	{
		Singleton<AudioManager>.Instance.PlayClick();
		var libraryItem = storeItem.libraryItem;
		// With an obligatory target, only that item passes; without one, any item's click is
		// forwarded.
		if (_helpTargetLibraryItem != storeItem.libraryItem && _isHelpTargetObligatory)
		{
			libraryItem = null;
		}
		if (libraryItem != null)
		{
			GameEventArgs<LibraryItem> args = new GameEventArgs<LibraryItem>(libraryItem);
			GUIEventAggregator.ClickStoreItem.Push(args);
		}
	}
	private void HandlerClickShieldItem(StoreScreenShieldItem shieldItem)
	{
		Singleton<AudioManager>.Instance.PlayClick();
		GameEventArgs<Shield> args = new GameEventArgs<Shield>(shieldItem.shield);
		GUIEventAggregator.ClickStoreShieldItem.Push(args);
	}
	private void HadlerClickResourceRefillItem(StoreScreenResourceItem resourceRefillItem)
	{
		Singleton<AudioManager>.Instance.PlayClick();
		GameEventArgs<ResourcesRefill, long, long> args = new GameEventArgs<ResourcesRefill, long, long>(resourceRefillItem.resource, resourceRefillItem.resourceValue, resourceRefillItem.price);
		GUIEventAggregator.ClickStoreResourceItem.Push(args);
	}
	/// <summary>
	/// Without force, reselecting the current tab does nothing. Otherwise it hides the old holder's
	/// entries, shows the new one and creates its entries on first use. It then refreshes limits by
	/// castle level, shield buyability or refill prices, and resets the content position.
	/// </summary>
	private void SetTab(StoreScreenTab tab, bool force)
	{
		if (!force && _currTab != null && _currTab.type == tab.type) return;

		for (int i = 0; i < _tabs.Length; i++)
			_tabs[i].selected = (_tabs[i].type == tab.type);

		if (_currTab != null && _tabHolders.ContainsKey(_currTab.type))
			_tabHolders[_currTab.type].active = false;

		TabItemsHolder holder = null;
		if (_tabHolders.ContainsKey(tab.type))
		{
			holder = _tabHolders[tab.type];
			holder.active = true;

			if (!holder.inited)
			{
				if (holder.type == StoreScreenTab.Type.BuildingsTab)
				{
					StoreScreenLibraryItem[] items = CreateItems(_libraryItemsBuildings, _permitsChecker.SimContainerInfo.castleLevel);
					holder.Init(items);
				}
				else if (holder.type == StoreScreenTab.Type.DefenseTab)
				{
					StoreScreenLibraryItem[] items = CreateItems(_libraryItemsDefenses, _permitsChecker.SimContainerInfo.castleLevel);
					holder.Init(items);
				}
				else if (holder.type == StoreScreenTab.Type.ShieldsTab)
				{
					StoreScreenShieldItem[] items = CreateShieldItems(_shields, HandlerClickShieldItem);
					holder.Init(items);
				}
				else if (holder.type == StoreScreenTab.Type.ResourcesTab)
				{
					StoreScreenResourceItem[] items = CreateResourceItems(_resourceRefills, HadlerClickResourceRefillItem);
					holder.Init(items);
				}
			}
			if (holder.inited)
			{
				if (!holder.active)
				{
					holder.active = true;
				}
				if (holder.type == StoreScreenTab.Type.BuildingsTab || holder.type == StoreScreenTab.Type.DefenseTab)
				{
					var items = holder.items;
					foreach (var item in items)
					{
						item.RefreshLimit(_permitsChecker.SimContainerInfo.castleLevel);
					}
				}
				else if (holder.type == StoreScreenTab.Type.ShieldsTab)
				{
					// Shields can be bought only while no shield is active.
					if (!_permitsChecker.SimContainerInfo.isShieldActive)
					{
						foreach (StoreScreenShieldItem item in holder.shields)
							item.RefreshCanBuy(true);
					}
					else
					{
						foreach (StoreScreenShieldItem item in holder.shields)
							item.RefreshCanBuy(false);
					}
				}

				var pos = _contentRect.position;
				pos.x = 0;
				_contentRect.position = pos;
				ScrollRect elem = GetComponentInChildren<ScrollRect>();
				
				// Shield entries are centred on a 0.5 pivot; every other tab lays out from the
				// left edge.
				_contentRect.pivot = new Vector2(holder.type != StoreScreenTab.Type.ShieldsTab ? 0f : 0.5f, 0.5f);

				if (holder.type == StoreScreenTab.Type.ShieldsTab && elem != null)
					_contentRect.anchoredPosition = Vector2.zero;

				if (holder.type == StoreScreenTab.Type.ResourcesTab)
				{
					foreach (var pack in holder.resourceRefills)
						pack.UpdatePrice();
				}
			}
		}

		_currTab = tab;
	}
	/// <summary>
	/// All tabs parent their entries under the same _contentRect; which entries show depends on
	/// each holder's active flag.
	/// </summary>
	private StoreScreenLibraryItem[] CreateItems(List<LibraryItem> libraryItems, int castleLevel)
	{
		StoreScreenLibraryItem[] result = new StoreScreenLibraryItem[libraryItems.Count];
		int index = 0;

		foreach (LibraryItem item in libraryItems)
		{
			StoreScreenLibraryItem storeItem = Instantiate(_storeLibraryItemPrefab);
			storeItem.gameObject.transform.SetParent(_contentRect, false);
			storeItem.OnCreate(item);
			storeItem.HandlerClick += HandlerButtonClickBuy;

			result[index++] = storeItem;
		}

		return result;
	}
	private StoreScreenShieldItem[] CreateShieldItems(Shield[] shields, System.Action<StoreScreenShieldItem> callback)
	{
		StoreScreenShieldItem[] result = new StoreScreenShieldItem[shields.Length];

		for (int i = 0; i < shields.Length; i++)
		{
			StoreScreenShieldItem shieldItem = Instantiate(_storeShieldItemPrefab);
			shieldItem.gameObject.transform.SetParent(_contentRect, false);
			shieldItem.OnCreate(shields[i], callback);

			result[i] = shieldItem;
		}

		return result;
	}
	private StoreScreenResourceItem[] CreateResourceItems(ResourcesRefill[] resources, System.Action<StoreScreenResourceItem> callback)
	{
		StoreScreenResourceItem[] result = new StoreScreenResourceItem[resources.Length];
		StoreScreenResourceItem refillItem = null;

		for (int i = 0; i < resources.Length; i++)
		{
			refillItem = Instantiate(_storeResourceItemPrefab);
			refillItem.gameObject.transform.SetParent(_contentRect, false);
			refillItem.OnCreate(resources[i], callback);

			result[i] = refillItem;
		}

		return result;
	}
	/// <summary>
	/// Re-reads the four resource counts from the inventory; each Initialize call runs it, except
	/// Initialize(helpTarget) when the window is already shown.
	/// </summary>
	public void RefreshResources()
	{
		Inventory.InventoryContainer container = Game.inventory;
		InventoryItem item = container.GetItemById("food");
		_textResFood.text = item.value.ToString();

		item = container.GetItemById("coins");
		_textResCoins.text = item.value.ToString();

		item = container.GetItemById("real");
		_textResReal.text = item.value.ToString();

		item = container.GetItemById("opals");
		_textResOpals.text = item.value.ToString();
	}

	public bool isShowed
	{
		get { return _showed; }
	}
}
