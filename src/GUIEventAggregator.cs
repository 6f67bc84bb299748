/*
 * Each property exposes one static GameEvent for a GUI click. Its type sets the payload that
 * handlers receive, such as a LibraryItem, a building, a message, a list of offers or plain
 * GameEventArgs. Init creates every event, and it must run before any code subscribes to or raises
 * one, because until then the properties hold null. Only Init can assign them, since the setters
 * are private. The _inited flag makes later Init calls do nothing, so the instances that handlers
 * are attached to are never replaced.
 */
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using Data.Messages;

public class GUIEventAggregator
{
    /// <summary>
    /// A single event carries the GameplayGUIHome.ButtonType value, so it covers every button of
    /// that type rather than one event per button.
    /// </summary>
    public static GameEvent<GameEventArgs<GameplayGUIHome.ButtonType>> ClickGameplayGUIHomeButton { get; private set; }
    public static GameEvent<GameEventArgs<LibraryItem>> ClickStoreItem { get; private set; }
    public static GameEvent<GameEventArgs<Shield>> ClickStoreShieldItem { get; private set; }
    public static GameEvent<GameEventArgs<ResourcesRefill, long, long>> ClickStoreResourceItem { get; private set; }
    public static GameEvent<GameEventArgs<LibraryItem, int, int>> ClickUnitHireItem { get; private set; }
    public static GameEvent<GameEventArgs<int>> ClickUnitHireSpeedup { get; private set; }
    public static GameEvent<GameEventArgs<LibraryItem>> ClickUnitUpgradeStart { get; private set; }
    /// <summary>
    /// Events typed with plain GameEventArgs carry no typed payload, so handlers for them get no
    /// item or value from the click.
    /// </summary>
    public static GameEvent<GameEventArgs> ClickUnitUpgradeFinish { get; private set; }
    public static GameEvent<GameEventArgs<LibraryItem>> ClickSpellResearch { get; private set; }
    public static GameEvent<GameEventArgs<LibraryItem>> ClickSpellUpgrade { get; private set; }
    public static GameEvent<GameEventArgs> ClickSpellUpgradingSpeedup { get; private set; }
    public static GameEvent<GameEventArgs<int, int>> ClickBuyTerritory { get; private set; }
    public static GameEvent<GameEventArgs<BaseBuilding>> ClickUpgradeBuildingPanelOk { get; private set; }
    /// <summary>
    /// Replay and revenge share the AbstractMessage payload type, so one handler signature fits
    /// both events.
    /// </summary>
    public static GameEvent<GameEventArgs<AbstractMessage>> OnClickMessageReplayButton { get; private set; }
	public static GameEvent<GameEventArgs<AbstractMessage>> OnClickMessageRevengeButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickFindVictimScreenOk { get; private set; }

    public static GameEvent<GameEventArgs<FieldGUIPopupButtonData>> ClickFieldGUIPopupButton { get; private set; }
    public static GameEvent<GameEventArgs<int>> ClickFieldGUIPopupBubble { get; private set; }
    public static GameEvent<GameEventArgs> ClickShieldTopPanelButton { get; private set; }

    public static GameEvent<GameEventArgs> ClickSkipBattleButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickSurrenderButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickAttackFinishPanelOkButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickArmyItem { get; private set; }
    public static GameEvent<GameEventArgs> ClickGoHomeButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickAttackPlayerButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickAttackMapsButton { get; private set; }
    public static GameEvent<GameEventArgs> ClickAttackClanButton { get; private set; }
    /// <summary>
    /// The payload is a List, so one raise delivers several ExtraResourcesQuickOffer entries at
    /// once.
    /// </summary>
    public static GameEvent<GameEventArgs<List<ExtraResourcesQuickOffer>>> ClickConfirmBuyExtraResources { get; private set; }
    public static GameEvent<GameEventArgs> ClickCancelExtraResources { get; private set; }
    public static GameEvent<GameEventArgs> ClickBuyReal { get; private set; }
    public static GameEvent<GameEventArgs<int>> ClickOfferAccept { get; private set; }
    public static GameEvent<GameEventArgs> ClickCancelBuyReal { get; private set; }
    public static GameEvent<GameEventArgs<WorldMapItem>> ClickWorldMapItem { get; private set; }

    public static GameEvent<GameEventArgs<Mission>> ClickMissionHelp { get; private set; }

    public static GameEvent<GameEventArgs> ClickUpgradeWorkersHousePanelOpen { get; private set; }

    /// <summary>
    /// Init reads this first and sets it only after every event has been assigned.
    /// </summary>
    private static bool _inited = false;

    /// <summary>
    /// A property declared above but not constructed here stays null for every caller, so each new
    /// event must get an assignment in this block.
    /// </summary>
    public static void Init()
    {
        // Without this guard, a second call would build new GameEvent objects. Handlers attached
        // to the old objects would then no longer get events raised through the properties.
        if (!_inited)
        {
            ClickGameplayGUIHomeButton = new GameEvent<GameEventArgs<GameplayGUIHome.ButtonType>>();
            ClickStoreItem = new GameEvent<GameEventArgs<LibraryItem>>();
            ClickStoreShieldItem = new GameEvent<GameEventArgs<Shield>>();
            ClickStoreResourceItem = new GameEvent<GameEventArgs<ResourcesRefill, long, long>>();
            ClickUnitHireItem = new GameEvent<GameEventArgs<LibraryItem, int, int>>();
            ClickUnitHireSpeedup = new GameEvent<GameEventArgs<int>>();
            ClickUnitUpgradeStart = new GameEvent<GameEventArgs<LibraryItem>>();
            ClickUnitUpgradeFinish = new GameEvent<GameEventArgs>();
            ClickSpellResearch = new GameEvent<GameEventArgs<LibraryItem>>();
            ClickSpellUpgrade = new GameEvent<GameEventArgs<LibraryItem>>();
            ClickSpellUpgradingSpeedup = new GameEvent<GameEventArgs>();
            ClickBuyTerritory = new GameEvent<GameEventArgs<int, int>>();
            ClickUpgradeBuildingPanelOk = new GameEvent<GameEventArgs<BaseBuilding>>();
            ClickFindVictimScreenOk = new GameEvent<GameEventArgs>();

			OnClickMessageReplayButton = new GameEvent<GameEventArgs<AbstractMessage>>();
			OnClickMessageRevengeButton = new GameEvent<GameEventArgs<AbstractMessage>>();

			ClickFieldGUIPopupButton = new GameEvent<GameEventArgs<FieldGUIPopupButtonData>>();
			ClickFieldGUIPopupBubble = new GameEvent<GameEventArgs<int>>();
			ClickShieldTopPanelButton = new GameEvent<GameEventArgs>();

            ClickSkipBattleButton = new GameEvent<GameEventArgs>();
            ClickSurrenderButton = new GameEvent<GameEventArgs>();
            ClickAttackFinishPanelOkButton = new GameEvent<GameEventArgs>();
            ClickArmyItem = new GameEvent<GameEventArgs>();
            ClickGoHomeButton = new GameEvent<GameEventArgs>();
            ClickAttackPlayerButton = new GameEvent<GameEventArgs>();
            ClickAttackMapsButton = new GameEvent<GameEventArgs>();
            ClickAttackClanButton = new GameEvent<GameEventArgs>();
            ClickConfirmBuyExtraResources = new GameEvent<GameEventArgs<List<ExtraResourcesQuickOffer>>>();
            ClickCancelExtraResources = new GameEvent<GameEventArgs>();
            // ClickCancelBuyReal is created before ClickBuyReal, unlike the order of the
            // declarations. The order has no effect, because no assignment here reads another
            // property.
            ClickCancelBuyReal = new GameEvent<GameEventArgs>();
            ClickBuyReal = new GameEvent<GameEventArgs>();
            ClickOfferAccept = new GameEvent<GameEventArgs<int>>();
            ClickWorldMapItem = new GameEvent<GameEventArgs<WorldMapItem>>();
            ClickMissionHelp = new GameEvent<GameEventArgs<Mission>>();
            ClickUpgradeWorkersHousePanelOpen = new GameEvent<GameEventArgs>();

            // This is set last, after all the assignments, so the flag is true only once every
            // property is non-null.
            _inited = true;
        }
    }
}
