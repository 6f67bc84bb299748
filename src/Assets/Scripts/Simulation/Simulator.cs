/*
 * Owns the one active simulation and switches between home, battle, friend-visit and tutorial
 * modes. OnCreate builds the simulations cache, and OnGameDataLoaded loads player data into the
 * home simulation, sets up the tutorial and starts the intro, a tutorial step or home. Most
 * switches lock input, run a load process on the process queue, then call StopSimulation, which
 * fades out and parks the current simulation before a callback builds a mediator, extracts the
 * next simulation, starts it and fades in. Mediator request events feed back into the handlers,
 * which call the Start methods again. Touch input reaches the simulation first and the camera only
 * when the simulation is not busy.
 */
using UnityEngine;
using Loader;
using Loader.Processes;
using System;
using Assets.Scripts.Simulation.Abstract;

namespace Assets.Scripts.Simulation
{
	public class Simulator : MonoBehaviour
	{
        #region Private Fields

        private CameraController _camera;
        private SimulationsCache _cache;
        private global::Utils.GameEvents.CommandMonoBehaviour _listener;
        private Transform _transform;
        private GameController _gameController;
        private GameGUI _gui;
        private ProcessQueue _processQueue;
        private GameNetwork _network;
        /// <summary>
        /// The running simulation. It is null before the first start and in the gap between a
        /// fade-out finishing and the next extract.
        /// </summary>
        private AbstractSimulation _simulation;
        /// <summary>
        /// Gate checked by every public Start method. It is false until game data is loaded and
        /// while a load process is pending between BeforeSimulationSwitch and
        /// AfterSimulationSwitch.
        /// </summary>
        private bool _canSwitchSimulation;
        private FieldBackground _fieldBackground;
        private global::Tutorial.TutorialController _tutorial;
        private GUI.IFader _fader;
        private IArmyManager _army;
        /// <summary>
        /// Home camera zoom, saved when home stops and restored when home starts again; battle and
        /// visit modes reset the scale instead.
        /// </summary>
        private float _homeCameraScale;
        /// <summary>
        /// Makes GameStartedOrTutorialComplete fire at most once per session; OnGameStopped clears
        /// it.
        /// </summary>
        private bool _gameStartedOrTutorialComplete;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the pause.
        /// </summary>
        /// <value>The pause.</value>
        public bool pause { get; set; }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when before simulation stop.
        /// </summary>
        public event Action<AbstractSimulation> BeforeSimulationStop;

        /// <summary>
        /// Occurs when after simulation start.
        /// </summary>
        public event Action<AbstractSimulation> AfterSimulationStart;

        /// <summary>
        /// Raised the first time the home simulation starts in a session, whether that start comes
        /// after the tutorial or directly after loading.
        /// </summary>
        public event Action GameStartedOrTutorialComplete; 

        #endregion

        #region Operation Methods

        /// <summary>
        /// Call once to create simulator.
        /// </summary>
        /// <param name="cameraController">Camera controller.</param>
        /// <param name="controller">Controller.</param>
        /// <param name="gui">Gui.</param>
        /// <param name="processQueue">Process queue.</param>
        /// <param name="network">Network.</param>
        /// <param name="fader">Fade controller</param>
        public void OnCreate(CameraController cameraController, GameController controller, GameGUI gui, ProcessQueue processQueue, GameNetwork network, GUI.IFader fader)
        {
            _transform = gameObject.transform;
            _camera = cameraController;
            // Fixed world bounds for the camera, set once here.
            _camera.BorderWorld = new Rect(-24.25f, -28.89f, 47.1f, 31.58f);
            _gameController = controller;
            _gui = gui;
            _processQueue = processQueue;
            _network = network;
            _fader = fader;
            // Switching stays off until OnGameDataLoaded, because the home simulation has no data
            // yet.
            _canSwitchSimulation = false;

            // create simulations cache
            var go = new GameObject("SimulationsCache");
            go.transform.SetParent(_transform);
            _cache = go.AddComponent<SimulationsCache>();
            // Passing the simulator's transform makes extracted simulations children of this
            // object.
            _cache.OnCreate(_transform);

            _listener = gameObject.AddComponent<global::Utils.GameEvents.CommandMonoBehaviour>();
            // Stays paused until game data is loaded, so OnGameUpdate does nothing before then.
            pause = true;

            _gameStartedOrTutorialComplete = false;
        }

        /// <summary>
        /// Call once when game data was loaded.
        /// </summary>
        /// <param name="data">Data.</param>
        public void OnGameDataLoaded(Data.PlayerResponseData data)
        {
            // The background is instantiated from the prefab on the first load only. Later loads,
            // after OnGameStopped hid it, simply reactivate it.
            if (_fieldBackground == null)
            {
                _fieldBackground = GameObject.Instantiate(Singleton<PrefabsList>.Instance.FieldBackground, _transform, false);
                // Placed as the first child of the simulator, ahead of the cache and any extracted
                // simulation.
                _fieldBackground.transform.SetAsFirstSibling();
                _fieldBackground.Initialize();
            }
            else
            {
                _fieldBackground.gameObject.SetActive(true);
            }

            // init home simulation data
            var smdata = _cache.GetSimulation<HomeSimulation>();
            smdata.SetData(data);
            _army = smdata.army;
            // Captures the current zoom before any switch, so the first home start restores it.
            _homeCameraScale = _camera.Scale;
            _canSwitchSimulation = true;

            // init tutorial
            _tutorial = new global::Tutorial.TutorialController(_army);
            // The phase is advanced before it is read below, so the branch sees the updated phase.
            _tutorial.SwitchPhase();

            // In the intro the background is hidden and the intro controller drives the camera.
            // HandlerIntroFinished continues the tutorial once the intro reports that it has
            // finished.
            if (_tutorial.phase == global::Tutorial.TutorialController.Phase.Intro)
            {
                _fieldBackground.gameObject.SetActive(false);
                Singleton<IntroController>.Instance.Init(_camera.Camera);
                Singleton<IntroController>.Instance.OnFinished += HandlerIntroFinished;
            }
            else
            {
                _fieldBackground.gameObject.SetActive(true);

                if (_tutorial.phase != global::Tutorial.TutorialController.Phase.Finished)
                {
                    // start tutorial simulation
                    StartNextTutorialSimulation();
                }
                else
                {
                    // start _home simulation
                    StartHomeSimulation();
                }
            }

            // Unpausing happens here, while the started simulation may still be waiting on its
            // fade-out callback.
            pause = false;
        }

        /// <summary>
        /// Stops the running simulation, then resets home for the next session. The callback runs
        /// after the fade-out, or at once if nothing was running.
        /// </summary>
        public void OnGameStopped(Action callback)
        {
            StopSimulation(delegate
            {
                _gameStartedOrTutorialComplete = false;
                _army = null;
                
                // home simulation data
                HomeSimulation home = _cache.ExtractSimulation<HomeSimulation>();
                home.ReInitialize();
                _cache.ReturnSimulation(home);

                if (_fieldBackground != null)
                {
                    _fieldBackground.gameObject.SetActive(false);
                }

                _fader.FadeIn();

                if (callback != null)
                {
                    callback();
                }
            });
        }

        /// <summary>
        /// Called in game loop to update simulation.
        /// </summary>
        public void OnGameUpdate()
        {
            // Per-frame update is forwarded only while a simulation exists and the simulator is
            // not paused.
            if (_simulation != null && !this.pause)
            {
                _simulation.OnGameUpdate();
            }
        }

        #endregion

        #region Simulation Start Methods

        /// <summary>
        /// Starts the home simulation.
        /// </summary>
        public void StartHomeSimulation()
        {
            // Unlike the battle starts, this path does not call BeforeSimulationSwitch, so
            // switching is not locked while it fades.
            if (_canSwitchSimulation)
            {
                Price[] rewards = null;
                // Rewards are read before StopSimulation because its fade-out clears _simulation
                // and parks the battle.
                if (_simulation != null && _simulation.mediator is Abstract.AbstractBattleMediator)
                {
                    rewards = (_simulation.mediator as Abstract.AbstractBattleMediator).rewards;
                }

                StopSimulation(delegate
                {

                    // These six subscriptions are the set that StopSimulation removes through
                    // IHomeMediator; adding a request event means updating both places.
                    HomeMediator med = new HomeMediator(_gameController, _gui, _listener);
                    med.SetRewards(rewards);
                    med.OnRequestStartBattleWithRandomRival += HandlerRequestStartBattleWithRandomRival;
                    med.OnRequestStartBattleRevenge += HandlerRequestStartBattleRevenge;
                    med.OnRequestStartBattleClanWar += HandlerRequestStartBattleClanWar;
                    med.OnRequestStartBattleMission += HandlerRequestStartBattleMission;
                    med.OnRequestStartBattleReplay += HandlerRequestStartBattleReplay;
                    med.OnRequestStartVisitFriend += HandlerRequestStartVisitFriend;

                    _simulation = _cache.ExtractSimulation<HomeSimulation>();
                    _simulation.OnSimulatorStart(med);
                    // Restores the zoom saved the last time home stopped.
                    _camera.Scale = _homeCameraScale;

                    OnStartSimulation();

                    // Only the first home start of a session raises the event;
                    // OnGameStartedOrTutorialComplete repeats the check.
                    if(_gameStartedOrTutorialComplete == false){
                        OnGameStartedOrTutorialComplete();
                    }

                    _fader.FadeIn();
                });
            }
        }

        /// <summary>
        /// Starts the mission battle.
        /// </summary>
        /// <param name="mapItem">Map item of the location.</param>
        public void StartBattleMission(WorldMapItem mapItem)
        {
            // Locks switching, loads the location through the process queue, then builds a
            // defender profile from world-map data and starts the shared battle simulation.
            if (_canSwitchSimulation)
            {
                BeforeSimulationSwitch();

                Loader.Processes.WorldMapLocationLoadProcess mmd = new Loader.Processes.WorldMapLocationLoadProcess(_network, mapItem);
                _processQueue.AddProcess(mmd, delegate(Process process)
                    {
                        // Bonus resources for this location come from the world map by id, one
                        // lookup per resource name.
                        long bonusCoins = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "coins");
                        long bonusFood = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "food");
                        long bonusOpals = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "opals");
                        int idint = 0;
                        // TryParse writes 0 on failure, so an id of "12" gives 12 and a
                        // non-numeric id gives 0.
                        int.TryParse(mapItem.id, out idint);
                        ProfileData profileDefender = new ProfileData(mapItem.id, 0, bonusCoins, bonusFood, bonusOpals, 0, 1000, idint, 0, mapItem.title, 0, null, null, null);
                        // The battle data combines the local defender profile, the loaded location
                        // result and the map item.
                        BattleSimulationData simdata = new BattleSimulationData(profileDefender, mmd.Result, mapItem);

                        StopSimulation(delegate
                            {
                                var med = new BattleMissionMediator(_gameController, _gui, _listener, simdata, _army);
                                med.OnRequestReturnHome += HandlerRequestReturnHome;

     
                                // The cached battle instance is shared by every battle type and by
                                // the tutorial battles.
                                _simulation = _cache.ExtractSimulation<BattleSimulation>();
                                _simulation.OnSimulatorStart(med);
                                _camera.ResetScale();

                                OnStartSimulation();
                                // The lock is released only after the new simulation has started,
                                // so input stays blocked through the fade-out.
                                AfterSimulationSwitch();

                                _fader.FadeIn();
                            });
                    });
            }
        }

        /// <summary>
        /// Starts the battle revenge.
        /// </summary>
        /// <param name="victim">Victim.</param>
        public void StartBattleRevenge(string victim)
        {
            // Proceeds only if the victim is in the revenge list; the same list call is made again
            // with true once the rival data has arrived.
            if (_canSwitchSimulation && Player.instance.RevengeList.isUserInList(victim, false))
            {
                BeforeSimulationSwitch();

                Loader.Processes.RevengeRivalDataLoadProcess rrd = new Loader.Processes.RevengeRivalDataLoadProcess(_network, victim);
                _processQueue.AddProcess(rrd, delegate(Process process)
                    {
                        // If the load returns no defender, the lock is released and the current
                        // simulation keeps running.
                        if (rrd.Data != null && rrd.Data.defender != null)
                        {
                            BattleSimulationData simdata = new BattleSimulationData(rrd.Data.defender, rrd.Data.attacker, rrd.Data.objects, false);
                            var med = new BattleRevengeMediator(_gameController, _gui, _listener, simdata, _army);
                            // The return value is ignored; only the call's effect with the true
                            // argument matters here.
                            Player.instance.RevengeList.isUserInList(victim, true);

                            StartBattleSimulation(med);
                        }
                        else
                        {
                            AfterSimulationSwitch();
                        }
                    });
            }
        }

        /// <summary>
        /// Starts the random rival battle.
        /// </summary>
        public void StartBattleRandomRival()
        {
            if (_canSwitchSimulation)
            {
                // The price depends on the player's level item. When the first WithdrawPrice call
                // returns false, nothing is locked or loaded.
                InventoryItem il = Game.inventory.GetItemById("level");
                Price price = GlobalParams.GetRandomRivalPrice(il.value);

                if (Game.instance.WithdrawPrice(price, true, true))
                {
                    BeforeSimulationSwitch();

                    Loader.Processes.RivalDataLoadProcess rd = new Loader.Processes.RivalDataLoadProcess(_network, false);
                    _processQueue.AddProcess(rd, delegate(Process process)
                    {
                        if (rd.Data != null && rd.Data.defender != null)
                        {
                            BattleSimulationData simdata = new BattleSimulationData(rd.Data.defender, rd.Data.attacker, rd.Data.objects, false);
                            var med = new BattleRandomRivalMediator(_gameController, _gui, _listener, simdata, _army);
                            // The same price is passed again, with both flags false, only after
                            // rival data has arrived with a defender.
                            Game.instance.WithdrawPrice(price, false, false);

                            StartBattleSimulation(med);
                        }
                        else
                        {
                            AfterSimulationSwitch();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Starts the clan war battle.
        /// </summary>
        public void StartBattleClanWar()
        {
            if (_canSwitchSimulation)
            {
                BeforeSimulationSwitch();

                // Same load process as the random rival, but with true. The battle data below also
                // gets true, which marks this as a clan war.
                Loader.Processes.RivalDataLoadProcess rd = new Loader.Processes.RivalDataLoadProcess(_network, true);
                _processQueue.AddProcess(rd, delegate(Process process)
                    {
                        if (rd.Data != null && rd.Data.defender != null)
                        {
                            BattleSimulationData simdata = new BattleSimulationData(rd.Data.defender, rd.Data.attacker, rd.Data.objects, true);
                            var med = new BattleClanWarMediator(_gameController, _gui, _listener, simdata, _army);

                            StartBattleSimulation(med);
                        }
                        else
                        {
                            AfterSimulationSwitch();
                        }
                    });
            }
        }

        /// <summary>
        /// Starts the battle simulation.
        /// </summary>
        /// <param name="mediator">Mediator.</param>
        private void StartBattleSimulation(IMediator mediator)
        {// share battle simulation

            // The mediator must implement IAnotherMediator, because the cast below would otherwise
            // yield null. Only the home return request is subscribed, and StopSimulation removes
            // it through that interface.
            StopSimulation(delegate
            {
                (mediator as IAnotherMediator).OnRequestReturnHome += HandlerRequestReturnHome;
                // Battle simulations are shared, so revenge, random rival and clan war all reuse
                // this one instance.
                _simulation = _cache.ExtractSimulation(typeof(BattleSimulation));
                _simulation.OnSimulatorStart(mediator);
                _camera.ResetScale();

                OnStartSimulation();
                AfterSimulationSwitch();

                _fader.FadeIn();
            });

        }

        /// <summary>
        /// Starts the battle replay.
        /// </summary>
        /// <param name="message">Message.</param>
        public void StartBattleReplay(Data.Messages.AttackMessage message)
        {
            if (_canSwitchSimulation)
            {
                BeforeSimulationSwitch();

                Loader.Processes.BattleLogDataProcess bld = new Loader.Processes.BattleLogDataProcess(_network, message);
                _processQueue.AddProcess(bld, delegate(Process process)
                    {
                        // Replay data carries the battle log entries and the original message; the
                        // replay mediator is built without the army.
                        BattleSimulationData simdata = new BattleSimulationData(bld.Data.profileDefender, bld.Data.profileAttacker, bld.Data.objects, bld.Data.battleLogEntries, message);

                        StopSimulation(delegate
                            {
                                var med = new BattleReplayMediator(_gameController, _gui, _listener, simdata);
                                med.OnRequestReturnHome += HandlerRequestReturnHome;
                                _simulation = _cache.ExtractSimulation(typeof(BattleSimulation));

                                _simulation.OnSimulatorStart(med);
                                _camera.ResetScale();

                                OnStartSimulation();
                                AfterSimulationSwitch();

                                _fader.FadeIn();
                            });
                    });
            }
        }

        /// <summary>
        /// Starts the visit friend.
        /// </summary>
        /// <param name="friend">Friend.</param>
        public void StartFriendVisit(Clans.ClanMember friend)
        {
            if (_canSwitchSimulation)
            {
                BeforeSimulationSwitch();

                Loader.Processes.FriendProfileLoadProcess fpLoad = new Loader.Processes.FriendProfileLoadProcess(_network, friend);
                _processQueue.AddProcess(fpLoad, delegate(Process process)
                    {
                        // Any result other than "ok" shows an error and leaves the current
                        // simulation running.
                        if (fpLoad.Data.result != "ok")
                        {
                            Singleton<Clans.ClansManager>.Instance.showErrorMessage(fpLoad.Data.result);
                        }
                        else
                        {
                            // The window is closed before the fade-out begins.
                            Singleton<WindowManager>.Instance.CloseWindow();

                            StopSimulation(delegate
                                {
                                    var med = new VisitMediator(_gameController, _gui, _listener, fpLoad.Data);
                                    med.OnRequestReturnHome += HandlerRequestReturnHome;
                                    _simulation = _cache.ExtractSimulation(typeof(VisitSimulation));
                                    _simulation.OnSimulatorStart(med);
                                    _camera.ResetScale();

                                    OnStartSimulation();
                                    _fader.FadeIn();
                                });
                        }

                        // Runs in both branches and right after StopSimulation is called, so the
                        // lock is released before the visit simulation has actually started.
                        AfterSimulationSwitch();
                    });
            }
        }

        #endregion

        #region Tutorial Methods

        /// <summary>
        /// Starts the next tutorial simulation.
        /// </summary>
        public void StartNextTutorialSimulation()
        {
            if (_canSwitchSimulation)
            {
                // Each phase picks a different start. Battle1 and Battle2 load fixed world-map
                // items "1" and "2", the listed home phases restart home with a tutorial mediator,
                // and any other phase does nothing.
                if (_tutorial.phase == global::Tutorial.TutorialController.Phase.Battle1)
                {
                    // start first tutorial battle

                    BeforeSimulationSwitch();

                    WorldMapItem mapItem = WorldMap.instance.GetWorldItemById("1");
                    Loader.Processes.WorldMapLocationLoadProcess mmd = new Loader.Processes.WorldMapLocationLoadProcess(_network, mapItem);
                    _processQueue.AddProcess(mmd, delegate(Process process)
                        {
                            long bonusCoins = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "coins");
                            long bonusFood = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "food");
                            long bonusOpals = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "opals");
                            int idint = 0;
                            int.TryParse(mapItem.id, out idint);
                            ProfileData profileDefender = new ProfileData(mapItem.id, 0, bonusCoins, bonusFood, bonusOpals, 0, 1000, idint, 0, mapItem.title, 0, null, null, null);
                            BattleSimulationData simdata = new BattleSimulationData(profileDefender, mmd.Result, mapItem);

                            StopSimulation(delegate
                                {
                                    // The first tutorial battle mediator gets the tutorial
                                    // controller but not the army, and this path keeps the current
                                    // camera scale.
                                    var med = new global::Simulation.Tutorial.TutorialBattle1Mediator(_gameController, _gui, _listener, simdata, _tutorial);
                                    med.OnRequestNextTutorialSimulation += HandlerRequestNextTutorialSimulation;
                                    _simulation = _cache.ExtractSimulation(typeof(BattleSimulation));
                                    _simulation.OnSimulatorStart(med);

                                    OnStartSimulation();
                                    _fader.FadeIn();

                                    AfterSimulationSwitch();
                                });
                        });
                }
                else if (_tutorial.phase == global::Tutorial.TutorialController.Phase.RenameVillage || _tutorial.phase == global::Tutorial.TutorialController.Phase.Mission1 ||
                    _tutorial.phase == global::Tutorial.TutorialController.Phase.Mission2 || _tutorial.phase == global::Tutorial.TutorialController.Phase.PreBattle2)
                {
                    // restart home simulaiton

                    Price[] rewards = null;
                    // Same rewards hand-off as StartHomeSimulation: read from the finished battle
                    // before the stop clears it.
                    if (_simulation != null && _simulation.mediator is Abstract.AbstractBattleMediator)
                    {
                        rewards = (_simulation.mediator as Abstract.AbstractBattleMediator).rewards;
                    }

                    StopSimulation(delegate
                    {
                        // The tutorial home mediator exposes only the next-step request, so
                        // StopSimulation unsubscribes it through ITutorialMediator.
                        Simulation.Tutorial.TutorialHomeMediator med = new Simulation.Tutorial.TutorialHomeMediator(_gameController, _gui, _listener, _tutorial);
                        med.SetRewards(rewards);
                        med.OnRequestNextTutorialSimulation += HandlerRequestNextTutorialSimulation;
                        _simulation = _cache.ExtractSimulation(typeof(HomeSimulation));
                        _simulation.OnSimulatorStart(med);
                        _camera.Scale = _homeCameraScale;

                        OnStartSimulation();
                        _fader.FadeIn();
                    });
                }
                else if (_tutorial.phase == global::Tutorial.TutorialController.Phase.Battle2)
                {
                    // start some battle

                    BeforeSimulationSwitch();

                    WorldMapItem mapItem = WorldMap.instance.GetWorldItemById("2");
                    Loader.Processes.WorldMapLocationLoadProcess mmd = new Loader.Processes.WorldMapLocationLoadProcess(_network, mapItem);
                    _processQueue.AddProcess(mmd, delegate(Process process)
                        {
                            long bonusCoins = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "coins");
                            long bonusFood = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "food");
                            long bonusOpals = WorldMap.instance.GetBonusResourceValueOfLocationById(mapItem.id, "opals");
                            int idint = 0;
                            int.TryParse(mapItem.id, out idint);
                            ProfileData profileDefender = new ProfileData(mapItem.id, 0, bonusCoins, bonusFood, bonusOpals, 0, 1000, idint, 0, mapItem.title, 0, null, null, null);
                            BattleSimulationData simdata = new BattleSimulationData(profileDefender, mmd.Result, mapItem);

                            StopSimulation(delegate
                                {
                                    // Unlike Battle1, the second tutorial battle also receives the
                                    // army and resets the camera scale.
                                    var med = new Simulation.Tutorial.TutorialBattle2Mediator(_gameController, _gui, _listener, simdata, _army, _tutorial);
                                    med.OnRequestNextTutorialSimulation += HandlerRequestNextTutorialSimulation;
                                    _simulation = _cache.ExtractSimulation(typeof(BattleSimulation));
                                    _simulation.OnSimulatorStart(med);
                                    _camera.ResetScale();

                                    OnStartSimulation();
                                    AfterSimulationSwitch();

                                    _fader.FadeIn();

                                });
                        });
                }
            }
        }

        #endregion

        #region Operation Methods

        /// <summary>
        /// Stops the simulation.
        /// </summary>
        /// <param name="callback">Callback.</param>
        private void StopSimulation(Action callback = null)
        {
            // When nothing is running, or the simulation has no mediator, the callback runs at
            // once and no fade happens.
            if (_simulation != null && _simulation.mediator != null)
            {
                OnBeforeSimulationStop(_simulation);

                //save home simulations camera scale
                if (_simulation is HomeSimulation)
                {
                    // Home's zoom is saved here so that StartHomeSimulation can restore it later.
                    _homeCameraScale = _camera.Scale;
                }

                // unsubscribe handlers
                if (_simulation.mediator is IHomeMediator)
                {
                    // The interfaces are tested in order, so a mediator implementing more than one
                    // is unsubscribed only through the first match.
                    var med = (_simulation.mediator as IHomeMediator);
                    med.OnRequestStartBattleWithRandomRival -= HandlerRequestStartBattleWithRandomRival;
                    med.OnRequestStartBattleRevenge -= HandlerRequestStartBattleRevenge;
                    med.OnRequestStartBattleClanWar -= HandlerRequestStartBattleClanWar;
                    med.OnRequestStartBattleMission -= HandlerRequestStartBattleMission;
                    med.OnRequestStartBattleReplay -= HandlerRequestStartBattleReplay;
                    med.OnRequestStartVisitFriend -= HandlerRequestStartVisitFriend;
                }
                else if (_simulation.mediator is IAnotherMediator)
                {
                    (_simulation.mediator as IAnotherMediator).OnRequestReturnHome -= HandlerRequestReturnHome;
                }
                else if (_simulation.mediator is ITutorialMediator)
                {
                    (_simulation.mediator as ITutorialMediator).OnRequestNextTutorialSimulation -= HandlerRequestNextTutorialSimulation;
                }
                else
                {
                    // An unknown mediator type throws before any fade-out, so the simulation stays
                    // active and the callback never runs.
                    throw new Exception("wrong simulation mediator");
                }

                // The stop, the return to the cache and the clearing of _simulation all happen
                // only when the fade-out completes. That is why every caller puts its
                // next-simulation setup in the callback.
                _fader.FadeOut(delegate
                {
                    // Reads the field when the fade completes, not when StopSimulation was called.
                    _simulation.OnSimulatorStop();
                    _cache.ReturnSimulation(_simulation);
                    _simulation = null;

                    if (callback != null)
                    {
                        callback();
                    }
                });
            }
            else if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Called after simulator has been switched.
        /// </summary>
        private void OnStartSimulation()
        {
            // update now territory
            _fieldBackground.ResetTileColors();

            // Each concrete simulation refreshes its territory tiles after the background tile
            // colours are reset. A type not listed here gets only the reset.
            if (_simulation is HomeSimulation)
            {
                (_simulation as HomeSimulation).RefreshTerritoryTiles();
            }
            else if (_simulation is BattleSimulation)
            {
                (_simulation as BattleSimulation).RefreshTerritoryTiles();
            }
            else if (_simulation is VisitSimulation)
            {
                (_simulation as VisitSimulation).RefreshTerritoryTiles();
            }

            // Tile refresh must come before this notification and the colour change.
            _fieldBackground.OnTerritoryUpdated();
            // Passes false only for battle, so home and visit share one colour mode.
            _fieldBackground.TransformColor(!(_simulation is BattleSimulation));


            // The camera jumps to the simulation's start position, and the mediator is told so
            // that it sees the new view.
            _camera.Position = _simulation.cameraStartPosition;
            _simulation.mediator.OnCameraMoved();

            // rise event of switch simulation
            OnAfterSimulationStart(_simulation);
        }

        /// <summary>
        /// Called before simulation switch.
        /// </summary>
        private void BeforeSimulationSwitch()
        {
            // Locks further switches, pauses updates and shows the wait indicator while a load
            // process runs; AfterSimulationSwitch undoes all three.
            _canSwitchSimulation = false;
            this.pause = true;
            GameGUI.instance.isPleaseWaitShown = true;
        }

        /// <summary>
        /// Called after simulation switch.
        /// </summary>
        private void AfterSimulationSwitch()
        {
            GameGUI.instance.isPleaseWaitShown = false;
            this.pause = false;
            _canSwitchSimulation = true;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Handlers the request return home.
        /// </summary>
        private void HandlerRequestReturnHome()
        {
            // Shared by every battle, replay and visit mediator through their return-home request.
            StartHomeSimulation();
        }

        /// <summary>
        /// Handlers the request start battle with random rival.
        /// </summary>
        private void HandlerRequestStartBattleWithRandomRival()
        {
            StartBattleRandomRival();
        }

        /// <summary>
        /// Handlers the request start battle revenge.
        /// </summary>
        /// <param name="victim">Victim.</param>
        private void HandlerRequestStartBattleRevenge(string victim)
        {
            StartBattleRevenge(victim);
        }

        /// <summary>
        /// Handlers the request start battle clans war.
        /// </summary>
        private void HandlerRequestStartBattleClanWar()
        {
            StartBattleClanWar();
        }

        /// <summary>
        /// Handlers the request start battle mission.
        /// </summary>
        /// <param name="mapItem">Map item of the location.</param>
        private void HandlerRequestStartBattleMission(WorldMapItem mapItem)
        {
            StartBattleMission(mapItem);
        }

        /// <summary>
        /// Handlers the request start battle replay.
        /// </summary>
        /// <param name="message">Message.</param>
        private void HandlerRequestStartBattleReplay(Data.Messages.AttackMessage message)
        {
            StartBattleReplay(message);
        }

        /// <summary>
        /// Handlers the request start visit friend.
        /// </summary>
        /// <param name="friend">Friend.</param>
        private void HandlerRequestStartVisitFriend(Clans.ClanMember friend)
        {
            StartFriendVisit(friend);
        }

        /// <summary>
        /// Handlers the request next tutorial simulation.
        /// </summary>
        private void HandlerRequestNextTutorialSimulation()
        {
            // Continues the tutorial until its phase reaches Finished, then goes home, where the
            // completion event fires on first start.
            if (_tutorial.phase != global::Tutorial.TutorialController.Phase.Finished)
            {
                StartNextTutorialSimulation();
            }
            else
            {
                StartHomeSimulation();
            }
        }

        private void HandlerIntroFinished()
        {
            // Advances past the intro phase before the next step is chosen from the new phase.
            _tutorial.SwitchPhase();
            _fieldBackground.gameObject.SetActive(true);
            HandlerRequestNextTutorialSimulation();
        }

        #endregion

        #region Toucher

        /// <summary>
        /// Touches the began.
        /// </summary>
        /// <param name="touch">Touch.</param>
        public void TouchBegan(CustomTouch touch)
        {
            // The simulation sees each touch first; the camera pans only while the simulation
            // reports it is not busy with the touch.
            if (_simulation != null)
            {
                _simulation.TouchBegan(touch);

                if (!_simulation.isTouchBusy)
                {
                    _camera.TouchBegan(touch);
                }
            }
        }

        /// <summary>
        /// Toucheses the ended.
        /// </summary>
        /// <param name="touch">Touch.</param>
        public void TouchEnded(CustomTouch touch)
        {
            if (_simulation != null)
            {
                _simulation.TouchEnded(touch);

                if (!_simulation.isTouchBusy)
                {
                    _camera.TouchEnded(touch);
                }
            }
        }

        /// <summary>
        /// Toucheses the moved.
        /// </summary>
        /// <param name="touch">Touch.</param>
        public void TouchMoved(CustomTouch touch)
        {
            if (_simulation != null)
            {
                _simulation.TouchMoved(touch);

                if (!_simulation.isTouchBusy)
                {
                    _camera.TouchMoved(touch);
                    // The mediator is told about camera motion only on move, where the camera can
                    // pan.
                    _simulation.mediator.OnCameraMoved();
                }
            }
        }

        /// <summary>
        /// Opens the territory.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public void OpenTerritory(int x, int y)
        {
            // Integer division maps these coordinates to background cells ten units wide, so (37,
            // 12) opens cell (3, 1); C# truncates toward zero, so -5 maps to 0.
            _fieldBackground.OpenTerritory(x / 10, y / 10);
        }

        #endregion
        #region Getters

        public bool IsTutorialFinihed
        {
            get
            {
                // Valid only after OnGameDataLoaded has created the tutorial controller.
                return _tutorial.phase == global::Tutorial.TutorialController.Phase.Finished;
            }
        }

        public bool EscapeAction()
        {
            // Returns false when no simulation is running; otherwise the simulation decides.
            return _simulation != null && _simulation.EscapeAction();
        }

        #endregion
        #region Event's Invokation

        /// <summary>
        /// Fires event BeforeSimulationStop.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void OnBeforeSimulationStop(AbstractSimulation obj)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (this.BeforeSimulationStop != null)
            {
                this.BeforeSimulationStop(obj);
            }
        }

        /// <summary>
        /// Fires event AfterSimulationStart.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void OnAfterSimulationStart(AbstractSimulation obj)
        {
            if (this.AfterSimulationStart != null)
            {
                this.AfterSimulationStart(obj);
            }
        }

        protected virtual void OnGameStartedOrTutorialComplete()
        {
            // The flag makes the event fire once even if several home starts reach here;
            // OnGameStopped clears it for the next session.
            if(this._gameStartedOrTutorialComplete == false){
                this._gameStartedOrTutorialComplete = true;
                if (this.GameStartedOrTutorialComplete != null) {
                    this.GameStartedOrTutorialComplete();
                }
            }
        }
        #endregion
    }
}
