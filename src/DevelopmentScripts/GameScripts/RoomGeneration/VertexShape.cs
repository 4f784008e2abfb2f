/*
 * Holds a polygon's outline points and its colour, and Create replaces both together.
 */
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// A filled polygon (the depth background and foreground of a room) made from the points that the room generator
    /// gives it, in one colour. Nothing is drawn here: the shape keeps its outline and colour.
    /// </summary>
    public class VertexShape : MonoBehaviour
    {
        #region Serialized Fields
        /// <summary>
        /// Starts empty rather than null, and Create keeps it non-null.
        /// </summary>
        [SerializeField] private Vector3[] m_points = new Vector3[0];
        [SerializeField] private Color m_color = Color.white;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the stored array itself, so a caller that writes into it changes the shape.
        /// </summary>
        public Vector3[] Points => m_points;
        public Color Color { get => m_color; set => m_color = value; }
        #endregion

        #region Methods
        /// <summary> Makes the shape from these points (a copy is kept) in this colour. </summary>
        public void Create(Vector3[] points, Color color)
        {
            // Cloning keeps later changes to the caller's array from reaching the shape. Null
            // input gives an empty outline.
            m_points = points != null ? (Vector3[])points.Clone() : new Vector3[0];
            m_color = color;
        }
        #endregion
    }
}
