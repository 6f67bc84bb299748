using System;
using System.Collections.Generic;

namespace Assets.Scripts.Utils.GameEvents
{
    /// <summary>
    /// A typed event: Push calls every subscribed handler in subscription order. Handlers may
    /// subscribe or unsubscribe while a push runs; the push works on the list as it was when it began.
    /// </summary>
    public class GameEvent<T> where T : GameEventArgs
    {
        private readonly List<Action<T>> _handlers = new List<Action<T>>();

        public void Subscribe(Action<T> handler)
        {
            _handlers.Add(handler);
        }

        public void UnSubscribe(Action<T> handler)
        {
            _handlers.Remove(handler);
        }

        public void Push(T args)
        {
            foreach (var handler in _handlers.ToArray())
            {
                handler(args);
            }
        }
    }
}
