// Stand-in for the Unity engine: Material, Shader, Graphics, Renderer, LineRenderer, SpriteRenderer (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>
        /// Never returns null here: an unknown name gets a new shader, unlike Unity's Shader.Find,
        /// which gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        T Get<T>(string name)
        {
            object v;
            return props.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }

        public void SetFloat(string name, float value) => props[name] = value;
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);

        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m.props = new Dictionary<string, object>(props);
            return m;
        }
    }

    public static class Graphics
    {
        // Nothing is rendered, so there is nothing to copy.
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        // A renderer starts with its own default material, as one made in the editor does.
        public Material sharedMaterial
        {
            get { if (shared == null) shared = new Material((Shader)null); return shared; }
            set { shared = value; instanced = false; }
        }

        public Material material
        {
            get
            {
                // The copy keeps the source material's name in this stub; Unity appends "
                // (Instance)" to the name of the material it instantiates.
                if (!instanced) { shared = new Material(sharedMaterial); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        public int sortingLayerID { get; set; }
    }

    public class LineRenderer : Renderer
    {
        readonly List<Vector3> positions = new List<Vector3> { Vector3.zero, new Vector3(0, 0, 1) };

        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;

        public int positionCount
        {
            get => positions.Count;
            set
            {
                if (value < positions.Count) positions.RemoveRange(value, positions.Count - value);
                while (positions.Count < value) positions.Add(Vector3.zero);
            }
        }

        public void SetVertexCount(int count) => positionCount = count;
        /// <summary>
        /// Ignores both colours here, while Unity's SetColors sets the line's start and end
        /// colours.
        /// </summary>
        public void SetColors(Color start, Color end) { }
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Count) positions[index] = position;
            else Debug.LogError("LineRenderer.SetPosition index out of bounds!");
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < positions.Count ? positions[index] : Vector3.zero;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
