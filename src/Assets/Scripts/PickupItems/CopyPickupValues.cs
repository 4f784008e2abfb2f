/*
 * On Start, passes the two serialized PickupItem references to UtilityFunctions.CopyValues.
 */
using LuckyTower;
using UnityEngine;

public class CopyPickupValues : MonoBehaviour
{
    [SerializeField] private PickupItem m_paretObject;
    [SerializeField] private PickupItem m_childObject;

    private void Start()
    {
        UtilityFunctions.CopyValues(m_childObject, m_paretObject);
    }
}
