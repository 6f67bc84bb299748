/*
 * Holds references to GUI prefabs, window panels, animator controllers, particle objects and unit
 * models that are set in the Unity inspector, and passes them to the rest of the game. Nearly
 * every member is a serialized field with a getter-only property, so the values come from the
 * prefab's saved data or, for the few public fields, from direct assignment. The only method with
 * logic is GetUnitPrefabById. It maps a unit library id string to one of the unit model fields,
 * using a static dictionary that is built lazily and then a switch on the number it yields.
 */
using UnityEngine;
using System.Collections.Generic;
using GUI.UnitHirePanel;

using GUI.Missions;


using Gui.SendMana;
using GUI.Billing;

/// <summary>
/// The Prefab attribute names a path under Prefabs, and the class passes itself to the Singleton
/// base as its type argument; how the single instance is found or created is decided by those
/// types.
/// </summary>
[Prefab("Prefabs/PrefabsList")]
public class PrefabsList : Singleton<PrefabsList>
{

	#region GUI
	/// <summary>
	/// Unity fills these private serialized fields from the prefab's saved data, and the Header
	/// attribute only adds a section label in the inspector. Each of them is read through a
	/// matching getter-only property further down.
	/// </summary>
	[SerializeField, Header("GUI")]
	private GameObject _bottomContextMenu;

	[SerializeField]
	private GameObject _bottomBar;

	[SerializeField]
	private GameObject _gameplayGUIContainer;

	[SerializeField]
	private GameObject _fieldGUIContainer;

	[SerializeField]
	private GameObject _buildingProgressBar;

	[SerializeField]
	private GameObject _buildingHealthBar;

	[SerializeField]
	private GameObject _unitHealthBar;

	[SerializeField]
	private GameObject _fieldObjectInfo;


	/// <summary>
	/// fpsBar is public and has no wrapping property, so other code reads or replaces it directly.
	/// </summary>
	[SerializeField]
	public FpsMeter fpsBar;


	[SerializeField]
	private GameObject _fieldObjectBubble;


	[SerializeField]
	private GameObject _fieldObjectActionBar;


	[SerializeField]
	private GameObject _fieldObjectActionBarButton;
	
	[SerializeField]
	private Loader.DevelopmentStartScreen _startGameScreen;


	[SerializeField]
	private MissionCompleteContainer _missionCompleteContainer;

	[SerializeField]
	private BattlesListEntry _battlesListEntry;

	[SerializeField]
	private MessageBox _messageBox;

	[SerializeField]
	private GUI.ConfirmAccountConnection _confirmAccountConnection;

	[SerializeField]
	private VillageRenameBox _villageRenameBox;

	/// <summary>
	/// _clanWarStatusPanel and _userPopupMenu are public even though the ClanWarStatusPanel and
	/// UserPopupMenu properties also return them, so callers can read or assign them either way.
	/// </summary>
	[SerializeField]
	public ClanWarStatusPanel _clanWarStatusPanel;

	[SerializeField]
	public UserPopupMenu _userPopupMenu;

	/// <summary>
	/// This public field shares its name with its type, HelpArrow, and has no property; the GUI
	/// arrow is kept separately in _helpArrowGUI.
	/// </summary>
	[SerializeField]
	public HelpArrow HelpArrow; 
	[SerializeField]
	private GuiHelpArrow _helpArrowGUI;

	[SerializeField]
	private PleaseWait _pleaseWait;

	[SerializeField]
	private TapAndHold _tapAndHold;

	#endregion

	#region GUI Windows

	/// <summary>
	/// Window fields are typed by their concrete panel classes. The messagesPanel and ratingPanel
	/// properties hand two of them out under a base type instead.
	/// </summary>
	[SerializeField, Header("GUI Windows")]
	private StorePanelScript _storePanel;

	[SerializeField]
	private MessagesPanel _messagesPanel;

	[SerializeField]
	private MissionsPanel _missionsPanel;

	[SerializeField]
	private AttackPanel _attackPanel;

	[SerializeField]
	private FindVictimScreen _findVictimScreen;

	[SerializeField]
	private WorldMapPanel _worldMap;

	[SerializeField]
	private HeadquartersPanel _headquartersPanel;

	[SerializeField]
	private UpgradeBuildingPanel _upgradeBuildingPanel;

	[SerializeField]
	private UpgradeUnitScreen _upgradeUnitScreen;

	[SerializeField]
	private UnitHirePanel _hireUnitsPanel;

	[SerializeField]
	private CreateSpellsPanel _createSpellsPanel;

	[SerializeField]
	private ClanPanel _clanPanel;

	[SerializeField]
	private ClanWarResultPanel _clanWarResult;

	[SerializeField]
	private BuyRealPanel _buyRealPanel;

	[SerializeField]
	private BuyTerritoryPanel _buyTerritoryPanel;

	[SerializeField]
	private FinishBattlePanelsContainer _finishBattlePanelsContainer;

	[SerializeField]
	private SettingsPanel _settingsPanel;

	[SerializeField]
	private SendManaPanel _sendManaPanel;

	[SerializeField]
	private LevelUpPanel _levelUpPanel;

	[SerializeField]
	private NeedResourcesPopup _needResourcesPopup;

	[SerializeField]
	private Gui.Rating.RatingPanel _ratingPanel;

	[SerializeField]
	private GUI.Billing.OfferPanel _offerPanel;

	[SerializeField]
	private GUI.Billing.DiscountPanel _discountPanel;

	[SerializeField]
	private TournamentParticipatePanel _participatePanel;

	[SerializeField]
	private TournamentPanel _tournamentPanel;
	#endregion

	#region Game Field

	[SerializeField, Header("Game Field")]
	private FieldBackground _fieldBackground;
	#endregion

	#region Game
	/// <summary>
	/// _clanWarMatchResult is public and, unlike most fields here, has no property.
	/// </summary>
	[SerializeField, Header("Game")]
	public GameObject _clanWarMatchResult;
	#endregion

	#region Game

	[SerializeField, Header("Game")]
	private SpriteRendererObject _spriteRendererObject;

	
	[SerializeField]
	private GameObject _buildingExplosion;

	[SerializeField]
	public Sprite spriteShadowUnit;

	#endregion

	#region Animations
	[SerializeField, Header("Animations")]
	private RuntimeAnimatorController _fieldObjectLayerController;

	[SerializeField]
	private RuntimeAnimatorController _hireUnitsAnimatorController;


	#endregion


	#region Particles

	[SerializeField, Header("Particles")]
	private GameObject _particlesCollectCoins;

	[SerializeField]
	private GameObject _particlesLinesGlow;

	#endregion

	#region Misc

	[SerializeField, Header("Misc")]
	private MoveArrows _moveArrows;

	#endregion

	#region Units models
	/// <summary>
	/// The unit model fields are public and are also returned by GetUnitPrefabById. Each one must
	/// stay paired with its case number in that method's switch, or the lookup returns the wrong
	/// model or none.
	/// </summary>
	[SerializeField, Header("Units models")]
	public UnitPrefab gnomePrefab;

	[SerializeField]
	public UnitPrefab hobbitPrefab;

	[SerializeField]
	public UnitPrefab elfPrefab;

	[SerializeField]
	public UnitPrefab orcPrefab;

	[SerializeField]
	public UnitPrefab eaglePrefab;

	[SerializeField]
	public UnitPrefab magePrefab;

	[SerializeField]
	public UnitPrefab trollPrefab;

	[SerializeField]
	public UnitPrefab scumPrefab;

	[SerializeField]
	public UnitPrefab spiderPrefab;

	[SerializeField]
	public UnitPrefab rabbitPrefab;
	
	[SerializeField]
	public UnitPrefab workerPrefab;

	[SerializeField]
	public UnitPrefab chickenPrefab;

	[SerializeField]
	public UnitPrefab deerPrefab;

	[SerializeField]
	public UnitPrefab cowPrefab;

	[SerializeField]
	public UnitPrefab peasantWomanPrefab;

	#endregion

	//статический словарь из libraryItemId в ID для switch, используется только методом GetUnitPrefabById
	private static Dictionary<string, int> _unitPrefabIds;

	/// <summary>
	/// Получение префаба юнита по mostParentUnitId
	/// </summary>
	/// <returns>префаб юнита</returns>
	/// <param name="mostParentUnitId">Most parent unit identifier.</param>
	public UnitPrefab GetUnitPrefabById(string mostParentUnitId)
	{
		// A null id skips everything, including building the dictionary, and drops straight to the
		// final return null.
		if (mostParentUnitId != null)
		{
			//существование ключа в словаре дополнительно является флагом допустимости libraryItemId.
			//во время первого же запуска метода вызывается его инициализация, поэтому поиск будет работать

			//последующие же вызовы эти операции не выполняют
			if (_unitPrefabIds == null)
			{
				// The dictionary is static, so it is built once, on the first call with a non-null
				// id, and shared by every instance after that. The argument 15 is only the
				// starting capacity: adding a key still works, but each new key also needs a
				// matching case below. The first nine keys carry the _l01 suffix, while rabbit,
				// worker, chicken, deer, cow and peasant_woman are bare names, so callers must
				// pass the exact string.
				_unitPrefabIds = new Dictionary<string, int>(
					15 //размер словаря заведомо известен и он fixed size (не меняется)
				    //при добавлении/удалении юнита тут нужно внести соответствующую поправку
				){
					//key (libraryItemId), id for switch
					{"gnome_l01",0},
				    {"hobbit_l01",1},
				    {"elf_l01",2},
				    {"orc_l01",3},
				    {"eagle_l01",4},
				    {"mage_l01",5},
				    {"troll_l01",6},
				    {"scum_l01",7},
				    {"spider_l01",8},
				    {"rabbit",9},
				    {"worker",10},
				    {"chicken",11},
				    {"deer",12},
				    {"cow",13},
				    {"peasant_woman",14}
				};
			}


			int libraryItemId;
			// TryGetValue also acts as validation. For example, "elf_l01" yields 2 and case 2
			// returns elfPrefab, while "elf" without its suffix misses and the method returns
			// null.
			if (_unitPrefabIds.TryGetValue(mostParentUnitId, out libraryItemId))
			{
				// The switch has one case for each number from 0 to 14 in the dictionary. A number
				// with no case would leave the switch and reach return null.
				switch (libraryItemId)
				{
					case 0:
						return gnomePrefab;

					case 1:
						return hobbitPrefab;

					case 2:
						return elfPrefab;

					case 3:
						return orcPrefab;

					case 4:
						return eaglePrefab;

					case 5:
						return magePrefab;

					case 6:
						return trollPrefab;

					case 7:
						return scumPrefab;

					case 8:
						return spiderPrefab;

					case 9:
						return rabbitPrefab;

					case 10:
						return workerPrefab;

					case 11:
						return chickenPrefab;

					case 12:
						return deerPrefab;

					case 13:
						return cowPrefab;

					case 14:
						return peasantWomanPrefab;
				}
			}
		}
		// Reached for a null id or an unknown id. A matched case can also give null when its
		// prefab field holds no reference.
		return null;
	}

	#region Property
	/// <summary>
	/// Each property below only returns its backing field. Nothing is created, cached or checked,
	/// so whatever the prefab holds, an unassigned reference included, goes straight to the caller.
	/// </summary>
	public GameObject bottomContextMenu
	{
		get { return _bottomContextMenu; }
	}

	public GameObject bottomBar
	{
		get { return _bottomBar; }
	}

	public GameObject gameplayGUIContainer
	{
		get { return _gameplayGUIContainer; }
	}

	public GameObject fieldGUIContainer
	{
		get { return _fieldGUIContainer; }
	}

	public GameObject buildingProgressBar
	{
		get { return _buildingProgressBar; }
	}

	public GameObject buildingHealthBar
	{
		get { return _buildingHealthBar; }
	}

	public GameObject unitHealthBar
	{
		get { return _unitHealthBar; }
	}

	public GameObject fieldObjectInfo
	{
		get { return _fieldObjectInfo; }
	}

	public GameObject fieldObjectBubble
	{
		get { return _fieldObjectBubble; }
	}

	public GameObject fieldObjectActionBar
	{
		get { return _fieldObjectActionBar; }
	}

	public GameObject fieldObjectActionBarButton
	{
		get { return _fieldObjectActionBarButton; }
	}

	public Loader.DevelopmentStartScreen StartGameScreen
	{
		get { return _startGameScreen; }
	}

	public MissionCompleteContainer missionCompleteContainer
	{
		get { return _missionCompleteContainer; }
	}

	public BattlesListEntry battlesListEntry
	{
		get { return _battlesListEntry; }
	}

	public MessageBox MessageBox
	{
		get { return _messageBox; }
	}

	public GUI.ConfirmAccountConnection ConfirmAccountConnection
	{
		get { return _confirmAccountConnection; }
	}

	public VillageRenameBox VillageRenameBox
	{
		get { return _villageRenameBox; }
	}


	public GameObject buildingExplosion
	{
		get { return _buildingExplosion; }
	}

	public SpriteRendererObject spriteRendererObject
	{
		get { return _spriteRendererObject; }
	}

	public RuntimeAnimatorController FieldObjectLayerController
	{
		get { return _fieldObjectLayerController; }
	}

	public RuntimeAnimatorController hireUnitsAnimatorController
	{
		get { return _hireUnitsAnimatorController; }
	}

	public GameObject ParticlesCollectCoins
	{
		get { return _particlesCollectCoins; }
	}

	public GameObject ParticlesLinesGlow
	{
		get { return _particlesLinesGlow; }
	}

	public ClanWarStatusPanel ClanWarStatusPanel
	{
		get { return _clanWarStatusPanel; }
	}

	public UserPopupMenu UserPopupMenu
	{
		get { return _userPopupMenu; }
	}


	public GuiHelpArrow helpArrowGUI
	{
		get { return _helpArrowGUI; }
	}

	public PleaseWait pleaseWait
	{
		get { return _pleaseWait; }
	}

	public TapAndHold TapAndHold
	{
		get { return _tapAndHold; }
	}

	public MoveArrows MoveArrows
	{
		get { return _moveArrows; }
	}

	public LevelUpPanel LevelUpPanel {
		get { return _levelUpPanel; }
	}

	public NeedResourcesPopup NeedResourcesPopup {
		get { return _needResourcesPopup; }
	}


	//GUI Windows
	public StorePanelScript storePanel
	{
		get { return _storePanel; }
	}

	/// <summary>
	/// The field is a MessagesPanel but is returned as AbstractWindow, so callers see only the base
	/// type's members unless they cast.
	/// </summary>
	public AbstractWindow messagesPanel
	{
		get { return _messagesPanel; }
	}

	public MissionsPanel missionsPanel
	{
		get { return _missionsPanel; }
	}

	public AttackPanel attackPanel
	{
		get { return _attackPanel; }
	}

	public FindVictimScreen findVictimScreen
	{
		get { return _findVictimScreen; }
	}

	/// <summary>
	/// worldMapPanel reads _worldMap; the property name and the field name differ.
	/// </summary>
	public WorldMapPanel worldMapPanel
	{
		get { return _worldMap; }
	}

	public HeadquartersPanel headquartersPanel
	{
		get { return _headquartersPanel; }
	}

	public UpgradeBuildingPanel upgradeBuildingPanel
	{
		get { return _upgradeBuildingPanel; }
	}

	public UpgradeUnitScreen upgradeUnitScreen
	{
		get { return _upgradeUnitScreen; }
	}

	public UnitHirePanel hireUnitsPanel
	{
		get { return _hireUnitsPanel; }
	}

	public CreateSpellsPanel createSpellsPanel
	{
		get { return _createSpellsPanel; }
	}

	public ClanPanel clanPanel
	{
		get { return _clanPanel; }
	}

	public ClanWarResultPanel ClanWarResult
	{
		get { return _clanWarResult; }
	}

	public BuyRealPanel buyRealPanel
	{
		get { return _buyRealPanel; }
	}

	public BuyTerritoryPanel buyTerritoryPanel
	{
		get { return _buyTerritoryPanel; }
	}

	public FinishBattlePanelsContainer finishBattlePanelsContainer
	{
		get { return _finishBattlePanelsContainer; }
	}

	public SettingsPanel settingsPanel
	{
		get { return _settingsPanel;  }
	}

	/// <summary>
	/// As with messagesPanel, the RatingPanel field is returned under the AbstractWindow base type.
	/// </summary>
	public AbstractWindow ratingPanel
	{
		get { return _ratingPanel;  }
	}

	public GUI.Billing.OfferPanel OfferPanel
	{
		get { return _offerPanel; }
	}

	public GUI.Billing.DiscountPanel DiscountPanel
	{
		get { return _discountPanel; }
	}

	public TournamentParticipatePanel ParticipatePanel
	{
		get  { return _participatePanel; }
	}

	public TournamentPanel TournamentPanel
	{
		get { return _tournamentPanel; }
	}

	//Game field
	public FieldBackground FieldBackground
	{
		get { return _fieldBackground; }
	}

	public SendManaPanel sendManaPanel
	{
		get { return _sendManaPanel; }
	}

	#endregion
}
