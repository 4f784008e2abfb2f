/*
 * Invokes the inspector-assigned TopLayerEvent once at start, and only when the sibling
 * LevelElement is on layer 0.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.RoomGeneration
{
    [RequireComponent(typeof(LevelElement))]
    public class LevelElementLayerHandler : MonoBehaviour
    {
        [SerializeField] private UnityEvent TopLayerEvent;
        
        private void Start()
        {
            if (GetComponent<LevelElement>().Layer == 0)
                TopLayerEvent?.Invoke();
        }    
    }
}
