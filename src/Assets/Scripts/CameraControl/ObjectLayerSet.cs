/*
 * Keeps an object's collider, traps and sorting layer in step with the level layer the player is
 * on. While enabled it registers with LayerManager and, unless tagged Player, listens for the
 * player's layer changes, its own AI's layer changes or its pickup item landing. Each notification
 * runs SetRenderMask, which compares the stored layer with LayerManager.CurrentPlayerLayer and
 * either toggles the collider and traps or picks a sorting layer name. The stored layer comes from
 * the Layer setter, SetInitialLayer or a position lookup in UpdateCurrentLayer.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.RoomGeneration;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using LuckyTower.LevelLayers;
using LuckyTower.CharacterSystem;

public class ObjectLayerSet : MonoBehaviour
{
    /// <summary>
    /// Build index of the scene in which OnEnable switches off render-layer adjustment for this
    /// instance.
    /// </summary>
    private static int c_villageIndex = 5;

    /// <summary>
    /// When present, SetRenderMask takes the collider-and-traps branch and never touches sorting
    /// layers; Awake fills it from this object only if a LevelElement sits here too.
    /// </summary>
    [SerializeField] private Collider2D activeCollider;
    [SerializeField] private bool deactivateColliderIfHigherThanPlayer;
    /// <summary>
    /// Found among the children in Awake; if present it also selects the AI sorting branch and adds
    /// a listener for its own layer changes.
    /// </summary>
    private Character ai; // Only used on Ai!
    private Trap[] traps;
    PickupItem item;
    public int Layer
    {
        get
        {
            return ownLayer;
        }
        set
        {
            // Example: assigning 3 with m_extraIncrement set stores 4; without it, 3 is stored.
            ownLayer = value + (m_extraIncrement ? 1 : 0); // Increase layer if it's an extra since we set the spot a layer lower than the other things on the balcony
        }
    }

    [SerializeField] private int ownLayer;
    [SerializeField] private bool m_extraIncrement;

    /// <summary>
    /// While false, none of the sorting-layer branches in SetRenderMask do anything.
    /// </summary>
    [SerializeField] private bool m_adjustRenderLayer;
    [SerializeField] private SortingGroup m_SortingGroup;
    public  SortingGroup SortingGroup
    {
        get
        {
            return m_SortingGroup;
        }
        set
        {
            m_SortingGroup = value;
        }
    }
    [SerializeField] private string m_decorationBehindLayer;
    [SerializeField] private string m_decorationBeforeLayer;
    /// <summary>
    /// Each lookup runs only while the field is still null, so references assigned in the Inspector
    /// are kept rather than replaced by child searches.
    /// </summary>
    private void Awake()
    {
        

        if(traps == null)
        {
            traps = GetComponentsInChildren<Trap>();
        }

        if (ai == null)
        {
            ai = GetComponentInChildren<Character>();
        }

        if (item == null)
        {
            item = GetComponentInChildren<PickupItem>();
        }

        if (activeCollider == null && GetComponent<LevelElement>())
        {
            activeCollider = GetComponent<Collider2D>();
        }

        if(m_SortingGroup == null)
        {
            m_SortingGroup = GetComponentInChildren<SortingGroup>();
        }
    }

    /// <summary>
    /// Lets static objects ignore every SetInitialLayer call after the first.
    /// </summary>
    private bool initialized = false;

    void OnEnable()
    {
        if (SceneManager.GetActiveScene().buildIndex == c_villageIndex)
        {
            m_adjustRenderLayer = false;
        }

        LayerManager.AddLayerSetter(this); //Add Object to the List that needs to be updated
        // Objects tagged Player skip every listener below, so only LayerManager's own updates
        // reach them.
        if (gameObject.tag != "Player")
        {
            LayerManager.CurrentPlayerLayerChanged.AddListener(SetRenderMask); // Subscribe to when the player changes current layers.

            if(ai != null)
            {
                ai.Stats.LayerChangedEvent.AddListener(SetRenderMask);
            }

            if (item && ai == null)
            {
                // Items without an AI recompute their layer from position whenever OnGroundEvent
                // fires.
                item.OnGroundEvent += UpdateCurrentLayer;
            }
        }
    }

    void OnDisable()
    {
        LayerManager.RemoveLayerSetter(this);

        // These conditions mirror OnEnable so every listener added there is removed again;
        // changing one side alone leaves stale subscriptions on shared events.
        if (gameObject.tag != "Player")
        {
            LayerManager.CurrentPlayerLayerChanged.RemoveListener(SetRenderMask);
            if (ai != null)
            {
                ai.Stats.LayerChangedEvent.RemoveListener(SetRenderMask);
            }

            if (item && ai == null)
            {
                item.OnGroundEvent -= UpdateCurrentLayer;
            }
        }
    }

    /// <summary>
    /// Sets the initial Layer of the Object. Callable either directly or modified upon enabling
    /// </summary>
    public void SetInitialLayer()
    {
        // Static objects are placed once; non-static ones are moved again on every call.
        if (gameObject.isStatic)
        {
            if(initialized)
            {
                return;
            }
        }
        initialized = true;
        LayerManager.MoveToLayer(gameObject, this.ownLayer);
    }

    /// <summary>
    /// When called, updates the layer and assignes it to the current layermask, if something changes at runtime and would need reevaluate it's layer.
    /// </summary>
    public void UpdateCurrentLayer()
    {
        // The layer is recomputed from the current position, applied, and only then is visibility
        // refreshed, because SetRenderMask reads ownLayer.
        ownLayer = LayerManager.GetOwnLayerWithPosition(gameObject);
        LayerManager.MoveToLayer(gameObject, this.ownLayer);
        SetRenderMask();
    }

    /// <summary>
    /// Dynamicall moves the collider and tilemaps without having to reset the layermask on all of them.
    /// </summary>
    void SetRenderMask()
    {
        // In balcony rooms nothing is toggled, so colliders, traps and sorting layers keep
        // whatever state they had.
        if(GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
        {
            return;
        }

        if (activeCollider != null)
        {
            // Example: ownLayer 2 with the player on 3 disables the collider (when the flag is
            // set) and the traps; ownLayer 3 or 4 enables them.
            if (ownLayer < LayerManager.CurrentPlayerLayer)
            {
                if (deactivateColliderIfHigherThanPlayer)
                {
                    activeCollider.enabled = false;
                }
                if (traps != null)
                {
                    foreach (Trap trap in traps)
                    {
                        trap.ToggleLayer(false);
                    }
                }
            }
            else
            {
                if (deactivateColliderIfHigherThanPlayer)
                {
                    activeCollider.enabled = true;
                }
                if (traps != null)
                {
                    foreach (Trap trap in traps)
                    {
                        trap.ToggleLayer(true);
                    }
                }
            }
        }
        // Otherwise we assume that it's an AI.
        else
        {
            if (ai != null && m_adjustRenderLayer)
            {
                // The sorting group on this object is the fallback; an assigned or child-found
                // m_SortingGroup takes precedence.
                SortingGroup grp = GetComponent<SortingGroup>();
                if (m_SortingGroup)
                {
                    grp = m_SortingGroup;
                }
                // An AI on the player's own layer counts as behind here (<=), whereas items and
                // decorations below use a strict <.
                if (ai.Stats.CurrentLayer <= LayerManager.CurrentPlayerLayer)
                {
                    grp.sortingLayerName = "NPC";
                }
                else
                {
                    grp.sortingLayerName = "BeforePlayer";
                }
            }
            else if (item && m_adjustRenderLayer)
            {
                if (ownLayer < LayerManager.CurrentPlayerLayer)
                {
                    UtilityFunctions.AssignSortingLayer(item, "Interactables", int.MinValue);
                }
                else
                {
                    UtilityFunctions.AssignSortingLayer(item, "BeforePlayer", int.MinValue);
                }
            }
            else if (m_SortingGroup != null && m_adjustRenderLayer)
            {
                // Assigning through Layer applies the extra increment, so a parent layer of 3
                // becomes 4 for extras before the comparison.
                Layer = GetComponentInParent<LevelElement>().Layer;

                if (ownLayer < LayerManager.CurrentPlayerLayer)
                {
                    m_SortingGroup.sortingLayerName = m_decorationBehindLayer;
                }
                else
                {
                    m_SortingGroup.sortingLayerName = m_decorationBeforeLayer;
                }
            }
        }
    }
}
