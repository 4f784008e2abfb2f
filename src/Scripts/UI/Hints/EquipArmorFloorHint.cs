/*
 * Checks every frame whether the player is standing over a piece of armor, shows a hint beside it,
 * and completes the hint when that armor is equipped. Update tracks which armor is selected. When
 * the player moves to a different piece, it moves the equip subscription to that piece and
 * repositions the hint. An equip only counts while the hint is shown.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using System;

namespace LuckyTower.UI
{
    public class EquipArmorFloorHint : HintObject
    {
        private Action equipAction;

        /// <summary>
        /// The one armor whose OnEquipEvent currently holds equipAction; it is kept so the handler
        /// can be removed from it when the target changes or the hint is torn down.
        /// </summary>
        private Armor m_selectedArmor;

        private void Start()
        {
            equipAction = () =>
            {
                Equipping();
            };
        }

        protected override void Update()
        {
            base.Update();
            if (!Triggered && Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.ItemToPickUp != null && Player.CurrentPlayer.Stats.ItemToPickUp.TryGetComponent<Armor>(out Armor armor))
            {
                if (m_selectedArmor != null)
                {
                    m_selectedArmor.OnEquipEvent -= equipAction;
                }
                m_selectedArmor = armor;
                m_selectedArmor.OnEquipEvent += equipAction;
                m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);
                ConditionMet();
            }
            else if (Triggered)
            {
                if (Player.CurrentPlayer != null && Player.CurrentPlayer.Stats.ItemToPickUp != null && Player.CurrentPlayer.Stats.ItemToPickUp.TryGetComponent<Armor>(out Armor armor2))
                {
                    if (armor2 != m_selectedArmor)
                    {
                        m_selectedArmor.OnEquipEvent -= equipAction;
                        m_selectedArmor = armor2;
                        m_selectedArmor.OnEquipEvent += equipAction;
                        m_spriteOffset.x = Mathf.Abs(Player.CurrentPlayer.Stats.ItemToPickUp.transform.position.x - Player.CurrentPlayer.transform.position.x);

                        Vector2 newTransform = gameObject.transform.position;
                        // The unsigned distance is signed by the player's x scale. For an item 1.5
                        // units away and a player at x 10 with scale -1, the hint goes to 10 + 1.5
                        // * -1 = 8.5.
                        newTransform.x = m_spriteOffset.x * Player.CurrentPlayer.transform.localScale.x + Player.CurrentPlayer.transform.position.x;
                        newTransform.y = m_spriteOffset.y + Player.CurrentPlayer.transform.position.y;
                        gameObject.transform.position = newTransform;
                    }
                }
                else
                {
                    // No armor is within reach any more, so the subscription is dropped before the
                    // hint is withdrawn.
                    m_selectedArmor.OnEquipEvent -= equipAction;
                    m_selectedArmor = null;
                    ConditionNot();
                }
            }
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            if (m_selectedArmor != null)
            {
                m_selectedArmor.OnEquipEvent -= equipAction;
            }
        }

        private void Equipping()
        {
            if (Triggered)
            {
                m_selectedArmor.OnEquipEvent -= equipAction;
                ConditionDone();
            }
        }
    }
}
