// Stand-in for Unity's materials, shaders, textures and sprites: real property stores and pixel stores, no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20, RGBAHalf = 17 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16, DefaultHDR = 9 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    /// <summary>Property values keyed by Shader.PropertyToID; shared by Material and MaterialPropertyBlock.</summary>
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
            if (!s_shaders.TryGetValue(name, out var s)) { s = new Shader { name = name }; s_shaders[name] = s; }
            return s;
        }
        public bool isSupported => true;
        public int renderQueue => 2000;
        public int FindPropertyIndex(string propertyName) { return declared.Contains(PropertyToID(propertyName)) ? 0 : -1; }
        public static void SetGlobalFloat(string name, float value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { s_globals.Set(nameID, value); }
        public static void SetGlobalInt(string name, int value) { s_globals.Set(PropertyToID(name), (float)value); }
        public static void SetGlobalInt(int nameID, int value) { s_globals.Set(nameID, (float)value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_globals.Set(nameID, value); }
        public static void SetGlobalColor(string name, Color value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { s_globals.Set(nameID, value); }
        public static void SetGlobalTexture(string name, Texture value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { s_globals.Set(nameID, value); }
        public static float GetGlobalFloat(string name) { return s_globals.Get(PropertyToID(name), 0f); }
        public static float GetGlobalFloat(int nameID) { return s_globals.Get(nameID, 0f); }
        public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
        public static Vector4 GetGlobalVector(string name) { return s_globals.Get(PropertyToID(name), default(Vector4)); }
        public static Color GetGlobalColor(string name) { return s_globals.Get(PropertyToID(name), default(Color)); }
        public static Texture GetGlobalTexture(string name) { return s_globals.Get<Texture>(PropertyToID(name), null); }
        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_keywords.Contains(keyword); }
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
        public Texture mainTexture { get => GetTexture(s_mainTex); set => SetTexture(s_mainTex, value); }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
        public string[] shaderKeywords { get { var a = new string[m_keywords.Count]; m_keywords.CopyTo(a); return a; } set { m_keywords.Clear(); if (value != null) foreach (var k in value) m_keywords.Add(k); } }
        public bool enableInstancing { get; set; }

        public void CopyPropertiesFromMaterial(Material mat) { if (mat != null) { m_props.CopyFrom(mat.m_props); m_keywords.Clear(); m_keywords.UnionWith(mat.m_keywords); } }
        /// <summary>True when the property was set on this material or its shader declares it.</summary>
        public bool HasProperty(int nameID) { return m_props.values.ContainsKey(nameID) || (shader != null && shader.declared.Contains(nameID)); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasFloat(string name) { return m_props.values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float; }
        public bool HasInt(string name) { return HasFloat(name); }
        public bool HasColor(string name) { return m_props.values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color; }

        public void SetFloat(string name, float value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_props.Set(nameID, value); }
        public void SetInt(string name, int value) { m_props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { m_props.Set(nameID, (float)value); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public void SetInteger(int nameID, int value) { SetInt(nameID, value); }
        public void SetColor(string name, Color value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_props.Set(nameID, value); }
        public void SetTexture(string name, Texture value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_props.Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_props.Get(nameID, 0f); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public int GetInteger(string name) { return GetInt(name); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_props.values.TryGetValue(nameID, out var v) ? (v is Color c ? c : v is Vector4 w ? new Color(w.x, w.y, w.z, w.w) : Color.white) : (nameID == s_color ? Color.white : default(Color)); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_props.values.TryGetValue(nameID, out var v) ? (v is Vector4 w ? w : v is Color c ? new Vector4(c.r, c.g, c.b, c.a) : default(Vector4)) : default(Vector4); }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(Shader.PropertyToID(name), null); }
        public Texture GetTexture(int nameID) { return m_props.Get<Texture>(nameID, null); }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
    }

    public sealed partial class MaterialPropertyBlock
    {
        internal readonly PropertyStore m_props = new PropertyStore();
        internal void CopyFrom(MaterialPropertyBlock o) { m_props.CopyFrom(o == null ? null : o.m_props); }
        public bool isEmpty => m_props.values.Count == 0;
        public void Clear() { m_props.values.Clear(); }
        public bool HasProperty(string name) { return m_props.values.ContainsKey(Shader.PropertyToID(name)); }
        public void SetFloat(string name, float value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_props.Set(nameID, value); }
        public void SetInt(string name, int value) { m_props.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { m_props.Set(nameID, (float)value); }
        public void SetColor(string name, Color value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_props.Set(nameID, value); }
        public void SetTexture(string name, Texture value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_props.Set(nameID, value); }
        public float GetFloat(string name) { return m_props.Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return m_props.Get(nameID, 0f); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public Color GetColor(string name) { return m_props.Get(Shader.PropertyToID(name), default(Color)); }
        public Color GetColor(int nameID) { return m_props.Get(nameID, default(Color)); }
        public Vector4 GetVector(string name) { return m_props.Get(Shader.PropertyToID(name), default(Vector4)); }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(Shader.PropertyToID(name), null); }
    }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public virtual bool isReadable => false;
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0, height > 0 ? 1f / height : 0);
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
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "white" };
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1); }
            return y * width + x;
        }
        public Color GetPixel(int x, int y) { return m_pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color color) { m_pixels[Index(x, y)] = color; }
        public Color GetPixelBilinear(float u, float v) { return GetPixel((int)Math.Floor(u * width), (int)Math.Floor(v * height)); }
        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length)); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Reinitialize(int width, int height) { base.width = width; base.height = height; m_pixels = new Color[width * height]; return true; }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { base.width = width; base.height = height; this.depth = depth; this.format = format; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool IsCreated() { return m_created; }
        bool m_created;
        public bool Create() { m_created = true; return true; }
        public void Release() { m_created = false; }
        public void DiscardContents() { }
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }

    /// <summary>A sprite: a rectangle of a texture, measured in world units by pixelsPerUnit around its pivot.</summary>
    public sealed partial class Sprite : Object
    {
        Texture2D m_texture; Rect m_rect; Vector2 m_pivot; float m_ppu;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        /// <summary>pivot is normalized (0..1) in the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { m_texture = texture, m_rect = rect, m_pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_ppu = pixelsPerUnit <= 0 ? 100f : pixelsPerUnit, name = texture != null ? texture.name : "" };
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit); }
        public Texture2D texture => m_texture;
        public Rect rect => m_rect;
        public Rect textureRect => m_rect;
        public Vector2 textureRectOffset => Vector2.zero;
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_pivot;
        public float pixelsPerUnit => m_ppu;
        public Vector4 border { get; set; }
        public bool packed => false;
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_rect.width / m_ppu, m_rect.height / m_ppu, 0);
                var center = new Vector3((m_rect.width * 0.5f - m_pivot.x) / m_ppu, (m_rect.height * 0.5f - m_pivot.y) / m_ppu, 0);
                return new Bounds(center, size);
            }
        }
        public Vector2[] vertices { get { var b = bounds; return new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) }; } }
    }
}
