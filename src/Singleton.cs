using System;
using UnityEngine;

/// <summary>
/// One shared T per process. The first T created (by AddComponent, a prefab or Instance itself)
/// becomes the instance; a destroyed instance compares equal to null, so the next access makes a
/// new one. Registration happens in the constructor because subclasses declare their own Awake.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    protected Singleton()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
    }

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Create();
            }
            return _instance;
        }
    }

    public static T instance
    {
        get { return Instance; }
    }

    /// <summary>
    /// With [Prefab(path)] the prefab is instantiated and its T taken (or added); otherwise a new
    /// GameObject named after T carries it.
    /// </summary>
    private static T Create()
    {
        T component = null;
        var prefabAttribute = (PrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PrefabAttribute), true);
        if (prefabAttribute != null)
        {
            var prefab = Resources.Load<GameObject>(prefabAttribute.Path);
            if (prefab != null)
            {
                var go = Instantiate(prefab);
                go.name = typeof(T).Name;
                component = go.GetComponent<T>();
                if (component == null)
                {
                    component = go.AddComponent<T>();
                }
            }
        }
        if (component == null)
        {
            component = new GameObject(typeof(T).Name).AddComponent<T>();
        }
        return component;
    }
}
