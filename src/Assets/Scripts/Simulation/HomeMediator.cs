/*
 * Runs the home village's screen side for the length of one home simulation. OnSimulatorStart
 * opens the home HUD and lets the base start. It then joins each GUI and game event to its handler
 * through Listen, which records an undo for each one. It also hooks the mission and unread-message
 * updates, restores the progress popups of buildings still under work and picks the music.
 * OnSimulatorStop runs those undos, unhooks the rest and clears the field popups before the base
 * stops, so each start must be matched by one stop.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Simulation.Abstract;
using Assets.Scripts.Utils.GameEvents;
using Library;
using Utils.GameEvents;

namespace Assets.Scripts.Simulation
{
    /// <summary>
    /// Home village mediator. While home runs it joins every AbstractHomeMediator handler to the
    /// event the home screens push, shows the home HUD and keeps its message counter up to date.
    /// The handlers start battles and visits through Game, which calls the simulator directly, so
    /// the request events are only offered to the simulator and never raised a second time here.
    /// </summary>
    public class HomeMediator : AbstractHomeMediator, IHomeMediator
    {
        /// <summary>
        /// Listen adds one undo per subscription and OnSimulatorStop empties the list, so a home
        /// started again subscribes afresh instead of stacking new handlers on the old ones.
        /// </summary>
        private readonly List<Action> _unsubscribers = new List<Action>();

        public event Action OnRequestStartBattleWithRandomRival;
        public event Action<string> OnRequestStartBattleRevenge;
        public event Action OnRequestStartBattleClanWar;
        public event Action<WorldMapItem> OnRequestStartBattleMission;
        public event Action<global::Data.Messages.AttackMessage> OnRequestStartBattleReplay;
        public event Action<global::Clans.ClanMember> OnRequestStartVisitFriend;

        public HomeMediator(GameController controller, GameGUI gui, CommandMonoBehaviour listener) : base(controller, gui, listener)
        {
        }

        public override void OnSimulatorStart(AbstractSimulation simulation)
        {
            // The HUD is activated first: it must listen before HomeSimulation pushes
            // OnSimulationStarted, and the handlers below write to it.
            _guiGameplay = _gui.AddHomeGameplayGui();
            ShowGameplayGui();

            base.OnSimulatorStart(simulation);

            // Each Listen both subscribes and records its undo; a handler joined any other way
            // would stay subscribed after stop.
            Listen(GUIEventAggregator.ClickGameplayGUIHomeButton, HandlerGUIClickButtonBarButton);
            Listen(GUIEventAggregator.ClickStoreItem, HandlerGUIClickStoreItem);
            Listen(GUIEventAggregator.ClickStoreShieldItem, HandlerGUICLickStoreShieldItem);
            Listen(GUIEventAggregator.ClickStoreResourceItem, HandlerGUICLickStoreResourceItem);
            Listen(GUIEventAggregator.ClickUnitHireItem, HandlerGUIClickUnitHireItem);
            Listen(GUIEventAggregator.ClickUnitHireSpeedup, HandlerGUIClickUnitHireSkip);
            Listen(GUIEventAggregator.ClickUnitUpgradeStart, HandlerGUIClickUnitUpgradeStart);
            Listen(GUIEventAggregator.ClickUnitUpgradeFinish, HandlerGUIClickUnitUpgradeFinish);
            Listen(GUIEventAggregator.ClickSpellResearch, HandlerGUIClickSpellResearch);
            Listen(GUIEventAggregator.ClickSpellUpgrade, HandlerGUIClickSpellUpgrade);
            Listen(GUIEventAggregator.ClickSpellUpgradingSpeedup, HandlerGUIClickSpellUpgradingSpeedup);
            Listen(GUIEventAggregator.ClickBuyTerritory, HandlerGUIClickBuyTerritoryPanelOk);
            Listen(GUIEventAggregator.ClickUpgradeBuildingPanelOk, HandlerGUIClickUpgradeBuildingOk);
            Listen(GUIEventAggregator.OnClickMessageReplayButton, HandlerGUIClickMessageReplayButton);
            Listen(GUIEventAggregator.OnClickMessageRevengeButton, HandlerGUIClickMessageRevengeButton);
            Listen(GUIEventAggregator.ClickFindVictimScreenOk, HandlerGUIClickFindVictimScreenOk);
            Listen(GUIEventAggregator.ClickFieldGUIPopupButton, HandlerGUIClickFieldPopupButton);
            Listen(GUIEventAggregator.ClickFieldGUIPopupBubble, HandlerGUIClickFieldPopupBubble);
            Listen(GUIEventAggregator.ClickShieldTopPanelButton, HandlerGUIClickShieldTopPanel);
            Listen(GUIEventAggregator.ClickAttackPlayerButton, HandlerClickAttackPlayerButton);
            Listen(GUIEventAggregator.ClickAttackMapsButton, HandlerClickAttackMapsButton);
            Listen(GUIEventAggregator.ClickAttackClanButton, HandlerClickAttackClanButton);
            Listen(GUIEventAggregator.ClickConfirmBuyExtraResources, handlerConfirmBuyExtraResources);
            Listen(GUIEventAggregator.ClickCancelExtraResources, handlerCancelExtraResources);
            Listen(GUIEventAggregator.ClickBuyReal, handlerClickBuyReal);
            Listen(GUIEventAggregator.ClickOfferAccept, handlerOfferAccepted);
            Listen(GUIEventAggregator.ClickCancelBuyReal, handlerCancelBuyReal);
            Listen(GUIEventAggregator.ClickWorldMapItem, HandlerGUIClickWorldMapItem);
            Listen(GUIEventAggregator.ClickMissionHelp, HandlerGUIClickMissionHelp);
            Listen(GUIEventAggregator.ClickUpgradeWorkersHousePanelOpen, HandlerGuiWorkerHousePanel);
            Listen(GameEventAggregator.OnInventoryItemAmountChanged, HandlerInventoryItemAmountChanged);
            Listen(GameEventAggregator.OnPlayerLevelChanged, HandlerLevelUp);
            // This delegate is joined with += outside Listen, so OnSimulatorStop removes it by
            // hand rather than through _unsubscribers.
            Game.missions.HandlerMissionStateChanged += HandlerMissionStateChanged;

            MessageManager messages = MessageManager.Instance;
            messages.OnUnreadedMessagesRefresh += HandlerUnreadedMessagesRefresh;
            // Periodic message refresh runs only while home is shown, and stop turns it off. Both
            // counters are filled now instead of waiting for the first refresh.
            messages.PeriodicUpdateEnabled = true;
            _guiGameplay.RefreshNumOfUnreadedMessages(messages.totalActualUnreadedMessages);
            _guiGameplay.RefreshNumOfStartedMissions(Game.missions.startedMissions.Count);

            // Field popups were cleared when home was left, so the progress bars of buildings
            // still under work are shown again.
            foreach (BaseBuilding building in _simulation.field.buildings)
            {
                BuildingState state = building.GetState();
                // Only the four in-progress states get a bar: a building in Upgrading or
                // UpgradingSpeedup gets one, and one in Idle or Destroyed does not. The popup that
                // ShowProgressPopup returns is stored on the simulation under the building's oid.
                if (state == BuildingState.Building || state == BuildingState.Upgrading ||
                    state == BuildingState.BuildingSpeedup || state == BuildingState.UpgradingSpeedup)
                {
                    _simulation.SetPopupProgressDataByOid(building.oid, ShowProgressPopup(building.oid, building.positionWorld));
                }
            }

            // While a clan war is current the home loop plays the clan war music; with no war the
            // normal home music plays.
            if (Singleton<global::Clans.ClansManager>.Instance.GetCurrentClanWar() == null)
            {
                Singleton<AudioManager>.Instance.PlayHomeMusicRepeatedly();
            }
            else
            {
                Singleton<AudioManager>.Instance.PlayHomeClanwarMusicRepeatedly();
            }
        }

        public override void OnSimulatorStop()
        {
            // Runs every recorded undo, then clears the list so the next start begins with no
            // stale undos.
            foreach (Action unsubscribe in _unsubscribers)
            {
                unsubscribe();
            }
            _unsubscribers.Clear();
            Game.missions.HandlerMissionStateChanged -= HandlerMissionStateChanged;

            MessageManager messages = MessageManager.Instance;
            messages.OnUnreadedMessagesRefresh -= HandlerUnreadedMessagesRefresh;
            messages.PeriodicUpdateEnabled = false;

            // Clears the field popups, including the progress bars set on start, so they do not
            // remain over the next scene; the next home start builds them again.
            _gui.fieldGUIContainer2.Clear();

            // The base stop runs last, after this class has dropped its own subscriptions.
            base.OnSimulatorStop();
        }

        /// <summary>
        /// Shows every HUD widget with the player's title, level and experience.
        /// </summary>
        protected virtual void ShowGameplayGui()
        {
            Player player = Player.instance;
            _guiGameplay.ShowAll();
            _guiGameplay.ShowButtonMissions();
            _guiGameplay.villageTitle = player.villageTitle;
            _guiGameplay.villageLevel = player.level.ToString();
            // The bar gets the player's experience between the thresholds of the current and the
            // next level; at level 3, for example, the bounds are GetExperienceForLevel(3) and
            // GetExperienceForLevel(4).
            _guiGameplay.RefreshLevelProgress(player.experience, GlobalParams.GetExperienceForLevel(player.level), GlobalParams.GetExperienceForLevel(player.level + 1));
        }

        /// <summary>
        /// Subscribes through the simulator's listener and remembers how to undo it on stop.
        /// </summary>
        protected void Listen<T>(GameEvent<T> gameEvent, Action<T> handler) where T : GameEventArgs
        {
            // The undo closure captures the event and passes it to the listener's UnSubscribe, so
            // it undoes this subscription by event rather than by handler.
            _listener.Subscribe(gameEvent, handler);
            _unsubscribers.Add(() => _listener.UnSubscribe(gameEvent));
        }

        private void HandlerUnreadedMessagesRefresh(int count, bool hasNew)
        {
            _guiGameplay.RefreshNumOfUnreadedMessages(count);
        }
    }
}
