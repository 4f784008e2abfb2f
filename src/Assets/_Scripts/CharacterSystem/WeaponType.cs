/*
 * Ten values numbered from 0 for None to 9 for Evelius. None is the default of a new field.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// What a character holds in its front hand (CharacterStats.CurrentWeaponType). Not the same as Weapon.WeaponType.
    /// </summary>
    public enum WeaponType
    {
        None,
        Weapon,
        Helmet,
        Armor,
        Potion,
        Gold,
        Tooth,
        Enemy,
        NPC,
        Evelius,
    }
}
