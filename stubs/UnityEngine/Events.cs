// Stand-in for UnityEngine.Events (Unity's UnityEvent and UnityAction delegates): listeners are held and invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        // Instantiate does not copy this list (as in Unity, runtime listeners stay with the original).
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);
        // As in Unity, every registration of the same target and method goes.
        public void RemoveListener(UnityAction call) => _calls.RemoveAll(c => c == call);

        // Listeners added or removed while invoking take effect from the next Invoke.
        public void Invoke()
        {
            foreach (var call in _calls.ToArray()) call();
        }
    }
}
