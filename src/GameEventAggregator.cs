/*
 * Holds the game's event channels as static properties, one per kind of game event, each typed by
 * the arguments its listeners receive. Every property stays null until Init runs, so Init must be
 * called before any code subscribes to or raises an event. The private setters mean only Init
 * assigns them, and the _inited flag makes later calls to Init do nothing.
 */
using Assets.Scripts.Utils.GameEvents;
using Data.Messages;

public class GameEventAggregator
{
    public static GameEvent<GameEventArgs<string>> OnVillageRenamed { get; private set; }

    #region SimDataLoading

    /// <summary>
    /// The two load requests differ in payload: the attack request carries only the plain
    /// GameEventArgs, while the replay request carries an AttackMessage.
    /// </summary>
    public static GameEvent<GameEventArgs> SimDataLoadRequestBattleAttack { get; private set; }
    public static GameEvent<GameEventArgs<AttackMessage>> SimDataLoadRequestBattleReplay { get; private set; }
    public static GameEvent<GameEventArgs<IResponseData>> SimDataLoadRequestResponse { get; private set; }

    #endregion

    public static GameEvent<GameEventArgs<ISimContainerInfo>> OnSimulationStarted { get; private set; }

    public static GameEvent<GameEventArgs<BaseBuilding, BuildingState>> OnBuildingStateChanged { get; private set; }
    public static GameEvent<GameEventArgs<BaseBuilding>> OnBuildingWorkStart { get; private set; }
    public static GameEvent<GameEventArgs<BaseBuilding>> OnBuildingWorkFinish { get; private set; }
    public static GameEvent<GameEventArgs<BaseBuilding>> OnBuildingProduced { get; private set; }

    /// <summary>
    /// The increase and decrease events share the same four-value argument shape, so one handler
    /// signature fits both.
    /// </summary>
    public static GameEvent<GameEventArgs<int, LibraryItem, int, uint>> OnUnitHireQueueIncreased { get; private set; }
    public static GameEvent<GameEventArgs<int, LibraryItem, int, uint>> OnUnitHireQueueDecreased { get; private set; }
    public static GameEvent<GameEventArgs<int, LibraryItem, uint>> OnUnitHireCompleted { get; private set; }
    /// <summary>
    /// This event has the same argument types as OnUnitHireCompleted but is a separate instance
    /// created in Init, so the two remain distinct channels.
    /// </summary>
    public static GameEvent<GameEventArgs<int, LibraryItem, uint>> OnUnitHiringCompleted { get; private set; }

    public static GameEvent<GameEventArgs<BaseBuilding>> OnBuildingSelected { get; private set; }
    public static GameEvent<GameEventArgs<BaseBuilding>> OnBuildingUnselected { get; private set; }

    public static GameEvent<GameEventArgs> OnCameraMoved { get; private set; }

    public static GameEvent<GameEventArgs<string, long>> OnInventoryItemAmountChanged { get; private set; }
    public static GameEvent<GameEventArgs<string, long>> OnInventoryItemLimitChanged { get; private set; }

    public static GameEvent<GameEventArgs<long>> OnPlayerLevelChanged { get; private set; }

    /// <summary>
    /// Static, so it is shared by every caller for the life of the application domain.
    /// </summary>
    private static bool _inited = false;

    public static void Init()
    {
        // Without this guard, a second call would replace every event with a new instance, and
        // listeners attached to the old instances would no longer be reachable through these
        // properties.
        if (_inited)
        {
            return;
        }

        OnVillageRenamed = new GameEvent<GameEventArgs<string>>();
        SimDataLoadRequestBattleAttack = new GameEvent<GameEventArgs>();
        SimDataLoadRequestBattleReplay = new GameEvent<GameEventArgs<AttackMessage>>();
        SimDataLoadRequestResponse = new GameEvent<GameEventArgs<IResponseData>>();

        OnSimulationStarted = new GameEvent<GameEventArgs<ISimContainerInfo>>();

        OnBuildingStateChanged = new GameEvent<GameEventArgs<BaseBuilding, BuildingState>>();
        OnBuildingWorkStart = new GameEvent<GameEventArgs<BaseBuilding>>();
        OnBuildingWorkFinish = new GameEvent<GameEventArgs<BaseBuilding>>();
        OnBuildingProduced = new GameEvent<GameEventArgs<BaseBuilding>>();

        OnUnitHireQueueIncreased = new GameEvent<GameEventArgs<int, LibraryItem, int, uint>>();
        OnUnitHireQueueDecreased = new GameEvent<GameEventArgs<int, LibraryItem, int, uint>>();
        OnUnitHireCompleted = new GameEvent<GameEventArgs<int, LibraryItem, uint>>();
        OnUnitHiringCompleted = new GameEvent<GameEventArgs<int, LibraryItem, uint>>();

        OnBuildingSelected = new GameEvent<GameEventArgs<BaseBuilding>>();
        OnBuildingUnselected = new GameEvent<GameEventArgs<BaseBuilding>>();

        OnCameraMoved = new GameEvent<GameEventArgs>();

        OnInventoryItemAmountChanged = new GameEvent<GameEventArgs<string, long>>();
        OnInventoryItemLimitChanged = new GameEvent<GameEventArgs<string, long>>();

        OnPlayerLevelChanged = new GameEvent<GameEventArgs<long>>();

        // Set only after every assignment; if a constructor throws before this point, the flag
        // stays false and the next call to Init creates all events again.
        _inited = true;
    }
}
