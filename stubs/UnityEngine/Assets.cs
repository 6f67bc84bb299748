// Stand-in for Unity's asset types (Texture, Texture2D, RenderTexture and Graphics.Blit, Sprite, TextAsset, AudioClip, Material, MaterialPropertyBlock, Mesh,
// RuntimeAnimatorController, ScriptableObject/StateMachineBehaviour). Each has a public parameterless constructor for blank placeholders.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int _width, _height;

        public virtual int width => _width;
        public virtual int height => _height;
    }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        public Texture2D(int width, int height) { _width = width; _height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        // No pixels are kept here: resizing changes the size only.
        public bool Resize(int width, int height) { _width = width; _height = height; return true; }
        /// <summary>
        /// Empty here: Unity's Apply uploads the changed pixels to the GPU, and no pixels are kept
        /// here to upload.
        /// </summary>
        public void Apply() { }
        // Reads from RenderTexture.active; with no pixels kept there is nothing to copy.
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Always a new texture here, with only the size set; Unity may hand back a pooled texture
        /// with matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture { _width = width, _height = height }; }
        /// <summary>
        /// Does nothing here; in Unity it returns the texture to the pool that GetTemporary draws
        /// from.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        // Draws source into dest; no pixels are kept, so nothing changes.
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner, as in Unity.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        // In world units around the pivot.
        public Bounds bounds
        {
            get
            {
                var b = new Bounds();
                float minX = -pivot.x / pixelsPerUnit, minY = -pivot.y / pixelsPerUnit;
                b.SetMinMax(new Vector3(minX, minY, -0.1f), new Vector3(minX + rect.width / pixelsPerUnit, minY + rect.height / pixelsPerUnit, 0.1f));
                return b;
            }
        }

        // pivot is normalised (0..1 of the rect), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit
        };
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text ?? ""; }

        public string text { get; }
        public byte[] bytes => Encoding.UTF8.GetBytes(text);
        public override string ToString() => text;
    }

    public class AudioClip : Object
    {
        // A blank clip holds no samples, so its length is 0.
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    // Shader properties by name (colours, floats, vectors, matrices).
    internal sealed class PropertyBag
    {
        internal readonly Dictionary<string, object> Props = new Dictionary<string, object>();

        internal void Set(string name, object value) => Props[name] = value;
        internal void CopyFrom(PropertyBag other)
        {
            Props.Clear();
            foreach (var p in other.Props) Props[p.Key] = p.Value;
        }
    }

    public class Material : Object
    {
        private readonly PropertyBag _props = new PropertyBag();

        public Material() { }

        public Material(Material source)
        {
            if (source == null) return;
            name = source.name;
            _props.CopyFrom(source._props);
        }

        public void SetColor(string name, Color value) => _props.Set(name, value);
        public void SetFloat(string name, float value) => _props.Set(name, value);
        public void SetVector(string name, Vector4 value) => _props.Set(name, value);
        public void SetMatrix(string name, Matrix4x4 value) => _props.Set(name, value);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertyBag Bag = new PropertyBag();

        public bool isEmpty => Bag.Props.Count == 0;
        public void SetColor(string name, Color value) => Bag.Set(name, value);
        public void SetFloat(string name, float value) => Bag.Set(name, value);
        public void Clear() => Bag.Props.Clear();
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// Unlike Unity, whose mesh arrays are copied on each read and write, these hand out and
        /// keep the array itself, so writing into a returned array changes the mesh.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class RuntimeAnimatorController : Object { }

    public class ScriptableObject : Object { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
