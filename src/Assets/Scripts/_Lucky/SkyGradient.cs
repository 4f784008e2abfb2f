using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// The sky behind the outdoor scenes: a sprite that fills the camera view, tinted from the top colour to the bottom colour.
    /// The CameraManager holds it; the GameManager switches it off indoors.
    /// </summary>
    public class SkyGradient : MonoBehaviour
    {
        #region Fields
        private static readonly int s_topColor = Shader.PropertyToID("_TopColor");
        private static readonly int s_bottomColor = Shader.PropertyToID("_BottomColor");

        [SerializeField] private SpriteRenderer m_renderer;
        [SerializeField] private Color m_topColor = new Color(0.35f, 0.55f, 0.85f, 1f);
        [SerializeField] private Color m_bottomColor = new Color(0.85f, 0.75f, 0.6f, 1f);
        [Tooltip("Keeps the sky centred on this camera; none means the main camera.")]
        [SerializeField] private Camera m_camera;
        #endregion

        #region Properties
        public Color TopColor { get => m_topColor; set { m_topColor = value; ApplyColors(); } }
        public Color BottomColor { get => m_bottomColor; set { m_bottomColor = value; ApplyColors(); } }
        #endregion

        #region Unity Methods
        private void Awake()
        {
            if (m_renderer == null)
            {
                m_renderer = GetComponent<SpriteRenderer>();
            }
        }

        private void OnEnable()
        {
            ApplyColors();
        }

        private void LateUpdate()
        {
            Camera target = m_camera != null ? m_camera : Camera.main;
            if (target == null)
            {
                return;
            }

            Vector3 cameraPosition = target.transform.position;
            transform.position = new Vector3(cameraPosition.x, cameraPosition.y, transform.position.z);
        }
        #endregion

        #region Private Methods
        private void ApplyColors()
        {
            if (m_renderer == null || m_renderer.sharedMaterial == null)
            {
                return;
            }

            m_renderer.sharedMaterial.SetColor(s_topColor, m_topColor);
            m_renderer.sharedMaterial.SetColor(s_bottomColor, m_bottomColor);
        }
        #endregion
    }
}
