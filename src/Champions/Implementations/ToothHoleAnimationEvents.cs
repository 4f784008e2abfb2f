/*
 * Restores one tooth to full hits: takes the first tooth in the player's inventory whose Position
 * equals m_hole and sets CurrentHits to MaxHits, doing nothing if no tooth matches.
 */
using System.Linq;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class ToothHoleAnimationEvents : MonoBehaviour
    {
        [SerializeField] private Character m_player;
        [SerializeField] private int m_hole;

        WanstTooth m_toothToChange;

        public void RefillToothHealth()
        {
            if (m_player.Stats.TeethInventory.Any(a => a.Position == m_hole))
            {
                m_toothToChange = m_player.Stats.TeethInventory.First(a => a.Position == m_hole);
                m_toothToChange.CurrentHits = m_toothToChange.MaxHits;
            }
        }
    }
}
