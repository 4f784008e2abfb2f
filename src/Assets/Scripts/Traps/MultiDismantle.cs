/*
 * Dismantles every trap in its list in one call, forwarding Dismantle to each in list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiDismantle : MonoBehaviour
{
    [SerializeField] private List<Trap> m_traps = null;

    private void Start()
    {

    }

    void Update()
    {

    }

    public void Dismantle()
    {
        foreach (Trap trap in m_traps)
        {
            trap.Dismantle();
        }
    }
}
