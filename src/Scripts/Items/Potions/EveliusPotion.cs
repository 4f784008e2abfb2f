/*
 * A potion that gives a character the Evelius status for m_effectTime, but only while the current
 * room is a Lair segment and never in the Village. Anywhere else it has no effect on characters.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using LuckyTower.Evelius;

namespace LuckyTower.Potions
{
    public class EveliusPotion : PuzzlePotion
    {
        protected override void Start()
        {
            base.Start();
            PotionStatusEffect = Status.Evelius;
        }

        protected override void PotionEffect(Character character)
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }

            if (GameManager.Instance.CurrentRoom.SegmentType == SegmentManager.SegmentType.Lair)
            {
                character.StatusEffects.AddStatusEffect(Status.Evelius, m_effectTime);
            }
        }
    }
}
