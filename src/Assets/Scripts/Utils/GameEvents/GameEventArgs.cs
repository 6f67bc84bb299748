/*
 * Every form derives from the plain GameEventArgs, so any of them meets GameEvent's constraint.
 * The setters are private, so only the constructors set the values, and every handler of one push
 * receives the same object.
 */
namespace Assets.Scripts.Utils.GameEvents
{
    /// <summary>
    /// Arguments of a GameEvent. The plain form carries nothing; the generic forms carry one to four
    /// values in the order the pusher gives them.
    /// </summary>
    public class GameEventArgs
    {
        /// <summary>
        /// One shared instance for events that carry nothing, so pushers need not create a new one
        /// each time.
        /// </summary>
        public static readonly GameEventArgs Empty = new GameEventArgs();
    }

    public class GameEventArgs<T> : GameEventArgs
    {
        /// <summary>
        /// Handlers read this as args.Value, for example the button type in the home button bar
        /// event.
        /// </summary>
        public T Value { get; private set; }

        public GameEventArgs(T value)
        {
            Value = value;
        }
    }

    public class GameEventArgs<T1, T2> : GameEventArgs
    {
        public T1 Value1 { get; private set; }
        public T2 Value2 { get; private set; }

        public GameEventArgs(T1 value1, T2 value2)
        {
            Value1 = value1;
            Value2 = value2;
        }
    }

    public class GameEventArgs<T1, T2, T3> : GameEventArgs
    {
        public T1 Value1 { get; private set; }
        public T2 Value2 { get; private set; }
        public T3 Value3 { get; private set; }

        public GameEventArgs(T1 value1, T2 value2, T3 value3)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
        }
    }

    public class GameEventArgs<T1, T2, T3, T4> : GameEventArgs
    {
        public T1 Value1 { get; private set; }
        public T2 Value2 { get; private set; }
        public T3 Value3 { get; private set; }
        public T4 Value4 { get; private set; }

        public GameEventArgs(T1 value1, T2 value2, T3 value3, T4 value4)
        {
            Value1 = value1;
            Value2 = value2;
            Value3 = value3;
            Value4 = value4;
        }
    }
}
