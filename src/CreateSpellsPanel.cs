/*
 * Runs the spell creation window: a grid of base spells, an info block for the selected spell,
 * resource counters, and buttons whose visibility depends on whether the army is idle, researching
 * a spell or upgrading one. Awake builds the grid from the library, and Initialize binds the army
 * manager, selects the first spell and subscribes to both processes' progress and completion
 * events. OnClose removes those subscriptions. Button handlers only push GUI events; the panel
 * notices that a process started when its progress events arrive. Refresh resets every control and
 * then re-enables the ones for the current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils.GameEvents;

public class CreateSpellsPanel : AbstractWindow
{
    //titles
    [SerializeField]
    private WindowTitle _titlePrefab;

    [Header("Spells Block")]
    //spells block
    [SerializeField]
    private Transform _spellsContainer; //where to show magic books on panel
    [SerializeField]
    private Transform _spellsCacheContainer; //where to cache for magic books
    [SerializeField]
    private CreateSpellsPanelItem _spellPrefab;
    [SerializeField]
    private Transform _selectionObject; //selection object is a border around selected item

    /// <summary>
    /// Holds one tile per most-parent spell in sorted order; filled once in Awake and searched by
    /// the completion handlers.
    /// </summary>
    private Utils.Cache<CreateSpellsPanelItem> _spellsCache;
    private List<CreateSpellsPanelItem> _spellsList;

    [Header("Resources Block")]
    //resources block
    [SerializeField]
    private TextAndIcon _resourceReal;
    [SerializeField]
    private TextAndIcon _resourceMana;

    [Header("Title Level and Avatar")]
    //title and level block
    [SerializeField]
    private Image _imageSpell;
    [SerializeField]
    private Text _textTitle;
    [SerializeField]
    private Text _textLevel;

    [Header("Gauges And Info Rows")]
    //gauges and info rows block
    [SerializeField]
    private Transform _gaugesContainer; //where to show gauges and info rows on panel
    [SerializeField]
    private Transform _gaugesCacheContainer; //where to cache for gauges, and info rows
    [SerializeField]
    private UpgradeBuildingPanelProcessItem _gaugePrefab;
    [SerializeField]
    private UpgradeBuildingPanelRowItem _infoRowPrefab;
    [SerializeField]
    private Text _descriptionText;

    private Utils.Cache<UpgradeBuildingPanelProcessItem> _gaugesCache;
    private Utils.Cache<UpgradeBuildingPanelRowItem> _infoRowsCache;

    [Header("Researching Item Block")]
    //researching object showing progress. It is placed above all other gui
    [SerializeField]
    private CreateSpellPanelReserchingItem _researchingPanelItem;

    [Header("Texts Block")]
    //texts block. Several texts with dynamic showing. 
	//User must select spell for research. On press button text font must be changed and show mana in use, 
	//length of creation, and so on
    [SerializeField]
    private Text _textMageStatus;
    [SerializeField]
    private Text _textTimer1;
    [SerializeField]
    private Text _textTimer2;
    [SerializeField] 
	private Text _textTimerValue;

    [Header("Buttons")]
    //buttions area
    [SerializeField]
    private ButtonWithPrice _createSpellButton;
    [SerializeField]
    private ButtonWithPrice _upgradeSpellButton;
    [SerializeField]
    private ButtonWithPrice _finishUpgradeSpellButton;

    private WindowTitle _title;
    private IArmyManager _army;
    private int _mageHouseLevel;

    /// <summary>
    /// Whichever army process the panel is currently tracking, or null when idle; compared by
    /// reference against the army's two process objects.
    /// </summary>
    private IArmyProductionSingleProcess _process;
    private CreateSpellsPanelItem _selectedItem;

    /// <summary>
    /// The caches are created before FillSpellsList, which takes its tiles from them. Refresh works
    /// here, before Initialize has set _army, because with no selection the branches that read
    /// _army are skipped.
    /// </summary>
    private void Awake()
    {
        _spellsCache = new Utils.Cache<CreateSpellsPanelItem>(_spellPrefab, _spellsCacheContainer, true, false);
        _gaugesCache = new Utils.Cache<UpgradeBuildingPanelProcessItem>(_gaugePrefab, _gaugesCacheContainer, true, false);
        _infoRowsCache = new Utils.Cache<UpgradeBuildingPanelRowItem>(_infoRowPrefab, _gaugesCacheContainer, true, false);

        _spellsList = new List<CreateSpellsPanelItem>();

        _title = Instantiate(_titlePrefab, transform, false);
        _title.Text = Strings.Get("CREATE_SPELLS_TITLE");
        _title.addCloseListener(HandlerCloseButtonClick);

        _createSpellButton.Title = Strings.Get("CREATE_SPELLS_BUTTON_CREATE");
        _upgradeSpellButton.Title = Strings.Get("CREATE_SPELLS_BUTTON_UPGRADE");
        _finishUpgradeSpellButton.Title = Strings.Get("CREATE_SPELLS_BUTTON_UPGRADE_SPEEDUP");

        _textMageStatus.text = Strings.Get("MAGE_BUSY");

        _selectionObject.gameObject.SetActive(false);
        _researchingPanelItem.gameObject.SetActive(false);

        FillSpellsList();
        Process = null;
        SelectedItem = null;
        Refresh();
    }

    private void FillSpellsList()
    {
        // Collects every most-parent spell, sorts them with LibraryItem's default ordering, then
        // gives each its own cached tile under the visible container and hooks its click to
        // HandlerItemClick.
        var libraryContainer = Singleton<Library.LibraryContainer>.Instance; //lib cont
        var numOfSpells = libraryContainer.NumOfMostParentSpells; //get number of spells
        var spellsArray = new LibraryItem[numOfSpells];
        for (int i = 0; i < numOfSpells; i++)
        {
            spellsArray[i] = libraryContainer.GetMostParentSpellItemByIndex(i);
        }
        Array.Sort(spellsArray);
        for (int i = 0; i < numOfSpells; i++)
        {
            var item = _spellsCache.GetFromCache();
            item.transform.SetParent(_spellsContainer, false);
            item.OnCreate(spellsArray[i]);
            item.OnClick += HandlerItemClick;
            _spellsList.Add(item);
        }
    }

    //track spell selection
    //print the right title in right location
    //should be clear info block before filling it with new information
    public void FillInfoBlock()
    {
        // Needs _selectedItem and _army to be set. The actual item is the level the army currently
        // owns; upgradeTo is its next level, or the item itself when no next level exists.
        var libraryItem = _army.GetActualLibraryItem(_selectedItem.libraryItem); //must be a mostParent
        var upgradeTo = (libraryItem == null) ? null : libraryItem.child; //must be a real child

        if (upgradeTo == null)
        {
            upgradeTo = libraryItem;
        }

        if ((upgradeTo != null) && (libraryItem != null))
        {
            //text title with level
            _textTitle.text = libraryItem.title;
            _textLevel.text = libraryItem.level.ToString();
            
            //image of spell
            _imageSpell.sprite = Singleton<SerializedSpritesList>.Instance.SpellAvatarClassName(libraryItem.id);
            _imageSpell.gameObject.SetActive(true);

            //getting last available spell
            var maxSpellCreated = upgradeTo;
            while (true)
            {
                if (maxSpellCreated.child != null)
                {
                    maxSpellCreated = maxSpellCreated.child;
                }
                else
                {
                    break;
                }
            }

            //gauges
            AddGauge(Strings.Get("UI_SPELLS_DAMAGE"), libraryItem.magic.damage, upgradeTo.magic.damage, maxSpellCreated.magic.damage);

            //rows
            AddInfoRow(Strings.Get("UI_SPELLS_RADIUS"), upgradeTo.magic.radius.ToString());
            AddInfoRow(Strings.Get("UI_SPELLS_TIME"), upgradeTo.magic.time.ToString());
            AddInfoRow(Strings.Get("UI_SPELLS_UPGRADE_TIME"), upgradeTo.magic.upgradingTime.ToString());
        }
    }

    //add gauge block describing of spell
    private void AddGauge(string title, long currentValue, long nextValue, long maxValue)
    {
        //create gauge fake building that showing how destroyed spells will be there
        var item = _gaugesCache.GetFromCache();
        item.OnShow(title, currentValue, nextValue, maxValue);
        item.transform.SetParent(_gaugesContainer, false);
        item.transform.SetAsLastSibling();
    }

    //add row. Information block is built with that two functions
    private void AddInfoRow(string title, string value)
    {
        var item = _infoRowsCache.GetFromCache();
        item.OnShow(title, value);
        item.transform.SetParent(_gaugesContainer, false);
        item.transform.SetAsLastSibling();
    }

    //event handler. Giving query start. 
    //Throw event back that goes deeper and actually create unit
    public void HandlerCreateSpell()
    {
        // Sends the actual owned level rather than the tile's base spell. The research itself
        // starts elsewhere, and HandlerProgress picks up the running process.
        if (SelectedItem != null)
        {
            var libraryRecord = _army.GetActualLibraryItem(SelectedItem.libraryItem);
            GUIEventAggregator.ClickSpellResearch.Push(new GameEventArgs<LibraryItem>(libraryRecord));
            Singleton<AudioManager>.Instance.PlaySpellStartResearch();
        }
    }

    //upgrade spell, it is upgrading and no timer is writed back
    //user couldn't do anything more, before upgrading is finish
    public void HandlerUpgradeSpell()
    {
        // Ignored while any process is tracked, so only one upgrade or creation can be requested
        // at a time.
        if (SelectedItem != null && Process == null)
        {
            Singleton<AudioManager>.Instance.PlayClick();
            var libraryRecord = _army.GetActualLibraryItem(SelectedItem.libraryItem);
            GUIEventAggregator.ClickSpellUpgrade.Push(new GameEventArgs<LibraryItem>(libraryRecord));
            Singleton<AudioManager>.Instance.PlaySpellStartResearch();
        }
    }

    //speed up upgrading spell (if it is upgrading)
    public void HandlerUpgradeSpellSpeedup()
    {
        // Only acts when the tracked process is the upgrading one; when Process is null or is the
        // researching process, nothing is pushed.
        if (Process == _army.upgradingSpellProcess) //check if processes is upgrding spells
        {
            GUIEventAggregator.ClickSpellUpgradingSpeedup.Push(GameEventArgs.Empty);
            Singleton<AudioManager>.Instance.PlayBuyResources();
        }
    }

    //    /* on start event */
    public void Initialize(IArmyManager armyManager, int mageHouseLevel)
    {
        // Each tile shows the owned level and spell count, and is dimmed when the panel's mage
        // house level is below the owned level's requirement.
        _army = armyManager;
        _mageHouseLevel = mageHouseLevel;
        foreach (var item in _spellsList)
        {
            var libraryItem = _army.GetActualLibraryItem(item.libraryItem);
            item.OnShow(libraryItem.level, _army.GetAmountOfSpell(item.libraryItem));
            item.Available = _mageHouseLevel >= libraryItem.magic.mageHouseLevel;
        }

        // Selecting here runs FillInfoBlock and a Refresh before Process is chosen, so the final
        // Refresh below is what shows the correct process state.
        SelectedItem = _spellsList.Count > 0 ? _spellsList[0] : null;

        // When both processes are working, the upgrading process is the one tracked.
        if (_army.upgradingSpellProcess.isWorking)
        {
            Process = _army.upgradingSpellProcess;
        }
        else if (_army.researchingSpellProcess.isWorking)
        {
            Process = _army.researchingSpellProcess;
        }
        else
        {
            Process = null;
        }
        // These four subscriptions are removed in OnClose; each Initialize needs a matching
        // OnClose, or the handlers stay registered on the army processes.
        _army.researchingSpellProcess.OnProgress += HandlerProgress;
        _army.researchingSpellProcess.OnComplete += HandlerResearchComplete;
        _army.upgradingSpellProcess.OnProgress += HandlerProgress;
        _army.upgradingSpellProcess.OnComplete += HandlerUpgradingComplete;
        Refresh();
    }

    public override void OnClose()
    {
        SelectedItem = null;
        _army.researchingSpellProcess.OnProgress -= HandlerProgress;
        _army.researchingSpellProcess.OnComplete -= HandlerResearchComplete;
        _army.upgradingSpellProcess.OnProgress -= HandlerProgress;
        _army.upgradingSpellProcess.OnComplete -= HandlerUpgradingComplete;
    }

    //changing of selected item. should change selection home for item. Waiting for updating and show selection home
    private CreateSpellsPanelItem SelectedItem
    {
        get { return _selectedItem; }
        set
        {
            // Order matters: the old selection border and info block are cleared before the new
            // item is stored, then refilled and refreshed for the new one.
            _selectionObject.gameObject.SetActive(false);
            ClearInfoBlock();
            _selectedItem = value;
            if (_selectedItem != null)
            {
                FillInfoBlock();
                StartCoroutine(DelayForLocateSelectionObject());
            }
            Refresh();
        }
    }

    private IArmyProductionSingleProcess Process
    {
        get { return _process; }
        set { _process = value; }
    }

    /// <summary>
    /// Waits one frame, then places the selection border, so the tile's position is read after that
    /// frame rather than at the moment of selection.
    /// </summary>
    private IEnumerator DelayForLocateSelectionObject()
    {
        yield return null;
        LocateSelectionObject();
    }

    //showing of process progress
    private void HandlerProgress()
    {
        // Adopts a process that started after the panel opened, preferring upgrading. Refresh runs
        // only when one was adopted, so that the buttons switch to the busy state.
        if (Process == null) //why we have no process here?
        {
            if (_army.upgradingSpellProcess.isWorking)
            {
                Process = _army.upgradingSpellProcess;
            }
            else if (_army.researchingSpellProcess.isWorking)
            {
                Process = _army.researchingSpellProcess;
            }
            if (Process != null)
            {
                Refresh();
            }
        }
        if (Process == _army.upgradingSpellProcess)
        {
            // Upgrade progress shows the stored speedup time and cost, which are captured by
            // StoreSpeedupCostAndTime on each progress event.
            Process.StoreSpeedupCostAndTime();
            _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(Process.StoredSpeedupTimeLeft);
            _finishUpgradeSpellButton.UpdatePriceValue(0, Process.StoredSpeedupCost);
        }
        else if (Process == _army.researchingSpellProcess)
        {
            _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(Process.timeLeft);
            _researchingPanelItem.text = TimeUtil.SecondsLeftToHuman4(Process.timeLeft);
			// Progress is the elapsed fraction: with duration 100 and timeLeft 25 the slider gets
			// 1 - 0.25 = 0.75.
			_researchingPanelItem.value = 1 - (float)Process.timeLeft / (float)Process.duration;
        }
    }

    //event from upgraded process
    private void HandlerUpgradingComplete()
    {
        // Tiles hold most-parent spells, so the upgraded item is matched through its mostParent.
        // The info block is rebuilt because the owned level changed.
        var libraryItem = _army.upgradingSpellProcess.libraryItem; //get library item from upgrading process
        foreach (var item in _spellsList)
        {
            if (item.libraryItem == libraryItem.mostParent)
            {
                item.Level = libraryItem.level;
                Singleton<AudioManager>.Instance.PlaySpellUpgradeDone();
            }
        }
        Process = null;
        ClearInfoBlock();
        FillInfoBlock();
        Refresh();
    }

    //event when spell creation finish
    private void HandlerResearchComplete()
    {
        // Updates the created spell's tile count, then drops the tracked process so that Refresh
        // shows the idle buttons again.
        var libraryItem = _army.researchingSpellProcess.libraryItem;
        foreach (var item in _spellsList)
        {
            if (item.libraryItem == libraryItem.mostParent)
            {
                item.Count = _army.GetAmountOfSpell(libraryItem);
                Singleton<AudioManager>.Instance.PlaySpellReady();
            }
        }
        Process = null;
        Refresh();
    }

    //changing item
    private void HandlerItemClick(CreateSpellsPanelItem item)
    {
        // Selection is locked while a process is tracked, which also keeps the info block on the
        // spell being processed.
        if (Process != null) //prohibit the choices spells while spell generation is in operation
        {
            return;
        }
        SelectedItem = item;
    }

    //clear info block. should close all gauges, rows and info text block
    private void ClearInfoBlock()
    {
        // Returns every gauge and row to its cache and hides the description and avatar, so
        // FillInfoBlock starts from an empty container.
        _gaugesCache.ReturnToCacheAll();
        _infoRowsCache.ReturnToCacheAll();
        _descriptionText.gameObject.SetActive(false);
        _imageSpell.gameObject.SetActive(false);
    }

    //refresh
    private void Refresh()
    {
        // Every button, status text, timer text and the overlay are reset first; each branch below
        // re-enables only what its state needs.
        _createSpellButton.gameObject.SetActive(false);
        _upgradeSpellButton.gameObject.SetActive(false);
        _upgradeSpellButton.GetComponent<Button>().interactable = false;
        _finishUpgradeSpellButton.gameObject.SetActive(false);
        _textMageStatus.gameObject.SetActive(false);
        _textTimer1.text = string.Empty;
        _textTimer2.text = string.Empty;
        _textTimerValue.text = string.Empty;
        _researchingPanelItem.gameObject.SetActive(false);

        // Branch order: no selection shows only resources, then the upgrading state, then the
        // researching state, then the idle controls for the selected spell.
        if (SelectedItem == null)
        {
            //nothing selected, only resources are shown
        }
        else if (Process == _army.upgradingSpellProcess)
        {
            //if upgrading
            Process.StoreSpeedupCostAndTime();
            _textTimer1.text = Strings.Get("UI_SPELLS_RESEARCH_PROGRESS");
            _textTimer2.text = Strings.Get("UI_SPELLS_RESEARCH_TIMELEFT");
            _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(_army.upgradingSpellProcess.timeLeft);
            _finishUpgradeSpellButton.gameObject.SetActive(true);
            _finishUpgradeSpellButton.SetPrice(Process.StoredSpeedupPrice);
            _textMageStatus.gameObject.SetActive(true);
        }
        else if (Process == _army.researchingSpellProcess)
        {
            //if researching
            _textTimer1.text = Strings.Get("UI_SPELLS_SPELL_BEING_CREATED");
            _textTimer2.text = Strings.Get("UI_SPELLS_RESEARCH_TIMELEFT");
            _textTimerValue.text = TimeUtil.SecondsLeftToHuman4(_army.researchingSpellProcess.timeLeft);
            _researchingPanelItem.gameObject.SetActive(true);
            _researchingPanelItem.LibraryItem = Process.libraryItem;
            _researchingPanelItem.text = TimeUtil.SecondsLeftToHuman4(Process.timeLeft);
            _researchingPanelItem.value = 1 - (float)Process.timeLeft / (float)Process.duration;
            _textMageStatus.gameObject.SetActive(true);
        }
        else
        {
            //anyway
            var libraryItem = _army.GetActualLibraryItem(_selectedItem.libraryItem);
            // The upgrade button appears whenever a next level exists, but it gets a price and
            // becomes clickable only when the army's mage house level meets that level's
            // requirement; otherwise the required level is shown.
            if (libraryItem.child != null)
            {
                _upgradeSpellButton.gameObject.SetActive(true);
                if (libraryItem.child.magic.mageHouseLevel <= _army.mageHouseLevel)
                {
                    _upgradeSpellButton.GetComponent<Button>().interactable = true;
                    _upgradeSpellButton.SetPrice(libraryItem.child.magic.upgradingPrices);
                }
                else
                {
                    _textTimer1.text = string.Empty;
                    _textTimer2.text = Strings.Get("UI_SPELLS_MAGEHOUSE_MIN");
                    _textTimerValue.text = libraryItem.child.magic.mageHouseLevel.ToString();
                }
            }
            // This check runs after the upgrade check and overwrites its texts when the owned
            // level itself needs a higher mage house. Otherwise the create button appears while
            // _army.numSpells is below 20.
            if (_mageHouseLevel < libraryItem.magic.mageHouseLevel)
            {
                _textTimer2.text = Strings.Get("UI_SPELLS_MAGEHOUSE_REQ");
                _textTimerValue.text = libraryItem.magic.mageHouseLevel.ToString();
            }
            else if (_army.numSpells < 20)
            {
                _createSpellButton.gameObject.SetActive(true);
                _createSpellButton.SetPrice(libraryItem.magic.productionPrices);
            }
        }

        // Resource counters are refreshed in every state, but only when the game and inventory
        // exist.
        if (Game.instance != null && Game.inventory != null)
        {
            InventoryItem inventoryItem = Game.inventory.GetItemById("mana");
            _resourceMana.SetSpriteAndText(Singleton<SerializedSpritesList>.Instance.GetResourceIcon(inventoryItem.id), inventoryItem.value.ToString());
            inventoryItem = Game.inventory.GetItemById("real");
            _resourceReal.SetSpriteAndText(Singleton<SerializedSpritesList>.Instance.GetResourceIcon(inventoryItem.id), inventoryItem.value.ToString());
        }
    }

    private void LocateSelectionObject()
    {
        // Copies only the local position, so the border and the tile are expected to share the
        // same parent coordinate space.
        _selectionObject.gameObject.SetActive(true);
        _selectionObject.transform.localPosition = SelectedItem.transform.localPosition;
    }
}
