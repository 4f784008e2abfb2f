/*
 * Gives single-method entry points that forward to the referenced Pawnshop, one public method for
 * each Pawnshop action, with no logic of their own.
 */
using UnityEngine;

namespace LuckyTower.Village
{
    public class Pawnshopevents : MonoBehaviour
    {
        [SerializeField] private Pawnshop m_pawnshop;

        public void GiveItem() => m_pawnshop.GiveItem();
        public void GiveMoney() => m_pawnshop.GiveMoney();
        public void TakeItems() => m_pawnshop.TakeItems();
        public void UpdatePrice() => m_pawnshop.UpdatePrice();
        public void OpenSack() => m_pawnshop.OpenSack();
        public void DestoryItemInstance() => m_pawnshop.DestroyItemInstance();
    }
}
