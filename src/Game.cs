/*
 * Game is the scene's root component. Start wires singletons, analytics, billing, discounts,
 * proposals and a child Simulator, then a coroutine waits for OneSignal tags before loading
 * begins. Loading runs as an InitializeGameProcess on the ProcessQueue: on completion it builds
 * the inventory and Player state and hands the response to the Simulator, and on error it restarts
 * or shows a critical message. The _alreadyStarted flag separates the first load from later
 * reloads; Restart stops the simulator and reruns StartGame with the stored network id. Touches,
 * Escape and app pause are routed here, and static properties expose subsystems through
 * Game.instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Loader;
using UnityEngine;
using Effects;
using Assets.Scripts.Simulation;
using Assets.Scripts.Utils;
using Data;
using Facebook.Unity;
using GUI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils.GameEvents;
using Library;
using Inventory;
using Network.Packets;
using Discounts;
using Shields;
using Loader.Processes;
using Data.Messages;
using Social;
using Clans;
using Interfaces;
using Analytics;
using Proposals;

/// <summary>
/// Start reads TimeManager, GameNetwork, GameGUI and ProcessQueue with GetComponent, so these
/// attributes make Unity add them to the same GameObject.
/// </summary>
[RequireComponent(typeof(CommandMonoBehaviour))]
[RequireComponent(typeof(TimeManager))]
[RequireComponent(typeof(GameNetwork))]
[RequireComponent(typeof(GameGUI))]
[RequireComponent(typeof(ProcessQueue))]
public class Game : Singleton<Game>
{
    public LibraryContainer Library { get; private set; }
    public IArmyController Army { get; private set; }
    public ShieldController Shields { get; private set; }
    public Billing.BillingManager Billing { get; private set; }
    public Billing.OffersManager Offers { get; private set; }
    public IAnalyticsController Analytics { get; private set; }
    public IDiscountsController Discounts { get; private set; }
    public ProposalsManager Proposals { get; private set; }
    /// <summary>
    /// Holds the text of the "battlelog" TextAsset from Resources, or an empty string when that
    /// asset is missing.
    /// </summary>
    public string battleLogText { get; private set; }

    [SerializeField]
    private PreloaderGUI _preloaderGUI;
    [SerializeField]
    private Image _miniMap;
    [SerializeField]
    private Image _miniMapElementPrefab;
    [SerializeField]
    private NeedResourcesPopup _needResourcesPopup;
    [SerializeField]
    private CameraController _cameraController;
    [SerializeField]
    private CameraShaker _cameraShaker;
    [SerializeField]
    private Searchlight _worldSearchlight;
    [SerializeField]
    private VignetteAnimation _vignetteAnimation;

    private Transform _gameTransform;
    private TimeManager _time;
    private InputManager _inputManager;
    private GameGUI _gameGUI;
    private GameNetwork _network;
    private AudioManager _sounds;
    private EffectFactory _effectFactory;
    private GameController _controller;
    private ProcessQueue _processQueue;
    private Simulator _simulator;
    private MissionController _missions;
    private InventoryContainer _inventory;
    private PlayerResponseData _playerDataResponse;
    /// <summary>
    /// True only between a touch that was forwarded to the simulator and its end, so a window
    /// opening mid-touch can close it.
    /// </summary>
    private bool _touched;

    private HelpArrow _worldHelpArrow;
    /// <summary>
    /// Set after the first successful load, so reloads skip one-time GUI and input setup and pauses
    /// during the first load are ignored.
    /// </summary>
    private bool _alreadyStarted;
    private float _timeLastGameLoad;

    void OnApplicationPause(bool pause)
    {
        if (_alreadyStarted)
        {
            if (!pause)
            {
                // Example: paused at 1000 s and resumed at 1350 s gives 350 > 300, so the game
                // reloads; resuming at 1200 s gives 200 and nothing happens.
                if(Time.realtimeSinceStartup - _timeLastGameLoad > 300)
                {
                    Restart();
                }
            }
            else
            {
                // Time.realtimeSinceStartup is recorded only on pause, so the resume check
                // measures time spent in the background. It starts at 0, so it stays 0 until the
                // first pause after startup.
                _timeLastGameLoad = Time.realtimeSinceStartup;
            }
        }
    }

    private void FixedUpdate()
    {
        // Both fields stay null until Start assigns them, so these checks keep physics ticks
        // before that from throwing.
        if (_simulator != null)
        {
            _simulator.OnGameUpdate();
        }

        if (_missions != null)
        {
            _missions.Update();
        }
    }

    void Update()
    {
        // Escape is handled in priority order: an open window, then the simulator's own action,
        // then sending the app to the background on Android.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (WindowManager.Instance.ActiveWindow != null)
            {
                // While the please-wait overlay is shown the window is not closed, but the return
                // still consumes the key.
                if (!GameGUI.Instance.isPleaseWaitShown)
                {
                    WindowManager.Instance.ActiveWindow.TryClose();
                }
                return;
            }
            
            if(_simulator != null && _simulator.EscapeAction())
            {
                return;
            }
            
            if (Application.platform == RuntimePlatform.Android)
            {
                var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                // Calls the Android activity's moveTaskToBack, which hides the app instead of
                // quitting it.
                activity.Call<bool>("moveTaskToBack", true);
            }
        }
    }

    void Start()
    {
        InitOneSignal();

        // While another scene is loaded the camera's AudioListener and the vignette are turned
        // off; unloading a scene turns them back on.
        SceneManager.sceneLoaded += (Scene scene, LoadSceneMode mode) =>
        {
            _cameraController.Camera.GetComponent<AudioListener>().enabled = false;
            if(_vignetteAnimation != null)
            {
                _vignetteAnimation.gameObject.SetActive(false);
            }
        };
        SceneManager.sceneUnloaded += (Scene scene) =>
        {
            _cameraController.Camera.GetComponent<AudioListener>().enabled = true;
            if(_vignetteAnimation != null)
            {
                _vignetteAnimation.gameObject.SetActive(true);
            }
        };

        var battleLog = Resources.Load<TextAsset>("battlelog");
        battleLogText = battleLog != null ? battleLog.text : string.Empty;

        var languageDetector = new LanguageDetector();
        GlobalParams.LANGUAGE = languageDetector.Detect();
        Strings.Language = GlobalParams.LANGUAGE;

        string prefix = "file://";
        // The Windows editor gets three slashes after "file:", so file URLs built from this prefix
        // resolve there.
        if(Application.platform == RuntimePlatform.WindowsEditor)
        {
            prefix = "file:///";
        }
        GlobalParams.FILEPATH_PREFIX = prefix;

        Application.targetFrameRate = GlobalParams.APPLICATION_FPS;

        Directions.Init();

        // The event aggregators are initialised before any component below is set up.
        GameEventAggregator.Init();
        GUIEventAggregator.Init();
        LoaderEventAggregator.Init();

        _gameTransform = transform;
        _time = GetComponent<TimeManager>();
        _network = GetComponent<GameNetwork>();
        _gameGUI = GetComponent<GameGUI>();
        _processQueue = GetComponent<ProcessQueue>();

        _inputManager = GetComponent<InputManager>();
        _controller = new GameController(_network);
        _missions = new MissionController();

        _sounds = AudioManager.Instance;
        _effectFactory = EffectFactory.Instance;

        Analytics = new DecisionMaker(new ComboAnalytcis(new AppsFlyerAnalytics(), new AppmetricaAnalytics()));

        // The camera is initialised first because the input manager needs its Camera for Init.
        _cameraController.Init();
        _inputManager.Init(_cameraController.Camera);
        _gameGUI.Init();
        _processQueue.Init();

        Library = LibraryContainer.Instance;
        Army = ArmyManager.Instance;
        Shields = ShieldController.Instance;

        Billing = Singleton<Billing.BillingManager>.Instance;
        Singleton<Billing.OffersManager>.Instance.Verbose = true;
        Singleton<Billing.OffersManager>.Instance.Initialize();
        Offers = Singleton<Billing.OffersManager>.Instance;

        DiscountsController.Instance.Verbose = true;
        // Discount events are forwarded to the GUI so it can react when a discount starts or ends.
        DiscountsController.Instance.Initialize(3f);
        Discounts = DiscountsController.Instance;
        Discounts.NewDiscountStarted += _gameGUI.OnDiscountStarted;
        Discounts.DiscountFinished += _gameGUI.OnDiscountFinished;

        ProposalsManager.Instance.Initialize();
        Proposals = ProposalsManager.Instance;
        Proposals.AddProposal(new SendManaProposal());
        Proposals.AddProposal(new PersonalOfferProposal());
        Proposals.AddProposal(new DiscountRubiesProposal());
        Proposals.AddProposal(new DiscountWorkersProposal());
        Proposals.AddProposal(new ParticipateTournament());

        // The Simulator lives on its own child GameObject under Game and gets its collaborators
        // through OnCreate.
        var simulatorObject = new GameObject("Simulator");
        simulatorObject.transform.SetParent(_gameTransform);
        _simulator = simulatorObject.AddComponent<Simulator>();

        _simulator.OnCreate(_cameraController, _controller, _gameGUI, _processQueue, _network, _vignetteAnimation);
        _simulator.GameStartedOrTutorialComplete += SimulatorOnGameStartedOrTutorialComplete;

        _timeLastGameLoad = 0;
        _alreadyStarted = false;
        // Loading is deferred to a coroutine because it must wait until OneSignal has delivered
        // its tags.
        StartCoroutine(StartGameDelayed());
    }

    /// <summary>
    /// Billing is initialised only here, after the game start or tutorial end, and it reads the
    /// static inventory, which exists only after GameLoader_OnLoadComplete has run.
    /// </summary>
    private void SimulatorOnGameStartedOrTutorialComplete()
    {
        Analytics.TrackTutorialComplete();

        var inventoryController = new InventoryController(inventory);
        var shieldsController = ShieldController.Instance;
        var armyController = ArmyManager.Instance;

        Singleton<Billing.BillingManager>.Instance.Initialize(inventoryController, shieldsController, armyController);
        Discounts.StartDiscounts();
        Proposals.StartProposals();
    }

    /// <summary>
    /// Resets the army, shields, offers, discounts and proposals; Billing and Library are not
    /// touched.
    /// </summary>
    public void ReInitialize()
    {
        Army.ReInitialize();
        Shields.ReInitialize();
        Offers.ReInitialize();
        Discounts.ReInitialize();
        Proposals.ReInitialize();
    }

    private static void InitOneSignal()
    {
        OneSignal
            .StartInit("YOUR_ONESIGNAL_APP_ID")
            .HandleNotificationOpened(HandleNotificationOpened)
            .EndInit();

        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        // The ids arrive asynchronously and are stored for SaveOneSignalUserId to send after
        // loading.
        OneSignal.IdsAvailable((string oneSignalUserId, string pushToken) =>
        {
            GlobalParams.OneSignalUserId = oneSignalUserId;
            GlobalParams.OneSignalPushToken = pushToken;
        });
        OneSignal.GetTags((Dictionary<string, object> tags) =>
        {
            foreach (var tag in tags)
            {
                // Developer mode is switched on only when the device carries a "developer" tag
                // whose value is the string "true".
                if (tag.Key == "developer" && (string)tag.Value == "true")
                {
                    GlobalParams.DeveloperModeEnabled = true;
                }
            }
            // Assigning the tags, even an empty dictionary, is the signal that StartGameDelayed
            // polls for.
            GlobalParams.OneSignalTags = tags;
        });
    }

    private static void SaveOneSignalUserId()
    {
        // The tag value joins the base network id and the player id with a colon, for example
        // "fb:" followed by the id.
        OneSignal.SendTag("user_id", GlobalParams.BASE_NETWORK_ID + ":" + GlobalParams.DEBUG_PLAYER_ID);
        if (!string.IsNullOrEmpty(GlobalParams.OneSignalUserId))
        {
            GameNetwork gameNetwork = GameNetwork.Instance;
            // The OneSignal user id is also sent to the game server, but only once IdsAvailable
            // has supplied it.
            gameNetwork.SendPacket(new SetTag("onesignal_user_id", GlobalParams.OneSignalUserId), GameNetwork.NullHandler);
        }
    }

    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {

    }

    private IEnumerator StartGameDelayed()
    {
        // Polls every 0.1 s until the GetTags callback has run, then waits one more 0.1 s before
        // starting.
        while(GlobalParams.OneSignalTags == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.1f);
        StartGame();
    }

    private void StartGame()
    {
        // The start screen needs both the remote developer tag and a local developer_mode
        // preference above zero; it calls back the string overload with the chosen network id.
        if (GlobalParams.DeveloperModeEnabled && PlayerPrefs.GetInt("developer_mode") > 0)
        {
            _gameGUI.ShowStartGameScreen(StartGame);
        }
        else
        {
            StartGame("fb");
        }
    }

    private void StartGame(string baseNetworkId)
    {
        // The stored id is what Restart() later reuses, so a reload keeps the network chosen here.
        GlobalParams.BASE_NETWORK_ID = baseNetworkId;

        _gameGUI.HideStartGameScreen(false);

        _preloaderGUI.Show();

        Analytics.TrackLaunch();

        // Passing _alreadyStarted tells the loader whether this is the first load or a reload;
        // progress and results come back through the events wired below.
        InitializeGameProcess gameLoader = new InitializeGameProcess(_alreadyStarted);
        gameLoader.OnProgressTitleUpdated += GameLoader_OnProgressTitleUpdated;
        gameLoader.OnProgressUpdated += GameLoader_OnProgressUpdated;
        gameLoader.OnLoadComplete += this.GameLoader_OnLoadComplete;
        gameLoader.OnLoadError += this.GameLoader_OnLoadError;
        // The completion callback is empty because the results come back through OnLoadComplete
        // and OnLoadError.
        _processQueue.AddProcess(gameLoader, process => { });
    }

    void GameLoader_OnProgressTitleUpdated(string title)
    {
        _preloaderGUI.SetProgress1Text(title);
    }

    void GameLoader_OnProgressUpdated(float progress)
    {
        _preloaderGUI.SetProgress1Value(progress);
    }

    /// <summary>
    /// On load error the preloader is hidden. A retry happens only when Facebook is connected: it
    /// disconnects first, then clears the process queue and restarts. Otherwise the critical error
    /// box is shown.
    /// </summary>
    void GameLoader_OnLoadError()
    {
        _preloaderGUI.Hide();
        var socialConnectorFb = new Social.SocialConnectorFb(Singleton<Social.SocialManager>.Instance.networkId);
        if (socialConnectorFb.IsSocialConnected)
        {
            socialConnectorFb.Disconnect(() =>
            {
                _processQueue.Reset();
                Restart();
            },
            (string message) => Debug.LogError("fb_disconnect: " + message));
        }
        else
        {
            _gameGUI.CriticalErrorMessage("GAME LOADING ERROR");
        }
    }

    void GameLoader_OnLoadComplete(PlayerResponseData playerData)
    {
        // The OneSignal tags are sent before the fade, while all game state is applied only after
        // the vignette has faded out.
        SaveOneSignalUserId();
        
        _vignetteAnimation.FadeOut(() =>
        {
            _playerDataResponse = playerData;

            _preloaderGUI.Hide();
            _gameGUI.HideStartGameScreen(true);

            // A new inventory is built on every load and filled from the profile, so values from a
            // previous session never remain.
            _inventory = new InventoryContainer();
            _inventory.GetItemById("real").value = playerData.profile.real;
            _inventory.GetItemById("coins").value = playerData.profile.coins;
            _inventory.GetItemById("food").value = playerData.profile.food;
            _inventory.GetItemById("opals").value = playerData.profile.opals;
            _inventory.GetItemById("morale").value = playerData.profile.morale;
            _inventory.GetItemById("mana").value = playerData.profile.mana;
            // Mana's limit comes from GlobalParams, not from the server profile.
            _inventory.GetItemById("mana").limit = GlobalParams.MANA_LIMIT;
            _inventory.GetItemById("level").value = playerData.profile.level;
            _inventory.GetItemById("xp").value = playerData.profile.xp;

            Player.instance.villageTitle = playerData.profile.title;

            Player.instance.experience = playerData.profile.xp;
            Player.instance.level = playerData.profile.level;
            Player.instance.RevengeList = playerData.RevengeList;
            Player.instance.canSendFreeMana = playerData.canSendFreeMana;

            // Input listeners, the window-open hook and GUI initialisation run once, so reloads
            // don't subscribe handlers twice; OnGameStart runs every time.
            if (!_alreadyStarted)
            {
                _alreadyStarted = true;
                SetInputListeners();
                WindowManager.Instance.OnWindowOpen += this.HandlerOnAnyWindowOpen;
                _gameGUI.Initialize(_cameraController);
            }
            _gameGUI.OnGameStart();

            // The simulator receives the player data last, after inventory and Player are filled.
            _simulator.OnGameDataLoaded(_playerDataResponse);
        });
    }

    private void SetInputListeners()
    {
        _touched = false;
        _inputManager.EventTouchBegan += HandlerTouchBegan;
        _inputManager.EventTouchEnded += HandlerTouchEnded;
        _inputManager.EventTouchMoved += HandlerTouchMoved;
    }

    private void HandlerTouchBegan(CustomTouch touch)
    {
        // Touches over UI elements or under an open window never reach the simulator and leave
        // _touched false.
        if (_inputManager.IsPointerOverGameObject)
        {
            return;
        }

        if (WindowManager.Instance.ActiveWindow != null)
        {
            return;
        }

        _simulator.TouchBegan(touch);
        _touched = true;
    }

    private void HandlerTouchEnded(CustomTouch touch)
    {
        // The end is forwarded even when the matching begin was filtered out.
        _simulator.TouchEnded(touch);
        _touched = false;
    }

    private void HandlerTouchMoved(CustomTouch touch)
    {
        _simulator.TouchMoved(touch);
    }

    private void HandlerOnAnyWindowOpen()
    {
        // A synthetic end with CustomTouch.EMPTY closes a touch the simulator started, so the
        // window opening does not leave it mid-gesture.
        if(_touched)
        {
            HandlerTouchEnded(CustomTouch.EMPTY);
        }
    }

    #region simulator
    /// <summary>
    /// The methods in this region forward straight to the simulator, which owns the switching
    /// between home, battle, replay and visit scenes.
    /// </summary>
    public void ReturnToHome()
    {
        _simulator.StartHomeSimulation();
    }

    public void StartBattleMission(WorldMapItem mapItem)
    {
        _simulator.StartBattleMission(mapItem);
    }

    public void StartNextTutorialSimulation(WorldMapItem mapItem, Action onLoad)
    {
        _simulator.StartNextTutorialSimulation();
    }

    public void StartBattleRandomRival()
    {
        _simulator.StartBattleRandomRival();
    }

    public void StartBattleClanWar()
    {
        _simulator.StartBattleClanWar();
    }

    public void StartBattleRevenge(string victim)
    {
        _simulator.StartBattleRevenge(victim);
    }

    public void StartBattleReplay(AttackMessage message)
    {
        _simulator.StartBattleReplay(message);
    }

    public void StartFriendVisit(ClanMember friend)
    {
        _simulator.StartFriendVisit(friend);
    }
    #endregion

    #region GAME_PROCCESES

    /// <summary>
    /// With check left true the method only tests affordability; pass false to also deduct.
    /// Example: costs of coins 100 and food 50 against 120 coins and 30 food fail on food and
    /// deduct nothing.
    /// </summary>
    public bool WithdrawPrices(Price[] prices, bool check = true, bool interactive = false)
    {
        InventoryItem inventoryItem = null;
        // Every price is verified before any is deducted, so a shortage never leaves a partial
        // withdrawal.
        foreach (var price in prices)
        {
            inventoryItem = _inventory.GetItemById(price.productId);
            if(inventoryItem.value < price.value)
            {
                if (interactive)
                {
                    GameGUI.PopupMessage.AddMessage("Недостаточно ресурсов");
                }
                return false;
            }
        }
        if (!check)
        {
            foreach (var price in prices)
            {
                inventoryItem = _inventory.GetItemById(price.productId);
                inventoryItem.value -= price.value;
            }
        }
        return true;
    }

    /// <summary>
    /// Single-price form of WithdrawPrices with the same meaning of check and interactive.
    /// </summary>
    public bool WithdrawPrice(Price price, bool check = true, bool interactive = false)
    {
        InventoryItem inventoryItem = null;
        inventoryItem = _inventory.GetItemById(price.productId);
        if (inventoryItem.value < price.value)
        {
            if (interactive)
            {
                GameGUI.PopupMessage.AddMessage("Недостаточно ресурсов");
            }
            return false;
        }
        if (!check)
        {
            inventoryItem.value -= price.value;
        }
        return true;
    }

    public void RenameVillage(string newName)
    {
        _controller.OnVillageRename(newName);
    }

    #endregion

    #region BROWSER
    /// <summary>
    /// These static accessors read through Game.instance, so they return the fields of the single
    /// Game in the scene.
    /// </summary>
    public static TimeManager time
    {
        get
        {
            return Game.instance._time;
        }
    }

    public static GameNetwork network
    {
        get
        {
            return Game.instance._network;
        }
    }

    /// <summary>
    /// Stays null until the first GameLoader_OnLoadComplete creates the inventory.
    /// </summary>
    public static InventoryContainer inventory
    {
        get
        {
            return Game.instance._inventory;
        }
    }

    public static MissionController missions
    {
        get
        {
            return Game.instance._missions;
        }
    }

    public static GameController controller
    {
        get
        {
            return Game.instance._controller;
        }
    }

    public static AudioManager AudioManager
    {
        get
        {
            return Game.instance._sounds;
        }
    }

    public static EffectFactory EffectFactory
    {
        get
        {
            return Game.instance._effectFactory;
        }
    }

    public static Vector3 cameraPosition
    {
        get
        {
            return Game.instance._cameraController.Position;
        }
    }

    public static Vector3 viewPortPixelSize
    {
        get
        {
            // The two-argument constructor leaves z at zero, so only x and y carry the pixel size.
            return new Vector3(Game.instance._cameraController.Camera.pixelWidth, Game.instance._cameraController.Camera.pixelHeight);
        }
    }

    public static Game instance
    {
        get { return Instance; }
    }

    public Image MiniMap
    {
        get
        {
            return _miniMap;
        }
    }

    public Image MiniMapElementPrefab
    {
        get
        {
            return _miniMapElementPrefab;
        }
    }

    public NeedResourcesPopup NeedResourcesPopup
    {
        get
        {
            return _needResourcesPopup;
        }
    }

    public Simulator Simulator
    {
        get
        {
            return _simulator;
        }
    }

    public CameraShaker CameraShaker
    {
        get
        {
            return _cameraShaker;
        }
    }

    public Searchlight WorldSearchlight
    {
        get
        {
            return _worldSearchlight;
        }
    }
    #endregion

    /// <summary>
    /// Quits the application rather than reloading it.
    /// </summary>
    public void RestartHard()
    {
        Application.Quit();
    }

    public void Restart()
    {
        Restart(GlobalParams.BASE_NETWORK_ID);
    }

    public void Restart(string baseNetworkId)
    {
        // The simulator is stopped first, and its callback reruns the whole load path with
        // _alreadyStarted already true.
        _simulator.OnGameStopped(() => StartGame(baseNetworkId));
    }

    public void MoveCameraTo(Vector3 position)
    {
        // Keeps the current camera scale and moves only the position.
        MoveCameraTo(position, _cameraController.Scale);
    }

    public void MoveCameraTo(Vector3 position, float scale)
    {
        _cameraController.LookAt(position, scale);
    }

    public void ShowWorldHelpArrow(Transform parent, Vector3 position, float time)
    {
        // The arrow is created once, so the parent is used only on the first call and later calls
        // keep the original parent.
        if (_worldHelpArrow == null)
        {
            _worldHelpArrow = Instantiate(PrefabsList.Instance.HelpArrow);
            _worldHelpArrow.transform.SetParent(parent, false);
        }
        _worldHelpArrow.gameObject.SetActive(true);
        _worldHelpArrow.SetTime(time);
        // The z value is forced to -90 whatever the caller passed.
        position.z = -90;
        _worldHelpArrow.transform.position = position;
    }

    public void HideWorldHelpArrow()
    {
        if (_worldHelpArrow != null)
        {
            // The timer is cleared before the arrow is hidden, and the instance is kept for reuse.
            _worldHelpArrow.SetTime(0);
            _worldHelpArrow.gameObject.SetActive(false);
        }
    }
}
