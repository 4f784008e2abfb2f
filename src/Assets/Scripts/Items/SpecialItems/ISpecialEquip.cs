/*
 * One call lets a character equip a special object; each implementation does its own equipping and
 * returns false when the character did not equip it.
 */
using LuckyTower.CharacterSystem;

namespace LuckyTower.Items
{
    /// <summary>
    /// An object that a character equips in a special way (coins, the gold stash, the powder keg armor).
    /// Returns whether the character equipped it.
    /// </summary>
    public interface ISpecialEquip
    {
        bool Equip(Character c);
    }
}
