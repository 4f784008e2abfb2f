/*
 * Relays animation events on this object to the TrapPendulum found on it or its children. Each
 * public method passes a fixed (onWayDown, left) pair to HandleWalk. The trap reference is only
 * set in Start, so events must arrive after Start has run.
 */
using UnityEngine;

namespace LuckyTower.Traps
{
    public class TrapPendulumAnimationEvents : MonoBehaviour
    {
        // ----- [  Private Variables  ] -----

        private TrapPendulum m_trap;

        // --------------------------------------------------------

        // ----- [  Unity Functions  ] -----
        // --------------------------------------------------------
        private void Start()
        {
            m_trap = GetComponentInChildren<TrapPendulum>();
        }

        // --------------------------------------------------------

        // ----- [  Public Methods  ] -----
        // --------------------------------------------------------

        public void WayDownRight()
        {
            m_trap.HandleWalk(false, false);
        }

        // --------------------------------------------------------

        public void WayDownLeft()
        {
            m_trap.HandleWalk(false, true);
        }

        // --------------------------------------------------------

        public void OnWayUpRight()
        {
            m_trap.HandleWalk(true, false);
        }

        // --------------------------------------------------------

        public void OnWayUpLeft()
        {
            m_trap.HandleWalk(true, true);
        }
    }
}
