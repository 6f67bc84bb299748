// Stand-in for the Unity engine's MonoBehaviour, coroutines and yield instructions (driven by UnityEngine.StandIn.Runner).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Hands coroutines and Invoke timers to Runner rather than to an engine loop. Each Coroutine
    /// stores what it waits on and when it may resume, for Runner to step through. Starting one
    /// logs an error and returns null when Alive fails or the object is inactive.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Alive(this) || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Runner.StartCoroutine(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Runner.FindMethod(GetType(), methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine) => Runner.StopCoroutines(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Runner.StopCoroutines(c => c.m_Owner == this && c.m_Routine == routine);
        public void StopAllCoroutines() => Runner.StopCoroutines(c => c.m_Owner == this);

        public void Invoke(string methodName, float time) => Runner.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Runner.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Runner.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Runner.CancelInvokes(this, methodName);
        public bool IsInvoking() => Runner.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => Runner.IsInvoking(this, methodName);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Finished, m_Stopped;
        internal object m_Wait;       // what the routine waits on: null (next frame), a WaitFor..., a WWW or a Coroutine
        internal double m_ResumeTime; // for WaitForSeconds
        internal int m_ResumeFrame;   // earliest frame to resume in (end-of-frame waits: the frame whose end it is)

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }
        internal bool Done => m_Finished || m_Stopped;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
