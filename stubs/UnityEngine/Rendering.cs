// Stand-in for the Unity engine (not the engine itself): renderers, materials, shaders, textures, text
// assets, lights and cameras. Nothing is drawn: each keeps the values set on it.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool ownsMaterials;

        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = (Material[])value.Clone();
        }

        /// <summary>The first read gives this renderer its own copies of the shared materials, as Unity
        /// does; the setter takes the array given.</summary>
        public Material[] materials
        {
            get
            {
                if (!ownsMaterials)
                {
                    shared = System.Array.ConvertAll(shared, m => new Material(m));
                    ownsMaterials = true;
                }
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                ownsMaterials = true;
            }
        }

        internal override void Cloned()
        {
            ownsMaterials = false;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // Any name gives a shader here, made on first request and reused after; Unity returns
            // null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetInt(string name, int value) => floats[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture value) ? value : null;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Texture : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        /// <summary>A ray along the camera's forward axis from the viewport point, the viewport being one
        /// unit wide and high around the camera's position.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            return new Ray(transform.position + transform.right * (position.x - 0.5f) + transform.up * (position.y - 0.5f), transform.forward);
        }
    }
}
