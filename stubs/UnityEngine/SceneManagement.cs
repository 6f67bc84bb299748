// Stand-in for UnityEngine.SceneManagement (Unity's scene manager): no extra scene is ever loaded here, so the events never fire.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public class SceneManager
    {
#pragma warning disable 67
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
#pragma warning restore 67
    }
}
