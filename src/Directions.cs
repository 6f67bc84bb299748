/// <summary>
/// Builds the Direction instances. Called at game start; later calls change nothing.
/// </summary>
public static class Directions
{
    private static bool _initialized;

    public static void Init()
    {
        if (_initialized)
        {
            return;
        }
        _initialized = true;
        Direction.Build();
    }
}
