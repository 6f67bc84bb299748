using System;

/// <summary>
/// A one-at-a-time job (unit upgrade, spell upgrade, spell research) with its timer and speedup price.
/// </summary>
public interface IArmyProductionSingleProcess
{
    event Action OnProgress;
    event Action OnComplete;

    LibraryItem libraryItem { get; }
    bool isWorking { get; }
    int duration { get; }
    int timeLeft { get; }
    int TimeStart { get; }
    Price speedupPrice { get; }

    void StoreSpeedupCostAndTime();
    long StoredSpeedupCost { get; }
    int StoredSpeedupTime { get; }
    int StoredSpeedupTimeLeft { get; }
    Price StoredSpeedupPrice { get; }
}
