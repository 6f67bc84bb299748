/*
 * Connects a home-base simulation to the controller, the inventory and the GUI. GUI event handlers
 * and simulation callbacks arrive here and are checked against PermitsChecker, Game.inventory and
 * the simulation state. On success they change the inventory, call the matching _controller
 * notification with a Unix time, and update popups, sounds and particles. When the balance is
 * short, a method either shows a need-resource popup with a retry callback, or pushes a retry onto
 * ActionStack and opens the buy-real panel; the ActionStack handlers near the end replay, drop or
 * flush those retries. OnSimulatorStart must run before any member that touches _simulation or
 * _permits, and OnSimulatorStop undoes its window subscription.
 */
using System;
using System.Collections.Generic;
using Data.Messages;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils.GameEvents;
using Utils.GameEvents;
using GUI;
using Discounts;
using Shields;
using StorePermits;

namespace Assets.Scripts.Simulation.Abstract
{
	/// <summary>
	/// Base for home-base mediators. The virtual members (OnSimulatorStart, OnFieldObjectSelected,
	/// several click handlers, ShowButtonsPopup and others) let a derived mediator change
	/// behaviour, while the purchase methods are shared as they are.
	/// </summary>
	public abstract class AbstractHomeMediator : IMediator
	{
	    /// <summary>
	    /// Set in OnSimulatorStart from the AbstractSimulation passed in and null until then; every
	    /// method that reads the field, army or workers depends on it.
	    /// </summary>
	    protected HomeSimulation _simulation;
	    protected GameController _controller;
	    protected GameGUI _gui;
		/// <summary>
		/// Not assigned in this class. Most uses, such as HandlerMissionStateChanged,
		/// ChangeExpValue and HireUnit, dereference it directly, while OnArmyHiringFinished checks
		/// it for null first.
		/// </summary>
		protected GameplayGUIHome _guiGameplay;
	    protected CommandMonoBehaviour _listener;
	    /// <summary>
	    /// Taken from PermitsChecker.Instance and initialised in OnSimulatorStart. AddNewBuilding,
	    /// UpgradeFieldObject, UpgradeUnit and HireUnit query it before spending anything.
	    /// </summary>
	    protected PermitsChecker _permits;
	    /// <summary>
	    /// Rewards stored by SetRewards and applied once by OnSimulatorStart, which then sets the
	    /// field back to null so they are not credited again.
	    /// </summary>
	    protected Price[] _rewardsFromPrevSimulation;

        /// <summary>
        /// Only stores the three collaborators; the simulation and permits are bound later, in
        /// OnSimulatorStart.
        /// </summary>
        public AbstractHomeMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener)
	    {
	        _controller = controller;
	        _gui = gui;
	        _listener = listener;
        }

	    /// <summary>
	    /// Replaces any rewards still pending. Call it before OnSimulatorStart, because that is the
	    /// only place they are credited.
	    /// </summary>
	    public void SetRewards(Price[] rewards)
	    {
	        _rewardsFromPrevSimulation = rewards;
	    }

	    /// <summary>
	    /// Reacts to a mission state change. Started and Finished both refresh the started-mission
	    /// counter from Game.missions. Finished also credits every reward, routing the "xp" id to
	    /// ChangeExpValue and any other id to the inventory, then shows the completion GUI. A null
	    /// mission only refreshes the counter.
	    /// </summary>
	    protected virtual void HandlerMissionStateChanged(Mission mission)
	    {
	        if (mission != null)
	        {
                if (mission.state == Mission.State.Started)
                {
					_guiGameplay.RefreshNumOfStartedMissions(Game.missions.startedMissions.Count);
                }
                else if (mission.state == Mission.State.Finished)
                {
	                // Rewards are credited before the counter refresh and the mission-complete
	                // window, so the balance is already updated when the window opens.
	                foreach (var rewardPrice in mission.rewards)
	                {
	                    if (rewardPrice.productId == "xp")
	                    {
	                        ChangeExpValue(rewardPrice.value);
	                    }
	                    else
	                    {
	                        ChangeResourceValue(rewardPrice.productId, rewardPrice.value);
	                    }
	                }

					_guiGameplay.RefreshNumOfStartedMissions(Game.missions.startedMissions.Count);	
	                _gui.ShowMissionComplete(mission);
                }
                else if (mission.state == Mission.State.ReadyToFinish)
                {

                }
            }
            else
            {
                _guiGameplay.RefreshNumOfStartedMissions(Game.missions.startedMissions.Count);	
            }
        }

        /// <summary>
        /// Binds the mediator to a new simulation. The argument must be a HomeSimulation; anything
        /// else, including null, throws before any state is changed.
        /// </summary>
        public virtual void OnSimulatorStart(AbstractSimulation simulation)
        {
            _simulation = simulation as HomeSimulation;
            if (_simulation == null)
            {
                throw new UnityException("Wrong simulation");
            }

            // Each pending reward is added straight to its inventory item, and every storage
            // building for that product plays the refill effect. One sound plays for the whole
            // batch.
            if (_rewardsFromPrevSimulation != null)
            {
                foreach (var price in _rewardsFromPrevSimulation)
                {
                    Game.inventory.GetItemById(price.productId).value += price.value;
                    BaseBuilding[] buildings = _simulation.GetProductStorages(price.productId);
                    foreach (var building in buildings)
                    {
                        ShowStorageFullParticles(building);
                    }
                }
                Singleton<AudioManager>.Instance.PlayBuyResources();
                // Cleared so that a later start of a simulation does not credit the same rewards
                // twice.
                _rewardsFromPrevSimulation = null;
            }

		    // Re-evaluates the hire bubble over each hiring process when the home loads.
		    var processes = _simulation.army.GetHiringProcesses();
		    foreach (var process in processes)
		    {
		        RefreshCanHirePopupForProcess(process);
		    }

            // Permits are initialised with the current inventory, simulation and army before any
            // buy, upgrade or hire method runs, because those methods all read _permits.
            _permits = PermitsChecker.Instance;
            _permits.Initialize(Game.inventory, _simulation, _simulation.army);

            // Subscribed here and removed in OnSimulatorStop; the two calls must stay paired, or
            // the handler keeps clearing selection on every window open after the stop.
            Singleton<WindowManager>.Instance.OnWindowOpen += HandlerOnAnyWindowOpen;
        }

	    public virtual void OnSimulatorStop()
	    {
            Singleton<WindowManager>.Instance.OnWindowOpen -= HandlerOnAnyWindowOpen;		    
	    }

		public virtual void OnCameraMoved()
		{
			_gui.fieldGUIContainer2.OnMoveCamera();
		}

		/// <summary>
		/// The controller hears about the move only when isNewPos is true, but the GUI popups are
		/// moved to the building's world position on every call.
		/// </summary>
		public void OnBuildingMoved(BaseBuilding building, bool isNewPos)
		{
			if (isNewPos) {
				_controller.OnMoveFieldObject(building.oid, building.positionIso.x, building.positionIso.y);
			}
			_gui.fieldGUIContainer2.OnMoveFieldObject(building.oid, building.positionWorld);
		}

		/// <summary>
		/// Handles the level-up event. It passes the new level from arg.Value and the current Unix
		/// time to the controller, then opens the level-up window and plays its sound.
		/// </summary>
		protected void HandlerLevelUp(GameEventArgs<long> arg)
		{
			Debug.Log("----------------------->Level Up!");

			_controller.onLevelUp(arg.Value, Game.time.GetUnixTimeInt32());

			Singleton<WindowManager>.Instance.OpenWindow(Singleton<PrefabsList>.Instance.LevelUpPanel);

			Singleton<AudioManager>.Instance.PlayLevelUp();
		}

        /// <summary>
        /// Shows the product bubble only for Production library items; a null building, a missing
        /// library item or any other type is ignored.
        /// </summary>
        public void OnFinishProductionBuilding(BaseBuilding building)
        {
            if (building != null)
            {
				Debug.Log("OnFinishProductionBuilding: " + building.oid);

                var libraryItem = building.libraryItem;
                if (libraryItem != null)
                {
                    if (libraryItem.type == LibraryItem.Type.Production)
                    {
                        ShowBubblePopup(building.oid, libraryItem.production.productId, building.positionWorld);
                    }
                }
            }
        }

	    /// <summary>
	    /// Buys a shield for its price in "real". When a shield is already active, it only shows a
	    /// message and returns false. When the balance is short, a retry of this call is pushed on
	    /// ActionStack before the buy-real panel opens, so a later ExecAll can finish the purchase.
	    /// </summary>
	    public bool TryToBuyShield(Shield shield)
        {
            if (!_simulation.isShieldActive)
            {
                var items = Game.inventory;
                if (items.GetItemById("real").value >= shield.price)
                {
                    // The comparison above uses >=, so a balance exactly equal to the price is
                    // enough. The balance is reduced before the controller and ShieldController
                    // are told.
                    ChangeResourceValue("real", -shield.price);
                    int time = Game.time.GetUnixTimeInt32();
                    _controller.OnBuyShield(shield.id, time);
                    ShieldController.Instance.AddShield(shield);
                    return true;
                }
                else
                {
					ActionStack.Instance.Push(() => {
                        TryToBuyShield(shield);
                    });
                    _gui.ShowBuyRealPanel();
                    GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
                }
            }
            else
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("SHIELD_ACTIVE"));
            }
            return false;
        }
        
        /// <summary>
        /// Buys value units of resourceRefill.resource for price "real". Example: price 50 with 80
        /// "real" leaves 30 and adds value to the resource. With 40 "real" nothing changes; a retry
        /// is pushed instead and the buy-real panel opens.
        /// </summary>
        public void BuyResources(ResourcesRefill resourceRefill, long value, long price)
	    {
	        var items = Game.inventory;
            if (items.GetItemById("real").value >= price)
            {
                ChangeResourceValue("real", -price);
                ChangeResourceValue(resourceRefill.resource, value);
                int time = Game.time.GetUnixTimeInt32();
                _controller.OnBuyResources(resourceRefill.resource, value, price, time);
                // Every storage for the bought resource plays the refill effect.
                BaseBuilding[] buildings = _simulation.GetProductStorages(resourceRefill.resource);
                foreach (var building in buildings)
                {
                    ShowStorageFullParticles(building);
                }
                Singleton<AudioManager>.Instance.PlayBuyResources();
            }
            else
            {
                ActionStack.Instance.Push(() => {
                    BuyResources(resourceRefill, value, price);
                });
                _gui.ShowBuyRealPanel();
                GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
	        }
	    }

	    /// <summary>
	    /// Buys several offers as one purchase. The total price is summed first and checked once,
	    /// so either all offers are applied or none: offers priced 30 and 20 need at least 50
	    /// "real". With an empty list the total is 0 and nothing is credited.
	    /// </summary>
	    public bool BuyResources(List<ExtraResourcesQuickOffer> offers)
	    {
	        long totalPriceInRuby = 0;
	        foreach (var offer in offers)
	        {
	            totalPriceInRuby += offer.quickPrice;
	        }

	        var items = Game.inventory;
            if (items.GetItemById("real").value >= totalPriceInRuby)
            {
                // Each offer is credited, charged and reported to the controller separately, so
                // the controller sees one purchase per offer.
                foreach (var offer in offers)
                {
                    ChangeResourceValue(offer.resource, offer.amount);
                    ChangeResourceValue("real", -offer.quickPrice);
                    int time = Game.time.GetUnixTimeInt32();
                    _controller.OnBuyResources(offer.resource, offer.amount, offer.quickPrice, time);
                    BaseBuilding[] buildings = _simulation.GetProductStorages(offer.resource);
                    foreach (var building in buildings)
                    {
                        ShowStorageFullParticles(building);
                    }
                }
                return true;
            }
            else
            {
                // On failure the retry repeats the whole list, not a single offer.
                ActionStack.Instance.Push(() => {
                    BuyResources(offers);
                });
                _gui.ShowBuyRealPanel();
                GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));

                return false;
            }
        }


		/// <summary>
		/// Opens the closed territory at (x, y) for coins. The price comes from the count of open
		/// territories plus one: with 4 already open, GoldPriceFor(5) is charged. Returns true only
		/// when the simulation opened the territory and the coins were taken.
		/// </summary>
		public bool AddOpenTerritory(int x, int y)
		{
			TerritoryObject territoryObject = _simulation.field.GetTerritoryAt(x, y);
			// A cell with no territory, or with an already open one, falls straight through to
			// return false with no message.
			if (territoryObject != null && !territoryObject.isOpen) {

				int totalOpenTerritories = _simulation.field.numOfOpenTerritories;
				long priceForNextTerritory = ExtensionCost.GoldPriceFor(totalOpenTerritories + 1);

				// A price of zero or less is treated as a data error, and nothing is bought.
				if (priceForNextTerritory > 0) 
				{
					var items = Game.inventory;
					if (items.GetItemById("coins").value >= priceForNextTerritory)
					{

						// Coins are charged only after the simulation returns the opened object; a
						// null result leaves the balance untouched and returns false.
						territoryObject = _simulation.AddOpenTerritory(x, y);
						if (territoryObject != null) {
							ChangeResourceValue("coins", -priceForNextTerritory);

							int time = Game.time.GetUnixTimeInt32();
							_controller.OnBuyTerritory(territoryObject.oid, territoryObject.positionIso.x, territoryObject.positionIso.y, time);

							Singleton<AudioManager>.Instance.PlayBuyTerritory();

							return true;
						}

					}
					else
					{
						// The selection is cleared, then the need-resource popup shows the coins
						// price with a callback that repeats this call for the same cell.
						_simulation.ClearSelection();
						GameGUI.Instance.ShowNeedResourcePopup(new Price[]{new Price("coins", priceForNextTerritory)}, () =>
						{
							AddOpenTerritory(x, y);
						});
					}

				}
				else 
				{
					var message = "Incorrect territory price";
					GameGUI.PopupMessage.AddMessage(message);
					Debug.LogError(message);
				}

			}
			return false;
	    }

	    /// <summary>
	    /// Places a new building of libraryItem at (isoX, isoY). Checks run in order: buy permit,
	    /// then a free worker. Only then are the construction prices withdrawn and the construction
	    /// started. Returns false at the first failed check, with nothing spent.
	    /// </summary>
	    public virtual bool AddNewBuilding(LibraryItem libraryItem, int isoX, int isoY)
        {
            var buyPermit = _permits.GetItemForBuy(libraryItem.id);
	        // A missing permit is treated the same as an Error status.
	        Permits.ItemBuy buyStatus = buyPermit == null ? Permits.ItemBuy.Error : buyPermit.Permit;
            
            if (buyStatus == Permits.ItemBuy.NotEnoughResource)
            {
                GameGUI.Instance.ShowNeedResourcePopup(libraryItem.building.constructionPrices, () => 
                    {
                        AddNewBuilding(libraryItem, isoX, isoY);
                    }
                );
                return false;
            }
            else if (buyStatus == Permits.ItemBuy.ReachedLimit)
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("BUILDINGTYPE_LIMIT_REACHED"));
                return false;
            }
            else if (buyStatus == Permits.ItemBuy.Error)
            {
                GameGUI.PopupMessage.AddMessage("Buy permit error");
                return false;
            }

	        // The worker check comes after the permit check, so a player short of resources sees
	        // the resource popup even when no worker is free.
	        if (_simulation.workers.numOfFreeWorkers <= 0)
	        {
	            GameGUI.PopupMessage.AddMessage(Strings.Get("NO_FREE_WORKERS"));
                return false;
	        }
            
            // Every construction price is withdrawn before StartConstructNewBuilding, which gets
            // the same Unix time that is later sent to the controller.
            var constructionPrice = libraryItem.building.constructionPrices;
			for (int i = 0; i < constructionPrice.Length; i++)
			{
                ChangeResourceValue(constructionPrice[i].productId, -constructionPrice[i].value);
			}
            
            int time = Game.time.GetUnixTimeInt32();

            BaseBuilding building = _simulation.StartConstructNewBuilding(libraryItem, isoX, isoY, time);
            var state = building.GetState();

            _controller.OnAddFieldObject(libraryItem.id, building.oid, isoX, isoY, state, time);

            // The progress popup is created only when the building came back in Building state.
            // Its data is handed to the simulation under the building's oid, and
            // OnBuildingConstructionFinish hides the popup for that oid.
            if (state == BuildingState.Building)
            {
				// Show progress bar japopup
				var uiProgressData = ShowProgressPopup(building.oid, building.positionWorld);
				_simulation.SetPopupProgressDataByOid(building.oid, uiProgressData);

            }

        	Singleton<AudioManager>.Instance.PlayConstructionStart();

            return true;
        }

        /// <summary>
        /// Starts the upgrade of an idle building to its child library item. The price list is
        /// chosen first, then the upgrade permit, free workers and discount are checked. The
        /// controller is told and the prices are withdrawn only after the simulation accepts the
        /// upgrade. Returns the simulation's result; any earlier failure returns false with nothing
        /// spent.
        /// </summary>
        public bool UpgradeFieldObject(BaseBuilding building)
	    {            
            if (building == null)
            {
                return false;
            }
	        if (building.GetState() != BuildingState.Idle)
	        {
	            GameGUI.PopupMessage.AddMessage("Error: Невозможно улучшить здание");
                return false;
	        }
            
            // Defaults to an empty list, so an item that is not a FenceRow and has no child
            // withdraws nothing.
            var constructionPrices = new Price[0];
            // A FenceRow carries its own UpgradePrices, where null means the maximum level. Any
            // positive price above the inventory amount opens the need-resource popup with a
            // retry, before the permit is even checked.
            if (building is FenceRow)
            {
                constructionPrices = (building as FenceRow).UpgradePrices;
                if (constructionPrices != null)
                {
                    for (int i = 0; i < constructionPrices.Length; i++)
                    {
                        if (constructionPrices[i].value > 0 && Game.inventory.GetItemById(constructionPrices[i].productId).value < constructionPrices[i].value)
                        {
                            _gui.ShowNeedResourcePopup(constructionPrices, () => 
                            {
                                UpgradeFieldObject(building);
                            });
                            return false;
                        }
                    }
				} 
				else 
				{
					GameGUI.PopupMessage.AddMessage(Strings.Get("MAXIMUM_LEVEL_REACHED"));
					return false;
				}
            }
            else if (building.libraryItem.child != null)
            {
                constructionPrices = building.libraryItem.child.building.constructionPrices;
            }
            
            LibraryItem prevLibraryItem = building.libraryItem;
            
            var upgradePermit = _permits.GetItemForUpgrade(prevLibraryItem.id);
            Permits.ItemUpgrade upgradeStatus = upgradePermit == null ? Permits.ItemUpgrade.Error : upgradePermit.Permit;
            // For NotEnoughResource with a child item, worker houses go through ActionStack and
            // the buy-real panel, while other buildings get the need-resource popup with a retry.
            // Without a child item the call just returns false.
            if (upgradeStatus == Permits.ItemUpgrade.NotEnoughResource) 
            {
                if (upgradePermit.LibraryItem.child != null)
                {
                    if (!upgradePermit.LibraryItem.building.isWorkerHouse)
                    {
                        _gui.ShowNeedResourcePopup(constructionPrices, () => {
		            		UpgradeFieldObject(building);
            			});
                        GameGUI.PopupMessage.AddMessage("Не хватает ресурсов");
                    }
                    else
                    {
                        ActionStack.Instance.Push(() => {
		            		UpgradeFieldObject(building);
            			});

                        _gui.ShowBuyRealPanel();
                        GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
                    }
                }
                return false;
            }
            else if (upgradeStatus == Permits.ItemUpgrade.ReachedMaxLevel) 
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("MAXIMUM_LEVEL_REACHED"));
                return false;
            }
            else if (upgradeStatus == Permits.ItemUpgrade.NeedToUpgradeCastle)
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("UPGRADE_THE_CASTLE"));
                return false;
            }
            else if (upgradeStatus == Permits.ItemUpgrade.Error)
            {
                GameGUI.PopupMessage.AddMessage("Upgrade permit error");
                return false;
            }
            
            // Upgrading a worker house needs no free worker; every other building does.
            if (_simulation.workers.numOfFreeWorkers <= 0 && !building.libraryItem.building.isWorkerHouse)
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("NO_FREE_WORKERS"));
                return false;
            }

            // A discount is looked up only while discounts are active, and only for worker houses,
            // by the level of the target item. Level 2 uses class "worker2", level 3 or more uses
            // "worker3", and lower levels get none.
            Discount discount = null;
            if (DiscountsController.Instance.HasActiveDiscounts && prevLibraryItem.building.isWorkerHouse)
            {
                if (prevLibraryItem.child.level == 2)
                {
                    discount = DiscountsController.Instance.GetActiveDiscountByClass("worker2");
                }
                else if(prevLibraryItem.child.level >= 3)
                {
                    discount = DiscountsController.Instance.GetActiveDiscountByClass("worker3");
                }
            }

            int time = Game.time.GetUnixTimeInt32();
            // The time is taken once and used for both the simulation and the controller, so both
            // record the same start.
            bool isUpgradeSuccess = _simulation.TryToUpgradeFieldObject(building, time);
            if (isUpgradeSuccess)
            {
                Singleton<AudioManager>.Instance.PlayUpgradeBuildingStart();

                var state = building.GetState();
                // A FenceRow reports one upgrade per entry in RowData, each with the Upgrading
                // state and the child id. Other buildings report their own state and the discount
                // id, or an empty string when there is no discount.
                if (building is FenceRow)
                {
	                var data = (building as FenceRow).RowData;
	                foreach (var pair in data)
	                {
	                    _controller.OnUpgradeFieldObject(prevLibraryItem.child.id, pair.Key, BuildingState.Upgrading, time);
	                }
                }
                else
                {
                    var discountId = discount == null ? string.Empty : discount.Id;
                    _controller.OnUpgradeFieldObject(prevLibraryItem.child.id, building.oid, state, time, discountId);
                }

                // The discount is subtracted only when there is exactly one price. Example: a
                // single price of 1000 with DiscountSize 200 withdraws 800; with two prices the
                // full amounts are withdrawn.
                if (discount != null && constructionPrices.Length == 1)
                {
                    constructionPrices = new Price[]{new Price(constructionPrices[0].productId, constructionPrices[0].value - discount.DiscountSize)};
                }

                for (int i = 0; i < constructionPrices.Length; i++)
                {
                    ChangeResourceValue(constructionPrices[i].productId, -constructionPrices[i].value);
                }

                // Any product bubble over the building is hidden once the upgrade has started.
                HideBubblePopup(building.oid);

                // Show progress bar japopup
                if (state == BuildingState.Upgrading && prevLibraryItem.child.building.constructionTime > 0)
                {
                    var uiProgressData = ShowProgressPopup(building.oid, building.positionWorld);
                    _simulation.SetPopupProgressDataByOid(building.oid, uiProgressData);
                }

            }

            return isUpgradeSuccess;
	    }

	    /// <summary>
	    /// Looks the building up by oid and returns 0 when it is not found; otherwise returns the
	    /// amount collected by the overload below.
	    /// </summary>
	    public long CollectProductFromBuilding(int oid)
	    {
            BaseBuilding building = _simulation.GetBuildingByOid(oid);
	        if (building != null)
	        {
	            return CollectProductFromBuilding(building);
	        }
	        return 0;
	    }

        /// <summary>
        /// Collects the stored product of a Production building into the inventory. The inventory
        /// item's free space is passed to the simulation as the cap on the amount. Returns the
        /// collected amount, or 0 for buildings without a library item, production data or product
        /// id.
        /// </summary>
        public long CollectProductFromBuilding(BaseBuilding building)
        {
            long collectedValue = 0;
            
            var libItem = building.libraryItem;
            if (libItem != null)
            {
                if (libItem.production != null)
                {
                    if (libItem.type == LibraryItem.Type.Production)
                    {
                        string productionId = libItem.production.productId;
                        
                        if (!string.IsNullOrEmpty(productionId))
                        {
                            InventoryItem productionPool = Game.inventory.GetItemById(productionId);
                            long productionPoolFreeSpace = productionPool.GetFreeSpace();

                            int buildingOid = building.oid;
                            int time = Game.time.GetUnixTimeInt32();

                            collectedValue = _simulation.CollectProductFromBuildingByOid(buildingOid, time, productionPoolFreeSpace);
                            // On a positive amount, the inventory, controller, collect effect,
                            // bubble, sound and storage effects are updated in that order.
                            if (collectedValue > 0)
                            {
                                ChangeResourceValue(productionId, collectedValue);
                                _controller.OnCollectProductFromBuilding(buildingOid, collectedValue, time);
                                ShowCollectParticles(building, collectedValue);
                                HideBubblePopup(building.oid);
                                Singleton<AudioManager>.Instance.PlayCollectProduct(productionId);
                                
                                // Check storages max capacity
                                BaseBuilding[] buildings = _simulation.GetProductStorages(productionId);
                                foreach (var buildingItem in buildings)
                                {
                                    ShowStorageFullParticles(buildingItem);
                                }
                            }
                            else if (productionPoolFreeSpace == 0)
                            {
                                GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_STORAGE"));

                                Singleton<AudioManager>.Instance.PlayClick();
                            }
                        }
                    }
                }
            }

            return collectedValue;
	    }

	    /// <summary>
	    /// Starts upgrading a unit type to its child item when the permit allows it. Only the first
	    /// entry of the child's upgradePrices is withdrawn. The start time is read back from the
	    /// army's upgrading process, so the controller gets the time the simulation recorded.
	    /// </summary>
	    public void UpgradeUnit(LibraryItem libraryItem)
	    {
            var upgradeUnitPermit = _permits.GetUnitForUpgrade(libraryItem.id);
            Permits.UnitUpgrade upgradePermitStatus = upgradeUnitPermit == null ? Permits.UnitUpgrade.Error : upgradeUnitPermit.Permit;
            
            if (upgradePermitStatus == Permits.UnitUpgrade.Allow)
            {
                bool isUpgradesSuccess = _simulation.TryToUpgradeUnit(libraryItem);
                
                if (isUpgradesSuccess)
                {
                    int time = _simulation.army.upgradingUnitProcess.TimeStart;
                    Price price = libraryItem.child.unit.upgradePrices[0];
                    if (price != null)
                    {
                        ChangeResourceValue(price.productId, -price.value);
                    }
                    
                    _controller.OnUnitUpgradeStart(libraryItem.child.id, time);
                }
            }
            else if (upgradePermitStatus == Permits.UnitUpgrade.NotEnoughResource1)
            {
                if (libraryItem.child != null)
                {
                    _gui.ShowNeedResourcePopup(libraryItem.child.unit.upgradePrices, 
                        () => { UpgradeUnit(libraryItem);
                    });
                }
                else
                {
                    GameGUI.PopupMessage.AddMessage("Не хватает ресурсов");
                }
            }
            else
            {
                Debug.Log(upgradePermitStatus);
                GameGUI.PopupMessage.AddMessage("upgrade unit error");
            }
	    }
        
	    /// <summary>
	    /// Pays to finish the current unit upgrade at once. The price and time are values stored on
	    /// the process, not computed here. Returns false when no upgrade is running or the balance
	    /// of the price's product is short; in the short case the buy-real panel opens, but no
	    /// retry is pushed.
	    /// </summary>
	    public bool SpeedupUnitUpgrading()
	    {
	        var upgradingProcess = _simulation.army.upgradingUnitProcess;
	        if (upgradingProcess.isWorking)
	        {
	            Price price = upgradingProcess.StoredSpeedupPrice;
	            int time = upgradingProcess.StoredSpeedupTime;
	            InventoryItem itemRuby = Game.inventory.GetItemById(price.productId);
	            if (price.value <= itemRuby.value)
	            {
                    // The controller is told before the balance is reduced and the simulation
                    // finishes the upgrade.
                    _controller.OnUnitUpgradeSpeedup(price.value, time);
                    ChangeResourceValue(price.productId, -price.value);
	                _simulation.SpeedupUnitUpgrading();
                    return true;
	            }
	            else
	            {
                    _gui.ShowBuyRealPanel();
                    GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
	            }
	        }

	        return false;
	    }



		/// <summary>
		/// Hires one unit of libraryItem in the barrack with this oid. Each failing status returns
		/// false with a message, or for missing resources a popup that retries the same call.
		/// Nothing is spent before the simulation accepts the hire.
		/// </summary>
		public bool HireUnit(int oid, LibraryItem libraryItem, int barrackLevel)
		{
			var hirePermit = _permits.GetUnitForHire(libraryItem.id, barrackLevel);
			Permits.UnitHire hirePermitStatus = hirePermit == null ? Permits.UnitHire.Error : hirePermit.Permit;
			
			if (hirePermitStatus == Permits.UnitHire.WrongBarrackLevel)
			{
				GameGUI.PopupMessage.AddMessage("Wrong Barrack Level");
				return false;
			}
			else if (hirePermitStatus == Permits.UnitHire.WrongForgeLevel)
			{
				GameGUI.PopupMessage.AddMessage("Wrong Forge Level");
				return false;
			}
			else if (hirePermitStatus == Permits.UnitHire.NotEnoughResource)
			{
				_gui.ShowNeedResourcePopup(libraryItem.unit.trainingPrices, () => {
					HireUnit(oid, libraryItem, barrackLevel);
				});
				return false;
			}
			else if (hirePermitStatus == Permits.UnitHire.NotEnoughFreeSpace)
			{
				GameGUI.PopupMessage.AddMessage("Not Enough Free Space");
				return false;
			}
			else if (hirePermitStatus == Permits.UnitHire.Error)
			{
				GameGUI.PopupMessage.AddMessage("Error");
				return false;
			}
			
	        // A hire always starts one unit at a time; the same count goes to the simulation and
	        // the controller.
	        int count = 1;
            bool isStartHireSuccess = _simulation.HireUnit(oid, libraryItem, count);
			if (isStartHireSuccess)
			{
				// Training prices are withdrawn only after the simulation has started the hire.
				var trainingPrices = libraryItem.unit.trainingPrices;
				for (int i = 0; i < trainingPrices.Length; i++)
				{
					ChangeResourceValue(trainingPrices[i].productId, -trainingPrices[i].value);
				}

                _controller.OnUnitHireStart(oid, libraryItem.id, count, Game.time.GetUnixTimeInt32());

				_guiGameplay.RefreshArmySize(_simulation.army);

                // All hiring processes are refreshed, not just this barrack's, because each bubble
                // depends on the army's shared free space.
                var processes = _simulation.army.GetHiringProcesses();
                foreach (var process in processes)
                {
                    RefreshCanHirePopupForProcess(process);
                }
			} 

			return isStartHireSuccess;
		}

		/// <summary>
		/// Pays to finish a barrack's hiring process. It requires a process with length above zero,
		/// and the price comes from that process. Resources are withdrawn and the controller is
		/// told only if the simulation reports success. The result is returned so
		/// HandlerGUIClickUnitHireSkip can close the hire panel.
		/// </summary>
		public bool SpeedUpHiringProcess(int oid)
	    {
	        bool isSpeedingUPSuccess = false;
	        IArmyProductionProcess process = _simulation.GetHiringProcessByOid(oid);
	        if (process != null && process.length > 0)
	        {
	            Price price = process.GetSpeedupPrice();

	            InventoryItem itemRuby = Game.inventory.GetItemById(price.productId);
	            if (itemRuby.value >= price.value)
	            {
	                isSpeedingUPSuccess = _simulation.SpeedUpHiringProcess(oid);
	                if (isSpeedingUPSuccess)
	                {
	                    ChangeResourceValue(price.productId, -price.value);
	                    _controller.OnSpeedupUnitsHire(oid, price.value, Game.time.GetUnixTimeInt32());
	                }
	            }
	            else
	            {
	                ActionStack.Instance.Push(() => {
	                    SpeedUpHiringProcess(oid);
                    });
	                _gui.ShowBuyRealPanel();
	                GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
	            }
	        }

	        return isSpeedingUPSuccess;
	    }



        /// <summary>
        /// Starts researching a spell. Checks run in order: a magic component (otherwise an
        /// exception), the cap of 20 spells in the army, an existing mage house of sufficient
        /// level, an idle research process, and enough of the first production price. Only that
        /// first price is withdrawn, after the simulation accepted the research.
        /// </summary>
        public void ResearchSpell(LibraryItem libraryItem)
        {
            if (libraryItem.magic != null)
            {
				if (_simulation.army.numSpells >= 20) {
					GameGUI.PopupMessage.AddMessage(Strings.Get("MAXIMUM_SPELLS_REACHED"));
					return;
				}

				// The mage house found here supplies both the level check and the oid sent to the
				// controller.
				BaseBuilding mageHouse = _simulation.field.GetBuildingWithMaxLevel("mage_house_l01");
				if (mageHouse == null) {
					GameGUI.PopupMessage.AddMessage(Strings.Get("NEED_MAGE_HOUSE"));
					return;

				} else if (mageHouse.libraryItem.level < libraryItem.magic.mageHouseLevel) {
                    GameGUI.PopupMessage.AddMessage(Strings.Get("NEED_UPGRADE_MAGEHOUSE"));
					return;					
				}

				var process = _simulation.army.researchingSpellProcess;
                if (!process.isWorking)
                {
                    Price price = libraryItem.magic.productionPrices[0];
                    InventoryItem itemProduction = Game.inventory.GetItemById(price.productId);
                    if (itemProduction.value >= price.value)
                    {
                        if (_simulation.TryToSpellResearch(libraryItem))
                        {
                            ChangeResourceValue(price.productId, -price.value);
                            _controller.OnCreateSpell(libraryItem.id, mageHouse.oid, 1, Game.time.GetUnixTimeInt32());
                        }
                    }
                    else
                    {
                        GameGUI.Instance.ShowNeedResourcePopup(libraryItem.magic.productionPrices, () => {
                            ResearchSpell(libraryItem);
                        });
                    }
                }
                else
                {
                    GameGUI.PopupMessage.AddMessage(Strings.Get("MAGE_BUSY"));
                }
            }
            else
            {
                throw new Exception("library item has no magic component");
            }
        }

        /// <summary>
        /// Upgrades a spell to its child item. Requirements are read from the next item, while the
        /// retry callback passes the current item again, so the whole check repeats. The time is
        /// read back from the upgrading process after the simulation accepts the upgrade.
        /// </summary>
        protected void UpgradeSpell(LibraryItem currLibraryItem)
        {
            if (currLibraryItem.magic != null)
            {
                LibraryItem nextLibraryItem = currLibraryItem.child;
                if (nextLibraryItem == null)
                {
                    GameGUI.PopupMessage.AddMessage(Strings.Get("SPELL_MAXIMUM_LEVEL_REACHED"));
                    return;
                }

                BaseBuilding mageHouse = _simulation.field.GetBuildingWithMaxLevel("mage_house_l01");
                if (mageHouse == null)
                {
                    GameGUI.PopupMessage.AddMessage(Strings.Get("NEED_MAGE_HOUSE"));
                    return;
                }
                else if (mageHouse.libraryItem.level < nextLibraryItem.magic.mageHouseLevel)
                {
                    GameGUI.PopupMessage.AddMessage(Strings.Get("NEED_UPGRADE_MAGEHOUSE"));
                    return;
                }

                var process = _simulation.army.upgradingSpellProcess;
                if (!process.isWorking)
                {
                    Price price = nextLibraryItem.magic.upgradingPrices[0];
                    InventoryItem itemProduction = Game.inventory.GetItemById(price.productId);
                    if (itemProduction.value >= price.value)
                    {
                        if (_simulation.TryToSpellUpgrade(nextLibraryItem))
                        {
                            int time = _simulation.army.upgradingSpellProcess.TimeStart;
                            ChangeResourceValue(price.productId, -price.value);
                            _controller.OnSpellUpgrade(nextLibraryItem.id, time);
                        }
                    }
                    else
                    {
                        GameGUI.Instance.ShowNeedResourcePopup(nextLibraryItem.magic.upgradingPrices, () => {
                            UpgradeSpell(currLibraryItem);
                        });
                    }
                }
                else
                {
                    GameGUI.PopupMessage.AddMessage(Strings.Get("MAGE_BUSY"));
                }
            }
            else
            {
                throw new Exception("library item has no magic component");
            }
        }

		/// <summary>
		/// Pays to finish the current spell upgrade. Here the simulation is sped up before the
		/// balance is reduced and the controller is told. Calling it with no upgrade running
		/// throws.
		/// </summary>
		protected void SpeedupSpellUpgrading()
		{
			var upgradingProcess = _simulation.army.upgradingSpellProcess;
			if (upgradingProcess.isWorking)
			{
				Price price = upgradingProcess.speedupPrice;
				InventoryItem itemRuby = Game.inventory.GetItemById(price.productId);
				if (price.value <= itemRuby.value)
				{
					_simulation.SpeedupSpellUpgrading();
					ChangeResourceValue(price.productId, -price.value);
					_controller.OnSpellUpgradeSpeedup(price.value, Game.time.GetUnixTimeInt32());
				}
				else
				{
					ActionStack.Instance.Push(() => {
                        SpeedupSpellUpgrading();
                    });
					_gui.ShowBuyRealPanel();
					GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
				}
			}
			else
			{
				throw new Exception("Spell upgrading process is not active");
			}
		}

        /// <summary>
        /// Builds the bottom context menu for a selected field object. With no pre-building, a
        /// closed territory gets a buy button, an idle building gets collect, upgrade and
        /// type-specific buttons, and a building under construction or upgrade gets a speedup
        /// button. While a pre-building exists, only that object gets OK and Cancel; any other
        /// selection produces no buttons, and the menu is hidden. A null selection hides both the
        /// menu and the info popup.
        /// </summary>
        public virtual void OnFieldObjectSelected(IFieldObject fieldObject)
        {
            if (fieldObject != null)
            {
                FieldGUIPopupButtonData button = null;
                var buttons = new List<FieldGUIPopupButtonData>();
                int oid;
			    if (_simulation.preBuilding == null)
			    {
                    if (fieldObject is TerritoryObject)
                    {
                        oid = (fieldObject as TerritoryObject).oid;
                        if (!(fieldObject as TerritoryObject).isOpen)
                        {
                            button = new FieldGUIPopupButtonData(oid, FieldGUIPopupButtonData.ACTION_TYPE.BUY_TERRITORY, 
                                Strings.Get("UI_BOTTOMBAR_BUY_TERRITORY"), "coins");
                            
                            // The button carries the price of the next territory, by the same rule
                            // as AddOpenTerritory. A price of zero or less is logged, and the
                            // button is not added.
                            int totalOpenTerritories = _simulation.field.numOfOpenTerritories;
                            
                            button.value = ExtensionCost.GoldPriceFor(totalOpenTerritories + 1);
                            if (button.value > 0)
                            {
	                        	buttons.Add(button);
                            }
                            else
                            {
                                Debug.LogError("Incorrect territory price");
                            }
                            
                            // The cell is stored on the button so that BUY_TERRITORY can pass it
                            // to the buy-territory panel.
                            button.valueX = fieldObject.positionIso.x;
                            button.valueY = fieldObject.positionIso.y;
                        }
                    }
                    else if (fieldObject is BaseBuilding)
                    {
                        BaseBuilding building = fieldObject as BaseBuilding;
                        BuildingState state = building.GetState();
                        if (state == BuildingState.Idle)
                        {
                            LibraryItem libraryItem = building.libraryItem;
                            if (libraryItem.production != null)
                            {
                                button = FieldGUIPopupButtonData.CollectButtonData(building.oid, libraryItem.production.productId);
                                _simulation.fieldGUIPopupButtonCollect = button;
                                buttons.Add(button);
                            }

                            if (libraryItem.child != null)
                            {
                                var constructionPrice = building.libraryItem.child.building.constructionPrices;
                                // A FenceRow offers its own UpgradePrices, and only before its
                                // direction is confirmed. Other buildings show the child's prices
                                // with the same worker-house discount rule as UpgradeFieldObject.
                                if (fieldObject is FenceRow)
                                {
                                    if (!(fieldObject as FenceRow).IsDirectionConfirmed)
                                    {
                                        constructionPrice = (fieldObject as FenceRow).UpgradePrices;
                                        if (constructionPrice != null)
                                        {
                                            buttons.Add(FieldGUIPopupButtonData.UpgradeButtonData(building.oid, constructionPrice));
                                        }
                                    }
                                }
                                else
                                {
                                    Discount discount = null;
                                    if (DiscountsController.Instance.HasActiveDiscounts && libraryItem.building.isWorkerHouse)
                                    {
                                        if (libraryItem.child.level == 2)
                                        {
                                            discount = DiscountsController.Instance.GetActiveDiscountByClass("worker2");
                                        }
                                        else if(libraryItem.child.level >= 3)
                                        {
                                            discount = DiscountsController.Instance.GetActiveDiscountByClass("worker3");
                                        }
                                    }

                                    buttons.Add(FieldGUIPopupButtonData.UpgradeButtonData(building.oid, constructionPrice, discount));
                                }
                            }
                            
                            if (libraryItem.building.isBarrack)
                            {
                                button = new FieldGUIPopupButtonData(building.oid, 
                                    FieldGUIPopupButtonData.ACTION_TYPE.HIRE_UNITS, 
                                    Strings.Get("UI_BOTTOMBAR_HIRE"));
                                buttons.Add(button);
                            }

                            if (libraryItem.building.isForge)
                            {
                                button = new FieldGUIPopupButtonData(building.oid, FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE_UNITS, 
                                    Strings.Get("UI_BOTTOMBAR_UPGRADE_ARMY"));
                                buttons.Add(button);
                            }

                            if (libraryItem.building.isHeadquarters)
                            {
                                button = new FieldGUIPopupButtonData(building.oid, 
                                    FieldGUIPopupButtonData.ACTION_TYPE.VIEW_ARMY,
                                    Strings.Get("UI_BOTTOMBAR_ARMY"));
                                buttons.Add(button);
                            }

                            if (libraryItem.building.isMageHouse)
                            {
                                button = new FieldGUIPopupButtonData(building.oid, 
                                    FieldGUIPopupButtonData.ACTION_TYPE.RESEARCH_SPELLS, 
                                    Strings.Get("UI_BOTTOMBAR_RESEARCH_SPELL"));
                                buttons.Add(button);
                            }

                            if (fieldObject is BuildingFence)
                            {
                                button = new FieldGUIPopupButtonData(building.oid, 
                                    FieldGUIPopupButtonData.ACTION_TYPE.SELECT_FENCE_ROW, 
                                    Strings.Get("UI_BOTTOMBAR_SELECT_ROW"));
                                buttons.Add(button);
                            }

                            if (fieldObject is FenceRow)
                            {
                                if (!(fieldObject as FenceRow).IsDirectionConfirmed)
                                {
                                    button = new FieldGUIPopupButtonData(building.oid, 
                                        FieldGUIPopupButtonData.ACTION_TYPE.SWITCH_FENCE_ROW_DIRECTION, 
                                        Strings.Get("UI_BOTTOMBAR_SWITCH_DIRECTION"));
                                    buttons.Add(button);

                                    button = new FieldGUIPopupButtonData(building.oid, 
                                        FieldGUIPopupButtonData.ACTION_TYPE.SELECT_FENCE_SINGLE, 
                                        Strings.Get("UI_BOTTOMBAR_SELECT_SINGLE"));
                                    buttons.Add(button);
                                }

                                button = new FieldGUIPopupButtonData(building.oid, 
                                    FieldGUIPopupButtonData.ACTION_TYPE.ROTATE_FENCE_ROW, 
                                    Strings.Get("UI_BOTTOMBAR_ROTATE_ROW"));
                                buttons.Add(button);
                            }
                        }
                        else if (state == BuildingState.Building ||
                            state == BuildingState.Upgrading || 
                            state == BuildingState.BuildingSpeedup || 
                            state == BuildingState.UpgradingSpeedup)
                        {
                            // The speedup cost is priced on the remaining seconds: operationTime
                            // plus the construction or upgrade time, minus now. Example: started
                            // at 1000, lasting 600, now 1300, so 300 seconds are priced. The
                            // current time is stored on the button, and SpeedupBuilding later
                            // receives it as the operation time.
                            int currentUnixTime = Game.time.GetUnixTimeInt32();

                            button = new FieldGUIPopupButtonData(building.oid, FieldGUIPopupButtonData.ACTION_TYPE.SPEEDUP_BUILDING, 
                                Strings.Get("UI_BOTTOMBAR_BOOST"), "real");
                            
                            button.value = GlobalParams.GetBuildSpeedupCost(building.operationTime + building.GetConstructionOrUpgradingTime() - currentUnixTime);
                            button.operationTime = currentUnixTime;

                            buttons.Add(button);
                        }
                    }
			    }
                else if (fieldObject is BaseBuilding && _simulation.preBuilding.oid == (fieldObject as BaseBuilding).oid)
                {
                    buttons.Add(new FieldGUIPopupButtonData((fieldObject as BaseBuilding).oid, FieldGUIPopupButtonData.ACTION_TYPE.OK, Strings.Get("UI_BOTTOMBAR_OK")));
                    buttons.Add(new FieldGUIPopupButtonData((fieldObject as BaseBuilding).oid, FieldGUIPopupButtonData.ACTION_TYPE.CANCEL, Strings.Get("UI_BOTTOMBAR_CANCEL")));
                }

                if (buttons.Count > 0)
                {
	                // The popup oid is the building or territory oid, and 0 for any other kind of
	                // field object.
	                int oidChoice = fieldObject is BaseBuilding ? (fieldObject as BaseBuilding).oid : (fieldObject is TerritoryObject ? (fieldObject as TerritoryObject).oid : 0);
					ShowButtonsPopup(oidChoice, buttons.ToArray(), fieldObject);
                }
                else
                {
                    HideButtonsPopup();
                }
            }
            else
            {
                HideButtonsPopup();
				HideInfoPopup();
            }
        }


	    /// <summary>
	    /// Called when hiring finishes; the count units are handled one by one. A finish with
	    /// speedup set is not reported to the controller, but missions are credited per unit in
	    /// both cases. The army size refresh is skipped while _guiGameplay is null.
	    /// </summary>
	    public void OnArmyHiringFinished(int oid, LibraryItem libraryItem, int count, bool speedup)
	    {
	        for (int i = 0; i < count; i++)
	        {
	            if (!speedup)
	            {
                    _controller.OnUnitHireComplete(oid, libraryItem.id, Game.time.GetUnixTimeInt32());
				}
				Game.missions.OnTrainingUnitComplete(libraryItem.id);

			    if (_guiGameplay != null) {
					_guiGameplay.RefreshArmySize(_simulation.army);
				}
	        }

			// Afterwards the hire bubble of this barrack is re-evaluated.
			var p = _simulation.army.GetHiringProcessByOid(oid);
			RefreshCanHirePopupForProcess(p);
	    }

	    /// <summary>
	    /// Shows the "army" bubble over the process's building when the process holds no weight and
	    /// the army has free space; otherwise hides it. Example: weight 0 with free space 5 shows
	    /// it, while weight 3 or free space 0 hides it.
	    /// </summary>
	    public void RefreshCanHirePopupForProcess(IArmyProductionProcess process)
	    {
	        if (process.weight == 0 && _simulation.army.freeSpace > 0)
	        {
	            var building = _simulation.field.GetBuildingByOid(process.oid);
	            if (building != null) 
	            {
	                ShowBubblePopup(process.oid, "army", building.positionWorld);
				}
			}
			else
			{
				HideBubblePopup(process.oid);
			}
	    }

        /// <summary>
        /// Reports the finished unit upgrade with the current time, credits missions and plays a
        /// sound.
        /// </summary>
        public void OnUnitUpgradingFinish(LibraryItem libraryItem)
        {
            _controller.OnUnitUpgradeFinish(libraryItem.id, Game.time.GetUnixTimeInt32());
			Game.missions.OnUnitUpgradeComplete(libraryItem.id);
            Singleton<AudioManager>.Instance.PlayBuyResources();
        }

	    public void OnSpellResearchingFinish(LibraryItem libraryItem, int oid)
	    {
            _controller.OnSpellCreateComplete(libraryItem.id, oid, Game.time.GetUnixTimeInt32());
        }

        public void OnSpellUpgradingFinish(LibraryItem libraryItem)
        {
            _controller.OnSpellUpgradeComplete(libraryItem.id, Game.time.GetUnixTimeInt32());
        }
        
        /// <summary>
        /// Sets the inventory item's limit to the new storage capacity, replacing the old limit
        /// rather than adding to it. A null or empty product id is ignored.
        /// </summary>
        public void OnStoragesCapacityChangedForProduct(string productId, long capacity)
	    {
            if (!string.IsNullOrEmpty(productId))
            {
                InventoryItem item = Game.inventory.GetItemById(productId);
                item.limit = capacity;
            }
	    }

	    /// <summary>
	    /// Finishes construction or upgrade of a building. A full production building gets its
	    /// product bubble, the progress popup is hidden, and the controller is told (once per
	    /// RowData entry for a FenceRow). Non-fence items grant experience. Fences that were newly
	    /// built may place the next piece; other buildings play the finish effect.
	    /// </summary>
	    public virtual void OnBuildingConstructionFinish(BaseBuilding building, BuildingState statePrev)
	    {
	        int oid = building.oid;

            var libItem = building.libraryItem;
            if (libItem != null)
            {
                if (libItem.type == LibraryItem.Type.Production)
                {
                    bool isFull = _simulation.CheckProductionIsFullByOid(oid, building.operationTime);
                    if (isFull)
                    {
                        ShowBubblePopup(oid, libItem.production.productId, building.positionWorld);
                    }
                }
            }
            
            // Hide progress bar japopup
            HideProgressPopup(building.oid);

            if (building is FenceRow)
            {
	            var data = (building as FenceRow).RowData;
	            foreach (var pair in data)
	            {
	                _controller.OnBuildingConstructionFinish(libItem.id, pair.Key, building.GetState(), building.operationTime);
	            }
            }
            else
            {
                _controller.OnBuildingConstructionFinish(libItem.id, oid, building.GetState(), building.operationTime);
            }

            if (libItem.type != LibraryItem.Type.Fence) {
				// Experience is the first construction price times 0.01, divided by 1.5 and
				// rounded. Example: a price of 3000 gives 3000 × 0.01 / 1.5 = 20 experience.
				long expFromBuiding = Mathf.RoundToInt(building.libraryItem.building.constructionPrices[0].value * 0.01f / 1.5f);
				ChangeExpValue(expFromBuiding);
            }

            if (building is BuildingFence || building is FenceRow)
	        {
	            // Only newly built fences continue; a finished fence upgrade does not place
	            // another piece.
	            if (statePrev == BuildingState.Building || statePrev == BuildingState.BuildingSpeedup)
	            {
	                // Automatically add new building to field
	                libItem = building.libraryItem;
	                // The new fence piece is only pre-placed while the count of linked objects is
	                // under the castle-level limit, and only if its construction price can be
	                // paid. The price is only checked here; it is withdrawn when it is confirmed.
	                int limit = Library.LibraryContainer.instance.GetNumOfLinkedObjects(libItem.id); 
	                if (limit < libItem.building.GetLimitByCastleLevel(_simulation.castleLevel))
	                {
	                    if (Game.instance.WithdrawPrices(libItem.building.constructionPrices))
	                    {
                            // The next piece starts at this fence's cell, shifted by the next
                            // direction's offsets when there is one; otherwise it stays at the
                            // same cell.
                            IsoPoint handPos = building.positionIso;
                            Direction nextDirection = (building as BuildingFence).GetNextDirection();
                            if (nextDirection != null)
                            {
                                handPos = new IsoPoint(handPos.x + nextDirection.offsetX, handPos.y + nextDirection.offsetY);
                            }
                            _simulation.AddPreBuilding(libItem, handPos);
    					}
    				}
				}
			}
			else
			{
                showConstructionFinishedParticles(building);
				// A finished headquarters refreshes the army size display.
				if (building is BuildingHeadquarters) {
					_guiGameplay.RefreshArmySize(_simulation.army);
				}
			}

	    }


	    /// <summary>
	    /// Shows the shield only when the simulation has shield data and reports it active;
	    /// OnShieldIsOver clears the display only when it is no longer active.
	    /// </summary>
	    public void OnShieldStart()
	    {
	        if (_simulation.shieldData != null && _simulation.isShieldActive)
	        {
	            _guiGameplay.shield.ShieldData = _simulation.shieldData;
	        }
	    }

	    public void OnShieldIsOver()
	    {
	        if (!_simulation.isShieldActive)
	        {
	            _guiGameplay.shield.ShieldData = null;
	        }
	    }
        
        /// <summary>
        /// Units are keyed by their negated id in the field GUI container, the same key
        /// OnUnitGroupRefresh uses for the unit's bubble.
        /// </summary>
        public void OnUnitMove(int id, Vector3 positionWorld)
        {
            _gui.fieldGUIContainer2.OnMoveFieldObject(-id, positionWorld);
        }
        
        /// <summary>
        /// Central inventory change used by all purchases and rewards; a negative valueMod
        /// withdraws. The value is not clamped here, so callers check the balance first.
        /// </summary>
        protected void ChangeResourceValue(string resId, long valueMod)
        {
            var inventoryItem = Game.inventory.GetItemById(resId);
			inventoryItem.value += valueMod;
        }

		/// <summary>
		/// Adds valueMod to the player's experience and refreshes the progress bar with the
		/// thresholds of the current and the next level. It does not change player.level.
		/// </summary>
		protected void ChangeExpValue(long valueMod)
		{
			var player = Player.instance;
			player.experience = player.experience + valueMod;
			long expForCurLevel = GlobalParams.GetExperienceForLevel(player.level);
			long expForNextLevel = GlobalParams.GetExperienceForLevel(player.level + 1);
			_guiGameplay.RefreshLevelProgress(player.experience, expForCurLevel, expForNextLevel);
		}

        /// <summary>
        /// Refreshes storage visuals from the item's current inventory value.
        /// </summary>
        protected void HandlerInventoryItemAmountChanged(GameEventArgs<string, long> args)
        {
            var resId = args.Value1;
            var value = args.Value2;

            var inventoryItem = Game.inventory.GetItemById(resId);
            RefreshVisualObjectsOfStorages(inventoryItem);
        }

        protected void TryToStartAttackRandomRival()
        {
        }

        /// <summary>
        /// Passes the product id and its current amount to the simulation to update storage
        /// occupancy.
        /// </summary>
        protected void RefreshVisualObjectsOfStorages(InventoryItem inventoryItem)
        {
            _simulation.RefreshStoragesOccupancyForProduct(inventoryItem.id, 
                inventoryItem.value);
        }

        /// <summary>
        /// Any opened window clears the field selection; the handler is subscribed in
        /// OnSimulatorStart.
        /// </summary>
        protected virtual void HandlerOnAnyWindowOpen()
        {
            _simulation.ClearSelection();
        }

	    /// <summary>
	    /// Hides the context menu, then opens the panel for the pressed bottom-bar button; any
	    /// other button type only hides the menu.
	    /// </summary>
	    protected virtual void HandlerGUIClickButtonBarButton(GameEventArgs<GameplayGUIHome.ButtonType> args)
	    {
	        HideButtonsPopup();

	        if (args.Value == GameplayGUIHome.ButtonType.Store)
	        {
	            _gui.ShowStorePanel(StoreScreenTab.Type.BuildingsTab);
	        }
	        else if (args.Value == GameplayGUIHome.ButtonType.Attack)
	        {
	            _gui.ShowAttackPanel(null);
	        }
	        else if (args.Value == GameplayGUIHome.ButtonType.Messages)
	        {
	            _gui.ShowMessagesPanel();
	        }
	        else if (args.Value == GameplayGUIHome.ButtonType.Missions)
	        {
	            _gui.ShowMissionsPanel(null);
	        }
	        else if (args.Value == GameplayGUIHome.ButtonType.Clans)
	        {
                _gui.ShowClansPanel();
	        }
            else if (args.Value == GameplayGUIHome.ButtonType.Settings)
            {
                _gui.ShowSettings();
            }
	        else if (args.Value == GameplayGUIHome.ButtonType.Rating)
	        {
	            _gui.ShowRatingPanel();
	        }
	    }

        /// <summary>
        /// Closes the store and starts placing a pre-building of the chosen item; the OK button of
        /// its context menu later calls AddNewBuilding.
        /// </summary>
        protected virtual void HandlerGUIClickStoreItem(GameEventArgs<LibraryItem> args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();
            _simulation.AddPreBuilding(args.Value);
		}

		/// <summary>
		/// Closes the store, hides the menu and tries the shield purchase; the result is not used.
		/// </summary>
		protected void HandlerGUICLickStoreShieldItem(GameEventArgs<Shield> args)
        {
             Singleton<WindowManager>.Instance.CloseWindow();
             HideButtonsPopup();
             TryToBuyShield(args.Value);
		}

		/// <summary>
		/// The event values map to the refill entry, the amount and the price in "real".
		/// </summary>
		protected void HandlerGUICLickStoreResourceItem(GameEventArgs<ResourcesRefill, long, long> args)
		{
		    Singleton<WindowManager>.Instance.CloseWindow();
		    HideButtonsPopup();
		    BuyResources(args.Value1, args.Value2, args.Value3);
		}

		/// <summary>
		/// The event values map as follows: Value1 is the item, Value2 the barrack oid and Value3
		/// the barrack level.
		/// </summary>
		protected void HandlerGUIClickUnitHireItem(GameEventArgs<LibraryItem, int, int> args)
		{
            HireUnit(args.Value2, args.Value1, args.Value3);
		}

		/// <summary>
		/// Closes the hire panel only when the speedup succeeded and that panel is the active
		/// window.
		/// </summary>
		protected void HandlerGUIClickUnitHireSkip(GameEventArgs<int> args)
		{
			if (SpeedUpHiringProcess(args.Value))
			{
				if (Singleton<WindowManager>.Instance.ActiveWindow is GUI.UnitHirePanel.UnitHirePanel)
				{
					Singleton<WindowManager>.Instance.CloseWindow();
				}
			}
		}

        protected void HandlerGUIClickUnitUpgradeStart(GameEventArgs<LibraryItem> args)
        {
            UpgradeUnit(args.Value);
        }

        protected void HandlerGUIClickUnitUpgradeFinish(GameEventArgs args)
        {
            SpeedupUnitUpgrading();
        }

        protected void HandlerGUIClickSpellResearch(GameEventArgs<LibraryItem> args)
        {
            ResearchSpell(args.Value);
        }

        protected void HandlerGUIClickSpellUpgrade(GameEventArgs<LibraryItem> args)
        {
            UpgradeSpell(args.Value);
        }

        protected void HandlerGUIClickSpellUpgradingSpeedup(GameEventArgs args)
		{
			SpeedupSpellUpgrading();
		}


        /// <summary>
        /// Closes the upgrade panel, then runs UpgradeFieldObject on the chosen building.
        /// </summary>
        protected void HandlerGUIClickUpgradeBuildingOk(GameEventArgs<BaseBuilding> args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();
            UpgradeFieldObject(args.Value);
        }



		protected void HandlerGUIClickBuyTerritoryPanelOk(GameEventArgs<int, int> args)
		{
			AddOpenTerritory(args.Value1, args.Value2);
		}


        /// <summary>
        /// The rival search price depends on the "level" inventory value. The window closes and the
        /// battle starts only when Game.instance withdraws that price.
        /// </summary>
        protected void HandlerGUIClickFindVictimScreenOk(GameEventArgs args)
        {
            var items = Game.inventory;
            long value = items.GetItemById("level").value;
            Price price = GlobalParams.GetRandomRivalPrice(value);
            if (Game.instance.WithdrawPrice(price))
            {
                Singleton<WindowManager>.Instance.CloseWindow();
                Game.instance.StartBattleRandomRival();
            }
        }

	    /// <summary>
	    /// Only attack messages start a replay; other message types just close the window.
	    /// </summary>
	    protected void HandlerGUIClickMessageReplayButton(GameEventArgs<AbstractMessage> args)
	    {
	        Singleton<WindowManager>.Instance.CloseWindow();
	        var atkMsg = args.Value as AttackMessage;
	        if (atkMsg != null)
	        {
                Game.instance.StartBattleReplay(atkMsg);
				Debug.Log("replay data  bid: " + atkMsg.battle + ", uid: " + atkMsg.uid);
	        }
		}

	    /// <summary>
	    /// Revenge starts only with an army weight above zero; otherwise the window closes and
	    /// nothing else happens.
	    /// </summary>
	    protected void HandlerGUIClickMessageRevengeButton(GameEventArgs<AbstractMessage> args)
	    {
	        Singleton<WindowManager>.Instance.CloseWindow();

	        var atkMsg = args.Value as AttackMessage;
	        if (atkMsg != null)
	        {
                if (_simulation.army.weight > 0)
                {
                    Singleton<Game>.Instance.StartBattleRevenge(atkMsg.uid);
                }
	        }
	    }

        protected virtual void HandlerClickAttackMapsButton(GameEventArgs args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();

            _gui.ShowWorldMapPanel(null);
        }

        /// <summary>
        /// Starts a mission battle when the army has weight; otherwise shows a message and points
        /// at the barrack.
        /// </summary>
        protected virtual void HandlerGUIClickWorldMapItem(GameEventArgs<WorldMapItem> args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();

            if (_simulation.army.weight > 0)
            {
				WorldMapItem itemData = args.Value;
                Game.instance.StartBattleMission(itemData);
            }
            else
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("NO_ARMY"));

                ShowBarrackBuildingOnField();
            }
        }


        /// <summary>
        /// Opens help for a mission based on its first Finish requirement only. A mission with no
        /// Finish requirement gets nothing beyond the click sound.
        /// </summary>
        protected virtual void HandlerGUIClickMissionHelp(GameEventArgs<Mission> args)
        {
            Singleton<AudioManager>.Instance.PlayClick();

            Mission mission = args.Value;
            var reqs = mission.GetRequirementsByMode(MissionRequirement.Mode.Finish);
            if (reqs.Count > 0)
            {
	            MissionRequirement req = reqs[0];
	            if (req is MissionRequirementUpgradeUnitById)
	            {
	                Singleton<WindowManager>.Instance.CloseWindow();

	                LibraryItem reqLibraryItem = Library.LibraryContainer.instance.GetItemById((req as MissionRequirementUpgradeUnitById).value);
		            // Help for unit upgrades opens the upgrade screen on the root item of the
		            // required unit, or on nothing when the id is unknown.
		            reqLibraryItem = reqLibraryItem == null ? null : reqLibraryItem.mostParent;
	                _gui.ShowUpgradeUnitScreen(_permits, _simulation.army, reqLibraryItem);
	            }
	            else if (req is MissionRequirementHaveFinishedBuilding)
	            {
	                LibraryItem lbItem = Library.LibraryContainer.instance.GetItemById((req as MissionRequirementHaveFinishedBuilding).value).mostParent;
                    // Too few buildings of the required root item opens the store on that item;
                    // enough of them opens the upgrade panel for the one found by
                    // GetBuildingWithMaxLevel.
                    if (_simulation.field.CountOfBuildingsById(lbItem.id) < req.total)
                    {
                        StoreScreenTab.Type tab = StoreScreenTab.Type.BuildingsTab;
                        if (lbItem.type == LibraryItem.Type.Fence || lbItem.type == LibraryItem.Type.Tower)
                        {
                            tab = StoreScreenTab.Type.DefenseTab;
                        }
                        Singleton<WindowManager>.Instance.CloseWindow();
                        _gui.ShowStorePanelOnTutorialItem(lbItem, false);
                    }
	                else
                    {
                    	BaseBuilding architecture = _simulation.field.GetBuildingWithMaxLevel(lbItem.id);
                    	if (architecture != null)
                    	{
                    	    Singleton<WindowManager>.Instance.CloseWindow();
                    	    _gui.ShowUpgradeBuildingPanel(architecture);
                    	}
                    }
	            }
	            else if (req is MissionRequirementHireUnitById)
	            {
	                BaseBuilding barrack = _simulation.field.GetBuildingWithMaxLevel("barrack_l01");
	                if (barrack != null)
	                {
	                    Singleton<WindowManager>.Instance.CloseWindow();
	                    _gui.ShowHireUnitsPanel(barrack.oid, 
	                        barrack.libraryItem, 
	                        _simulation.army,
	                        _permits, 
	                        req as MissionRequirementHireUnitById,
                            false);
	                }
	            }
	            else if (req is MissionRequirementPVE)
	            {
	                Singleton<WindowManager>.Instance.CloseWindow();

	                WorldMapItem missionItem = WorldMap.instance.GetWorldItemById(req.value);
	                _gui.ShowWorldMapPanel(missionItem);
	            }
				else if (req is MissionRequirementDispatchUnit)
				{
                   LibraryItem itemLab = Library.LibraryContainer.instance.GetItemById(req.value);
                   if (itemLab != null)
                   {
                       Singleton<WindowManager>.Instance.CloseWindow();
                       _gui.ShowAttackPanel(null);
                   }
               }
	        }

        }

	    protected void HandlerGuiWorkerHousePanel(GameEventArgs args)
	    {
            // Opens the upgrade panel for the workers' house only when it exists and has a next
            // level.
            BaseBuilding workerHouse = (_simulation.workers as WorkersManager).GetWorkersHouse();
            if (workerHouse != null && workerHouse.libraryItem.child != null)
            {
                GameGUI.instance.ShowUpgradeBuildingPanel(workerHouse);
            }
        }



        /// <summary>
        /// Buys the missing resources and, on success, replays every action pushed on ActionStack,
        /// which resumes the purchase that triggered the popup.
        /// </summary>
        protected void handlerConfirmBuyExtraResources(GameEventArgs<List<ExtraResourcesQuickOffer>> args)
        {
            List<ExtraResourcesQuickOffer> offers = args.Value;
            if (BuyResources(offers))
            {
                // Continue custom action  (build building or hire units)
                ActionStack.Instance.ExecAll();
            }
        }

        /// <summary>
        /// Cancelling drops every pending retry, so a later ExecAll does not resume it.
        /// </summary>
        protected void handlerCancelExtraResources(GameEventArgs args)
        {
            ActionStack.Instance.flush();
            Singleton<WindowManager>.Instance.CloseWindow();
        }

        /// <summary>
        /// Shows the find-victim screen with the search price for the player's level, the morale
        /// value and the army. Without army weight it points to the barrack instead. This checks
        /// army.weight, while the clan attack checks army.totalWeight.
        /// </summary>
        protected void HandlerClickAttackPlayerButton(GameEventArgs args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();

            if (_simulation.army.weight > 0)
            {
                var items = Game.inventory;    
                long level = items.GetItemById("level").value;
                long morale = items.GetItemById("morale").value;
                Price randomRivalPrice = GlobalParams.GetRandomRivalPrice(level);

                _gui.ShowFindVictimScreen(randomRivalPrice.value, morale, _simulation.army.GetBattleArmyItemsHolder());
            }
            else
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("NO_ARMY"));

                ShowBarrackBuildingOnField();
            }
        }

        /// <summary>
        /// The clan war starts from the status panel's callback, and only when the army's total
        /// weight is above zero.
        /// </summary>
        protected void HandlerClickAttackClanButton(GameEventArgs args)
        {
            Singleton<WindowManager>.Instance.CloseWindow();

            if (_simulation.army.totalWeight > 0)
            {
                _gui.ShowClanWarStatusPanel(() => { Game.instance.StartBattleClanWar(); });
            }
            else
            {
                GameGUI.PopupMessage.AddMessage(Strings.Get("NO_ARMY"));
                ShowBarrackBuildingOnField();
            }
        }

        /// <summary>
        /// Dispatches a context-menu button after playing the click sound. Most actions hide the
        /// menu before acting, while COLLECT and the fence-row actions leave it open.
        /// </summary>
        protected virtual void HandlerGUIClickFieldPopupButton(GameEventArgs<FieldGUIPopupButtonData> args)
        {
            if (args.Value != null)
            {
                FieldGUIPopupButtonData button = args.Value;

                BaseBuilding building = null;
            
                Singleton<AudioManager>.Instance.PlayClick();
                switch (button.actionType)
                {
                    case FieldGUIPopupButtonData.ACTION_TYPE.COLLECT:
                        CollectProductFromBuilding(button.oid);
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE:
                        HideButtonsPopup();
                        
                        building = _simulation.GetBuildingByOid(button.oid);
                        if (building != null)
                        {
                            // The child check means only upgradeable buildings react: fences
                            // upgrade at once, and other buildings open the upgrade panel.
                            LibraryItem prevLibraryItem = building.libraryItem.child;
                            if (prevLibraryItem != null)
                            {
                                if (building is BuildingFence || building is FenceRow)
                                {
                                    UpgradeFieldObject(building);
                                }
                                else
                                {
                                    _gui.ShowUpgradeBuildingPanel(building);
                                }
                            }
                        }
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.UPGRADE_UNITS:
                        HideButtonsPopup();
                    
                        _gui.ShowUpgradeUnitScreen(_permits, _simulation.army, null);
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.HIRE_UNITS:
                        HideButtonsPopup();
                        
                        building = _simulation.GetBuildingByOid(button.oid);
                        if (building != null)
                        {
                            _gui.ShowHireUnitsPanel(building.oid, building.libraryItem, 
                                _simulation.army, _permits, null, false);
                        }
                        break;

                    case FieldGUIPopupButtonData.ACTION_TYPE.VIEW_ARMY:
                        HideButtonsPopup();
                        
                        _gui.ShowHeadquartersPanel(_simulation.army);
                        break;

                    case FieldGUIPopupButtonData.ACTION_TYPE.RESEARCH_SPELLS:
                        HideButtonsPopup();

                        building = _simulation.GetBuildingByOid(button.oid);
                        if (building != null)
                        {
                            _gui.ShowCreateSpellsPanel(_simulation.army, building.libraryItem.level);
                        }
                        break;

                    case FieldGUIPopupButtonData.ACTION_TYPE.OK:
                        // Only a valid position confirms. The pre-building is removed first, then
                        // AddNewBuilding places the real building with the same item and cell. A
                        // wrong position leaves the menu and the pre-building in place.
                        if (_simulation.preBuilding != null && button.oid == _simulation.preBuilding.oid)
                        {
                            building = _simulation.preBuilding;
                            LibraryItem biblItem = building.libraryItem;
                            IsoPoint position = building.positionIso;
                            if (building.selectState != BuildingSelectState.WrongPosition)
                            {
                                HideButtonsPopup();
                                _simulation.RemovePreBuilding();
                                AddNewBuilding(biblItem, position.x, position.y);
                            }
                        }
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.CANCEL:
                        HideButtonsPopup();
                        if (_simulation.preBuilding != null && button.oid == _simulation.preBuilding.oid)
                        {
                            _simulation.RemovePreBuilding();
                        }
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.SPEEDUP_BUILDING:
                        HideButtonsPopup();

                        // The operation time and price come from the button built in
                        // OnFieldObjectSelected, so the price charged is the one shown when the
                        // menu opened.
                        SpeedupBuilding(
                            _simulation.GetBuildingByOid(button.oid),
                            button.operationTime,
                            button.value);
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.BUY_TERRITORY:
                        HideButtonsPopup();

                        _gui.ShowBuyTerritoryPanel(button.value, button.valueX, button.valueY);
                        break;
                        
                    case FieldGUIPopupButtonData.ACTION_TYPE.SELECT_FENCE_ROW:
                    {
                        BuildingFence cornerFence = _simulation.GetBuildingByOid(button.oid) as BuildingFence;
                        if (cornerFence != null)
                        {
                            // A row is created from the selected fence unless its row direction is
                            // CORNER.
                            var dir = FenceRow.GetRowDirection(cornerFence, _simulation.field);
                            if (dir != BuildingFence.FenceType.CORNER)
                            {
                                _simulation.CreateFenceRowFrom(cornerFence, BuildingFence.FenceType.CORNER);
                            }
                        }
                        break;
                    }
                    
                    case FieldGUIPopupButtonData.ACTION_TYPE.SELECT_FENCE_SINGLE:
                    {
                        FenceRow fenceRow = _simulation.GetBuildingByOid(button.oid) as FenceRow;
                        if (fenceRow != null)
                        {
                            _simulation.CancelRowSelection(fenceRow, true);
                        }
                        break;
                    }

                    case FieldGUIPopupButtonData.ACTION_TYPE.SWITCH_FENCE_ROW_DIRECTION:
                    {
                        FenceRow fenceRow = _simulation.GetBuildingByOid(button.oid) as FenceRow;
                        if (fenceRow != null)
                        {
                            // The row direction is saved before the selection is cancelled. The
                            // object under the same oid is then looked up as a BuildingFence, and
                            // a row is rebuilt from it with the saved direction.
                            var fenceType = fenceRow.Direction;
                            _simulation.CancelRowSelection(fenceRow, true);
                            BuildingFence cornerFence = _simulation.GetBuildingByOid(button.oid) as BuildingFence;
                            if (cornerFence != null)
                            {
                                _simulation.CreateFenceRowFrom(cornerFence, fenceType);
                            }
                        }
                        break;
                    }

                    case FieldGUIPopupButtonData.ACTION_TYPE.ROTATE_FENCE_ROW:
                        FenceRow fenceRw = _simulation.GetBuildingByOid(button.oid) as FenceRow;
                        if (fenceRw != null)
                        {
                            _simulation.RotateFenceRow(fenceRw);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Pays price in "real" to speed up a building. On a short balance, a retry with the same
        /// arguments is pushed on ActionStack and the buy-real panel opens.
        /// </summary>
        protected void SpeedupBuilding(BaseBuilding building, int operationTime, long price)
		{
			var items = Game.inventory;
			if (items.GetItemById("real").value >= price)
			{
				ChangeResourceValue("real", -price);
				_controller.OnSpeedupBuild(building.oid, price, operationTime);
				_simulation.OnSpeedupBuilding(building, operationTime);
			}
			else
			{
				ActionStack.Instance.Push(() => {
					SpeedupBuilding(building, operationTime, price);
				});
				_gui.ShowBuyRealPanel();
				GameGUI.PopupMessage.AddMessage(Strings.Get("NOT_ENOUGH_RUBIES"));
			}
		}

        /// <summary>
        /// A tap on a field bubble collects from production buildings and opens the hire panel for
        /// barracks; other buildings ignore it.
        /// </summary>
        protected void HandlerGUIClickFieldPopupBubble(GameEventArgs<int> args)
        {
            BaseBuilding building = _simulation.field.GetBuildingByOid(args.Value);
            if (building != null)
            {
                if (building is BuildingProduction)
                {
                    CollectProductFromBuilding(args.Value);
                }
                else if (building is BuildingBarrack)
                {
                	_gui.ShowHireUnitsPanel(building.oid, building.libraryItem, _simulation.army, _permits);
                }
            }
        }

        protected void HandlerGUIClickShieldTopPanel(GameEventArgs args)
		{
			HideButtonsPopup();
            _gui.ShowStorePanel(StoreScreenTab.Type.ShieldsTab);
		}

        protected void handlerClickBuyReal(GameEventArgs args)
        {
            _gui.ShowBuyRealPanel();
        }

        protected void handlerOfferAccepted(GameEventArgs<int> offerIndex)
        {
            Singleton<WindowManager>.Instance.CloseWindow();
            int optionNumber = offerIndex.Value;
        }

        /// <summary>
        /// Replays every pending retry on ActionStack.
        /// </summary>
        protected void realBoughtCallback(int optionNumber)
        {
            ActionStack.Instance.ExecAll();
        }

        /// <summary>
        /// Cancelling the buy-real panel pops only the latest pushed retry, unlike
        /// handlerCancelExtraResources, which flushes them all.
        /// </summary>
        protected void handlerCancelBuyReal(GameEventArgs args)
        {
            ActionStack.Instance.Pop();
            Singleton<WindowManager>.Instance.CloseWindow();
        }

        public TimeManager timeManager
	    {
	        get { return Game.time; }
	    }

        /// <summary>
        /// Default permissions for touching and moving field objects; derived mediators may
        /// override them.
        /// </summary>
        public virtual bool CanTouchSimulation
        {
            get { return true; }
        }

        public virtual bool CanMoveFieldObject(IFieldObject fieldObject)
        {
            return true;
        }

        /// <summary>
        /// Moves the camera to the barrack found by GetBuildingWithMaxLevel and shows a help arrow
        /// there; does nothing when no barrack is found.
        /// </summary>
        protected void ShowBarrackBuildingOnField()
        {
            BaseBuilding barrack = _simulation.field.GetBuildingWithMaxLevel("barrack_l01");
            if (barrack != null)
            {
                Singleton<Game>.Instance.MoveCameraTo(barrack.positionWorld);
                Singleton<Game>.Instance.ShowWorldHelpArrow(_simulation.transform, barrack.positionWorld, 3);
            }
        }


		/// <summary>
		/// Shows the menu with the buttons and sets its title and level. For a FenceRow the title
		/// is prefixed with the row size, for example "(5)". Fences with a next level get an HP
		/// suffix where {1} is the current hp and {2} the gain: hp 500 with a child at 700 gives
		/// 500 and 200. Territories use the extension title at level 0.
		/// </summary>
		protected virtual void ShowButtonsPopup(int oid, FieldGUIPopupButtonData[] buttons, IFieldObject obj)
		{
			_gui.bottomContextMenu.gameObject.SetActive(true);
            _gui.bottomContextMenu.ShowButtons(oid, buttons);
			if (obj as BaseBuilding)
			{
			    if (obj.libraryItem != null)
			    {
			        var strPrefix = obj is FenceRow ? "(" + (obj as FenceRow).RowData.Count + ")" : string.Empty;
			        var strSuffix = string.Empty;
			        if (obj is FenceRow || obj is BuildingFence)
			        {
			            if (obj.libraryItem.child != null)
			            {
			                int prevHp = obj.libraryItem.building.hp;
			                int nextHp = obj.libraryItem.child.building.hp - prevHp;
			                strSuffix = Strings.Get("UI_FENCE_HP_SUFFIX").Replace("{1}", prevHp.ToString()).Replace("{2}", nextHp.ToString());
			            }
			        }
			        
			        _gui.bottomContextMenu.Title = strPrefix + obj.libraryItem.title + strSuffix;
			        _gui.bottomContextMenu.Level = obj.libraryItem.level;
			    }
			    else
			    {
                    _gui.bottomContextMenu.Title = string.Empty;
			        _gui.bottomContextMenu.Level = 0;
			    }
			}
            else if (obj as TerritoryObject)
            {
                _gui.bottomContextMenu.Title = Strings.instance.Get("BUY_EXTENSION_TITLE");
                _gui.bottomContextMenu.Level = 0;
            }
        }

		protected virtual void HideButtonsPopup()
		{
			_gui.bottomContextMenu.ClearButtons();
			_gui.bottomContextMenu.gameObject.SetActive(false);
		}


        /// <summary>
        /// Each popup helper shows the element keyed by oid, then moves it to the given world
        /// position.
        /// </summary>
        protected void ShowBubblePopup(int oid, string value, Vector3 worldPosition)
		{
            _gui.fieldGUIContainer2.ShowBubblePopup(oid, value);
            _gui.fieldGUIContainer2.OnMoveFieldObject(oid, worldPosition);
		}

		protected void HideBubblePopup(int oid)
		{
			 _gui.fieldGUIContainer2.HideBubblePopup(oid);
		}

		protected FieldGUIPopupProgressData ShowProgressPopup(int oid, Vector3 worldPosition)
		{
			var fieldGUIPopupProgressData = _gui.fieldGUIContainer2.ShowProgressPopup(oid);
            _gui.fieldGUIContainer2.OnMoveFieldObject(oid, worldPosition);

			return fieldGUIPopupProgressData;
		}

		protected void HideProgressPopup(int oid)
		{
			_gui.fieldGUIContainer2.HideProgressPopup(oid);
		}

		protected void ShowInfoPopup(int oid, LibraryItem libraryItem, Vector3 worldPosition)
		{
			_gui.fieldGUIContainer2.ShowInfoPopup(oid, libraryItem);
			_gui.fieldGUIContainer2.OnMoveFieldObject(oid, worldPosition);
		}

		protected void HideInfoPopup()
		{
			_gui.fieldGUIContainer2.HideInfoPopup();
		}


		/// <summary>
		/// Plays collect-coin and glow effects at the building's iso center, parented to the field.
		/// A floating text with the collected amount and the product icon appears in the GUI
		/// effects container, offset one unit up on y.
		/// </summary>
		public void ShowCollectParticles(BaseBuilding building, long value)
        {
            Transform fldTransform = _simulation.field.gameObject.transform;
            
            Vector3 buildingWorldPosition = IsoMath.isoToWorld(
                new Vector3(building.positionIso.x + building.isoRect.width / 2,
                building.positionIso.y + building.isoRect.height / 2));

            var item = Singleton<Effects.EffectFactory>.Instance.GetCollectCoinsEffect();
            item.transform.SetParent(fldTransform);
            item.transform.localPosition = buildingWorldPosition;
            ParticleSystem system = item.gameObject.GetComponent<ParticleSystem>();
            system.Play();
            
            var lineItem = Singleton<Effects.EffectFactory>.Instance.GetLinesGlowEffect();
            lineItem.transform.SetParent(fldTransform);
            lineItem.transform.localPosition = buildingWorldPosition;
            system = lineItem.gameObject.GetComponent<ParticleSystem>();
            system.Play();
            
            var textItem = Singleton<Effects.EffectFactory>.Instance.GetCollectProductText();
            textItem.gameObject.GetComponentInChildren<Text>().text = value.ToString();
            textItem.gameObject.GetComponentInChildren<Image>().sprite = Singleton<SerializedSpritesList>.Instance.GetResourceIcon(
                    building.libraryItem.production.productId);
            textItem.transform.SetParent(_gui.fieldGUIContainer2.fxcontainer.transform, false);
            textItem.transform.position = _gui.fieldGUIContainer2.GetFXCoords(
                buildingWorldPosition + new Vector3(0, 1));
            textItem.transform.localScale = Vector3.one;
        }

		public void showConstructionFinishedParticles(BaseBuilding building)
		{
		    Transform fldTransform = _simulation.field.gameObject.transform;
			Vector3 buildingWorldPosition = IsoMath.isoToWorld(
			new Vector3(building.positionIso.x + building.isoRect.width / 2, 
				building.positionIso.y + building.isoRect.height / 2));
			var item = Singleton<Effects.EffectFactory>.Instance.GetFinishBuildingEffect();
			item.transform.SetParent( fldTransform);
			item.transform.localPosition = buildingWorldPosition;
			var upgradeFinishedEffect = item.gameObject.GetComponent<UpgradeFinishedEffect>();
			upgradeFinishedEffect.StartAll();
			building.PlayConstructionCompleteAnimation();
		}

        public void ShowStorageFullParticles(BaseBuilding building)
        {
            Transform fldTransform = _simulation.field.gameObject.transform;  
            
            Vector3 buildingWorldPosition = IsoMath.isoToWorld(
                new Vector3(building.positionIso.x + building.isoRect.width / 2,
                    building.positionIso.y + building.isoRect.height / 2));
            // The refill effect sits 0.7 higher on y than the glow effect.
            Vector3 buildingResourcesWorldPosition = new Vector3(buildingWorldPosition.x, buildingWorldPosition.y + 0.7f);
            var item = Singleton<Effects.EffectFactory>.Instance.GetRefillResourcesEffect();
            item.transform.SetParent(fldTransform);
            item.transform.localPosition = buildingResourcesWorldPosition;
            ParticleSystem system = item.GetComponent<ParticleSystem>();
            system.Play();
            
            var lineItem = Singleton<Effects.EffectFactory>.Instance.GetLinesGlowEffect();
            lineItem.transform.SetParent(fldTransform);
            lineItem.transform.localPosition = buildingWorldPosition;
            system = lineItem.gameObject.GetComponent<ParticleSystem>();
            system.Play();
        }

        /// <summary>
        /// Plays the deploy effect at the unit's world position, parented to the simulation object.
        /// </summary>
        public void OnUnitDispatched(BaseUnit unit)
        {
            var item = Singleton<Effects.EffectFactory>.Instance.GetEffectUnitDeploy();
            item.transform.SetParent(_simulation.gameObject.transform);
            item.transform.localPosition = unit.positionWorld;
            ParticleSystem particles = item.gameObject.GetComponent<ParticleSystem>();
            particles.Play();
        }

        public void OnUnitGroupRefresh(BaseUnit unit, int count)
        {
            // The bubble shows the group count and uses the negated unit id as its key.
            ShowBubblePopup(-unit.id, count.ToString(), unit.positionWorld);
        }
    }
}
