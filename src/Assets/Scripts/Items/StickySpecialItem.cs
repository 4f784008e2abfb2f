/*
 * Makes a weapon item stick to the first character it hits and come loose later. On a hit it turns
 * the item kinematic, switches off pickup, pushing and colliders, and parents it to the
 * character's hat sprite resolver so that it follows the character. A dead target releases it when
 * that target's PickupItem is hit; a living target releases it when it loses health. Unstick
 * undoes these changes, returns the item to the current room and gives it a small push.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Items
{
    public class StickySpecialItem : SpecialItem
    {
        PickupItem m_stickToItem;
        Character m_stickToCharacter;
        System.Action<PickupItem> m_unstickAction;

        public override void InitializeSpecialItem()
        {
            base.InitializeSpecialItem();
            m_unstickAction = new System.Action<PickupItem>((PickupItem x) => { Unstick(); });
            m_parentWeapon.OnEnemyHit += (Character x) => { OnCharacterHit(x); };
        }

        void OnCharacterHit(Character c)
        {
            // The item sticks to one character at a time; later hits are ignored until Unstick
            // runs.
            if(m_stickToCharacter != null)
            {
                return;
            }

            m_stickToCharacter = c;
            m_parentItem.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            m_parentItem.Rigidbody.velocity = Vector2.zero;
            m_parentItem.EnablePickup = false;
            m_parentItem.EnableItemPush = false;
            m_parentItem.Collider.enabled = false;
            m_parentItem.GravityCollider.enabled = false;

            m_parentItem.transform.SetParent(c.Components.Animator.HatSpriteResolver.transform);


            // A dead target with a PickupItem releases the item when hit; otherwise a target with
            // health above zero releases it on health loss.
            if (c.Stats.Dead && c.TryGetComponent(out PickupItem pickupItem))
            {
                pickupItem.OnGetHitEvent += m_unstickAction;
                m_stickToItem = pickupItem;
            }
            else if(c.Stats.Health > 0)
            {
                c.Stats.HealthLost.AddListener(Unstick);
            }
        }

        void Unstick()
        {
            if(m_stickToItem != null)
            {
                m_stickToItem.OnGetHitEvent -= m_unstickAction;
            }

            m_stickToCharacter.Stats.HealthLost.RemoveListener(Unstick);

            m_parentItem.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            m_parentItem.EnablePickup = true;
            m_parentItem.EnableItemPush = true;
            m_parentItem.Collider.enabled = true;
            m_parentItem.GravityCollider.enabled = true;
            m_stickToCharacter = null;
            m_stickToItem = null;
            m_parentItem.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

            m_parentItem.Rigidbody.AddForce(Vector2.one * 3f);
        }
    }
}
