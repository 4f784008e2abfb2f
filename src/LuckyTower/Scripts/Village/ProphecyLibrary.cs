/*
 * Rolls a random prophecy from the asset's helmet, armor and weapon lists and returns the chosen
 * item IDs, logging their names. The result holds the helmet, armor and weapon IDs in that order.
 * It gains a fourth ID for a second weapon when the first weapon is one-handed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Village
{
    [CreateAssetMenu(fileName = "Prophecy", menuName = "Lucky Tower/Prophecy", order = 0)]
    public class ProphecyLibrary : ScriptableObject
    {
        [SerializeField] private List<PickupItem> m_helmets = new List<PickupItem>();
        [SerializeField] private List<PickupItem> m_armors = new List<PickupItem>();
        [SerializeField] private List<PickupItem> m_weapons = new List<PickupItem>();

        public List<int> InitializeProphecy()
        {
            List<int> l_prophecy = new List<int>();

            string l_debugText = "Prophecy: ";

            PickupItem l_helmet = UtilityFunctions.GetRandomElement(m_helmets);
            PickupItem l_armor = UtilityFunctions.GetRandomElement(m_armors);
            PickupItem l_weapon = UtilityFunctions.GetRandomElement(m_weapons);

            l_debugText += l_helmet.ItemName + " - ";
            l_debugText += l_armor.ItemName + " - ";
            l_debugText += l_weapon.ItemName + " - ";

            l_prophecy.Add(l_helmet.ItemID);
            l_prophecy.Add(l_armor.ItemID);
            l_prophecy.Add(l_weapon.ItemID);

            // A weapon without an animation sheet counts as one-handed. The reroll loop ends only
            // once it draws a different one-handed weapon, so m_weapons needs at least two
            // one-handed entries whenever a one-handed weapon can be chosen first.
            if (!l_weapon.AnimationSheet || !l_weapon.AnimationSheet.IsTwoHanded)
            {
                PickupItem l_weapon2 = UtilityFunctions.GetRandomElement(m_weapons);
                while (l_weapon.ItemID == l_weapon2.ItemID || (l_weapon2.AnimationSheet && l_weapon2.AnimationSheet.IsTwoHanded))
                {
                    l_weapon2 = UtilityFunctions.GetRandomElement(m_weapons);
                }
                l_prophecy.Add(l_weapon2.ItemID);
                l_debugText += l_weapon2.ItemName;
            }

            DebugX.Log(l_debugText);

            return l_prophecy;
        }
    }
}
