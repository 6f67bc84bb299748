/*
 * Holds the static events that report loading: start and completion of two loading stages, a
 * string for each texture file loaded, and progress as a float, with or without text. Init must
 * run before any of them is used. It sets _inited before creating the events, so a second call
 * returns at once and keeps the existing instances.
 */
using Assets.Scripts.Utils.GameEvents;

public class LoaderEventAggregator
{
    private static bool _inited = false;

    /* start normal loading resources
    end normal loading resources */
    public static GameEvent<GameEventArgs> OnLoadingStart { get; private set; }
    public static GameEvent<GameEventArgs> OnLoadingCompleted { get; private set; }

    /* start normal loading resources
    end normal loading resources */
    public static GameEvent<GameEventArgs<int>> OnLoading2Start { get; private set; }
    /// <summary>
    /// Of the start events, only the second stage's carries an int. Both completion events carry no
    /// payload.
    /// </summary>
    public static GameEvent<GameEventArgs> OnLoading2Completed { get; private set; }

    public static GameEvent<GameEventArgs<string>> OnTextureFileLoaded { get; private set; }

    public static GameEvent<GameEventArgs<float, string>> OnProgressWithText { get; private set; }
    /// <summary>
    /// OnProgress and OnProgress2 share the same float payload type, so one handler signature fits
    /// either event.
    /// </summary>
    public static GameEvent<GameEventArgs<float>> OnProgress { get; private set; }
    public static GameEvent<GameEventArgs<float>> OnProgress2 { get; private set; }

    public static void Init()
    {
        if (_inited)
            return;
        _inited = true;
        OnLoadingStart = new GameEvent<GameEventArgs>();
        OnLoadingCompleted = new GameEvent<GameEventArgs>();
        OnLoading2Start = new GameEvent<GameEventArgs<int>>();
        OnLoading2Completed = new GameEvent<GameEventArgs>();
        OnTextureFileLoaded = new GameEvent<GameEventArgs<string>>();
        OnProgressWithText = new GameEvent<GameEventArgs<float, string>>();
        OnProgress = new GameEvent<GameEventArgs<float>>();
        OnProgress2 = new GameEvent<GameEventArgs<float>>();
    }
}
