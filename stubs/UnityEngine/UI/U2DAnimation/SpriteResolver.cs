// Stands in for 2D Animation's sprite swapping (UnityEngine.U2D.Animation): SpriteResolver, SpriteLibrary, SpriteLibraryAsset.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D.Animation
{
    /// <summary>Sprites by category and label.</summary>
    public partial class SpriteLibraryAsset : ScriptableObject
    {
        private readonly Dictionary<string, Dictionary<string, Sprite>> m_categories = new Dictionary<string, Dictionary<string, Sprite>>();

        public Sprite GetSprite(string category, string label)
        {
            return category != null && label != null && m_categories.TryGetValue(category, out var labels) && labels.TryGetValue(label, out Sprite s) ? s : null;
        }

        /// <summary>Adds the sprite under the category and label (replacing one there); a new category is made.</summary>
        public void AddCategoryLabel(Sprite sprite, string category, string label)
        {
            if (!m_categories.TryGetValue(category, out var labels)) m_categories[category] = labels = new Dictionary<string, Sprite>();
            labels[label] = sprite;
        }
    }

    /// <summary>The library the resolvers below it take their sprites from.</summary>
    public partial class SpriteLibrary : MonoBehaviour
    {
        [SerializeField] private SpriteLibraryAsset m_SpriteLibraryAsset;
        public Sprite GetSprite(string category, string label) { return m_SpriteLibraryAsset == null ? null : m_SpriteLibraryAsset.GetSprite(category, label); }
    }

    /// <summary>Keeps a category and label; when a SpriteLibrary above it has that sprite, it puts it on the SpriteRenderer.</summary>
    public partial class SpriteResolver : MonoBehaviour
    {
        [SerializeField] private string m_Category;
        [SerializeField] private string m_Label;

        public SpriteLibrary spriteLibrary { get { return GetComponentInParent<SpriteLibrary>(); } }

        /// <summary>Stores both; true when the sprite was found and applied.</summary>
        public bool SetCategoryAndLabel(string category, string label)
        {
            m_Category = category;
            m_Label = label;
            return ResolveSpriteToSpriteRenderer();
        }

        public string GetCategory() { return m_Category; }
        public string GetLabel() { return m_Label; }

        public bool ResolveSpriteToSpriteRenderer()
        {
            SpriteLibrary library = spriteLibrary;
            Sprite sprite = library == null ? null : library.GetSprite(m_Category, m_Label);
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sprite == null || sr == null) return false;
            sr.sprite = sprite;
            return true;
        }
    }
}
