using System;

/// <summary>
/// A barracks training queue: units complete one at a time, in queue order.
/// </summary>
public interface IArmyProductionProcess
{
    event Action OnQueueChange;
    event Action<int> OnQueueProgress;

    int oid { get; }
    int length { get; }
    int weight { get; }
    int duration { get; }

    int GetTimeSinceStart();
    Price GetSpeedupPrice();
    IArmyProductionQueueItem GetQueueItemByIndex(int index);
    IArmyProductionQueueItem GetQueueItemForLibraryItem(LibraryItem libraryItem);
}
