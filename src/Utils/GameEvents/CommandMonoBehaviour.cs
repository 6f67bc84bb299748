using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.GameEvents;
using UnityEngine;

namespace Utils.GameEvents
{
    /// <summary>
    /// Subscribes handlers to GameEvents on behalf of its owner and remembers them, so UnSubscribe
    /// needs only the event. Once this component is destroyed its handlers are no longer called and
    /// drop off their events.
    /// </summary>
    public class CommandMonoBehaviour : MonoBehaviour
    {
        private readonly Dictionary<object, List<Action>> _unsubscribers = new Dictionary<object, List<Action>>();

        public void Subscribe<T>(GameEvent<T> gameEvent, Action<T> handler) where T : GameEventArgs
        {
            Action<T> guarded = null;
            guarded = args =>
            {
                if (this == null)
                {
                    UnSubscribeAll();
                    return;
                }
                handler(args);
            };
            gameEvent.Subscribe(guarded);

            List<Action> unsubscribers;
            if (!_unsubscribers.TryGetValue(gameEvent, out unsubscribers))
            {
                unsubscribers = new List<Action>();
                _unsubscribers.Add(gameEvent, unsubscribers);
            }
            unsubscribers.Add(() => gameEvent.UnSubscribe(guarded));
        }

        /// <summary>
        /// Removes every handler this listener subscribed to the event.
        /// </summary>
        public void UnSubscribe<T>(GameEvent<T> gameEvent) where T : GameEventArgs
        {
            List<Action> unsubscribers;
            if (_unsubscribers.TryGetValue(gameEvent, out unsubscribers))
            {
                _unsubscribers.Remove(gameEvent);
                unsubscribers.ForEach(unsubscribe => unsubscribe());
            }
        }

        private void UnSubscribeAll()
        {
            foreach (var unsubscribers in _unsubscribers.Values)
            {
                unsubscribers.ForEach(unsubscribe => unsubscribe());
            }
            _unsubscribers.Clear();
        }

        private void OnDestroy()
        {
            UnSubscribeAll();
        }
    }
}
