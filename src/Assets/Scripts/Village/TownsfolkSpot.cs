/*
 * Marks a scene position with the kind of townsfolk it is meant for: standing, sitting or
 * interactive.
 */
using UnityEngine;

public class TownsfolkSpot : MonoBehaviour
{
    [SerializeField] private TownsfolkType m_type;

    public TownsfolkType Type { get => m_type; set => m_type = value; }

    public enum TownsfolkType
    {
        None,
        StandingIdle,
        SittingIdle,
        Interactive
    }
}
