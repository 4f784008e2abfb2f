// Stand-in for Unity's materials, shaders, textures and sprites: real property stores and pixel stores, no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, RGBAHalf = 17 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16, DefaultHDR = 9 }

    /// <summary>Property values keyed by Shader.PropertyToID; a Material's.</summary>
    internal sealed class PropertyStore
    {
        public readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void Set(int id, object v) { values[id] = v; }
        public T Get<T>(int id, T fallback) { return values.TryGetValue(id, out var v) && v is T t ? t : fallback; }
        public void CopyFrom(PropertyStore o) { values.Clear(); if (o != null) foreach (var kv in o.values) values[kv.Key] = kv.Value; }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        internal static readonly PropertyStore s_globals = new PropertyStore();
        static readonly HashSet<string> s_keywords = new HashSet<string>();
        /// <summary>The property names this shader declares (empty for the placeholder shaders here).</summary>
        internal readonly HashSet<int> declared = new HashSet<int>();

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id)) { id = s_ids.Count + 1; s_ids[name] = id; }
            return id;
        }
        /// <summary>A shader by name; each name answers one placeholder shader object.</summary>
        public static Shader Find(string name)
        {
            // Every name yields a shader here, made on first request, while Unity's Shader.Find
            // returns null when no shader by that name is available.
            if (!s_shaders.TryGetValue(name, out var s)) { s = new Shader { name = name }; s_shaders[name] = s; }
            return s;
        }
        public static void SetGlobalFloat(string name, float value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_globals.Set(nameID, value); }
        public static void SetGlobalTexture(string name, Texture value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { s_globals.Set(nameID, value); }
        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
    }

    public partial class Material : Object
    {
        internal readonly PropertyStore m_props = new PropertyStore();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        static readonly int s_color = Shader.PropertyToID("_Color"), s_mainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); if (source != null) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; } }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor(s_color); set => SetColor(s_color, value); }

        public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) { m_props.CopyFrom(mat.m_props); m_keywords.Clear(); m_keywords.UnionWith(mat.m_keywords); } }
        /// <summary>True when the property was set on this material or its shader declares it.</summary>
        public bool HasProperty(int nameID) { return m_props.values.ContainsKey(nameID) || (shader != null && shader.declared.Contains(nameID)); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public void SetFloat(string name, float value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetInt(string name, int value) { m_props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { m_props.Set(nameID, (float)value); }
        public void SetColor(string name, Color value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(string name, Texture value) { m_props.Set(Shader.PropertyToID(name), value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_props.Get(nameID, 0f); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_props.values.TryGetValue(nameID, out var v) ? (v is Color c ? c : v is Vector4 w ? new Color(w.x, w.y, w.z, w.w) : Color.white) : (nameID == s_color ? Color.white : default(Color)); }
    }

    public sealed partial class MaterialPropertyBlock { }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public virtual bool isReadable => false;
    }

    /// <summary>A texture with a real pixel store (row 0 is the bottom, as in Unity).</summary>
    public partial class Texture2D : Texture
    {
        Color[] m_pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = Math.Max(1, width); base.height = Math.Max(1, height); format = textureFormat;
            m_pixels = new Color[base.width * base.height];
            for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = new Color(1, 1, 1, 1);
        }
        public TextureFormat format { get; private set; }
        public override bool isReadable => true;
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1); }
            return y * width + x;
        }
        public Color GetPixel(int x, int y) { return m_pixels[Index(x, y)]; }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { base.width = width; base.height = height; this.depth = depth; this.format = format; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        bool m_created;
        /// <summary>
        /// Release only clears the flag here, while Unity frees the texture's hardware resources.
        /// </summary>
        public void Release() { m_created = false; }
    }

    /// <summary>A sprite: a rectangle of a texture, measured in world units by pixelsPerUnit around its pivot.</summary>
    public sealed partial class Sprite : Object
    {
        Texture2D m_texture; Rect m_rect; Vector2 m_pivot; float m_ppu;
        /// <summary>pivot is normalized (0..1) in the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { m_texture = texture, m_rect = rect, m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_ppu = pixelsPerUnit <= 0 ? 100f : pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
        public Texture2D texture => m_texture;
        public Rect rect => m_rect;
        /// <summary>
        /// textureRect is always the whole rect here, while in Unity it can differ from rect for
        /// sprites packed into an atlas.
        /// </summary>
        public Rect textureRect => m_rect;
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_pivot;
        public float pixelsPerUnit => m_ppu;
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_rect.width / m_ppu, m_rect.height / m_ppu, 0);
                var center = new Vector3((m_rect.width * 0.5f - m_pivot.x) / m_ppu, (m_rect.height * 0.5f - m_pivot.y) / m_ppu, 0);
                return new Bounds(center, size);
            }
        }
    }
}
