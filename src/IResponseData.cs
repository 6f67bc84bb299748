/// <summary>
/// Marks the parsed reply of a load process (player, rival, replay, friend) that starts a simulation.
/// </summary>
public interface IResponseData
{
}
