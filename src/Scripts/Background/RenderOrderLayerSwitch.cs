/*
 * Swaps a sorting group between its initial sorting layer and order and a target pair whenever the
 * player's current layer changes. When the player's layer number is above the layer of the
 * enclosing level element, the target pair applies; otherwise the initial pair is restored.
 */
using UnityEngine;
using UnityEngine.Rendering;
using LuckyTower.LevelLayers;
using UnityEngine.Events;

public class RenderOrderLayerSwitch : MonoBehaviour
{
    [SerializeField] private SortingGroup m_sortingGroup;
    [SerializeField] private RenderLayerSelector m_targetLayer;
    [SerializeField] private int m_targetOrder;

    private int m_ownLayer;
    private int m_startOrder;
    private string m_startLayer;

    private void Start()
    {
        LayerManager.CurrentPlayerLayerChanged.AddListener(SwitchRenderOrder);

        m_ownLayer = GetComponentInParent<LuckyTower.RoomGeneration.LevelElement>().Layer;
        m_startLayer = m_sortingGroup.sortingLayerName;
        m_startOrder = m_sortingGroup.sortingOrder;
    }

    private void OnDestroy()
    {
        // Removing the listener stops the static event from invoking this component after it is
        // destroyed.
        LayerManager.CurrentPlayerLayerChanged.RemoveListener(SwitchRenderOrder);
    }

    private void SwitchRenderOrder()
    {
        // With an own layer of 1, a player layer of 2 switches to the target pair, while a player
        // layer of 1 or 0 restores the start values.
        if (LayerManager.CurrentPlayerLayer > m_ownLayer)
        {
            m_sortingGroup.sortingLayerName = m_targetLayer.GetLayerName();
            m_sortingGroup.sortingOrder = m_targetOrder;
        }
        else
        {
            m_sortingGroup.sortingLayerName = m_startLayer;
            m_sortingGroup.sortingOrder = m_startOrder;
        }
    }
}
