// Stands in for uGUI's visual parts: Canvas, CanvasGroup, GraphicRaycaster, Graphic, MaskableGraphic, Image, Text.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{

    /// <summary>Holds its settings; nothing is drawn here.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
    }

    /// <summary>Alpha and interactivity of a UI branch; Selectable.IsInteractable consults the groups above it.</summary>
    public sealed partial class CanvasGroup : Behaviour
    {
        private float m_alpha = 1f;
        public float alpha { get { return m_alpha; } set { m_alpha = value < 0 ? 0 : value > 1 ? 1 : value; } }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Base of everything drawn on a canvas: keeps its color. Its object gets a RectTransform, as in Unity.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        /// <summary>The object's RectTransform (null when the object was made with a plain Transform).</summary>
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    /// <summary>The legacy uGUI text: keeps its string.</summary>
    public partial class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    /// <summary>Turns pointer hits on the canvas on and off (its enabled flag); no pointer here.</summary>
    public partial class GraphicRaycaster : UIBehaviour
    {
    }
}
