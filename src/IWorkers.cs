/// <summary>
/// Worker counts shown on the HUD and checked before construction.
/// </summary>
public interface IWorkers
{
    int numOfWorkers { get; }
    int numOfFreeWorkers { get; }
}
