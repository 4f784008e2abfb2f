/*
 * Turns a powder keg into barrel armor when a character equips it and returns whether the swap
 * happened; on success the keg object is destroyed.
 */
using UnityEngine;
using LuckyTower.Items;
using LuckyTower;

using LuckyTower.CharacterSystem;
/// <summary>
/// Item script for the powder keg can be equiped as a barrel ammor.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class PowderKegEquipHelper : MonoBehaviour, ISpecialEquip
{
    #region Serialize fields
    [SerializeField]
    private GameObject          m_keg           = null;
    [SerializeField]
    private Armor               m_barrelArmor   = null;
    #endregion

    #region Public methods
    /// <summary>
    /// Equip the armor on the given character if it is the player or a rando companion.
    /// </summary>
    public bool Equip(Character c)
    {

        if (c.Stats.CharacterType == CharacterTypes.Player || c.Stats.IsRandoCompanion)
        {
            // The swap is refused when the worn armor is at least as strong. For example, a barrel
            // value of 3 against a current value of 3 returns false and keeps the keg.
            if (c.Stats.HasArmor && m_barrelArmor.ArmorItem.armorValue <= c.Stats.CurrentArmorInstance.CurrentArmorValue)
            {
                return false;
            }

            // A copy is instantiated and equipped, leaving the serialized armor reference
            // unchanged.
            Armor a = Instantiate(m_barrelArmor);
            a.Initialize();
            c.Actions.EquipArmor(a);             
            Destroy(m_keg.gameObject);
            return true;
        }
        else
		{
            return false;
		}
    }
    #endregion
}
