/*
 * Builds a vertical column of wall pieces and chooses how its top is covered. On Start each piece
 * picks its height and casts a ray upward over that height. An empty span, or another object
 * tagged as a wall, spawns the next piece from m_wallPrefab one height higher, and that piece
 * repeats the process in its own Start. Borders, platforms, stairs and other hits end the column
 * with ruins, spikes or no cover. Every piece shares the first piece as BaseWall, whose item
 * collider grows by one height for each spawned piece.
 */
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [System.Serializable]
    public class Wall : MonoBehaviour
    {
        [Header("Old / rework")]
        [SerializeField] private GameObject m_wallMasking;


        [Header("Wall elements generation")]
        [SerializeField] private int m_maxWallElementsGenerated = 2;

        [Header("Raycast Points")]
        [SerializeField] private Transform m_front;
        [SerializeField] private Transform m_back;

        [Header("Coverup Objects")]
        [SerializeField] private GameObject m_tiles;
        [Space()]
        [SerializeField] private GameObject m_spikes;
        [SerializeField] private GameObject m_fade;
        [SerializeField] private GameObject m_ruin;

        [Header("Layers")]
        [SerializeField] private LayerMask m_targetLayers;
        [Space()]
        [SerializeField] private LayerMask m_stairLayer;
        [SerializeField] private LayerMask m_platformLayer;
        [SerializeField] private LayerMask m_borderLayer;
        [SerializeField] private LayerMask m_wallLayer;
        [SerializeField] private LayerMask m_singleLayerCollision;

        [SerializeField]
        private Wall m_wallPrefab;
        
        [SerializeField] 
        private EdgeCollider2D m_mainCollider;
        [SerializeField]
        private BoxCollider2D m_itemCollider;

        private bool m_useStandard = true;
        private int m_wallNumber;
        /// <summary>
        /// Largest front-ray distance to a platform that still leads to the second ray in standard
        /// mode. A farther platform gives ruins.
        /// </summary>
        private float m_threshold = 0.25f;
        /// <summary>
        /// Height of one piece, which is also the ray length and the spawn step. Start replaces it
        /// with m_labHeight.
        /// </summary>
        private float m_wallHeight = 3.6f;
        private float m_labHeight = 5.2f;
        /// <summary>
        /// First piece of the column. Only wall 0 points this at itself; spawned pieces get it from
        /// the piece that spawned them.
        /// </summary>
        private Wall m_baseWall;

        private const string m_hammerguyTag = "Hammerguy";
        private const string m_wallTag = "Wall";

        public int WallNumber { get => m_wallNumber; set => m_wallNumber = value; }
        public bool UseStandard { get => m_useStandard; set => m_useStandard = value; }
        public Wall BaseWall { get => m_baseWall; set => m_baseWall = value; }
        public BoxCollider2D ItemCollider { get => m_itemCollider; set => m_itemCollider = value; }
        public EdgeCollider2D MainCollider { get => m_mainCollider; set => m_mainCollider = value; }

        private void Start() 
        {
            // Runs before HandleWalls, so the ray length, the spawn offset and the collider growth
            // all use the chosen height.
            if (!UseStandard || GameManager.Instance.OverrideSegment == SegmentManager.TowerSegment.Lab)
                m_wallHeight = m_labHeight;

            // The spawner sets WallNumber, UseStandard and BaseWall right after Instantiate, and
            // this Start runs only after that, so the new piece sees those values.
            HandleWalls();
        }

        /// <summary>
        /// Adds one piece height to the size and half a height to the offset, which keeps the
        /// bottom edge fixed. For example, size.y 2 and offset.y 1 with height 3.6 become 5.6 and
        /// 2.8, and the bottom stays at 1 − 1 = 2.8 − 2.8 = 0.
        /// </summary>
        public void UpdateCollider()
        {
            float scaleAddon = m_itemCollider.size.y + m_wallHeight;
            float offsetAddon = m_itemCollider.offset.y + (m_wallHeight / 2);

            // Item collider adjustment
            m_itemCollider.size = new Vector2(m_itemCollider.size.x, scaleAddon);
            m_itemCollider.offset = new Vector2(m_itemCollider.offset.x, offsetAddon);  
        }

        private void HandleWalls() 
        {
            if (WallNumber == 0)
            {
                m_baseWall = this;
            }
                
            if (WallNumber != 0)
                m_wallMasking.SetActive(true);

            if (WallNumber >= m_maxWallElementsGenerated && m_useStandard)
            {
                m_fade.SetActive(true);
                return;
            }


            // Places the new piece one height above this one and 0.1 units toward negative z, so
            // it sits on top and slightly in front.
            Vector3 startPos = transform.position + Vector3.up * m_wallHeight + Vector3.back * 0.1f;
            RaycastHit2D[] hits = m_useStandard 
                ? Physics2D.RaycastAll(m_front.position, Vector2.up, m_wallHeight, m_targetLayers)
                : Physics2D.RaycastAll((m_front.position + m_back.position)/2, Vector2.up, m_wallHeight, m_targetLayers);

            // Nothing is overhead, so a numbered piece is stacked on top and continues the chain
            // from its own Start.
            if (hits.Length == 0)
            {
                Wall _wall = Instantiate(m_wallPrefab, startPos, Quaternion.identity, transform.parent);
                _wall.transform.localScale = transform.localScale;
                _wall.WallNumber = WallNumber + 1;
                _wall.UseStandard = m_useStandard;

                _wall.m_wallMasking.SetActive(true);

                _wall.BaseWall = BaseWall;
                // Each spawned piece makes the base's item collider one height taller.
                _wall.BaseWall.UpdateCollider();

                // Only the base keeps an item collider, because that collider is stretched over
                // the whole column.
                Destroy(_wall.ItemCollider);

                foreach(Decoration dec in _wall.gameObject.GetComponentsInChildren<Decoration>())
                    Destroy(dec.gameObject);

                return;
            }


            RaycastHit2D hit = hits[0];
            int hitObjectLayer = hit.collider.gameObject.layer;

            // A border hit places one more piece without setting its number.
            if (LayerInMask(m_borderLayer, hitObjectLayer))
            {
                Wall _wall = Instantiate(m_wallPrefab, startPos, Quaternion.identity, transform.parent);
                _wall.transform.localScale = transform.localScale;
                _wall.UseStandard = m_useStandard;

                _wall.m_wallMasking.SetActive(true);

                _wall.BaseWall = BaseWall;
                _wall.BaseWall.UpdateCollider();

                Destroy(_wall.ItemCollider);

                foreach(Decoration dec in _wall.gameObject.GetComponentsInChildren<Decoration>())
                    Destroy(dec.gameObject);

                // Removes only the Wall component of the new piece; its GameObject and visuals
                // stay in the scene.
                Destroy(_wall);
                return;
            }

            if (LayerInMask(m_singleLayerCollision, hitObjectLayer))
            {
                EnableRuins();
                return;
            }

            // platform
            if (LayerInMask(m_platformLayer, hitObjectLayer))
            {
                // In standard mode, a platform beyond the threshold counts as a gap and gives
                // ruins.
                if (hit.distance > m_threshold && m_useStandard)
                {
                    EnableRuins();
                    return;
                }

                // Second check from the back origin, to tell whether the platform covers the whole
                // wall width.
                RaycastHit2D[] hits2 = m_useStandard 
                    ? Physics2D.RaycastAll(m_back.position, Vector2.up, m_wallHeight, m_targetLayers)
                    : Physics2D.RaycastAll((m_front.position + m_back.position)/2, Vector2.up, m_wallHeight, m_targetLayers);

                if (hits2.Length == 0)
                {
                    EnableRuins();
                    return;
                }

                RaycastHit2D hit2 = hits2[0];


                // A platform over both origins gets spikes.
                if (LayerInMask(m_platformLayer, hit2.collider.gameObject.layer))
                {
                    m_spikes.SetActive(true);
                    return;
                }
                
                if (LayerInMask(m_wallLayer, hit2.collider.gameObject.layer) || LayerInMask(m_stairLayer, hit2.collider.gameObject.layer))
                {
                    EnableRuins();
                    return;
                }

                // Any other layer on the second ray leaves the piece without cover.
                return;
            }

            
            if (LayerInMask(m_wallLayer, hitObjectLayer))
            {
                // The check against gameObject skips this piece's own collider, which the ray can
                // also report.
                if (hit.collider.gameObject != gameObject && hit.collider.gameObject.CompareTag(m_hammerguyTag))
                {
                    EnableRuins();
                    return;
                }

                if (hit.collider.gameObject != gameObject && hit.collider.gameObject.CompareTag(m_wallTag))
                {
                    Wall _wall = Instantiate(m_wallPrefab, startPos, Quaternion.identity, transform.parent);
                    _wall.transform.localScale = transform.localScale;
                    _wall.WallNumber = WallNumber + 1;
                    _wall.UseStandard = m_useStandard;

                    _wall.m_wallMasking.SetActive(true);

                    _wall.BaseWall = BaseWall;
                    _wall.BaseWall.UpdateCollider();

                    Destroy(_wall.ItemCollider);

                    foreach(Decoration dec in _wall.gameObject.GetComponentsInChildren<Decoration>())
                        Destroy(dec.gameObject);

                    return;
                }

                // Reached for this piece's own collider and for wall-layer objects with any other
                // tag.
                EnableRuins();
                return;
            }
            
            if (LayerInMask(m_stairLayer, hitObjectLayer))
            {
                EnableRuins();
            }
            
            

            // A hit on a layer not checked above leaves the piece unchanged.
            return;
        }

        private void OnDrawGizmos() 
        {
            Gizmos.color = Color.blue;
            // Draws a blue sphere of radius 0.5 at each stored point, plus a line to it from the
            // front ray origin.
            foreach(Vector2 g in gizmos)
            {
                Gizmos.DrawSphere(g, 0.5f);
                Gizmos.DrawLine(m_front.position, g);
            }
        }

        private System.Collections.Generic.List<Vector2> gizmos = new System.Collections.Generic.List<Vector2>();

        /// <summary>
        /// Swaps the tiles for the ruin object and removes this piece's decorations.
        /// </summary>
        private void EnableRuins()
        {
            m_ruin.SetActive(true);
            m_tiles.SetActive(false);

            foreach(Decoration dec in gameObject.GetComponentsInChildren<Decoration>())
                Destroy(dec.gameObject);
        }

        private bool LayerInMask(LayerMask mask, int layer)
        {
            // True when the layer's bit is already set, because OR-ing it in leaves the mask
            // unchanged. For example, layer 8 is bit 256.
            return mask == (mask | (1 << layer));
        }
    }
}
