// Stand-in for the Unity engine's object model: Object, Component, Behaviour, GameObject and the attributes that drive them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.StandIn;

#pragma warning disable SYSLIB0050 // the NotSerialized and Serializable flags are what Unity's serializer reads

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool m_Destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value;

        internal static bool Alive(Object o) => (object)o != null && !o.m_Destroyed;

        // As in Unity: a destroyed object compares equal to null (and to any other destroyed object).
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !Alive(a), bNull = !Alive(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Instantiate(original, parent, worldPositionStays, true);

        // Destruction happens at the end of the current frame, as in Unity.
        public static void Destroy(Object obj)
        {
            if ((object)obj != null) Runner.QueueDestroy(obj);
        }

        public static void DestroyObject(Object obj) => Destroy(obj);
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetName() => m_GameObject?.name;
        internal override void SetName(string value) { if ((object)m_GameObject != null) m_GameObject.name = value; }
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                // Only turning a behaviour on is reported here: setting enabled to false sends no
                // OnDisable, whereas Unity calls OnDisable when an enabled behaviour on an active
                // object is disabled.
                if (value && this is MonoBehaviour mb && mb.m_Awoken && Alive(mb) && gameObject.activeInHierarchy) Runner.Send(mb, "OnEnable");
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        internal bool m_IsAsset; // a prefab asset (Resources.Load): never part of the running scene
        internal bool m_Blank;   // a blank placeholder for a missing prefab or scene object: it has whatever component is asked of it
        internal bool m_Loaded;  // a prefab file (Resources.Load) or its copy: what its fields point at are other prefabs
        private readonly Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        // There are no scenes here, so any object may end up in a UI hierarchy: each one carries a RectTransform.
        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new RectTransform { m_GameObject = this };
            m_Components.Add(m_Transform);
            Runner.Register(this);
        }

        public bool activeSelf => m_Active;
        public bool activeInHierarchy =>
            m_Active && !m_IsAsset && !m_Destroyed && ((object)m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        public GameObject gameObject => this;
        public int layer { get; set; }
        public Transform transform => m_Transform;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_Transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: '" + type + "' is not a component that can be added");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            c.m_GameObject = this;
            m_Components.Add(c);
            Placeholders.Fill(c);
            if (c is MonoBehaviour mb)
            {
                Runner.Register(mb);
                if (activeInHierarchy) Runner.Awaken(mb);
            }
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return m_Blank && !type.IsAbstract && typeof(Component).IsAssignableFrom(type) ? AddComponent(type) : null;
        }

        // As in Unity: depth first, only on active GameObjects.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            Component c = GetComponent(typeof(T));
            if (c != null) return (T)(object)c;
            foreach (Transform child in m_Transform.m_Children)
            {
                T found = child.m_GameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) Runner.ActiveChanged(this, !was);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Only the one-type constructor exists here, so m_Type1 and m_Type2 stay null and each
        /// attribute adds a single required type; Unity's RequireComponent also has constructors
        /// that take two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    // Where a scene or prefab would have filled a serialized field, a blank object of the field's type goes in: a child
    // of the filled object, or, on a prefab file's component, a prefab of its own outside the running scene.
    internal static class Placeholders
    {
        private static readonly List<Type> s_Chain = new List<Type>();

        internal static void Fill(Component c)
        {
            s_Chain.Add(c.GetType());
            try
            {
                foreach (FieldInfo f in Cloner.Fields(c.GetType()))
                {
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly || !Cloner.IsSerialized(f) || f.GetValue(c) != null) continue;
                    object blank = Blank(f.FieldType, f.Name, c.gameObject.m_Loaded ? null : c.gameObject);
                    if (blank != null) f.SetValue(c, blank);
                }
            }
            finally { s_Chain.RemoveAt(s_Chain.Count - 1); }
        }

        private static object Blank(Type t, string name, GameObject owner)
        {
            if (t.IsArray && t.GetElementType() == typeof(AudioClip)) return new[] { new AudioClip { name = name } }; // missing sounds: one blank clip
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (!typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || s_Chain.Contains(t)) return null;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var go = new GameObject(name) { m_Blank = true, m_IsAsset = owner == null };
                if (owner != null) go.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) return go;
                return go.AddComponent(t);
            }
            try { var o = (Object)Activator.CreateInstance(t, true); o.name = name; return o; }
            catch (Exception) { return null; }
        }
    }

    // Instantiate: a deep copy of a GameObject hierarchy; references into the copied hierarchy point at the copies.
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        // Instance fields below the engine's base classes (whose bookkeeping is not copied).
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                return s_Fields[type] = list.ToArray();
            }
        }

        // What Unity serializes: public or [SerializeField], not static, readonly, const or [NonSerialized].
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        private static bool IsDelegate(Type t) =>
            typeof(Delegate).IsAssignableFrom(t) || (t.IsArray && IsDelegate(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && IsDelegate(t.GetGenericArguments()[0]));

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, bool hasParent)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = Shell(source, map, pairs);
            root.m_Loaded = source.m_Loaded;
            root.name = source.name + "(Clone)";
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            Transform rt = root.transform, st = source.transform;
            if (hasParent && (object)parent != null)
            {
                rt.SetParent(parent, false);
                // Only the world position and rotation are restored here, and the copy keeps the
                // source's local scale; Unity, placing the copy in world space, also keeps its
                // world scale under the new parent.
                if (worldPositionStays) { rt.position = st.position; rt.rotation = st.rotation; }
            }
            else { rt.position = st.position; rt.rotation = st.rotation; }
            if (root.activeInHierarchy) Runner.ActiveChanged(root, true);
            return (Object)map[original];
        }

        private static GameObject Shell(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name) { m_Active = src.m_Active, layer = src.layer, m_Blank = src.m_Blank };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyFrom(src.transform);
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                if (copy is MonoBehaviour mb) Runner.Register(mb);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.m_Children)
                Shell(child.m_GameObject, map, pairs).transform.Attach(go.transform);
            return go;
        }

        // Unity copies the serialized state; the stand-in's own engine classes have all their state copied.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).m_Enabled = b.m_Enabled;
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                if (f.IsStatic || f.IsLiteral || IsDelegate(f.FieldType)) continue;
                if (f.DeclaringType.Assembly != typeof(Object).Assembly && !IsSerialized(f)) continue;
                object v = CopyValue(f.GetValue(src), map);
                if (v != Keep) f.SetValue(dst, v);
            }
        }

        private static readonly object Keep = new object(); // a value Unity would not serialize: the copy keeps its own

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v; // outside the copied hierarchy
            Type t = v.GetType();
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), map); na.SetValue(e == Keep ? a.GetValue(i) : e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) { object c = CopyValue(e, map); nl.Add(c == Keep ? e : c); }
                return nl;
            }
            if (v is Delegate) return v;
            if (t.Assembly != typeof(Object).Assembly && ((t.Attributes & TypeAttributes.Serializable) == 0 || t.Assembly == typeof(object).Assembly)) return Keep;
            object copy;
            try { copy = Activator.CreateInstance(t, true); }
            catch (Exception) { return v; }
            // Recording the copy in the map makes two fields that share one serializable object
            // share one copy; Unity's serializer (without SerializeReference) writes each field
            // out separately, so in Unity they would become separate copies.
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
