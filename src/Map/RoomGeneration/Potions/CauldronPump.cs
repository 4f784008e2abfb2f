/*
 * Relays pump actions to the sibling PuzzleMakePotion and, when bottle pickup is disabled, also
 * locks any bottle over the serialized drain spot.
 */
using UnityEngine;

namespace LuckyTower.Potions
{
    public class CauldronPump : MonoBehaviour
    {
        [SerializeField] private PuzzleMakePotion m_potionDrainSpotWhatever;
        private PuzzleMakePotion makePotion;

        private void Start()
        {
            makePotion = transform.parent.GetComponentInChildren<PuzzleMakePotion>();
        }

        private void StartMakingPotion()
        {
            makePotion.DrainPotion();
        }
        public void DisableBottlePickup()
        {
            makePotion.DisableBottlePickup();
            // With no bottle over m_potionDrainSpotWhatever, only makePotion's own
            // DisableBottlePickup runs; otherwise that bottle can be neither picked up nor pushed.
            if(m_potionDrainSpotWhatever.BottleOverDrain != null)
            {
                m_potionDrainSpotWhatever.BottleOverDrain.ParentItem.EnablePickup = false;
                m_potionDrainSpotWhatever.BottleOverDrain.ParentItem.EnableItemPush = false;
            }
        }
    }
}
