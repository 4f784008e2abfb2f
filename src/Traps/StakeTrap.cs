/*
 * Extends trap dismantling so that it also hides an extra object that is set in the inspector.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Traps
{
    public class StakeTrap : Trap
    {
        [SerializeField]
        private GameObject m_randomObjects;

        public override void Dismantle()
        {
            base.Dismantle();
            // Runs after the base dismantle. The field must be assigned in the inspector, or this
            // call throws.
            m_randomObjects.SetActive(false);
        }
    }
}
