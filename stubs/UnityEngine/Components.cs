// Stand-in for Unity's engine components (Animator, AudioSource, AudioListener, ParticleSystem, Renderer, SpriteRenderer, MeshFilter,
// colliders, Camera, Canvas): nothing is drawn or played; each holds and records what it is told.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) => _params[name] = value;
        public void SetFloat(string name, float value) => _params[name] = value;
        // With no state machine here, a trigger stays set.
        // The clips are not here: the end event of the clip a trigger starts ("On<Trigger>Complete" on this object or
        // a parent) comes a short while later.
        public void SetTrigger(string name)
        {
            _params[name] = true;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.m_Components)
                    if (c is MonoBehaviour mb && mb.GetType().GetMethod("On" + name + "Complete", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null)
                    {
                        mb.Invoke("On" + name + "Complete", 0.25f);
                        return;
                    }
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        // True from Play until Stop (nothing plays here, so a clip never ends by itself).
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public sealed class ParticleSystem : Component
    {
        private MinMaxCurve _startSize = 1f, _startRotation = 0f;

        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        // As in Unity, a copy of the module still sets the particle system it came from.
        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }

            public MinMaxCurve startSize { get => _ps._startSize; set => _ps._startSize = value; }
            public MinMaxCurve startRotation { get => _ps._startRotation; set => _ps._startRotation = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }

    public class Renderer : Component
    {
        private static Material s_DefaultMaterial;
        private Material _shared;
        private bool _instanced;
        private readonly MaterialPropertyBlock _block = new MaterialPropertyBlock();

        // A renderer starts with Unity's shared default material.
        public Material sharedMaterial
        {
            get => _shared ?? (_shared = s_DefaultMaterial ?? (s_DefaultMaterial = new Material { name = "Default-Material" }));
            set { _shared = value; _instanced = false; }
        }

        // As in Unity, the first read makes a copy of the shared material for this renderer alone.
        public Material material
        {
            get
            {
                if (!_instanced) { _shared = new Material(sharedMaterial); _instanced = true; }
                return _shared;
            }
            set { _shared = value; _instanced = true; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.Bag.CopyFrom(_block.Bag);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.Bag.CopyFrom(properties.Bag);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        public Mesh mesh { get => _mesh ?? (_mesh = new Mesh()); set => _mesh = value; }
    }

    public class Collider : Component { }
    public sealed class MeshCollider : Collider { }
    public class Collider2D : Behaviour { }
    public sealed class PolygonCollider2D : Collider2D { }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        // The screen size in pixels (a 1334x750 landscape phone unless set).
        public int pixelWidth { get; set; } = 1334;
        public int pixelHeight { get; set; } = 750;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        // Orthographic camera at its transform position looking along +z: pixels from the screen's bottom-left corner, z the depth.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float halfW = orthographicSize * aspect;
            return new Vector3(((position.x - p.x) / halfW + 1f) * pixelWidth / 2f, ((position.y - p.y) / orthographicSize + 1f) * pixelHeight / 2f, position.z - p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float halfW = orthographicSize * aspect;
            return new Vector3(p.x + (position.x * 2f / pixelWidth - 1f) * halfW, p.y + (position.y * 2f / pixelHeight - 1f) * orthographicSize, p.z + position.z);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour { }
}
