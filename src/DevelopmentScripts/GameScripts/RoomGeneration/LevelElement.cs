/*
 * A level-building block that carries inspector-set generation data (difficulty checks, room
 * restriction, rules, loot, required and prohibited neighbours, forced decorations) and two
 * connection points, an in-point and an out-point, stored in local space. The placement methods
 * chain off these points: SnapToLevelElement moves this element so its in-point meets another
 * element's out-point, or its out-point meets another's in-point. SnapToClosestPoint first picks
 * the nearest such partner in the scene, and the AddDepthOffset variants then nudge the result
 * along z. FlipPoints mirrors the element horizontally by flipping its scale sign and its 2D
 * colliders, and the snap maths reads that sign back from the lossy scale.
 */
using System;
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// Level elements are small buildingblocks that we will use to build levels out of.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class LevelElement : MonoBehaviour,  IComparable<LevelElement>
    {
        [Header("Settings")]
        [SerializeField] private bool m_trapWallAllowed = true;
        [SerializeField] private SpecialElement m_specialElement = SpecialElement.None;
        [SerializeField] private LevelElementType m_elementType = LevelElementType.None;
        [SerializeField] private ElementDirection m_elementDirection = ElementDirection.Any;
        [Header("Difficulties")]
        [SerializeField] private int m_difficulty;
        [SerializeField] private int m_intCheck;
        [SerializeField] private int m_toughCheck;
        [SerializeField] private RoomType m_roomTypeRestriction;
        /// <summary>
        /// Connection points are kept as Vector2 in local space, so any z given through the Vector3
        /// properties below is dropped when stored.
        /// </summary>
        [SerializeField] private Vector2 m_inPoint = Vector2.left;
        [SerializeField] private Vector2 m_outPoint = Vector2.right;
        [SerializeField] private Room m_room;
        [SerializeField] private List<PickupItem> m_loot;
        [SerializeField] private PickupItem m_clue;
        [SerializeField] private Rule[] m_elementRules;

        [SerializeField] private List<LevelElement> m_requiredReceiver;
        [SerializeField] private List<LevelElement> m_prohibitedElements;
        [SerializeField] private List<WeightedElement<LevelElement>> m_keyElements;

        [SerializeField] private List<Decoration> m_forcedDecoration;
        [SerializeField] private List<Decoration> m_forcedDecorationComfy;
        
        /// <summary>
        /// Facing tracked separately from the scale; FlipPoints compares against it to skip
        /// redundant flips, and it starts as Right regardless of the prefab's actual scale.
        /// </summary>
        [SerializeField] [ReadOnly] private ElementDirection currentlyFacing = ElementDirection.Right;
        [SerializeField] [ReadOnly] private int m_layer;
        /// <summary>
        /// Negative, so AddDepthOffset moves an in-point snap by forward * -0.1 = z -0.1 and an
        /// out-point snap by back * -0.1 = z +0.1.
        /// </summary>
        private const float defaultDepthOffset = -0.1f;
        
        
        public int Difficulty
        {
            get => m_difficulty;
            set => m_difficulty = value;
        }

        public int IntCheck
        {
            get => m_intCheck; 
            set => m_intCheck = value;
        }

        public int ToughCheck
        {
            get => m_toughCheck;
            set => m_toughCheck = value;
        }

        public bool TrapWallAllowed
        {
            get => m_trapWallAllowed;
            set => m_trapWallAllowed = value;
        }

        public RoomType RoomTypeRestriction => m_roomTypeRestriction;

        /// <summary>
        /// The getter widens the stored Vector2 to z = 0; the setter keeps only x and y.
        /// </summary>
        public Vector3 InPointLocal
        {
            get => m_inPoint;
            set => m_inPoint = value;
        }

        public Vector3 OutPointLocal
        {
            get => m_outPoint;
            set => m_outPoint = value;
        }

        /// <summary>
        /// Converted through the full transform (position, rotation, scale), so the value changes
        /// whenever the element moves or flips; the setter stores the inverse-transformed point and
        /// loses its z.
        /// </summary>
        public Vector3 InPointWorld
        {
            get => transform.TransformPoint(m_inPoint);
            set => m_inPoint = transform.InverseTransformPoint(value);
        }
        
        
        public Vector3 OutPointWorld
        {
            get => transform.TransformPoint(m_outPoint);
            set => m_outPoint = transform.InverseTransformPoint(value);
        }

        public int Layer
        {
            get => m_layer;
            set => m_layer = value;
        }

        /// <summary>
        /// Orders by GetHashCode, which gives a consistent order within a run but no gameplay
        /// meaning; a null argument, which through Unity's == also matches a destroyed object,
        /// sorts before this element.
        /// </summary>
        public int CompareTo(LevelElement obj)
        {
            if (obj == null) return 1;
            if (obj is LevelElement a) return GetHashCode().CompareTo(a.GetHashCode());

            throw new ArgumentException("Object is not a LevelElement");
        }

        public ElementDirection CurrentlyFacing => currentlyFacing;

        public ElementDirection ElementDirection
        {
            get => m_elementDirection;
            set => m_elementDirection = value;
        }

        public LevelElementType ElementType
        {
            get => m_elementType;
            set => m_elementType = value;
        }

        public Rule[] ElementRules
        {
            get => m_elementRules;
            set => m_elementRules = value;
        }

        public List<LevelElement> RequiredReceivers
        {
            get => m_requiredReceiver;
            set => m_requiredReceiver = value;
        }

        public List<LevelElement> ProhibitedElements
        {
            get => m_prohibitedElements;
            set => m_prohibitedElements = value;
        }

        public List<Decoration> ForcedDecoration
        {
            get => m_forcedDecoration;
            set => m_forcedDecoration = value;
        }
        
        public List<Decoration> ForcedDecorationComfy
        {
            get => m_forcedDecorationComfy;
            set => m_forcedDecorationComfy = value;
        }
        
        public SpecialElement SpecialElement
        {
            get => m_specialElement;
            set => m_specialElement = value;
        }

        public Room Room
        {
            get => m_room;
            set => m_room = value;
        }

        public List<PickupItem> Loot
        {
            get => m_loot;
            set => m_loot = value;
        }

        public PickupItem Clue
        {
            get => m_clue;
            set => m_clue = value;
        }

        public List<WeightedElement<LevelElement>> KeyElements
        {
            get => m_keyElements;
            set => m_keyElements = value;
        }

        /// <summary>
        /// Multiplied into a local point to mirror its x when the element's lossy scale is
        /// negative.
        /// </summary>
        private readonly Vector3 flipVector = new Vector3(-1,1,1);

        /// <summary>
        /// Applied after positioning, because snapping overwrites transform.position and would
        /// otherwise discard the offset.
        /// </summary>
        private void AddDepthOffset(bool snapInPoint)
        {
            transform.position += (snapInPoint ? Vector3.forward : Vector3.back) *  defaultDepthOffset;
        }

        /// <summary>
        /// Toggles between Right and Left; any facing other than Right, Left included, flips to
        /// Right.
        /// </summary>
        public void FlipPoints()
        {
            if (currentlyFacing == ElementDirection.Right) FlipPoints(ElementDirection.Left);
            else FlipPoints(ElementDirection.Right);
        }
        
        /// <summary>
        /// Does nothing when already facing newDir. Otherwise the scale is replaced outright: x
        /// exactly 1 becomes (-1,1,1), and any other x, including values like 2 or -2, becomes
        /// (1,1,1).
        /// </summary>
        public void FlipPoints(ElementDirection newDir)
        {
            if (newDir == currentlyFacing) return;
            
            currentlyFacing = newDir;
            if (transform.localScale.x == 1)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }

            // The points array is mirrored and then assigned back, because Unity applies changes
            // to EdgeCollider2D points only on assignment.
            if (TryGetComponent<EdgeCollider2D>(out var edgeCollider2D))
            {
                var points = edgeCollider2D.points;
                for (int i = 0; i < points.Length; i++)
                {
                    points[i].x *= -1;
                }

                edgeCollider2D.points = points;
            }

            // EdgeCollider2D is itself a Collider2D, so this may find the same edge collider and
            // mirror its offset as well as its points.
            if (TryGetComponent<Collider2D>(out var collider2D))
            {
                collider2D.offset *= new Vector2(-1, 1);
            }
        }

        /// <summary>
        /// Looks on this object first, then in its children. A wrong ElementType only logs an error
        /// and the search still runs; when neither lookup finds a Trap, an error is logged and null
        /// is returned, so callers must check the result.
        /// </summary>
        public Trap GetTrap()
        {
            if (ElementType != LevelElementType.Trap)
                Debug.LogError(name + " is not of type trap, so it won't have a Trap Component.");

            var trap = GetComponent<Trap>();
            if (trap != null) return trap;

            trap = GetComponentInChildren<Trap>();
            if (trap != null) return trap;

            Debug.LogError(name + " does not have a Trap Component.");
            return trap;
        }

        /// <summary>
        /// Scans every active LevelElement in the scene and compares squared distances, e.g. own
        /// in-point (0,0) to another's out-point (3,4) gives 25. The smallest distance wins, and
        /// ties keep the first element found. With no other element present, the position is left
        /// unchanged.
        /// </summary>
        public void SnapToClosestPoint(bool snapInPoint = true)
        {
            float closestDistance = float.PositiveInfinity;
            LevelElement closestLevelElement = null;

            foreach (LevelElement levelElement in FindObjectsOfType<LevelElement>())
            {
                if (levelElement == this) continue;
                
                float dist;
                if (snapInPoint) dist = (InPointWorld - levelElement.OutPointWorld).sqrMagnitude;
                else dist = (OutPointWorld - levelElement.InPointWorld).sqrMagnitude;

                if (dist < closestDistance)
                {
                    closestDistance = dist;
                    closestLevelElement = levelElement;
                }
            }

            if (closestLevelElement != null) SnapToLevelElement(closestLevelElement, snapInPoint);
        }
        
        public void SnapToClosestPointAddDepthOffset(bool snapInPoint = true)
        {
            SnapToClosestPoint(snapInPoint);
            AddDepthOffset(snapInPoint);
        }

        /// <summary>
        /// Position = partner's world point minus this element's local point, with x mirrored when
        /// the lossy scale is negative. Example: InPointLocal (-1,0), scale x -1 gives (1,0,0);
        /// partner out-point (5,2,0) yields position (4,2,0), and InPointWorld is then 4 + (-1)(-1)
        /// = 5. Rotation and scale size are ignored, so the points meet exactly only for an
        /// unrotated element with scale x of ±1.
        /// </summary>
        public void SnapToLevelElement(LevelElement levelElement, bool snapInPoint = true)
        {
            if (snapInPoint)
            {
                transform.position = levelElement.OutPointWorld - Vector3.Scale(InPointLocal, transform.lossyScale.x > 0 ? Vector3.one : flipVector);
            }
            else
            {
                transform.position = levelElement.InPointWorld - Vector3.Scale(OutPointLocal, transform.lossyScale.x > 0 ? Vector3.one : flipVector);
            }
        }

        /// <summary>
        /// Snapping must come first, since it sets the whole position that the depth offset is then
        /// added to.
        /// </summary>
        public void SnapToLevelElementAddDepthOffset(LevelElement levelElement, bool snapInPoint = true)
        {
            SnapToLevelElement(levelElement, snapInPoint);
            AddDepthOffset(snapInPoint);
        }
        
        /// <summary>
        /// These menu entries expose the snap and logging operations in the inspector's component
        /// context menu, using the default in-point snap unless marked Out.
        /// </summary>
        [ContextMenu("Snap In To Closest Point")]
        public void SnapInToClosestPoint()
        {
            SnapToClosestPoint();
        }

        [ContextMenu("Snap In To Closest Point Depth Offset")]
        public void SnapInToClosestPointDepthOffset()
        {
            SnapToClosestPointAddDepthOffset();
        }
        
        [ContextMenu("Snap Out To Closest Point")]
        public void SnapOutToClosestPoint()
        {
            SnapToClosestPoint(false);
        }
        
        [ContextMenu("Snap Out To Closest Point Depth Offset")]
        public void SnapOutToClosestPointDepthOffset()
        {
            SnapToClosestPointAddDepthOffset(false);
        }
        
        [ContextMenu("Log World Points")]
        public void LogWorldPoints()
        {
            Debug.LogFormat("World: {0} | {1}", InPointWorld, OutPointWorld);
        }
        
        [ContextMenu("Log Local Points")]
        public void LogLocalPoints()
        {
            Debug.LogFormat("Local: {0} | {1}", InPointLocal, OutPointLocal);
        }

        /// <summary>
        /// Setting the gizmo matrix lets the local points be drawn directly; they are then shown
        /// correctly flipped and moved. The in-point is drawn as a gray cross and the out-point as
        /// a white plus.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.gray;
            GizmosExtensions.DrawCross(InPointLocal, 0.1f);
            Gizmos.color = Color.white;
            GizmosExtensions.DrawPlus(OutPointLocal, 0.1f);
        }
    }
}
