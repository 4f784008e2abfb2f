/*
 * Exposes editor-set data for a balcony position: whether it is a double spot, whether it is a
 * balcony, and a vertical direction.
 */
using UnityEngine;

public class BalconySpot : MonoBehaviour
{
    [SerializeField] private int m_vertical;

    [SerializeField] private bool m_doubleSpot;
    [SerializeField] private bool m_balcony;
    [SerializeField] private int m_xOffset;

    public bool DoubleSpot
    {
        get
        {
            return m_doubleSpot;
        }
    }

    public int Vertical
    {
        get
        {
            // Clamped to -1..1, so a stored 3 reads as 1 and -5 reads as -1.
            return Mathf.Clamp(m_vertical, -1, 1);
        }
    }

    public bool Balcony
    { 
        get 
        {
            return m_balcony;
        }
    }
}
