/// <summary>
/// What the home simulation tells the GUI and the store permits about the village.
/// </summary>
public interface ISimContainerInfo
{
    int castleLevel { get; }
    int barracksLevel { get; }
    bool isShieldActive { get; }
    IArmyManager army { get; }
    IWorkers workers { get; }
}
