/*
 * Only the Wanst character can use this item, which starts its tooth equip animation; any other
 * character is refused.
 */
using UnityEngine;

namespace LuckyTower.Items
{
    public class ToothSpecialItem : SpecialItem
    {
        public override bool Use(LuckyTower.CharacterSystem.Character character)
        {
            if(character.CharacterName == LocaDatabase.Characters.Wanst)
            {
                character.Actions.EquipToothAnimation();
                return true;
            }
            return false;
        }
    }
}
