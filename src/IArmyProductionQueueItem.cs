/// <summary>
/// One entry of a training queue: an item and how many of it are still queued.
/// </summary>
public interface IArmyProductionQueueItem
{
    LibraryItem libraryItem { get; }
    int count { get; }
    int durationOfOne { get; }
}
