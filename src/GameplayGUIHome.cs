/*
 * Runs the home-village HUD: resource bar, title and level, shield, morale, army and worker
 * counters, and the main menu buttons. Active turns it on and subscribes to simulation, inventory,
 * building and level events through a CommandMonoBehaviour on the same object. Deactive
 * unsubscribes, hides every element and turns the object off. After activation the elements stay
 * hidden until ShowAll or a single Show method is called, and those do nothing while inactive.
 * Button clicks play a click sound and push GUIEventAggregator events, with a ButtonType naming
 * the main button that was pressed.
 */
using Assets.Scripts.Utils.GameEvents;
using GUI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils.GameEvents;

public class GameplayGUIHome : MonoBehaviour
{
    /// <summary>
    /// Sent with ClickGameplayGUIHomeButton so listeners know which main button was pressed.
    /// </summary>
    public enum ButtonType
    {
        Store,
        Attack,
        Missions,
        Messages,
        Clans,
        Settings,
        Rating
    }

    [SerializeField]
    private ResourceBar _resourceBar;

    [SerializeField]
    private GameObject _discountRibbonReal;
    [SerializeField]
    private GameObject _discountRibbonWorkers;

    [SerializeField]
    private GameObject _titleAndLevel;
    [SerializeField]
    private Text _textVillageTitle;
    [SerializeField]
    private Text _textVillageLevel;
    [SerializeField]
    private ShieldTopPanel _shield;
    [SerializeField]
    private LevelProgress _levelProgress;

    [SerializeField]
    private Button _buttonStore;
    [SerializeField]
    private Button _buttonAttack;
    [SerializeField]
    private Button _buttonMissions;
    [SerializeField]
    private Button _buttonMessages;
    [SerializeField]
    private Button _buttonClans;
    [SerializeField]
    private Button _buttonSettings;
    [SerializeField]
    private Button _buttonRating;
    [SerializeField]
    private ButtonCounter _missionsCounter;
    [SerializeField]
    private ButtonCounter _messagesCounter;

    [SerializeField]
    private TextAndIcon _moraleCounter;
    [SerializeField]
    private TextAndIcon _armyCounter;
    [SerializeField]
    private TextAndIcon _workersCounter;
    [SerializeField]
    private Text _lbAttack;
    [SerializeField]
    private Text _lbStore;


    /// <summary>
    /// Event subscriber component, added on the first Active call and kept across deactivations.
    /// </summary>
    private CommandMonoBehaviour _listener;
    /// <summary>
    /// Both stay null until the simulation-started event supplies them, and building events skip
    /// the worker refresh until then.
    /// </summary>
    private IArmyManager _army;
    private IWorkers _workers;

    /// <summary>
    /// Set by Active and Deactive; it gates ShowAll and the single Show methods.
    /// </summary>
    public bool isActive { get; private set; }

    /// <summary>
    /// The real-currency handler is subscribed once here rather than in Active, so repeated
    /// activation doesn't add it again. HideAll then makes the HUD start hidden.
    /// </summary>
    public void OnCreate()
    {
        isActive = false;
        _listener = null;
        _army = null;
        _workers = null;

        _resourceBar.OnRealButtonClick += handlerButtonAddRealPush;
        _shield.OnCreate();
        
        HideAll();
    }

    public bool DiscountRibbonRealVisible
    {
        get { return _discountRibbonReal.activeSelf; }
        set { _discountRibbonReal.SetActive(value); }
    }

    public bool DiscountRibbonWorkersVisible
    {
        get { return _discountRibbonWorkers.activeSelf; }
        set { _discountRibbonWorkers.SetActive(value); }
    }

    public void Active()
    {
        // The guard keeps repeated calls from subscribing twice. The two labels below are still
        // refreshed on every call, even when already active.
        if (!isActive)
        {
            isActive = true;
            gameObject.SetActive(true);
            // The component is reused on later activations, because Deactive only unsubscribes and
            // doesn't remove it.
            if (_listener == null)
            {
                _listener = gameObject.AddComponent<CommandMonoBehaviour>();
            }
            // Each handler is bound by its event type, and Deactive removes it with the same
            // generic argument.
            _listener.Subscribe<GameEventArgs<ISimContainerInfo>>(GameEventAggregator.OnSimulationStarted,
                                                                  HandlerOnSimContainerInitialized);
            _listener.Subscribe<GameEventArgs<string, long>>(GameEventAggregator.OnInventoryItemAmountChanged,
                HandlerOnInventoryItemAmountChanged);
            _listener.Subscribe<GameEventArgs<string, long>>(GameEventAggregator.OnInventoryItemLimitChanged,
                HandlerOnInventoryItemLimitChanged);
            _listener.Subscribe<GameEventArgs<BaseBuilding, BuildingState>>(GameEventAggregator.OnBuildingStateChanged,
                                                                            HandlerOnBuildingStateChanged);
            _listener.Subscribe<GameEventArgs<long>>(GameEventAggregator.OnPlayerLevelChanged, HandlerLevelUp);
        }
        _lbAttack.text = Strings.Get("BUTTON_ATTACK");
        _lbStore.text = Strings.Get("BUTTON_STORE");
    }

    public void Deactive()
    {
        if (isActive)
        {
            // Unsubscribes the same five events that Active subscribed, then hides the HUD so the
            // next activation also starts hidden.
            _listener.UnSubscribe<GameEventArgs<ISimContainerInfo>>(GameEventAggregator.OnSimulationStarted);
            _listener.UnSubscribe<GameEventArgs<string, long>>(GameEventAggregator.OnInventoryItemAmountChanged);
            _listener.UnSubscribe<GameEventArgs<string, long>>(GameEventAggregator.OnInventoryItemLimitChanged);
            _listener.UnSubscribe<GameEventArgs<BaseBuilding, BuildingState>>(
                GameEventAggregator.OnBuildingStateChanged);
            _listener.UnSubscribe<GameEventArgs<long>>(GameEventAggregator.OnPlayerLevelChanged);

            HideAll();

            isActive = false;
            gameObject.SetActive(false);
        }
    }

    public void ShowAll()
    {
        // Does nothing while inactive. _buttonRating is left as it is, both here and in HideAll.
        if (isActive)
        {
            ShowTitleAndLevel();
            _resourceBar.gameObject.SetActive(true);
            _titleAndLevel.SetActive(true);
            _shield.gameObject.SetActive(true);
            _moraleCounter.gameObject.SetActive(true);
            _armyCounter.gameObject.SetActive(true);
            _workersCounter.gameObject.SetActive(true);
            ShowButtonMissions();
            ShowButtonSettings();
            _buttonStore.gameObject.SetActive(true);
            _buttonAttack.gameObject.SetActive(true);
            _buttonMessages.gameObject.SetActive(true);
            _buttonClans.gameObject.SetActive(true);
        }
    }

    public void OnTitleClick()
    {
        // Ignored until the tutorial is finished, so no click sound plays either.
        if(!Game.instance.Simulator.IsTutorialFinihed)
            return;

        Singleton<AudioManager>.Instance.PlayClick();

        GameGUI.instance.VillageRenameBox();
    }

    public void OnWorkersClick()
    {
        if (!Game.instance.Simulator.IsTutorialFinihed)
            return;

        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickUpgradeWorkersHousePanelOpen.Push(GameEventArgs.Empty);
    }
    
    public void ShowTitleAndLevel()
    {
        if (isActive)
        {
            _titleAndLevel.SetActive(true);
        }
    }

    public void ShowButtonMissions()
    {
        if (isActive)
        {
            _buttonMissions.gameObject.SetActive(true);
        }
    }

    public void ShowButtonSettings()
    {
        if (isActive)
        {
            _buttonSettings.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Runs without an active check, so both OnCreate and Deactive can use it.
    /// </summary>
    public void HideAll()
    {
        _buttonStore.gameObject.SetActive(false);
        _buttonAttack.gameObject.SetActive(false);
        _buttonMessages.gameObject.SetActive(false);
        _buttonClans.gameObject.SetActive(false);
        _buttonSettings.gameObject.SetActive(false);
        _buttonMissions.gameObject.SetActive(false);
        _resourceBar.gameObject.SetActive(false);
        _titleAndLevel.SetActive(false);
        _shield.gameObject.SetActive(false);
        _moraleCounter.gameObject.SetActive(false);
        _armyCounter.gameObject.SetActive(false);
        _workersCounter.gameObject.SetActive(false);
    }

    public void ShowArrowOnButtsonMissions()
    {
        GameGUI.instance.ShowHelpArrowOn(_buttonMissions.transform as RectTransform, false);
    }

    public void ShowArrowOnButtonAttack()
    {
        GameGUI.instance.ShowHelpArrowOn(_buttonAttack.transform as RectTransform, false);
    }

    public void HideArrow()
    {
        GameGUI.instance.HideHelpArrow();
    }

    /// <summary>
    /// Shows used weight over capacity; for example, totalWeight 35 and capacity 50 give "35/50".
    /// </summary>
    public void RefreshArmySize(IArmyManager armyManager)
    {
        RefreshArmySize(armyManager.totalWeight, armyManager.capacity);
    }

    private void RefreshArmySize(int weight, int capacity)
    {
        _armyCounter.Text = weight + "/" + capacity;
    }

    /// <summary>
    /// Shows free workers over all workers; for example, 2 free out of 5 gives "2/5".
    /// </summary>
    private void RefreshWorkers(IWorkers workers)
    {
        _workersCounter.Text = workers.numOfFreeWorkers + "/" + workers.numOfWorkers;
    }

    /// <summary>
    /// Skipped while the title and level block is hidden, so the bar keeps its old values until a
    /// later refresh.
    /// </summary>
    public void RefreshLevelProgress(long currXp, long minXp,long maxXp)
    {
        if (_titleAndLevel.activeSelf)
        {
            _levelProgress.Refresh(currXp, minXp, maxXp);
        }
    }
    
    /// <summary>
    /// Runs when the simulation starts. It keeps the army and workers for later refreshes, then
    /// fills the resource bar, the army and worker counters and the morale text from the current
    /// inventory.
    /// </summary>
    private void HandlerOnSimContainerInitialized(GameEventArgs<ISimContainerInfo> args)
    {
        ISimContainerInfo simInfo = args.Value;

        _army = simInfo.army;
        _workers = simInfo.workers;

        // Each of these fixed ids is looked up in Game.inventory, and its value and limit are
        // passed to the resource bar.
        var resourceNames = new[] {"food", "coins", "real", "opals"};
        foreach (var resourceName in resourceNames)
        {
            var inventoryItem = Game.inventory.GetItemById(resourceName);
            OnInventoryItemValueChanged(inventoryItem.id, inventoryItem.value, inventoryItem.limit);
        }

        RefreshArmySize(_army);
        RefreshWorkers(_workers);

        _moraleCounter.Text = Game.inventory.GetItemById("morale").value.ToString();

        Debug.Log("gameplay gui inited");
    }

    /// <summary>
    /// Amount events and limit events both reread value and limit from the inventory, so either
    /// change refreshes both numbers on the bar.
    /// </summary>
    private void HandlerOnInventoryItemAmountChanged(GameEventArgs<string, long> args)
    {
        var resource = Game.inventory.GetItemById(args.Value1);
        OnInventoryItemValueChanged(args.Value1, resource.value, resource.limit);
    }

    private void HandlerOnInventoryItemLimitChanged(GameEventArgs<string, long> args)
    {
        var resource = Game.inventory.GetItemById(args.Value1);
        OnInventoryItemValueChanged(args.Value1, resource.value, resource.limit);
    }

    private void OnInventoryItemValueChanged(string id, long amount, long limit)
    {
        // Inventory events do nothing when no resource bar is assigned.
        if (_resourceBar == null)
        {
            return;
        }
        _resourceBar.Refresh(id, amount, limit);
    }

    private void HandlerOnBuildingStateChanged(GameEventArgs<BaseBuilding, BuildingState> args)
    {
        // Worker counts refresh only after the simulation-started event, and only for a building
        // that is now Idle, Building or Upgrading; for example, a building entering Upgrading
        // updates the free-worker count.
        if (_workers != null)
        {
            BuildingState state = args.Value1.GetState();
            if (state == BuildingState.Idle || state == BuildingState.Building || state == BuildingState.Upgrading)
            {
                RefreshWorkers(_workers);
            }
        }
    }

    private void HandlerLevelUp(GameEventArgs<long> arg)
    {
        Debug.Log("----------------------->Gui:Level Up!");
        // The event's value replaces the level text directly.
        _textVillageLevel.text = arg.Value.ToString();
    }

    /// <summary>
    /// Bound to the resource bar's OnRealButtonClick in OnCreate. It pushes the same ClickBuyReal
    /// event as the discount ribbon, but with a new empty args object.
    /// </summary>
    private void handlerButtonAddRealPush()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickBuyReal.Push(new GameEventArgs());
    }

    /// <summary>
    /// All main buttons share one event and differ only in the ButtonType they send.
    /// </summary>
    public void HandlerClickButtonStore()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Store));
    }

    public void HandlerClickButtonBattle()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Attack));
    }

    public void HandlerClickButtonMissions()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Missions));
    }

    public void HandlerClickButtonMessages()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Messages));
    }

    public void HandlerClickButtonClans()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Clans));
    }

    public void HandlerClickButtonSettings()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Settings));
    }

    public void HandlerClickButtonRating()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickGameplayGUIHomeButton.Push(new GameEventArgs<ButtonType>(ButtonType.Rating));
    }

    public void HandlerDiscountRealRibbonClicked()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickBuyReal.Push(GameEventArgs.Empty);
    }

    public void HandlerDiscountWorkersRibbonClicked()
    {
        Singleton<AudioManager>.Instance.PlayClick();

        GUIEventAggregator.ClickUpgradeWorkersHousePanelOpen.Push(GameEventArgs.Empty);
    }

    /// <summary>
    /// Counter values go straight to the ButtonCounter components.
    /// </summary>
    public void RefreshNumOfStartedMissions(int num)
    {
        _missionsCounter.Value = num;
    }

    public void RefreshNumOfUnreadedMessages(int num)
    {
        _messagesCounter.Value = num;
    }

    public string villageTitle
    {
        get { return _textVillageTitle.text; }
        set { _textVillageTitle.text = value; }
    }

    public string villageLevel
    {
        get { return _textVillageLevel.text; }
        set { _textVillageLevel.text = value; }
    }

    /// <summary>
    /// Exposes the shield panel so callers can drive it directly; OnCreate has already initialized
    /// it.
    /// </summary>
    public ShieldTopPanel shield
    {
        get { return _shield; }
    }
}
