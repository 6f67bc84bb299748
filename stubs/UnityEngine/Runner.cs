// Stand-in for the Unity engine's player loop: UnityEngine.StandIn.Runner advances frames; also Time, Input (keys and the touch screen), Touch and KeyCode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine.StandIn
{
    // The frame loop that Unity's player would run. The example and the tests call it to advance frames.
    public static class Runner
    {
        // Every Debug.LogError / Debug.LogException message since the last Reset.
        public static readonly List<string> Errors = new List<string>();
        public static bool QuitRequested { get; internal set; }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Name;
            public double Time;
            public float Repeat;
            public bool Cancelled;
        }

        private static readonly HashSet<GameObject> s_Objects = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        private static int s_Frame, s_FixedSteps;
        private static bool s_BeforeEndOfFrame;

        // One frame: Start for new behaviours, FixedUpdate steps, Update, coroutines, Invoke timers, end of frame, Destroy.
        public static void Step(float deltaTime = 1f / 60f)
        {
            s_Frame++;
            s_BeforeEndOfFrame = true;
            Time.s_DeltaTime = deltaTime;
            Time.s_Time += deltaTime;
            s_KeysUp.Clear();
            s_KeysUp.UnionWith(s_PendingKeys);
            s_PendingKeys.Clear();
            Input.NextFrame();
            RunStarts();
            // Nothing caps the fixed steps per frame here, so Step(1f) runs 50 FixedUpdate steps
            // of 0.02 s each. Unity limits the time one frame may add by Time.maximumDeltaTime.
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1e-6)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                s_FixedSteps++;
                Time.s_InFixed = true;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                    if (Updates(b)) Send(b, "FixedUpdate");
                ResumeCoroutines(1);
                Time.s_InFixed = false;
            }
            RunStarts();
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (Updates(b)) Send(b, "Update");
            ResumeCoroutines(0);
            // This loop never sends LateUpdate. Unity's player sends it every frame after Update
            // and after the coroutines resumed there.
            RunInvokes();
            s_BeforeEndOfFrame = false;
            ResumeCoroutines(2);
            for (int pass = 0; s_DestroyQueue.Count > 0 && pass < 100; pass++)
            {
                Object[] queue = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.Done);
            s_Invokes.RemoveAll(e => e.Cancelled);
            s_KeysUp.Clear();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        // Steps frames (sleeping about 1 ms between them so real HTTP can finish) until done() or the wall-clock limit.
        public static bool RunUntil(Func<bool> done, float maxWallSeconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > maxWallSeconds) return false;
                Step();
                Thread.Sleep(1);
            }
            return true;
        }

        // Key released during the next frame: Input.GetKeyUp(key) is true for that one frame.
        public static void PressKey(KeyCode key) => s_PendingKeys.Add(key);

        // Finger on the touch screen at the pixel position (from the bottom-left corner) during the next frame; a finger
        // not put again lifts in the frame after that.
        public static void PutFinger(int fingerId, Vector2 position) => Input.s_Pending.Add(new Touch { fingerId = fingerId, position = position });

        // Sends OnApplicationPause(paused) to every active behaviour, as the player does when the app goes to the background.
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (Object.Alive(b) && b.m_Awoken && b.gameObject.activeInHierarchy) Send(b, "OnApplicationPause", paused);
        }

        // Boots fresh: every object destroyed, timers and coroutines dropped, PlayerPrefs cleared, Time and Errors reset.
        public static void Reset()
        {
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_KeysUp.Clear();
            s_PendingKeys.Clear();
            Input.s_Touches.Clear();
            Input.s_Pending.Clear();
            s_Frame = s_FixedSteps = 0;
            Time.Reset();
            PlayerPrefs.Clear();
            Resources.ClearCache();
            lock (Errors) Errors.Clear();
            QuitRequested = false;
        }

        internal static void Register(GameObject go) => s_Objects.Add(go);
        internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);
        internal static void QueueDestroy(Object o) => s_DestroyQueue.Add(o);

        private static bool Updates(MonoBehaviour b) => b.m_Started && b.m_Enabled && !b.m_Destroyed && b.gameObject.activeInHierarchy;

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (b.m_Started || !b.m_Awoken || !b.m_Enabled || b.m_Destroyed || !b.gameObject.activeInHierarchy) continue;
                    b.m_Started = any = true;
                    Send(b, "Start");
                }
                if (!any) break;
            }
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
            }
            if (mb.m_Enabled && Object.Alive(mb) && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        // A GameObject became active (Awake/OnEnable below it) or inactive (its coroutines stop) in the hierarchy.
        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!go.activeInHierarchy) return;
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) Awaken(mb);
                }
                foreach (Transform child in go.transform.m_Children.ToArray())
                    if (child.m_GameObject.m_Active && go.activeInHierarchy) ActiveChanged(child.m_GameObject, true);
            }
            else
            {
                // Going inactive only stops coroutines here. Unity also sends OnDisable to each
                // enabled behaviour below the object that became inactive.
                var owners = new HashSet<MonoBehaviour>(ReferenceEqualityComparer.Instance);
                Collect(go, owners);
                StopCoroutines(c => owners.Contains(c.m_Owner));
            }
        }

        private static void Collect(GameObject go, HashSet<MonoBehaviour> into)
        {
            foreach (Component c in go.m_Components)
                if (c is MonoBehaviour mb) into.Add(mb);
            foreach (Transform child in go.transform.m_Children) Collect(child.m_GameObject, into);
        }

        private static void DestroyNow(Object o)
        {
            // Destroying sends no OnDisable or OnDestroy message here, unlike Unity, which sends
            // both to the destroyed behaviours that had become active.
            if (o.m_Destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.m_GameObject);
                go.transform.Attach(null);
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
                s_Objects.Remove(go);
            }
            else if (o is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
            }
            else o.m_Destroyed = true;
        }

        // Message and Invoke targets: a method of that name (any access) declared anywhere below MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
            return s_Methods[key] = found;
        }

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
            if (m != null) Call(mb, m, args);
        }

        // An exception in a callback is logged and the loop goes on, as in Unity.
        private static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (r is IEnumerator e && m.Name == "Start") mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void StartCoroutine(Coroutine co)
        {
            s_Coroutines.Add(co);
            Advance(co);
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Coroutines)
                if (!c.Done && match(c)) c.m_Stopped = true;
        }

        private static void Advance(Coroutine co)
        {
            if (co.Done) return;
            bool more;
            try { more = co.m_Routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (co.m_Stopped) return;
            if (!more)
            {
                co.m_Finished = true;
                foreach (Coroutine w in s_Coroutines.ToArray())
                    if (w.m_Wait == co && !w.Done && Object.Alive(w.m_Owner)) Advance(w);
                return;
            }
            object y = co.m_Routine.Current;
            co.m_Wait = y;
            co.m_ResumeFrame = s_Frame + 1;
            if (y is WaitForSeconds ws) co.m_ResumeTime = Time.s_Time + ws.m_Seconds;
            else if (y is WaitForFixedUpdate) co.m_ResumeFrame = s_FixedSteps + 1;
            else if (y is WaitForEndOfFrame) co.m_ResumeFrame = s_BeforeEndOfFrame ? s_Frame : s_Frame + 1;
            else if (y is IEnumerator nested)
            {
                Coroutine child = co.m_Owner.StartCoroutine(nested);
                co.m_Wait = child == null || child.m_Finished ? null : child;
            }
        }

        // phase 0: after Update; 1: after a FixedUpdate step; 2: end of frame.
        private static void ResumeCoroutines(int phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.Done) continue;
                if (!Object.Alive(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy) { co.m_Stopped = true; continue; }
                bool ready;
                switch (co.m_Wait)
                {
                    case WaitForFixedUpdate _: ready = phase == 1 && s_FixedSteps >= co.m_ResumeFrame; break;
                    case WaitForEndOfFrame _: ready = phase == 2 && s_Frame >= co.m_ResumeFrame; break;
                    default:
                        ready = phase == 0 && s_Frame >= co.m_ResumeFrame;
                        if (co.m_Wait is WaitForSeconds) ready &= Time.s_Time >= co.m_ResumeTime - 1e-6;
                        else if (co.m_Wait is WWW www) ready &= www.isDone;
                        else if (co.m_Wait is Coroutine child) ready &= child.m_Finished;
                        break;
                }
                if (ready) Advance(co);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat) =>
            s_Invokes.Add(new InvokeEntry { Owner = owner, Name = name, Time = Time.s_Time + time, Repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (e.Owner == owner && (name == null || e.Name == name)) e.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name) =>
            s_Invokes.Exists(e => !e.Cancelled && e.Owner == owner && (name == null || e.Name == name));

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Cancelled) continue;
                if (!Object.Alive(e.Owner)) { e.Cancelled = true; continue; }
                if (Time.s_Time < e.Time - 1e-6) continue;
                if (e.Repeat > 0f) e.Time += e.Repeat;
                else e.Cancelled = true;
                MethodInfo m = FindMethod(e.Owner.GetType(), e.Name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called.");
                else Call(e.Owner, m, Array.Empty<object>());
            }
        }
    }
}

namespace UnityEngine
{
    // Simulated time: each Runner.Step moves it on by its deltaTime; realtimeSinceStartup follows it too, so timers can be run forward.
    public static class Time
    {
        internal static double s_Time, s_FixedTime;
        internal static float s_DeltaTime;
        internal static bool s_InFixed;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        /// <summary>
        /// Here this is fixed at 0.02 s and has no setter. In Unity, 0.02 s is only the default and
        /// the value can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float fixedTime => (float)s_FixedTime;
        public static float realtimeSinceStartup => (float)s_Time;

        internal static void Reset()
        {
            s_Time = s_FixedTime = 0;
            s_DeltaTime = 0f;
            s_InFixed = false;
        }
    }

    // The touch screen: the fingers a test or driver put on it for this frame (StandIn.Runner.PutFinger), in the order they went down.
    public static class Input
    {
        internal static readonly List<Touch> s_Touches = new List<Touch>();
        internal static readonly List<Touch> s_Pending = new List<Touch>();

        public static bool GetKeyUp(KeyCode key) => StandIn.Runner.s_KeysUp.Contains(key);
        public static int touchCount => s_Touches.Count;
        public static Touch GetTouch(int index) => s_Touches[index];

        // A new frame: a finger put again moved (or stayed), a new one began, one not put again ended (reported this frame only).
        internal static void NextFrame()
        {
            var touches = new List<Touch>();
            foreach (Touch was in s_Touches)
            {
                if (was.phase == TouchPhase.Ended) continue;
                int i = s_Pending.FindIndex(t => t.fingerId == was.fingerId);
                Touch now = i < 0 ? was : s_Pending[i];
                Vector2 delta = now.position - was.position;
                now.deltaPosition = delta;
                now.deltaTime = Time.deltaTime;
                // tapCount is always 1 in this stub, while Unity counts quick repeated taps at the
                // same spot.
                now.tapCount = 1;
                now.phase = i < 0 ? TouchPhase.Ended : delta.x == 0f && delta.y == 0f ? TouchPhase.Stationary : TouchPhase.Moved;
                touches.Add(now);
            }
            foreach (Touch put in s_Pending)
            {
                if (touches.Exists(t => t.fingerId == put.fingerId)) continue;
                Touch began = put;
                began.tapCount = 1;
                began.phase = TouchPhase.Began;
                touches.Add(began);
            }
            s_Pending.Clear();
            s_Touches.Clear();
            s_Touches.AddRange(touches);
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these two of Unity's key codes exist here. Escape has the same value it has in
        /// Unity.
        /// </summary>
        None = 0,
        Escape = 27
    }
}
