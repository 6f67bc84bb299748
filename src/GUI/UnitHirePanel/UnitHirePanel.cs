/*
 * Runs the unit hire window for one barrack. Awake builds one pooled row per top-level unit,
 * sorted, plus the queue view, so it must run before Initialize. Initialize binds the window to an
 * army manager and the hiring process found by object id. Assigning HiringProcess subscribes to
 * its queue change and progress events, which redraw the queue, capacity, resource texts and
 * timer. Clicks never hire directly; they push events through GUIEventAggregator, and an optional
 * mission requirement steers the player with help arrows and, when obligatory, blocks other clicks
 * and closing.
 */
using GUI.UnitHirePanel;
using Library;
using StorePermits;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Assets.Scripts.Utils.GameEvents;
using Utils;

namespace GUI.UnitHirePanel
{
	public class UnitHirePanel : AbstractWindow
	{
		[SerializeField]
		private WindowTitle _titlePrefab;

		#region Units List Block
		[Header("Units List Block")]
		[SerializeField]
		private Transform _unitsContainer;
		[SerializeField]
		private Transform _unitsCacheContainer;
		[SerializeField]
		private UnitHirePanelItem _unitPrefab;

		/// <summary>
		/// Rows are taken from this pool once in Awake and stay in _unitsList for the panel's
		/// lifetime.
		/// </summary>
		private Cache<UnitHirePanelItem> _unitsCache;
		private List<UnitHirePanelItem> _unitsList;
		#endregion Units List Block

		#region Queue Block
		[Header("Queue Block")]
		[SerializeField]
		private Transform _queueContainer;
		[SerializeField]
		private Transform _queueCacheContainer;
		[SerializeField]
		private UnitHirePanelQueueItem _queueItemPrefab;
		[SerializeField]
		private UnitHirePanelQueueItem _queueFirstItem;
		[SerializeField]
		private ButtonWithPrice _speedupHireButton;
		[SerializeField]
		private RectTransform _timerBlock;
		[SerializeField]
		private Text _textTime;
		[SerializeField]
		private Animator _animator;

		/// <summary>
		/// Shared with _queue, which takes and returns the queue rows after the first one.
		/// </summary>
		private Cache<UnitHirePanelQueueItem> _queueItemsCache;
		#endregion Queue Block

		#region Other
		[Header("Other")]
		[SerializeField]
		private Text _textResReal;
		[SerializeField]
		private Text _textResCoins;
		[SerializeField]
		private Text _textResFood;
		[SerializeField]
		private Text _textCapacity;
		#endregion Other

		private WindowTitle _title;
		/// <summary>
		/// Draws the hiring process's queue into _queueContainer; Refresh rebuilds it and
		/// UpdateProgress ticks only its head.
		/// </summary>
		internal Queue _queue;

		private LibraryItem _libraryItem;
		private IArmyManager _armyManager;
		private IArmyProductionProcess _hiringProcess;

		/// <summary>
		/// Last state pushed to _animator, so "Hiring" is set only when the queue goes from empty
		/// to non-empty or back.
		/// </summary>
		private bool _queueBlockVisible;

		/// <summary>
		/// Null when no mission is guiding the player; the requirement's unit is compared against
		/// the row's own library item, not the actual one.
		/// </summary>
		private MissionRequirementHireUnitById _missionRequirement;
		private bool _missionRequirementObligatory;

		private void Awake()
		{
			_unitsCache = new Cache<UnitHirePanelItem>(_unitPrefab, _unitsCacheContainer);
			_queueItemsCache = new Cache<UnitHirePanelQueueItem>(_queueItemPrefab, _queueCacheContainer);

			_unitsList = new List<UnitHirePanelItem>();
			// Built after the queue cache because the constructor keeps a reference to it.
			_queue = new Queue(_queueItemsCache, _queueFirstItem, _queueContainer);

			_title = Instantiate(_titlePrefab, transform, false);
			_title.Text = Strings.Get("UI_HIRE_HIRE");
			_title.addCloseListener(HandlerCloseButtonClick);

			_speedupHireButton.Title = Strings.Get("UI_HIRE_BOOST");

			// The row set is fixed here; later Initialize calls only update availability and
			// amounts.
			FillUnitsList();
		}
		private void FillUnitsList()
		{
			LibraryContainer libraryContainer = Singleton<LibraryContainer>.Instance;
			int count = libraryContainer.NumOfMostParentUnits;
			LibraryItem[] units = new LibraryItem[count];

			for (int i = 0; i < count; i++)
				units[i] = libraryContainer.GetMostParentUnitItemByIndex(i);
			// Array.Sort relies on LibraryItem's IComparable implementation, and the rows are
			// created in that sorted order.
			Array.Sort(units);
			for (int i = 0; i < count; i++)
			{
				UnitHirePanelItem item = _unitsCache.GetFromCache();
				item.transform.SetParent(_unitsContainer, false);
				item.OnCreate(HandlerHireItemClick);
				item.libraryItem = units[i];
				_unitsList.Add(item);
			}
		}
		/// <summary>
		/// Expects Awake to have filled _unitsList. HiringProcess is assigned after the rows are
		/// updated, and its setter immediately redraws the queue; if no process exists for the oid,
		/// nothing is subscribed and the queue block stays hidden.
		/// </summary>
		public void Initialize(int oid, LibraryItem barrackLibItem, IArmyManager armyManager, PermitsChecker permitsChecker, MissionRequirementHireUnitById missionReq = null, bool obligatory = false)
		{
			_libraryItem = barrackLibItem;
			_armyManager = armyManager;

			_missionRequirement = missionReq;
			_missionRequirementObligatory = obligatory;

			// Hidden until UpdateQueueBlock finds a non-empty queue.
			_speedupHireButton.gameObject.SetActive(false);
			_timerBlock.gameObject.SetActive(false);

			UpdateUnitsList();

			HiringProcess = _armyManager.GetHiringProcessByOid(oid);
			if (HiringProcess != null)
			{
				var animator = GetComponent<Animator>();
				animator.SetBool("Hiring", HiringProcess.weight > 0);
			}
		}

		private void UpdateUnitsList()
		{
			PermitsChecker permitsChecker = PermitsChecker.Instance;
			// i holds the row count and j walks the rows.
			for (int i = _unitsList.Count, j = 0; j < i; j++)
			{
				UnitHirePanelItem item = _unitsList[j];
				// Permits and counts are looked up with the item returned by the army manager,
				// while the row keeps its original item.
				LibraryItem libraryItem = _armyManager.GetActualLibraryItem(item.libraryItem);
				IUnitForHire unitForHire = permitsChecker.GetUnitForHire(libraryItem.id, _libraryItem.level);
				// Only a wrong barrack level disables the row; any other permit result leaves it
				// available.
				item.Available = unitForHire.Permit != Permits.UnitHire.WrongBarrackLevel;
				int amount = _armyManager.GetAmountOfUnit(libraryItem);
				item.Amount = amount;
			}
			// The tap-and-hold hint goes on the first row whose item equals the requirement's
			// unit.
			if(_missionRequirement != null)
			{
				foreach (var item in _unitsList)
				{
					if (_missionRequirement.unit == item.libraryItem)
					{
						GameGUI.instance.ShowHelpArrowOn(item.transform as RectTransform, false);
						GameGUI.instance.ShowTapAndHold(item.transform as RectTransform);
						break;
					}
				}
			}
		}

		public override void OnClose()
		{
			_armyManager = null;
			// Assigning null through the property unsubscribes both handlers, so a closed panel no
			// longer reacts to queue events.
			HiringProcess = null;
			if(_missionRequirement != null)
			{
				_missionRequirement = null;
				_missionRequirementObligatory = false;
				GameGUI.instance.HideHelpArrow();
				GameGUI.instance.HideTapAndHold();
			}
		}

		public override bool CanClose
		{
			
			get
			{
				// Closing is blocked only while an obligatory requirement exists and is not yet
				// satisfied.
				return !_missionRequirementObligatory || _missionRequirement == null || _missionRequirement.IsSatisfied;
			}
		}


		private void HandlerQueueChange()
		{
			_queue.Refresh(HiringProcess);

			// Shown as used weight over capacity, for example "12/20".
			_textCapacity.text = _armyManager.totalWeight.ToString() + '/' + _armyManager.capacity.ToString();

			RefreshFoodResourceText();
			RefreshCoinsResourceText();
			RefreshRealResourceText();

			UpdateQueueBlock();

			if (_missionRequirement != null)
			{
				LibraryItem libraryItem = _armyManager.GetActualLibraryItem(_missionRequirement.unit);
				var item = _hiringProcess.GetQueueItemForLibraryItem(libraryItem);
				int count = (item == null ? 0 : item.count);
				// Example: total 5, requirement count 2 and 3 units of that type queued gives 5 >=
				// 5; since 2 < 5 the arrow moves to the speedup button, and once the count itself
				// reaches 5 the arrow is hidden.
				if (count + _missionRequirement.count >= _missionRequirement.total)
				{
					if (_missionRequirement.count < _missionRequirement.total)
					{
						GameGUI.instance.ShowHelpArrowOn(_speedupHireButton.transform as RectTransform, false);
						GameGUI.instance.HideTapAndHold();
					}
					else
					{
						GameGUI.instance.HideHelpArrow();
					}
				}
			}
		}
		private void HandlerQueueProgress(int timeSinceStart)
		{
			_queue.UpdateProgress(HiringProcess);

			// Remaining time of the whole process is its duration minus the seconds since start,
			// for example 300 - 120 = 180.
			_textTime.text = TimeUtil.SecondsLeftToHuman4(HiringProcess.duration - timeSinceStart);
			// The speedup price is re-read on every progress tick because it depends on the time
			// left.
			_speedupHireButton.SetPrice(HiringProcess.GetSpeedupPrice());
		}
		private void UpdateQueueBlock()
		{
			bool hiring = HiringProcess.length > 0;

			_speedupHireButton.gameObject.SetActive(hiring);
			_timerBlock.gameObject.SetActive(hiring);

			if (!_queueBlockVisible && hiring == true)
			{
				_queueBlockVisible = true;
				if (_animator != null)
				{
					_animator.SetBool("Hiring", true);
				}
			}
			else if (_queueBlockVisible && !hiring)
			{
				_queueBlockVisible = false;
				if (_animator != null)
				{
					_animator.SetBool("Hiring", false);
				}
			}
		}
		private void RefreshFoodResourceText()
		{
			Inventory.InventoryContainer container = Game.inventory;
			InventoryItem item = container.GetItemById("food");
			_textResFood.text = item.value.ToString();
		}
		private void RefreshRealResourceText()
		{
			Inventory.InventoryContainer container = Game.inventory;
			InventoryItem item = container.GetItemById("real");
			_textResReal.text = item.value.ToString();
		}
		private void RefreshCoinsResourceText()
		{
			Inventory.InventoryContainer container = Game.inventory;
			InventoryItem item = container.GetItemById("coins");
			_textResCoins.text = item.value.ToString();
		}

		/// <summary>
		/// With an unsatisfied requirement, a click counts as leaving it when it targets another
		/// unit or when the queue already holds enough of the required unit. Obligatory
		/// requirements then reject the click; optional ones are dropped. A unit whose weight
		/// exceeds free space (weight 3, free 2) only shows a message; otherwise an event carries
		/// the actual item, process oid and barrack level.
		/// </summary>
		private void HandlerHireItemClick(UnitHirePanelItem item)
		{
			if (item != null)
			{
				if (_missionRequirement != null && !_missionRequirement.IsSatisfied)
				{
					bool closeWindow = _missionRequirement.unit != item.libraryItem;
					if (!closeWindow)
					{
						var queueItem = _hiringProcess.GetQueueItemForLibraryItem(item.libraryItem);
						closeWindow = queueItem != null && _missionRequirement.count + queueItem.count >= _missionRequirement.total;
					}
					if (closeWindow)
					{
						if (_missionRequirementObligatory)
						{
							GameGUI.PopupMessage.AddMessage(Strings.Get("FOLLOW_TUTORIAL"));
							return;
						}
						else
						{
							GameGUI.instance.HideHelpArrow();
							GameGUI.instance.HideTapAndHold();
							_missionRequirement = null;
							_missionRequirementObligatory = false;
						}
					}
				}
				if (item.libraryItem.unit.weight > _armyManager.freeSpace)
				{
					string message = Strings.Get("BARRACKS_FULL");
					GameGUI.PopupMessage.AddMessage(message);
				}
				else
				{
					Singleton<AudioManager>.Instance.PlayClick();
					LibraryItem libItem = _armyManager.GetActualLibraryItem(item.libraryItem);
					GameEventArgs<LibraryItem, int, int> args = new GameEventArgs<LibraryItem, int, int>(libItem, _hiringProcess.oid, _libraryItem.level);
					GUIEventAggregator.ClickUnitHireItem.Push(args);
				}
			}
		}

		/// <summary>
		/// The reverse of the hire check: speedup is rejected while the requirement count plus the
		/// queued amount is below the total, for example 2 + 2 &lt; 5.
		/// </summary>
		public void HandlerSpeedupHireClick()
		{
			if (_hiringProcess == null)
				return;

			if (_missionRequirement != null && !_missionRequirement.IsSatisfied)
			{
				var queueItem = _hiringProcess.GetQueueItemForLibraryItem(_missionRequirement.unit);
				if (queueItem == null || _missionRequirement.count + queueItem.count < _missionRequirement.total)
				{
					if (_missionRequirementObligatory)
					{
						GameGUI.PopupMessage.AddMessage(Strings.Get("FOLLOW_TUTORIAL"));
						return;
					}
					else
					{
						GameGUI.instance.HideHelpArrow();
						GameGUI.instance.HideTapAndHold();
						_missionRequirement = null;
						_missionRequirementObligatory = false;
					}
				}
			}

			Singleton<AudioManager>.Instance.PlayClick();
			GameEventArgs<int> args = new GameEventArgs<int>(_hiringProcess.oid);
			GUIEventAggregator.ClickUnitHireSpeedup.Push(args);
		}

		public IArmyProductionProcess HiringProcess
		{
			get { return _hiringProcess; }
			set
			{
				// Unsubscribing the old process first keeps handlers from being attached twice
				// when a process is assigned again.
				if (_hiringProcess != null)
				{
					_hiringProcess.OnQueueChange -= HandlerQueueChange;
					_hiringProcess.OnQueueProgress -= HandlerQueueProgress;
				}

				_hiringProcess = value;
				if (_hiringProcess != null)
				{
					_hiringProcess.OnQueueChange += HandlerQueueChange;
					_hiringProcess.OnQueueProgress += HandlerQueueProgress;

					// Redraws at once instead of waiting for the next event from the process.
					HandlerQueueChange();
					HandlerQueueProgress(_hiringProcess.GetTimeSinceStart());
				}
			}
		}

		/// <summary>
		/// Lays out the process queue; index 0 always uses the fixed _firstItem, which shows
		/// progress, and later entries use pooled rows.
		/// </summary>
		internal class Queue
		{
			public Queue(Cache<UnitHirePanelQueueItem> cache, UnitHirePanelQueueItem firstItem, Transform container)
			{
				_queueItemsCache = cache;
				_firstItem = firstItem;
				_container = container;
				_queueItemsList = new List<UnitHirePanelQueueItem>();
			}

			private Cache<UnitHirePanelQueueItem> _queueItemsCache;
			private UnitHirePanelQueueItem _firstItem;
			private Transform _container;

			private List<UnitHirePanelQueueItem> _queueItemsList;

			private void ClearAll()
			{
				// The fixed first item is only hidden, never returned to the pool.
				_firstItem.gameObject.SetActive(false);
				while (_queueItemsList.Count > 0)
				{
					UnitHirePanelQueueItem item = _queueItemsList[0];
					_queueItemsList.Remove(item);

					if (item != _firstItem)
						_queueItemsCache.ReturnToCache(item);
				}
			}
			public void Refresh(IArmyProductionProcess process)
			{
				ClearAll();
				for (int i = 0; i < process.length; i++)
				{
					IArmyProductionQueueItem queueItem = process.GetQueueItemByIndex(i);
					UnitHirePanelQueueItem item = (i != 0 ? _queueItemsCache.GetFromCache() : _firstItem);
					item.transform.SetParent(_container, false);
					// Each row is moved to the front, so three entries end up in sibling order 2,
					// 1, 0, with the head of the queue last.
					item.transform.SetAsFirstSibling();
					item.LibraryItem = queueItem.libraryItem;
					item.Count = queueItem.count;
					if (item == _firstItem)
						item.gameObject.SetActive(true);

					_queueItemsList.Add(item);
				}
			}
			public void UpdateProgress(IArmyProductionProcess process)
			{
				// An empty queue has no head whose progress could be shown.
				if (process.length == 0) return;

				IArmyProductionQueueItem queueItem = process.GetQueueItemByIndex(0);
				int durationLeft = queueItem.durationOfOne - process.GetTimeSinceStart();
				_firstItem.Text = TimeUtil.SecondsLeftToHuman4(durationLeft);
				// Example: durationOfOne 60 and 15 seconds since start leave 45 seconds, so the
				// bar shows 1 - 45/60 = 0.25.
				_firstItem.Value = 1.0f - (durationLeft / (float)queueItem.durationOfOne);
			}
		}
	}
}
