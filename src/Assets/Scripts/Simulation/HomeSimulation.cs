/*
 * Runs the player's home base: it builds the field and its managers once, loads a server snapshot
 * of territories and buildings, ticks army, workers, buildings and units every frame, and turns
 * touches into selecting, dragging and placing buildings. Call Initialize once, SetData to load a
 * snapshot, then OnSimulatorStart, which needs an AbstractHomeMediator and subscribes to manager
 * events that OnSimulatorStop removes again; ReInitialize clears per-session state so the same
 * object can load a new snapshot. Every building state change goes through OnBuildingStateChanged,
 * which hands the building to workers, production, storages or the army depending on its type and
 * on the old and new states. Fences can be merged into a FenceRow so a line of them is moved,
 * rotated or upgraded together, and then split back into single fences.
 */
using Data;
using UnityEngine;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils.GameEvents;
using Shields;
using Discounts;
using System.Collections.Generic;

namespace Assets.Scripts.Simulation {
    /// <summary>
    /// Acts as both the running simulation and the ISimContainerInfo passed to listeners of
    /// OnSimulationStarted; most of its public methods need the mediator that OnSimulatorStart
    /// sets.
    /// </summary>
    public class HomeSimulation : AbstractSimulation, ISimContainerInfo {
		/// <summary>
		/// Set by Initialize; the static accessors below dereference it and so throw
		/// NullReferenceException if used before Initialize has run.
		/// </summary>
		private static HomeSimulation _instance;

		/// <summary>
		/// Counts buildings that exist at least at their first level, as tallied by SetData and
		/// OnFinishConstructionBuilding; ReInitialize sets it back to zero.
		/// </summary>
		public static int numOfFinishedBuildings {
			get { return _instance._numOfFinishedBuildings; }
		}

		public static int GetNumOfBuildings(string libraryItemId, bool includeUnderConstr) {
			return _instance.field.CountOfBuildingsById (libraryItemId, includeUnderConstr);
		}

		/// <summary>
		/// Returns null until InitializeArmyManager has assigned the army manager.
		/// </summary>
		public static LibraryItem GetActualLibraryItem(LibraryItem libraryItem) {
			if (_instance.army == null) {
				return null;
			}
			return _instance.army.GetActualLibraryItem (libraryItem);
		}

		/// <summary>
		/// One visible unit on the field standing for up to MAX army units of the same library
		/// item; count is how many army units it represents.
		/// </summary>
		private class UnitGroup {
			public const int MAX = 5;
			public readonly BaseUnit unit;
			public int count = 0;

			public UnitGroup(BaseUnit unit) {
				this.unit = unit;
			}
		}

		private bool _initialized = false;

		private PlayerResponseData _data;
		/// <summary>
		/// Highest object id in use; new buildings and territories take ++_lastOid, so after a
		/// reset the first new id is GlobalParams.MAX_SYSTEM_OID + 1.
		/// </summary>
		private int _lastOid = 0;

		/// <summary>
		/// _touched stays true from TouchBegan to TouchEnded; _firstTouch keeps the finger id so
		/// other fingers are ignored meanwhile.
		/// </summary>
		private bool _touched = false;
		private CustomTouch _firstTouch;
		private IFieldObject _touchedObject;

		private IFieldObject _selectedObject;
		/// <summary>
		/// Drag state: the offset keeps the grab point under the finger, and the old iso position
		/// is where the building snaps back to after an invalid drop.
		/// </summary>
		private bool _movingObject = false;

		private Vector3 _movingObjectOffset;
		private IsoPoint _movingObjectOldIsoPosition;
		/// <summary>
		/// Survives between touches: true means the last drop landed on a spot where the building
		/// cannot be placed, and the building still stands there.
		/// </summary>
		private bool _movingObjectCannotPlace;

		/// <summary>
		/// Unbought placement preview, added with oid 0; only one can exist at a time.
		/// </summary>
		private BaseBuilding _preBuilding;

		private AbstractHomeMediator _mediator = null;
		private TimeManager _timeManager;
		private GameField _field;
		private WorkersManager _workers;
		private ProductionManager _production;
		private StoragesManager _storages;
		private Interfaces.IShieldController _shieldController;
		private ArmyManager _army;
		private IDiscountsController _discounts;
		private MoveArrows _moveArrows;
		private GridTowerAttackArea _towerAttackArea;

		/// <summary>
		/// Both levels only grow, as the highest level seen since the last ReInitialize.
		/// </summary>
		private int _castleLevel = 0;
		private int _barracksLevel = 0;

		private List<UnitGroup> _unitGroups;
		private List<BaseUnit> _npcUnits;

		/// <summary>
		/// Keys of the form "x:y" for tiles already used as NPC spawn points, so two NPCs are never
		/// spawned on the same tile.
		/// </summary>
		private Dictionary<string, bool> _npcPositions;

		private Vector3 _cameraStartPosition;

		private List<BaseBuilding> _productionBuildingsOnStart;
		private List<BaseBuilding> _buildingsUnderConstructionOnStart;

		private int _numOfFinishedBuildings;

		/// <summary>
		/// Id source for NPC and worker units; pre-incremented, so the first id is 1 and 0 stays
		/// free for single-selected units.
		/// </summary>
		private int _npcCounter;

		/// <summary>
		/// Throws on a second call. The managers are created before ReInitialize runs, because
		/// ReInitialize calls Reset on the field, workers, production and storages.
		/// </summary>
		public void Initialize() {
			if (_initialized) {
				throw new System.Exception ("HomeSimulation already initialized");
			}
			_initialized = true;

			_instance = this;

			_unitGroups = new List<UnitGroup>();
			_npcUnits = new List<BaseUnit> ();
			_npcCounter = 0;
			_npcPositions = new Dictionary<string, bool> ();

			_productionBuildingsOnStart = new List<BaseBuilding> ();
			_buildingsUnderConstructionOnStart = new List<BaseBuilding> ();

			// Taken before the managers are created, because workers, production and the shield
			// controller receive it during their setup.
			_timeManager = Game.time;

			InitializeGameField ();
			InitializeWorkers ();
			InitializeProduction ();
			InitializeStorages ();
			InitializeShieldController ();
			InitializeArmyManager ();
			InitializeMoveArrows ();
			InitializeTowerAttackRange ();
			InitializeDiscounts ();

			ReInitialize ();
		}

		/// <summary>
		/// Clears everything tied to one loaded snapshot while keeping the created components:
		/// touch and selection state, levels, units, start-up lists, object ids and manager
		/// contents. Overlays are hidden and the camera start returns to the origin until SetData
		/// finds a castle.
		/// </summary>
		public void ReInitialize() {
			_mediator = null;
			_data = null;

			_touched = false;
			_movingObject = false;
			_movingObjectCannotPlace = false;
			_touchedObject = null;
			_selectedObject = null;
			_preBuilding = null;

			_castleLevel = 0;
			_barracksLevel = 0;

			// The next new object gets GlobalParams.MAX_SYSTEM_OID + 1 unless SetData raises this.
			_lastOid	= GlobalParams.MAX_SYSTEM_OID;

			RemoveAllUnits ();

			_productionBuildingsOnStart.Clear ();
			_buildingsUnderConstructionOnStart.Clear ();
			_numOfFinishedBuildings = 0;

			_field.Reset();
			_workers.Reset();
			_production.Reset();
			_storages.Reset();

			Game.instance.ReInitialize ();

			_moveArrows.gameObject.SetActive (false);
			_towerAttackArea.gameObject.SetActive (false);

			_cameraStartPosition = new Vector3 (0, 0, GlobalParams.CAMERA_POSITION_Z);
		}

		/// <summary>
		/// Shield events are forwarded to the mediator; both handlers do nothing while no mediator
		/// is attached, for example before OnSimulatorStart.
		/// </summary>
		private void InitializeShieldController() {
			var sc = ShieldController.Instance;
			sc.Initialize (_timeManager);
			sc.OnShieldStart += OnShieldStart;
			sc.OnShieldIsOver += OnShieldIsOver;
			_shieldController =  sc;
		}

		private void InitializeArmyManager () {
			_army = ArmyManager.Instance;
			_army.Initialize (Library.LibraryContainer.Instance);
		}

		private void InitializeGameField() {
			var go = new GameObject ("GameField");
			go.transform.SetParent (gameObject.transform);// this's neccesary for setting up the right scaling
			_field = go.AddComponent<GameField> ();
			_field.OnCreate (GlobalParams.GAME_FIELD_SIZE_IN_ISO, 200);
		}

		private void InitializeWorkers() {
			_workers = gameObject.AddComponent<WorkersManager> ();
			_workers.OnSimulationCreate (_timeManager);
		}

		private void InitializeProduction () {
			_production = gameObject.AddComponent<ProductionManager> ();
			_production.OnCreate (_timeManager);
		}

		private void InitializeStorages() {
			_storages = gameObject.AddComponent<StoragesManager> ();
			_storages.OnCreate ();
		}

		/// <summary>
		/// Instantiated as a child of this transform with local values kept (the false argument),
		/// so the arrows can be positioned by localPosition.
		/// </summary>
		private void InitializeMoveArrows() {
			_moveArrows = GameObject.Instantiate (
				PrefabsList.Instance.MoveArrows, transform, false);
		}
		private void InitializeTowerAttackRange() {
			var go = new GameObject ("tower_attack_area_graphic");
			_towerAttackArea = go.AddComponent<GridTowerAttackArea> ();
			// Parented with worldPositionStays false so its localPosition can be set directly to a
			// field coordinate in UpdateMoveArrows.
			_towerAttackArea.transform.SetParent (transform, false);
		}

		private void InitializeDiscounts() {
			_discounts = Game.instance.Discounts;
		}

		#region ISimulation

		/// <summary>
		/// Territory entries open their tile both on this field and in Game.instance.Simulator;
		/// every other entry goes through AddBuilding with its saved state, operation time and
		/// remaining production, so the normal state-change bookkeeping runs for each. Safe to call
		/// before OnSimulatorStart, since that bookkeeping does not touch the mediator.
		/// </summary>
		public void SetData(PlayerResponseData data) {
			_data = data;
			// New ids continue after both the system range and the snapshot; if data.maxOid is 120
			// and above the system limit, the next new building gets 121.
			_lastOid = Mathf.Max (GlobalParams.MAX_SYSTEM_OID, _data.maxOid);
			for (int i = 0; i < _data.objects.Length; ++ i) {
				var value = _data.objects [i];
				if (value.territory) {
					_field.OpenTerritory (value.oid, value.x, value.y);
					Game.instance.Simulator.OpenTerritory (value.x, value.y);
				} else {
					var b = AddBuilding (value.oid, value.libraryItem, value.x, value.y, value.state, value.operationTime, value.remain);
					if (value.libraryItem.type == LibraryItem.Type.Production) {
						_productionBuildingsOnStart.Add (b);
					}
					// Idle, Destroyed and upgrading buildings count as finished; construction states
					// are kept for workers.
					if (value.state == BuildingState.Building || value.state == BuildingState.Upgrading ||
						value.state == BuildingState.BuildingSpeedup || value.state == BuildingState.UpgradingSpeedup) {
						// For example, a snapshot holding one Building, one Upgrading and one Idle
						// building yields two entries in this list and a finished count of 2.
						_buildingsUnderConstructionOnStart.Add (b);
						if (value.state == BuildingState.Upgrading || value.state == BuildingState.UpgradingSpeedup) {
							++ _numOfFinishedBuildings;
						}
					} else if (value.state == BuildingState.Idle || value.state == BuildingState.Destroyed) {
						++ _numOfFinishedBuildings;
					}
					// The camera starts over the castle; if no castle is in the snapshot the
					// origin set by ReInitialize is kept.
					if (value.libraryItem.building.isCastle) {
						_cameraStartPosition = new Vector3 (b.positionWorld.x, b.positionWorld.y, GlobalParams.CAMERA_POSITION_Z);
					}
				}
			}

			// Three rounds over five ids give at most 15 NPCs; AddNPCUnit skips any whose spawn
			// search fails, so fewer may appear.
			AddRandomNpcUnits ();

			// The grid stays hidden until something is selected; SetSelectedFieldObject turns it
			// on and off from then on.
			_field.gridEnabled = false;
			_field.gridBuildingsEnabled = false;

			_army.OnSimulationSetData (data.armyItems, data.hirings, data.unitsActualLevels, 
				data.profile.unitUpgradeData, data.profile.spellsUpgradeData);

			Game.missions.OnFinishedBuildingsChanged ();
		}

		private void AddRandomNpcUnits() {
			string[] ids = new string[]{ "chicken", "rabbit", "deer", "cow", "peasant_woman" };
			// Each pass adds one of every id, so the five kinds come in equal numbers when every
			// spawn succeeds.
			for(int i = 0; i < 3; ++i) {
				foreach (string id in ids) {
					AddNPCUnit(Library.LibraryContainer.instance.GetItemById (id));
				}
			}
		}

		/// <summary>
		/// Throws if the mediator is not an AbstractHomeMediator. Unit groups are refreshed only
		/// after subscribing, because RefreshUnitsOnField and AddUnitGroup report each group to the
		/// mediator; a refresh per unit type in the army puts the saved army on the field.
		/// </summary>
		public override void OnSimulatorStart(IMediator mediator) {
			this._mediator = mediator as AbstractHomeMediator;
			if (_mediator != null) {
				_mediator.OnSimulatorStart (this);
			} else {
				throw new UnityEngine.UnityException ("Wrong mediator");
			}

			_field.OnSimulationStart ();

			_workers.HandlerConstructionComplete += HandlerConstructionComplete;
			_workers.HandlerWorkersCountChanged += HandlerWorkersCountChanged;

			_production.HandlerBuildingProductionIsFull += HandlerBuildingProductionIsFull;
			_production.OnSimulationStart ();

			_storages.HandlerStorageOccupancyChanged += HandlerStoragesOccupancyChanged;
			_storages.OnSimulationStart ();

			_army.OnUnitsAdded += OnUnitsAdded;
			_army.OnSpellsAdded += OnSpellsAdded;
			_army.OnProductionComplete += HandlerArmyProductionComplete;
			_army.OnUpgradingComplete += HandlerArmyUpgradingComplete;
			_army.OnSimulationStart ();

			LibraryItem[] libraryItems = _army.libraryItemsOfUnits;
			foreach (LibraryItem libraryItem in libraryItems) {
				RefreshUnitsOnField (libraryItem);
			}

			if (_data != null && _data.profile.shield != null) {
				ShieldController.Instance.ShieldData = _data.profile.shield;
			}

			// Pushed last, so listeners receive a simulation whose handlers and units are already
			// in place.
			GameEventAggregator.OnSimulationStarted.Push(new GameEventArgs<ISimContainerInfo> (this));
			Debug.Log ("HomeSimulation started");
		}

		/// <summary>
		/// Mirrors OnSimulatorStart. The mediator is cleared only at the end because
		/// SetSelectedFieldObject(null) still calls it to report the empty selection.
		/// </summary>
		public override void OnSimulatorStop() {
			_mediator.OnSimulatorStop ();

			SetSelectedFieldObject (null);

			_workers.HandlerConstructionComplete -= HandlerConstructionComplete;
			_workers.HandlerWorkersCountChanged -= HandlerWorkersCountChanged;

			_production.HandlerBuildingProductionIsFull -= HandlerBuildingProductionIsFull;
			_production.OnSimulationStop ();

			_storages.HandlerStorageOccupancyChanged -= HandlerStoragesOccupancyChanged;
			_storages.OnSimulationStop ();

			_army.OnUnitsAdded -= OnUnitsAdded;
			_army.OnSpellsAdded -= OnSpellsAdded;
			_army.OnProductionComplete -= HandlerArmyProductionComplete;
			_army.OnUpgradingComplete -= HandlerArmyUpgradingComplete;
			_army.OnSimulationStop ();

			// Also removes the NPC animals; they are spawned again only by the next SetData.
			RemoveAllUnits ();

			ShieldController.Instance.ShieldData = null;

			_mediator = null;
		}

		/// <summary>
		/// Does nothing until Initialize; after that each frame updates the army, workers, every
		/// live building, the unit groups and the NPC and worker units in that order, skipping null
		/// or dead buildings.
		/// </summary>
		public override void OnGameUpdate () {
			if (!_initialized) {
				return;
			}

			if (_army != null) {
				_army.OnUpdate ();
			}

			if (_workers != null) {
				_workers.OnUpdate ();
			}

			foreach (var building in _field.buildings) {
				if ( building!=null && !building.isDead) {
					building.OnUpdate ();
				}
			}

			foreach (var group in _unitGroups) {
				group.unit.OnUpdate ();
			}
			foreach (var unit in _npcUnits) {
				unit.OnUpdate ();
			}
		}

		#endregion

		/// <summary>
		/// Replays the territory openings of the stored snapshot without touching buildings; does
		/// nothing when no snapshot has been set.
		/// </summary>
		public void RefreshTerritoryTiles() {
			if (_data == null) {
				return;
			}
			for (int i = 0; i < _data.objects.Length; ++i) {
				var value = _data.objects [i];
				if (!value.territory) {
					continue;
				}
				_field.OpenTerritory (value.oid, value.x, value.y);
				Game.instance.Simulator.OpenTerritory (value.x, value.y);
			}
		}

		#region Shield

		private void OnShieldStart() {
			if (_mediator == null) {
				return;
			}
			_mediator.OnShieldStart ();
		}

		private void OnShieldIsOver() {
			if (_mediator == null) {
				return;
			}
			_mediator.OnShieldIsOver ();
		}

		#endregion

		#region Territory

		/// <summary>
		/// Returns the territory only when a tile exists at (x, y) and was closed; it then takes a
		/// new oid and is opened on both field and simulator. A missing or already open tile gives
		/// null.
		/// </summary>
		public TerritoryObject AddOpenTerritory(int x, int y) {
			var territory = _field.GetTerritoryAt (x, y);
			if (territory != null) {
				if (!territory.isOpen) {
					SetSelectedFieldObject (null);
					_field.OpenTerritory (++_lastOid, x, y);
					Game.instance.Simulator.OpenTerritory (x, y);
					return _field.GetTerritoryAt (x, y);
				}
			}
			return null;
		}

		#endregion

		#region Construction

		/// <summary>
		/// The new building starts in Building state with the given time and no remaining product,
		/// gets a fresh oid and is selected right away.
		/// </summary>
		public BaseBuilding StartConstructNewBuilding(LibraryItem libraryItem, int x, int y, int time) {
			var building = AddBuilding (++_lastOid, libraryItem, x, y, BuildingState.Building, time, 0);
			SetSelectedFieldObject (building);
			return building;
		}

		/// <summary>
		/// Only building, fence, production, storage and tower items create an object; any other
		/// type returns null with nothing added. A production building's process is registered
		/// before the state change that may start it, and the building is linked to its library
		/// item so that item can reach its placed objects.
		/// </summary>
		private BaseBuilding AddBuilding(int oid, LibraryItem libraryItem, int x, int y, BuildingState state, int time, int remain) {
			if (libraryItem.type == LibraryItem.Type.Building ||
				libraryItem.type == LibraryItem.Type.Fence ||
				libraryItem.type == LibraryItem.Type.Production ||
				libraryItem.type == LibraryItem.Type.Storage ||
				libraryItem.type == LibraryItem.Type.Tower) {
				var building = _field.AddBuilding (libraryItem, oid, x, y);
				if (building is BuildingProduction) {
					_production.AddProcess (oid, remain);
				}

				var oldState = building.GetState ();
				building.SetState (state, time);
				OnBuildingStateChanged (building, oldState);

				Library.LibraryContainer.instance.RegisterLinkedObject (building.libraryItem.id, building);

				return building;
			}
			return null;
		}

		/// <summary>
		/// A fence row finishes through its own OnUpgradeFinish instead of the state switch here;
		/// the mediator gets the pre-finish state and the row is reported as selected again.
		/// </summary>
		public void OnFenceRowConstructionFinish(FenceRow fenceRow, int time) {
			var oldState = fenceRow.GetState ();
			fenceRow.OnUpgradeFinish (time);
			Game.missions.OnFinishedBuildingsChanged ();
			_mediator.OnBuildingConstructionFinish (fenceRow, oldState);
			_mediator.OnFieldObjectSelected (fenceRow);
		}


		/// <summary>
		/// Deselects the building first when it is selected, because an upgrade can replace it with
		/// a new object at the same oid and position, and then selects that result. An upgrade
		/// whose item has no child item leaves state and object as they are. Only a finished first
		/// construction raises the finished count.
		/// </summary>
		public void OnFinishConstructionBuilding(BaseBuilding building, int time) {
			var reSelectBuilding = (_selectedObject != null) && (_selectedObject == building);
			if (reSelectBuilding) {
				SetSelectedFieldObject (null);
			}

			var curState = building.GetState ();
			BuildingState newState = BuildingState.Idle;

			if (curState == BuildingState.Upgrading || curState == BuildingState.UpgradingSpeedup) {
				var curLibraryItem = building.libraryItem;
				var newLibraryItem = curLibraryItem.child;
				if (newLibraryItem != null) {
					var oid = building.oid;
					var point = building.positionIso;
					Library.LibraryContainer.instance.UnregisterLinkedObject(building.libraryItem.id, building);
					_field.RemoveBuilding (building);
					building = _field.AddBuilding (newLibraryItem, oid, point.x, point.y);
					building.SetState (newState, time);
					// The replacement enters Idle with old state Upgrading, so the per-type
					// refresh below runs for the new level, for example updated storage capacity
					// or army capacity.
					OnBuildingStateChanged (building, curState);
					Library.LibraryContainer.instance.RegisterLinkedObject (newLibraryItem.id, building);
				}
			} else if (curState == BuildingState.Building || curState == BuildingState.BuildingSpeedup) {
				building.SetState (newState, time);
				OnBuildingStateChanged (building, curState);
				++ _numOfFinishedBuildings;
			}

			Game.missions.OnFinishedBuildingsChanged ();

			if (reSelectBuilding) {
				SetSelectedFieldObject (building);
			}

			_mediator.OnBuildingConstructionFinish (building, curState);
		}

        /// <summary>
        /// Only Building and Upgrading map to speedup states; any other state is left unchanged, so
        /// OnBuildingStateChanged returns at once, while the workers are still told to speed up.
        /// </summary>
        public void OnSpeedupBuilding(BaseBuilding building, int operationTime) {
            SetSelectedFieldObject(null);

			var curState = building.GetState ();
			switch (curState) {
			case BuildingState.Building:
				building.SetState (BuildingState.BuildingSpeedup, operationTime);
				break;
			case BuildingState.Upgrading:
				building.SetState (BuildingState.UpgradingSpeedup, operationTime);
				break;
			}

			OnBuildingStateChanged (building, curState);
            _workers.SpeedupWork(building);
        }

		/// <summary>
		/// Does nothing when the state did not change. Entering any construction state from a
		/// non-construction state assigns a worker; reaching Idle or Upgrading from a construction
		/// state or None refreshes the part of the game the building feeds. Example: a barrack
		/// going Building to Idle raises barracksLevel to at least its level and registers a hiring
		/// process for its oid.
		/// </summary>
		private void OnBuildingStateChanged(BaseBuilding building, BuildingState oldState) {
			var newState = building.GetState ();
			if (newState == oldState) {
				return;
			}

			// Moving between construction states, for example Building to BuildingSpeedup, adds no
			// second worker job; a barrack entering construction loses its hiring process until
			// the refresh below adds it back.
			switch (newState) {
			case BuildingState.Building:
			case BuildingState.Upgrading:
			case BuildingState.BuildingSpeedup:
			case BuildingState.UpgradingSpeedup:
				switch (oldState) {
				case BuildingState.Building:
				case BuildingState.Upgrading:
				case BuildingState.BuildingSpeedup:
				case BuildingState.UpgradingSpeedup:
					break;
				default:
					_workers.AddWork (building);
					if (building is BuildingBarrack) {
						_army.RemoveProductionProcess (building.oid);
					}
					break;
				}
				break;
			}

			// Idle to Upgrading has old state Idle, which none of the inner old-state lists
			// include, so only the production stop below applies to it; capacities and levels
			// change once the upgrade finishes.
			if (newState == BuildingState.Idle || newState == BuildingState.Upgrading) {
				if (building is BuildingProduction || building is BuildingStorage) {
					if (building is BuildingProduction) {
						if (newState == BuildingState.Idle) {
							// The process restarts from the building's operation time, and the
							// animation plays only when CheckAnimation reports true for this oid.
							_production.StartProcess (building.oid, building.libraryItem, building.operationTime);
							if (_production.CheckAnimation (building.oid)) {
								(building as BuildingProduction).AnimationPlay ();
							}
						} else if (newState == BuildingState.Upgrading && oldState == BuildingState.Idle) {
							// Production stops only for Idle to Upgrading; for a building loaded
							// directly in Upgrading state no process is started here at all.
							_production.StopProcess (building.oid, building.operationTime);
							(building as BuildingProduction).AnimationStop ();
						}
					}
					switch(oldState) {
					case BuildingState.Building:
					case BuildingState.BuildingSpeedup:
					case BuildingState.Upgrading:
					case BuildingState.UpgradingSpeedup:
					case BuildingState.None:
						// Production buildings also take this path and use their item's storage
						// product; the inventory limit for that product becomes the summed
						// capacity of all storages for it.
						_storages.RefreshStorageByOid (building.oid, building.libraryItem);
						var productId = building.libraryItem.storage.productId;
						var capacity = _storages.GetTotalCapacityForProduct(productId);
						var item = Game.inventory.GetItemById (productId);
						item.limit = capacity;
						break;
					}
				} else if (building is BuildingBarrack) {
					switch(oldState) {
					case BuildingState.Building:
					case BuildingState.BuildingSpeedup:
					case BuildingState.Upgrading:
					case BuildingState.UpgradingSpeedup:
					case BuildingState.None:
						_barracksLevel = Mathf.Max (building.libraryItem.level, _barracksLevel);
						_army.AddProductionProcess (building.oid);
						break;
					}
				} else if (building is BuildingHeadquarters) {
					switch(oldState) {
					case BuildingState.Building:
					case BuildingState.BuildingSpeedup:
					case BuildingState.Upgrading:
					case BuildingState.UpgradingSpeedup:
					case BuildingState.None:
						_army.RefreshArmyCapacityByOid (building.oid, building.libraryItem);
						break;
					}
				} else if (building is BuildingMageHouse) {
					switch(oldState) {
					case BuildingState.Building:
					case BuildingState.BuildingSpeedup:
					case BuildingState.Upgrading:
					case BuildingState.UpgradingSpeedup:
					case BuildingState.None:
						_army.OnMageHouseRefresh (building.oid, building.libraryItem);
						break;
					}
				} else if (building is BuildingForge) {
					switch(oldState) {
					case BuildingState.Building:
					case BuildingState.BuildingSpeedup:
					case BuildingState.Upgrading:
					case BuildingState.UpgradingSpeedup:
					case BuildingState.None:
						_army.OnForgeBuldingRefresh (building.libraryItem);
						break;
					}
				} else {
					// Defensive buildings need no bookkeeping on these transitions.
					if (building is BuildingTower || building is BuildingDefenseCannon || building is BuildingArcherTower) {
					} else {
						if (building.libraryItem.building.isWorkerHouse) {
							switch(oldState) {
							case BuildingState.Building:
							case BuildingState.BuildingSpeedup:
							case BuildingState.Upgrading:
							case BuildingState.UpgradingSpeedup:
							case BuildingState.None:
								// Worker count before the refresh; one WorkerUnit is spawned per
								// added worker. Example: 2 workers before and 3 after the refresh
								// spawns exactly one unit, whose action is given to the workers
								// manager.
								var numTotal = _workers.numOfWorkers;
								_workers.RefreshWorkerHouse (building);
								LibraryItem libWorker = Library.LibraryContainer.instance.GetItemById ("worker");
								if (libWorker != null) {
									WorkerUnit unit = null;
									for (; numTotal < _workers.numOfWorkers; ++numTotal) {
										unit = AddWorkerUnit ();
										_workers.AddWorkerUnitAction (unit.activeAction as WorkerUnitAction);
									}
								}
								// The discount level follows the workers house level, or 1 when no
								// workers house is found.
								var cb = _workers.GetWorkersHouse();
								var level = (cb != null) ? cb.libraryItem.level : 1;
								DiscountsController.Instance.SetWorkerHouseLevel(level);
								break;
							}
						} else if (building.libraryItem.building.isCastle) {
							_castleLevel = Mathf.Max (building.libraryItem.level, _castleLevel);
						}
					}
				}
			} else if (newState == BuildingState.Destroyed) {
				// A destroyed building is turned back to Idle at once and processed again with old
				// state Destroyed; since Destroyed is not in the inner old-state lists, that pass
				// mostly restarts production and pushes its own event before the outer one.
				building.SetState(BuildingState.Idle, building.operationTime);
				OnBuildingStateChanged(building, newState);
			}

			GameEventAggregator.OnBuildingStateChanged.Push(
				new GameEventArgs<BaseBuilding, BuildingState> (building, oldState)
			);
		}

		#endregion

		#region Spells

		/// <summary>
		/// These spell and unit methods pass straight through to the army manager and return its
		/// result unchanged.
		/// </summary>
		public bool TryToSpellResearch(LibraryItem libraryItem) {
			return _army.ResearchSpell (libraryItem);
		}

		public bool TryToSpellUpgrade(LibraryItem libraryItem) {
			return _army.TryToStartSpellUpgrading (libraryItem);
		}

		public void SpeedupSpellUpgrading() {
			_army.SpeedupSpellUpgrading();
		}

		#endregion

		#region Units

		public bool TryToUpgradeUnit(LibraryItem libraryItem) {
			return _army.TryToStartUnitUpgrading (libraryItem);
		}

		public void SpeedupUnitUpgrading() {
			_army.SpeedupUnitUpgrading ();
		}

		public IArmyProductionProcess GetHiringProcessByOid(int oid) {
			return _army.GetHiringProcessByOid (oid);
		}

		public bool HireUnit(int oid, LibraryItem libraryItem, int count) {
			return _army.HireUnit (oid, libraryItem, count);
		}

		public bool SpeedUpHiringProcess(int oid) {
			return _army.SpeedUpHiringProcess (oid);
		}

		/// <summary>
		/// Tops up existing groups of this item to MAX, then adds new groups for the rest; groups
		/// are never shrunk here. Example: 12 units with one group holding 5 leaves 7, so new
		/// groups of 5 and 2 are added; 4 units with a group holding 3 tops that group up to 4.
		/// </summary>
		private void RefreshUnitsOnField(LibraryItem libraryItem) {
			var numOfUnitsOnField = _army.GetAmountOfUnit (libraryItem);
			foreach (var unitGroup in _unitGroups) {
				if (unitGroup.unit.libraryItem == libraryItem) {
					numOfUnitsOnField -= unitGroup.count;
					if(unitGroup.count < UnitGroup.MAX) {
						var value = Mathf.Min (UnitGroup.MAX - unitGroup.count, numOfUnitsOnField);
						if (value > 0) {
							unitGroup.count += value;
							numOfUnitsOnField -= value;
							_mediator.OnUnitDispatched (unitGroup.unit);
							_mediator.OnUnitGroupRefresh (unitGroup.unit, unitGroup.count);
						}
					}
				}
			}
				

			while (numOfUnitsOnField > 0) {
				var g = AddUnitGroup (libraryItem);
				g.count = ( numOfUnitsOnField > UnitGroup.MAX) ? UnitGroup.MAX : numOfUnitsOnField;
				numOfUnitsOnField -= g.count;
				// A new group of one gets no group-refresh call; the dispatch in AddUnitGroup is
				// all that is reported for it.
				if (g.count > 1) {
					_mediator.OnUnitGroupRefresh (g.unit, g.count);
				}
			}
		}

		/// <summary>
		/// Takes a unit from the factory pool and starts it wandering from a random army NPC deploy
		/// point; ids run 1, 2, 3 in order of group creation. Requires the mediator, which is told
		/// about the dispatch.
		/// </summary>
		private UnitGroup AddUnitGroup(LibraryItem libraryItem) {
			var unit = GameFactory.Instance.PopUnit (libraryItem);
			unit.transform.SetParent (gameObject.transform, false);
			unit.OnMoveUnit = OnMoveUnit;
			unit.isNpc = true;
			unit.GenerateRandomOffset ();
			unit.positionIso = _field.GetArmyNPCRandomDeployPoint ();
			unit.id = _unitGroups.Count + 1; // 0 id is reserved for single-selected units
			unit.StartAction (new UnitRandomPeacefulActions (unit, _field));
			_mediator.OnUnitDispatched (unit);
			var group = new UnitGroup (unit);
			_unitGroups.Add (group);
			return group;
		}

		/// <summary>
		/// Spawns at iso zero with an id from the NPC counter and is kept in _npcUnits so it is
		/// updated and later pooled; the caller hands its action to the workers manager.
		/// </summary>
		public WorkerUnit AddWorkerUnit() {
			LibraryItem libraryItem = Library.LibraryContainer.instance.GetItemById ("worker");
			WorkerUnit unit = (GameFactory.Instance.PopUnit (libraryItem)) as WorkerUnit;
			unit.transform.SetParent (gameObject.transform, false);
			unit.isNpc = true;
			unit.positionIso = IsoPoint.zero;
			unit.id = ++_npcCounter; // 0 id is reserved for single-selected units
			unit.StartAction (new WorkerUnitAction(unit, _field));
			_npcUnits.Add (unit);
			return unit;
		}

		/// <summary>
		/// The position is searched before an id is taken, so a failed search uses no id; any
		/// exception, including no free position, is swallowed and the NPC is simply skipped.
		/// </summary>
		private void AddNPCUnit(LibraryItem libraryItem) {
			try {
				var position = findPositionForNPCUnit (libraryItem);
				int id = ++_npcCounter;
				var unit = GameFactory.Instance.PopUnit (libraryItem);
				unit.transform.SetParent (gameObject.transform, false);
				unit.isNpc = true; 
				unit.GenerateRandomOffset ();
				unit.positionIso = position;
				unit.id = id; // 0 id is reserved for single-selected units
				_npcUnits.Add(unit);
				unit.StartAction (new NPCUnitActions (unit, _field));
			} catch(System.Exception) {

			}
		}

		private void OnMoveUnit(int id, Vector3 positionWorld) {
			_mediator.OnUnitMove (id, positionWorld);
		}

		/// <summary>
		/// Tries up to 10 random tiles in 0..79 on each axis (the upper bound of Random.Range for
		/// ints is excluded). Wild NPCs need a tile where wild NPCs can walk, others a village
		/// tile; a tile already used is skipped, and after 10 misses this throws.
		/// </summary>
		private IsoPoint findPositionForNPCUnit(LibraryItem libraryItem) {
			int counter = 0;
			while (counter < 10) {
				++ counter;
				int x = Random.Range (0, 80);
				int y = Random.Range (0, 80);

				// For example x = 12, y = 40 gives the key "12:40".
				string key = "" + x + ":" + y;
				if (_npcPositions.ContainsKey (key)) {
					continue;
				} else if (isWild (libraryItem) && _field.CanWalkWildNPC(x, y)) {
					_npcPositions [key] = true;
					return new IsoPoint (x, y, 0);
				} else if (!isWild (libraryItem) && _field.CanWalkVillageNPC(x, y)) {
					_npcPositions [key] = true;
					return new IsoPoint (x, y, 0);
				}
			}

			throw new System.Exception ("Position for NPC unit not found");
		}

		private bool isWild(LibraryItem libraryItem) {
			return libraryItem.id == "deer" || libraryItem.id == "rabbit";
		}

		/// <summary>
		/// Group units have their action cancelled and move callback dropped before they go back to
		/// the pool; NPC and worker units are pooled directly. Resetting the counter and used
		/// positions lets the next SetData spawn from a clean state.
		/// </summary>
		private void RemoveAllUnits() {
			foreach (var value in _unitGroups) {
				value.unit.CancelCurrentAction ();
				value.unit.OnMoveUnit = null;
				GameFactory.Instance.PushUnit (value.unit);
			}
			_unitGroups.Clear ();

			foreach (var value in _npcUnits) {
				GameFactory.Instance.PushUnit (value);
			}
			_npcUnits.Clear ();

			_npcCounter = 0;
			_npcPositions.Clear ();
		}

		/// <summary>
		/// Used when an NPC is tapped: the unit leaves the field, missions get a click for its
		/// library id, and the unit returns to the pool; its spawn tile stays marked as used.
		/// </summary>
		private void removeNpcFromField(BaseUnit npc) {
			_npcUnits.Remove (npc);
			Game.missions.OnObjectClicked (npc.libraryItem.id);
			GameFactory.Instance.PushUnit (npc);
		}

		#endregion

		#region GameField

		/// <summary>
		/// A unit is never kept as selection: selecting one removes it from the field and the
		/// selection becomes null. A previously selected building returns to Normal, and a
		/// previously selected fence row is split back into single fences. The grid shows only
		/// while something is selected, and the mediator is always told, so this needs an attached
		/// mediator.
		/// </summary>
		private void SetSelectedFieldObject(IFieldObject fieldObject) {
			if (fieldObject is BaseUnit) {
				removeNpcFromField (fieldObject as BaseUnit);
				fieldObject = null;
			}

			var selected = _field.selectedObject;
			if (selected != fieldObject) {
				if (selected != null && selected is BaseBuilding) {
					(selected as BaseBuilding).selectState = BuildingSelectState.Normal;
					if (selected is FenceRow) {
						CancelRowSelection (selected as FenceRow, false);
					}
				}
				if (fieldObject != null && fieldObject is BaseBuilding) {
					(fieldObject as BaseBuilding).selectState = BuildingSelectState.Selected;
				}
			}
			
			_field.selectedObject = fieldObject;
			_selectedObject = _field.selectedObject;

			UpdateMoveArrows ();

			_field.gridEnabled = (fieldObject == null) ? false : true;
			
			_mediator.OnFieldObjectSelected (fieldObject);
		}

		/// <summary>
		/// Refuses when nothing is selected or the selection stands on a spot where it cannot be
		/// placed, so a building cannot be left in an invalid position by deselecting.
		/// </summary>
		public bool ClearSelection() {
			if (_selectedObject == null || !_field.CanPlaceFieldObject(_selectedObject)) {
				return false;
			}
			SetSelectedFieldObject (null);
			return true;
		}

		/// <summary>
		/// Removing a placement preview wins; the selection is cleared only when there was no
		/// preview.
		/// </summary>
		public override bool EscapeAction() {
			return (RemovePreBuilding () || ClearSelection ());
		}

		public bool AddPreBuilding(LibraryItem libItem) {
			var originPoint = IsoMath.worldToIso2(Game.cameraPosition);
			return AddPreBuilding (libItem, originPoint);
		}

		/// <summary>
		/// Returns false when a preview already exists. The preview is added with oid 0, moved to a
		/// free area near the origin point, selected, and marked Wrong when even that spot cannot
		/// hold it.
		/// </summary>
		public bool AddPreBuilding(LibraryItem libraryItem, IsoPoint originPoint) {
			if (_preBuilding == null) {
				_preBuilding = _field.AddBuilding (libraryItem, 0, originPoint.x, originPoint.y, false);
				_field.findFreeAreaForBuilding (_preBuilding, originPoint);

				_preBuilding.SetState (BuildingState.Idle, 0);
				SetSelectedFieldObject (_preBuilding);

				bool canPlace = _field.CanPlaceFieldObject (_preBuilding);

				_preBuilding.selectState = canPlace ? BuildingSelectState.Selected : BuildingSelectState.Wrong;

				return true;
			}
			return false;
		}

		public bool RemovePreBuilding() {
			if (_preBuilding != null) {
				SetSelectedFieldObject (null);
				_field.RemoveBuilding (_preBuilding);
				_preBuilding = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A barrack with a non-empty hiring queue cannot be upgraded, and only an Idle building
		/// whose canUpgrade is true can start. Other buildings are deselected and reselected around
		/// the state change so the selection view shows the new state.
		/// </summary>
		public bool TryToUpgradeFieldObject(BaseBuilding building, int time) {
			if (building is BuildingBarrack) {
				var item = _army.GetHiringProcessByOid (building.oid);
				if (item != null) {
					if (item.length > 0) {
						return false;
					}
				}
			}

			if (building.canUpgrade) {
				var state = building.GetState ();
				if (state == BuildingState.Idle) {
					if (building is FenceRow) {
						building.SetState (BuildingState.Upgrading, time);
						OnBuildingStateChanged (building, state);
						// The row is split back into single fences, then rebuilt from the fence
						// now holding the row's oid.
						BaseBuilding buildingOnField = _field.GetBuildingByOid (building.oid);
						if (buildingOnField is FenceRow) {
							CancelRowSelection (building as FenceRow, false);
							buildingOnField = _field.GetBuildingByOid (building.oid);
						}
						if (buildingOnField != null && buildingOnField is BuildingFence) {
							// The perpendicular direction is passed as the one to ignore, so the
							// row is rebuilt along its old axis: a HORIZONTAL row passes VERTICAL,
							// and CreateFenceRowFrom then picks HORIZONTAL.
							BuildingFence.FenceType direction = ((building as FenceRow).Direction == BuildingFence.FenceType.HORIZONTAL) ? BuildingFence.FenceType.VERTICAL : BuildingFence.FenceType.HORIZONTAL;
							CreateFenceRowFrom(buildingOnField as BuildingFence, direction);
						}
						return true;
					} else {
						SetSelectedFieldObject (null);
						building.SetState (BuildingState.Upgrading, time);
						OnBuildingStateChanged (building, state);
						SetSelectedFieldObject (building);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only production buildings yield anything; the production manager works out how much to
		/// collect given freeSpace, and the amount collected is returned, or 0 when nothing was
		/// ready.
		/// </summary>
		public long CollectProductFromBuildingByOid(int oid, int time, long freeSpace) {
			long result = 0;
			var building = _field.GetBuildingByOid (oid);
			if (building is BuildingProduction) {
				if (_production.CalcAmountOfProductByOid (oid, time) > 0) {
					result = _production.CollectProductByOid (oid, time, freeSpace);
				}
				if (result > 0) {
					// Setting the same state with the new time restamps the building's operation
					// time at the moment of collection.
					building.SetState (building.GetState(), time);
					if (_production.CheckAnimation(oid)) {
						(building as BuildingProduction).AnimationPlay ();
					}

					// Ивент для миссий и достижений: сбор ресурсов
					Game.missions.OnStorageCollect(((building as BuildingProduction).productId), result);
					// Ивнет для миссий. Полное заполнение и сбор ресурсов
					if (result >= (building as BuildingProduction).capacity) {
						Game.missions.OnFullStorageCollect ((building as BuildingProduction).productId);
					}
				}				
			}
			return result;
		}

		/// <summary>
		/// False when the oid has no production process; true once the current amount is at or
		/// above the process capacity.
		/// </summary>
		public bool CheckProductionIsFullByOid(int oid, int time) {
			if (!_production.HasProcess (oid)) {
				return false;
			}
			if (_production.CalcAmountOfProductByOid (oid, time) < _production.GetCapacityOfProcess (oid)) {
				return false;
			}
			return true;
		}

		public void RefreshStoragesOccupancyForProduct(string productId, long value) {
			_storages.RefreshStoragesOccupancy (productId, value);
		}

		public long GetStoragesCapacityForProduct(string productId) {
			return _storages.GetTotalCapacityForProduct (productId);
		}

		/// <summary>
		/// Production buildings also carry storage data, so the production check keeps only pure
		/// storages of the product; every building on the field is scanned on each call.
		/// </summary>
		public BaseBuilding[] GetProductStorages(string productId) {
			List<BaseBuilding> list = new List<BaseBuilding>();
			foreach (var building in _field.buildings) {
				if (building.libraryItem.storage != null && building.libraryItem.storage.productId == productId &&
					building.libraryItem.production == null) {
					list.Add (building);
				}
			}
			return list.ToArray ();
		}

		public BaseBuilding GetBuildingByOid(int oid) {
			return _field.GetBuildingByOid (oid);
		}

		/// <summary>
		/// Only buildings under construction or upgrade get progress data; a missing building
		/// counts as None and is ignored.
		/// </summary>
		public void SetPopupProgressDataByOid(int oid, FieldGUIPopupProgressData data) {
			var building = GetBuildingByOid (oid);
			var state = (building != null) ? building.GetState () : BuildingState.None;
			switch (state) {
			case BuildingState.Building:
			case BuildingState.Upgrading:
			case BuildingState.BuildingSpeedup:
			case BuildingState.UpgradingSpeedup:
				_workers.SetProgressPopupData (oid, data);
				break;
			}
		}

		#endregion

		#region TouchSystem

		/// <summary>
		/// Matches the first NPC or worker standing on exactly the touched iso tile, or returns
		/// null.
		/// </summary>
		private BaseUnit checkNPCByWorldCoords(Vector3 worldCoords) {
			var isoPoint = IsoMath.worldToIso2 (worldCoords);

			foreach (var value in _npcUnits) {
				var isoPos = value.positionIso;
				if (isoPos.x == isoPoint.x && value.positionIso.y == isoPoint.y) {
					return value;
				}
			}
	
			return null;
		}

		/// <summary>
		/// Ignores new touches while one is active or while the mediator blocks touch input. A
		/// building wins over an NPC, a non-worker NPC over a territory, and an open territory
		/// counts as nothing touched. A drag starts only on the building that is already selected
		/// and movable; the old position is kept from an earlier invalid drop so a later snap-back
		/// returns to the last valid spot.
		/// </summary>
		public override void TouchBegan(CustomTouch touch) {
			if (_touched || !_mediator.CanTouchSimulation) {
				return;
			}
			_touched = true;
			_firstTouch = touch;
			_touchedObject = _field.GetBuildingByWorldCoords (touch.positionWorld);

			if (_touchedObject != null) {
				if (_touchedObject == _selectedObject && _mediator.CanMoveFieldObject(_selectedObject)) {
					_movingObject = true;
					_movingObjectOffset = touch.positionWorld - _selectedObject.positionWorld;
					if (!_movingObjectCannotPlace) {
						_movingObjectOldIsoPosition = _selectedObject.positionIso;
					}
				}
			} else {
				var go = checkNPCByWorldCoords (touch.positionWorld);
				if (go != null && !(go is WorkerUnit)) {
					_touchedObject = go;
				} else {
					_touchedObject = _field.GetTerritoryByWorldCoords (touch.positionWorld);
					if (_touchedObject != null) {
						if ((_touchedObject as TerritoryObject).isOpen) {
							_touchedObject = null;
						}
					}
				}					
			}
		}

		/// <summary>
		/// Only the finger that began the touch ends it. A committed move is checked for placement;
		/// if valid, the building is put back at its old position so its old footprint can be
		/// cleared from the field mask, then moved to the drop point and marked again. An invalid
		/// drop leaves it where it stands with the cannot-place flag set.
		/// </summary>
		public override void TouchEnded(CustomTouch touch) {
            if (!_touched || (_firstTouch.fingerId != touch.fingerId)) {
                return;
            }
			if (_movingObject) {
				_movingObject = false;

				BaseBuilding selectedBuilding = _selectedObject as BaseBuilding;
				if (_preBuilding == null && selectedBuilding != null) {
					IsoPoint sPoint = selectedBuilding.positionIso;
					if (sPoint.x != _movingObjectOldIsoPosition.x || selectedBuilding.positionIso.y != _movingObjectOldIsoPosition.y) {
						_movingObjectCannotPlace = !(_field.CanPlaceFieldObject (selectedBuilding));
						if (!_movingObjectCannotPlace) {
							selectedBuilding.positionIso = _movingObjectOldIsoPosition;
							_field.RefreshFieldMask (selectedBuilding, false);

							if (selectedBuilding is BuildingFence) {
								_field.RefreshFence (selectedBuilding, false);
							}

							IsoPoint point = IsoMath.worldToIso2 (touch.positionWorld - _movingObjectOffset);
							selectedBuilding.positionIso = point;
							_field.RefreshFieldMask (selectedBuilding, true);

							if (selectedBuilding is BuildingFence) {
								_field.RefreshFence (selectedBuilding, true);
							}

							OnSelectedBuildingMoved (selectedBuilding, true);
						}
					}
				}
			} else {
				var dist = 100.0f;
				// A release counts as a tap when the squared screen distance from the start is at
				// most 100; a move of 6 and 8 gives 36 + 64 = 100 and still counts.
				if (Mathf.Abs (_firstTouch.position.x - touch.position.x) * Mathf.Abs (_firstTouch.position.x - touch.position.x) + Mathf.Abs (_firstTouch.position.y - touch.position.y) * Mathf.Abs (_firstTouch.position.y - touch.position.y) <= dist) {
					// Tapping away from a selected building stuck on an invalid spot sends it back
					// to its last valid position first.
					if (_selectedObject != null && _selectedObject != _touchedObject && _movingObjectCannotPlace) {
						_selectedObject.positionIso = _movingObjectOldIsoPosition;
						OnSelectedBuildingMoved (_selectedObject as BaseBuilding, false);
						_movingObjectCannotPlace = false;
					}
					// While a placement preview exists the tap does not change the selection, so
					// the preview stays selected.
					if (_preBuilding == null) {
						SetSelectedFieldObject (_touchedObject);
					}
					Singleton<AudioManager>.Instance.PlayClick ();
				}

			}
			_touched = false;
			_touchedObject = null;
			
		}

		/// <summary>
		/// Dragging changes only the iso position, and only when the tile changes; the field mask
		/// is updated later in TouchEnded, and meanwhile the building shows Wrong wherever it
		/// cannot be placed.
		/// </summary>
		public override void TouchMoved(CustomTouch touch) {
			if (!_touched || (_firstTouch.fingerId != touch.fingerId)) {
				return;
			}
			if (_movingObject) {
				if (_selectedObject is BaseBuilding) {
					IsoPoint point = IsoMath.worldToIso2 (touch.positionWorld - _movingObjectOffset);
					if (point.x != _selectedObject.positionIso.x || point.y != _selectedObject.positionIso.y) {
						_selectedObject.positionIso = point;
						OnSelectedBuildingMoved (_selectedObject as BaseBuilding, false);
						bool canPlace = _field.CanPlaceFieldObject (_selectedObject);
						(_selectedObject as BaseBuilding).selectState = canPlace ? BuildingSelectState.Selected : BuildingSelectState.Wrong;
						UpdateMoveArrows ();
					}
				}
			}
		}

		/// <summary>
		/// isNewPos is true only for a move committed in TouchEnded, and only then are workers told
		/// about a moved workers house or work site. A fence row confirms its direction on any move
		/// but its rotation only on a committed one; other buildings report the move to the
		/// mediator.
		/// </summary>
		private void OnSelectedBuildingMoved(BaseBuilding building, bool isNewPos) {
			if (isNewPos) {
				if (building.libraryItem.building.isWorkerHouse) {
					_workers.RefreshWorkerHouse (building);
				} else {
					var state = building.GetState ();
					switch (state) {
					case BuildingState.Building:
					case BuildingState.BuildingSpeedup:
					case BuildingState.Upgrading:
					case BuildingState.UpgradingSpeedup:
						_workers.RefreshWorkBuildingPosition (building);
						break;
					}					
				}
			}

			if (building is FenceRow) {
				if (!(building as FenceRow).IsDirectionConfirmed) {
					(building as FenceRow).ConfirmDirection ();
					_mediator.OnFieldObjectSelected (building);
				}
				if (!(building as FenceRow).IsRotationConfirmed) {
					if (isNewPos) {
						(building as FenceRow).ConfirmRotation ();
					}
				}
			} else {
				_mediator.OnBuildingMoved (building, isNewPos);
			}
		}

		/// <summary>
		/// Acts on the current selection, so the row must be selected; its rotation is confirmed
		/// only when the rotated row can be placed.
		/// </summary>
		public void RotateFenceRow(FenceRow fenceRow) {
			fenceRow.RotateRow ();
			bool canPlace = _field.CanPlaceFieldObject (_selectedObject);
			(_selectedObject as BaseBuilding).selectState = canPlace ? BuildingSelectState.Selected : BuildingSelectState.Wrong;
			if (canPlace) {
				fenceRow.ConfirmRotation ();
			}
			if (!fenceRow.IsDirectionConfirmed) {
				fenceRow.ConfirmDirection ();
				_mediator.OnFieldObjectSelected (fenceRow);
			}
			UpdateMoveArrows ();
		}

		/// <summary>
		/// Splits the row into single Idle fences at the oids and positions stored in the row,
		/// after removing it from the field and returning it to the pool. From the cancel button,
		/// the fence that now holds the row's oid is selected directly; otherwise, when MoveParts
		/// reports moved parts, each rebuilt fence is reported as moved.
		/// </summary>
		public void CancelRowSelection(FenceRow fenceRow, bool fromButton = true) {
			if (fenceRow != null) {
				_field.RemoveFenceRow (fenceRow);

				bool moveParts = false;
				if (fromButton == false) {
					moveParts = fenceRow.MoveParts ();
				}

				Dictionary<int, IsoPoint> rowData = fenceRow.RowData;
				LibraryItem libItem = fenceRow.libraryItem;
				GameFactory.Instance.PushFenceRow ();

				foreach (KeyValuePair<int, IsoPoint> keyPair in rowData) {
					BaseBuilding fence = AddBuilding (keyPair.Key, libItem, keyPair.Value.x, keyPair.Value.y, BuildingState.Idle, 0, 0);
					if (moveParts) {
						_mediator.OnBuildingMoved(fence, true);
					}
				}

				if (fromButton) {
					var building = _field.GetBuildingByOid (fenceRow.oid);
					building.selectState = BuildingSelectState.Selected;
					_field.selectedObject = building;
					_selectedObject = _field.selectedObject;

					UpdateMoveArrows ();

					_field.gridEnabled = true;
					_mediator.OnFieldObjectSelected (building);
				}
			}
		}

		/// <summary>
		/// The row takes the start fence's oid. Its direction is the opposite of ignoreDirection
		/// when that is not CORNER, otherwise it is derived from the neighbouring fences. Fences of
		/// the same library item are taken from the field into the row while they continue without
		/// a gap, first forward then backward along the axis, and the row ends up selected.
		/// </summary>
		public void CreateFenceRowFrom(BuildingFence fence, BuildingFence.FenceType ignoreDirection = BuildingFence.FenceType.CORNER) {
			FenceRow fenceRow = GameFactory.Instance.PopFenceRow (fence.libraryItem);
			IsoPoint fencePos = fence.positionIso;
			fenceRow.oid = fence.oid;
			BuildingFence.FenceType rowDirection;
			if (ignoreDirection != BuildingFence.FenceType.CORNER) {
				rowDirection = (ignoreDirection == BuildingFence.FenceType.HORIZONTAL) ? BuildingFence.FenceType.VERTICAL : BuildingFence.FenceType.HORIZONTAL;
			} else {
				rowDirection = FenceRow.GetRowDirection (fence, _field);
			}

			fenceRow.OnCreate (fence, rowDirection);
			_field.RemoveBuilding (fence, true);

			// A horizontal row steps along x, a vertical one along y; for a fence at (10,4) going
			// horizontal the scan checks (11,4), (12,4) and so on, then (9,4), (8,4) and so on.
			int shiftX = (rowDirection == BuildingFence.FenceType.HORIZONTAL) ? 1 : 0;
			int shiftY = (rowDirection == BuildingFence.FenceType.VERTICAL) ? 1 : 0;

			int count = 1;
			BuildingFence buildingFence = null;
			do {
				buildingFence = _field.GetBuildingAt (fencePos.x + shiftX * count, fencePos.y + shiftY * count) as BuildingFence;
				// The Unity object test fails for null or destroyed objects; the exact position
				// check keeps out a building that only covers the tile without standing on it.
				if (buildingFence && buildingFence.positionIso.x == fencePos.x + shiftX * count &&
					buildingFence.positionIso.y == fencePos.y + shiftY * count && 
					buildingFence.libraryItem == fenceRow.libraryItem) {
					fenceRow.AddPart (buildingFence);
					_field.RemoveBuilding (buildingFence, true);
				} else {
					break;
				}
				++count;
			} while (buildingFence != null);
				
			count = 1;
			do {
				buildingFence = _field.GetBuildingAt (fencePos.x - shiftX * count, fencePos.y - shiftY * count) as BuildingFence;
				if (buildingFence && buildingFence.positionIso.x == fencePos.x - shiftX * count &&
					buildingFence.positionIso.y == fencePos.y - shiftY * count &&
					buildingFence.libraryItem == fenceRow.libraryItem) {
					fenceRow.AddPart (buildingFence);
					_field.RemoveBuilding (buildingFence, true);
				} else {
					break;
				}
				++count;
			} while (buildingFence != null);

			fenceRow.UpdateRowSize ();
			_field.AddFenceRow (fenceRow);

			fenceRow.selectState = BuildingSelectState.Selected;
			_field.selectedObject = fenceRow;
			_selectedObject = _field.selectedObject;

			UpdateMoveArrows ();

			_field.gridEnabled = true;
			_mediator.OnFieldObjectSelected (fenceRow);
		}

		/// <summary>
		/// Arrows are shown only for a selection the mediator lets the player move; a selected
		/// tower also shows its attack area centred on it, and everything is hidden otherwise.
		/// </summary>
		private void UpdateMoveArrows() {
			if (_selectedObject != null && _mediator.CanMoveFieldObject(_selectedObject)) {
				_moveArrows.gameObject.SetActive (true);
				_moveArrows.transform.localPosition = _selectedObject.positionWorld;
				_moveArrows.SetSize (_selectedObject);
				if (_selectedObject is BuildingTower) {
					_towerAttackArea.OnCreate ((_selectedObject as BuildingTower).maxRadius);
					_towerAttackArea.transform.localPosition = selectedObject.centerWorld;
					_towerAttackArea.gameObject.SetActive (true);
				} else if(_towerAttackArea.gameObject.activeSelf) {
					_towerAttackArea.gameObject.SetActive (false);
				}
			} else {
				_moveArrows.gameObject.SetActive (false);
				_towerAttackArea.gameObject.SetActive (false);
			}
		}


		/// <summary>
		/// True while the player is pressing the selected, movable building, which is when a touch
		/// would start a drag.
		/// </summary>
		public override bool isTouchBusy {
			get { return _touchedObject == _selectedObject && _mediator.CanMoveFieldObject(_selectedObject) && _touchedObject is BaseBuilding; }
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Fences and fence rows finish without the completion sound, and rows take their own
		/// finishing path.
		/// </summary>
		private void HandlerConstructionComplete(BaseBuilding building, int time) {
			if (!(building is BuildingFence) && !(building is FenceRow)) {
				 Singleton<AudioManager>.Instance.PlayFinishBuilding();
			}

			if (building is FenceRow) {
				OnFenceRowConstructionFinish (building as FenceRow, time);
			} else {
				OnFinishConstructionBuilding (building, time);
			}
		}

		private void HandlerWorkersCountChanged(int idle, int total) {
		}

		private void OnUnitsAdded(LibraryItem libraryItem, int count) {
			RefreshUnitsOnField (libraryItem);
		}

		private void OnSpellsAdded(LibraryItem libraryItem, int count) {
		}

		/// <summary>
		/// Finished unit hiring is reported and the unit groups on the field are topped up; a
		/// finished spell research is reported only when it was not sped up.
		/// </summary>
		private void HandlerArmyProductionComplete(int oid, LibraryItem libraryItem, int count, bool speedup) {
			if (libraryItem.unit != null) {
				_mediator.OnArmyHiringFinished (oid, libraryItem, count, speedup);

				RefreshUnitsOnField (libraryItem);
			} else if(libraryItem.magic != null) {
				if (!speedup) {
					_mediator.OnSpellResearchingFinish (libraryItem, oid);
				}
			}
		}

		private void HandlerArmyUpgradingComplete(LibraryItem libraryItem, bool speedup) {
			if (libraryItem.unit != null) {
				_mediator.OnUnitUpgradingFinish (libraryItem);
			} else if(libraryItem.magic != null) {
				_mediator.OnSpellUpgradingFinish (libraryItem);
			}
		}

		/// <summary>
		/// Stops the production animation and lets the mediator show the full state; oids of
		/// non-production buildings are ignored.
		/// </summary>
		private void HandlerBuildingProductionIsFull(int oid) {
			var building = _field.GetBuildingByOid (oid);
			if (building is BuildingProduction) {
				(building as BuildingProduction).AnimationStop ();
				_mediator.OnFinishProductionBuilding (building);
			}
		}

		/// <summary>
		/// Updates the fill display of a storage building; other buildings are ignored.
		/// </summary>
		private void HandlerStoragesOccupancyChanged(int oid, float value) {
			var building = _field.GetBuildingByOid (oid);
			if (building is BuildingStorage) {
				(building as BuildingStorage).RefreshFillProgress (value);
			}
		}

		#endregion

		#region Properties

        public IFieldObject selectedObject
        {
            get { return _selectedObject; }
        }

		public int castleLevel {
			get { return _castleLevel; }
		}

		public int barracksLevel {
			get { return _barracksLevel; }
		}

        public IWorkers workers
        {
            get { return _workers;  }
        }

		public IArmyManager army {
			get { return _army; }
		}
			
		public int numOfOpenTerritories {
			get { return _field.numOfOpenTerritories; }
		}

		public BaseBuilding preBuilding {
			get { return _preBuilding; }
		}

		public FieldGUIPopupButtonData fieldGUIPopupButtonCollect {
			get { return _production.fieldGUIPopupButton; }
			set { _production.fieldGUIPopupButton = value; }
		}

		/// <summary>
		/// Filled by SetData from the loaded snapshot and emptied by ReInitialize.
		/// </summary>
		public List<BaseBuilding> productionBuildingsOnStart {
			get { return _productionBuildingsOnStart; }
		}
		public List<BaseBuilding> buildingsUnderConstructionOnStart {
			get { return _buildingsUnderConstructionOnStart; }
		}

		public override Vector3 cameraStartPosition {
			get { return _cameraStartPosition; }
		}

		public override IMediator mediator {
			get { return _mediator; }
		}

		/// <summary>
		/// Read from the shield controller singleton, which OnSimulatorStart fills from the profile
		/// and OnSimulatorStop clears.
		/// </summary>
		public ShieldData shieldData {
			get { return ShieldController.Instance.ShieldData; }
		}

		public bool isShieldActive {
			get { return ShieldController.Instance.IsShieldActive; }
		}

		public GameField field {
			get { return _field; }
		}

		#endregion
	}
}
