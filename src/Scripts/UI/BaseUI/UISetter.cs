/*
 * Mirrors a sprite chosen by a SpriteResolver onto a UI Image. Each setter changes the resolver's
 * category or label through SetCategoryAndLabel, then copies the SpriteRenderer's current sprite
 * into the Image. Every public method runs Setup first, so the cached components are found even if
 * Awake hasn't run yet.
 */
using UnityEngine;
using UnityEngine.U2D.Animation;
using UnityEngine.UI;

namespace LuckyTower.UI {
    [RequireComponent(typeof(SpriteResolver)), RequireComponent(typeof(SpriteRenderer)), RequireComponent(typeof(Image))]
    public class UISetter : MonoBehaviour {
        private SpriteResolver m_resolver;
        private SpriteRenderer m_renderer;
        private Image m_image;

        public SpriteRenderer Renderer { get { return m_renderer; } }
        public Image Image { get { return m_image; } }

        private void Awake() {
            Setup();
        }

        private void Setup() {
            // Each lookup runs only while its field is still unset, so repeated calls cost little.
            if (!m_resolver) m_resolver = GetComponent<SpriteResolver>();
            if (!m_renderer) m_renderer = GetComponent<SpriteRenderer>();
            if (!m_image) m_image = GetComponent<Image>();
        }

        public void SetCategory(string category) {
            Setup();
            // Only the category changes; the current label is kept.
            m_resolver.SetCategoryAndLabel(category, m_resolver.GetLabel());
            UpdateImage();
        }

        public string GetCategory() {
            Setup();
            return m_resolver.GetCategory();
        }

        public void SetLabel(string label) {
            Setup();
            m_resolver.SetCategoryAndLabel(m_resolver.GetCategory(), label);
            UpdateImage();
        }

        public string GetLabel() {
            Setup();
            return m_resolver.GetLabel();
        }

        public void SetCategoryAndLabel(string category, string label) {
            Setup();
            m_resolver.SetCategoryAndLabel(category, label);
            UpdateImage();
        }

        private void UpdateImage() {
            Setup();
            // Copies whatever sprite the renderer holds at this moment.
            m_image.sprite = m_renderer.sprite;
        }
    }
}
