// Stand-in for Unity's renderers (Renderer, SpriteRenderer, SpriteMask, MeshRenderer, LineRenderer, TrailRenderer) and sorting layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    /// <summary>Sorting layers: a table seeded with the game's layer order (RenderLayerLibrary); unknown names are added on first use.</summary>
    public partial struct SortingLayer
    {
        static readonly List<string> s_names = new List<string> { "Background", "Walls", "Platforms", "Decoration", "Traps", "Interactables", "NPC", "Default",
            "BehindPlayer", "Player", "BeforePlayer", "FrontWalls", "Foreground", "VisibleParticles", "UI" };
        public static int NameToID(string name)
        {
            // An empty name gives 0, which is Background in this table, while in Unity ID 0 is the
            // Default layer.
            if (string.IsNullOrEmpty(name)) return 0;
            int i = s_names.IndexOf(name);
            // An unknown name becomes a new layer here. Unity cannot add sorting layers at run
            // time, so there such a name names no layer.
            if (i < 0) { s_names.Add(name); i = s_names.Count - 1; }
            return i;
        }
        public static string IDToName(int id) { return id >= 0 && id < s_names.Count ? s_names[id] : "<unknown layer>"; }
        internal static int DefaultID => NameToID("Default");
    }

    public partial class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_shared = new Material[0];
        Material[] m_instances;
        int m_sortingLayerID = SortingLayer.DefaultID;

        public bool enabled { get => m_enabled; set => m_enabled = value; }
        /// <summary>Seen by a camera: enabled, active, on a layer some enabled camera culls in, and its bounds overlapping that camera's view.</summary>
        public bool isVisible
        {
            get
            {
                if (!m_enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                var b = bounds; int bit = 1 << gameObject.layer;
                foreach (var c in Camera.FrameCameras) if (c && c.enabled && c.gameObject.activeInHierarchy && (c.cullingMask & bit) != 0 && c.Sees(b)) return true;
                return false;
            }
        }

        // Each frame: OnBecameVisible / OnBecameInvisible to the renderer's object when its visibility changes.
        [NonSerialized] bool m_wasVisible;
        public Renderer() { FrameWatch<Renderer>.Register(this, WatchVisibility); }
        static bool WatchVisibility(Renderer r)
        {
            bool v = r.isVisible;
            if (v != r.m_wasVisible) { r.m_wasVisible = v; EngineLoop.SendMessage(r.gameObject, v ? "OnBecameVisible" : "OnBecameInvisible", null); }
            return true;
        }
        public int sortingLayerID { get => m_sortingLayerID; set => m_sortingLayerID = value; }
        public string sortingLayerName { get => SortingLayer.IDToName(m_sortingLayerID); set => m_sortingLayerID = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => m_shared.Length > 0 ? m_shared[0] : null;
            set { if (m_shared.Length == 0) m_shared = new Material[1]; m_shared[0] = value; m_instances = null; }
        }
        public Material[] sharedMaterials { get => (Material[])m_shared.Clone(); set { m_shared = value == null ? new Material[0] : (Material[])value.Clone(); m_instances = null; } }
        /// <summary>As in Unity: the first read makes this renderer's own copies of the shared materials; a material set here is used as this renderer's own.</summary>
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; m_instances = (Material[])m_shared.Clone(); }
        }
        public Material[] materials
        {
            get
            {
                if (m_instances == null)
                {
                    m_instances = new Material[m_shared.Length];
                    for (int i = 0; i < m_shared.Length; i++)
                        m_instances[i] = m_shared[i] == null ? null : new Material(m_shared[i]) { name = m_shared[i].name + " (Instance)" };
                    m_shared = (Material[])m_instances.Clone();
                }
                return (Material[])m_instances.Clone();
            }
            set { sharedMaterials = value; m_instances = (Material[])m_shared.Clone(); }
        }

        /// <summary>World bounds; subclasses with a size answer it, others a unit box at the transform scaled by it.</summary>
        public virtual Bounds bounds
        {
            get { var t = transform; var s = t.lossyScale; return new Bounds(t.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))); }
            // Setting bounds does nothing here or in the subclasses. In Unity the setter fixes
            // custom world bounds that replace the computed ones until ResetBounds.
            set { }
        }
    }

    public partial class SpriteRenderer : Renderer
    {
        Vector2 m_size = Vector2.one;
        Sprite m_sprite;
        public Sprite sprite { get => m_sprite; set { m_sprite = value; if (value != null && drawMode == SpriteDrawMode.Simple) m_size = value.bounds.size; } }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get => m_size; set => m_size = value; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        /// <summary>The sprite's box (or the sliced size) around its pivot, placed by the transform's position and scale.</summary>
        public override Bounds bounds
        {
            get
            {
                var t = transform; var s = t.lossyScale;
                Vector3 c, e;
                if (drawMode != SpriteDrawMode.Simple) { c = Vector3.zero; e = new Vector3(m_size.x, m_size.y, 0); }
                else if (m_sprite != null) { var b = m_sprite.bounds; c = b.center; e = b.size; }
                else return new Bounds(t.position, Vector3.zero);
                if (flipX) c.x = -c.x;
                if (flipY) c.y = -c.y;
                Vector3 center = t.position + t.rotation * new Vector3(c.x * s.x, c.y * s.y, c.z * s.z);
                return new Bounds(center, new Vector3(Math.Abs(e.x * s.x), Math.Abs(e.y * s.y), Math.Abs(e.z * s.z)));
            }
            set { }
        }
    }

    public partial class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public int frontSortingLayerID { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingLayerID { get; set; }
        public int backSortingOrder { get; set; }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class LineRenderer : Renderer
    {
        readonly List<Vector3> m_positions = new List<Vector3>();
        public int positionCount
        {
            get => m_positions.Count;
            set { while (m_positions.Count > value) m_positions.RemoveAt(m_positions.Count - 1); while (m_positions.Count < value) m_positions.Add(Vector3.zero); }
        }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_positions.Count; i++) m_positions[i] = positions[i]; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        /// <summary>The box around the points (in world space, or placed by the transform when not useWorldSpace).</summary>
        public override Bounds bounds
        {
            get
            {
                if (m_positions.Count == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 P(int i) => useWorldSpace ? m_positions[i] : transform.TransformPoint(m_positions[i]);
                var b = new Bounds(P(0), Vector3.zero);
                for (int i = 1; i < m_positions.Count; i++) b.Encapsulate(P(i));
                return b;
            }
            set { }
        }
    }

    public partial class TrailRenderer : Renderer
    {
        /// <summary>
        /// These trail values are only stored: no trail is kept, and autodestruct never destroys
        /// anything, while Unity destroys the GameObject once its trail has been idle for time
        /// seconds.
        /// </summary>
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public bool autodestruct { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public partial class SortingGroup : Behaviour
    {
        int m_layer = SortingLayer.DefaultID;
        public int sortingLayerID { get => m_layer; set => m_layer = value; }
        public string sortingLayerName { get => SortingLayer.IDToName(m_layer); set => m_layer = SortingLayer.NameToID(value); }
        public int sortingOrder { get; set; }
        public bool sortAtRoot { get; set; }
    }
}
