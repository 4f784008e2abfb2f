/*
 * Holds an inspector-assigned crown pickup item on a component whose Start method has no body.
 */
using LuckyTower;
using UnityEngine;

public class SpawnStartItems : MonoBehaviour
{
    [SerializeField] private PickupItem m_crown;

    private void Start()
    {
    }
}
