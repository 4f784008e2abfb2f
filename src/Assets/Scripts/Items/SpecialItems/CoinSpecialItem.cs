/*
 * Models a pile of gold coins whose size is CurrentValue. A single coin shows a plain sprite and
 * behaves like a normal pickup, while a pile above one shows an animated stack with child objects
 * and blocks pushing and normal pickup. Single coins dropped by the player merge into a grounded
 * coin on contact, hits split coins off the pile, and the ISpecialPickup and ISpecialEquip paths
 * move coins into the player's gold sack. Every change goes through the CurrentValue setter, which
 * keeps the animator, renderer, children and pickup flags consistent and raises OnValueUpdate.
 */
using LuckyTower.CharacterSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Items
{
    public class CoinSpecialItem : SpecialItem, ISpecialPickup, ISpecialEquip
    {
        [SerializeField]
        private bool m_allowPickup = true; // Allows the system of giving value to the coin and taking away value from baking coin

        [SerializeField]
        private float m_coinSpawnHeight = 0.3f;

        /// <summary>
        /// When set, a value of 0 hides the coin instead of destroying it, and a single coin leaves
        /// its pickup and push flags untouched.
        /// </summary>
        [SerializeField]
        private bool m_allowZero;

        [SerializeField]
        private int m_currentValue = 1; //the goldsack can pick it up if the value is 1

        /// <summary>
        /// Marks a coin that another coin is already absorbing, so it isn't merged twice.
        /// </summary>
        private bool m_colliding;

        private PickupItem m_coinPrefab;

        private SpriteRenderer m_renderer;

        private List<Transform> m_children = new();

        public Action<int> OnValueUpdate;

        private int c_animValue = Animator.StringToHash("Value");
        private int c_animUpdate = Animator.StringToHash("Update");
        private int c_animForceUpdate = Animator.StringToHash("ForceUpdate");
        private readonly string c_coinTag = "Coin";
        private readonly string c_sackTag = "Goldsack";

        public bool Colliding { get => m_colliding; set => m_colliding = value; }

        public bool AllowPickup { get => m_allowPickup; set => m_allowPickup = value; }

        public int CurrentValue {
            get => m_currentValue;
            set{
                // True only for an upward jump of two or more, such as 1 to 3: the stack is
                // switched on and forced to the new value instead of stepping through Update.
                bool su = (value - m_currentValue) > 1 && value > m_currentValue;
                
                m_currentValue = value;
                m_animator.ResetTrigger(c_animUpdate);
                if (su)
                {
                    EnableAnimator();

                    m_animator.SetInteger(c_animValue, m_currentValue);
                    m_animator.SetTrigger(c_animForceUpdate);
                }
                else{
                    m_animator.SetInteger(c_animValue, m_currentValue);
                    m_animator.SetTrigger(c_animUpdate);
                }
                
                // When the pile is back to a single coin, the plain sprite replaces the animated
                // stack.
                if (m_currentValue == 1)
                {
                    if(!m_allowZero)
                    {
                        ParentItem.EnableItemPush = true;
                        ParentItem.EnablePickup = true;
                    }
                    
                    EnableObjects(false);
                    m_animator.enabled = false;
                    m_renderer.enabled = true;
                }
                else if (m_currentValue < 1)
                {
                    // Without m_allowZero an empty pile removes the whole item; Destroy takes
                    // effect at the end of the frame, so OnValueUpdate below still runs.
                    if(!m_allowZero)
                        Destroy(ParentItem.gameObject);
                    else
                    {
                        EnableObjects(false);
                        m_animator.enabled = false;
                        m_renderer.enabled = false;
                    }
                }
                OnValueUpdate?.Invoke(value);
            } 
        }

        public override bool Use(Character character)
        {
            // The equipped gold sack is tried first, then a sack in the second hand; either one
            // must hold fewer than 20 coins.
            if (character.Stats.CurrentGoldSack != null && character.Stats.CurrentGoldSack.CurrentGold < 20)
            {
                character.Actions.PickupGoldCoin(character.Stats.CurrentGoldSack, m_parentWeapon.gameObject, true);
                return true;
            }
            else if (character.Stats.ItemInSecondHand != null && character.Stats.ItemInSecondHand.TryGetComponent<GoldSack>(out var sack) && sack.CurrentGold < 20)
            {
                character.Actions.PickupGoldCoin(sack, m_parentWeapon.gameObject, true);

                return true;
            }
            
            return false;
        }

        public override void InitializeSpecialItem()
        {
            if (m_initialized) return;

            base.InitializeSpecialItem();
            m_parentItem.FirstTimeGrounded = true;
            m_animator.enabled = false;
            m_coinPrefab = GameManager.Instance.ItemLibrary.GetItem("GoldCoin");

            m_renderer = GetComponent<SpriteRenderer>();

            // Because the animator keeps its state while disabled, it can be switched on just long
            // enough to store the value, and it shows the right pile when enabled later.
            m_animator.keepAnimatorStateOnDisable = true;
            m_animator.enabled = true;
            m_animator.SetInteger(c_animValue, m_currentValue);
            m_animator.enabled = false;

            // Children are cached once here, and EnableObjects toggles only these.
            for (int i = 0; i < transform.childCount; i++)
            {
                var t = transform.GetChild(i);
                m_children.Add(t);
            }

            if (m_currentValue <= 1)
            {
                EnableObjects(false);
            }

            // A coin created with a value of 0 is invisible and can't be pushed or picked up.
            if (m_currentValue == 0)
            {
                m_renderer.enabled = false;
                ParentItem.EnableItemPush = false;
                ParentItem.EnablePickup = false;
            }
        }

        protected override void Trigger(GameObject collisionObject)
        {
            // Only a coin that is on the ground absorbs others.
            if (!m_onGround) return;

            if (!collisionObject.CompareTag(c_coinTag)) return;

            //If the coin is going to merge with the coin thats stationary
            CoinSpecialItem component = collisionObject.GetComponentInChildren<CoinSpecialItem>();

            //Check if the other one is also a coin
            if (!component) throw new Exception("NO COIN SCRIPT FOUND");

            // Only single coins that were dropped by the player and not already claimed will
            // merge; Colliding is set before Destroy so that another trigger in the same frame
            // skips the coin.
            if (component.CurrentValue > 1) return;

            if (!component.ParentItem.DroppedByPlayer) return;

            if (component.Colliding) return;

            component.Colliding = true;

            //Destroy other coin so they combine
            Destroy(collisionObject);

            // Going from 1 to 2 is a step of one, so the setter takes the Update path, and
            // EnableAnimator below switches to the stack display.
            CurrentValue++;

            if (m_currentValue == 1)
            {
                m_renderer.enabled = true;
            }
            else if (m_currentValue > 1)
            {
                EnableAnimator();
            }
        }

        public void EnableAnimator()
        {
            ParentItem.EnableItemPush = false;
            ParentItem.EnablePickup = false;
            ParentItem.FireHitEvent = true;
            m_animator.enabled = true;
            m_renderer.enabled = false;
            EnableObjects(true);
        }

        protected override void GetHit(PickupItem gotHitFrom)
        {
            //check if the other hit thing is a goldsack
            if (!m_allowPickup || (gotHitFrom && gotHitFrom.TryGetComponent<GoldSack>(out _)) || m_currentValue <= 1)
            {
                return;
            }

            // Damage sets how many coins fly off, clamped to 1 to 5 and to one less than the pile
            // so that one coin remains: a pile of 3 hit for 7 damage loses 2 and ends at 1. With
            // no hitter, one coin drops.
            int goldCount = gotHitFrom ? (int)gotHitFrom.ItemWeapon.DamageCaused : 1;
            goldCount = Mathf.Clamp(goldCount, 1, 5);
            goldCount = Mathf.Min(goldCount, m_currentValue - 1);

            for (int i = 0; i < goldCount; i++)
            {
                PickupItem pickup = Instantiate(m_coinPrefab, transform.position + Vector3.up * m_coinSpawnHeight, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                pickup.DroppedAsLoot = true;
                float push = UnityEngine.Random.Range(4f, 6f);
                // Coins are thrown along the facing scale of the hitter's owner, or of the player
                // when there is no hitter.
                float dir = gotHitFrom ? gotHitFrom.ItemWeapon.Owner.transform.localScale.x : GameManager.Instance.Player.transform.localScale.x;
                pickup.Rigidbody.AddForce(new Vector2(push * dir, push), ForceMode2D.Impulse);
                pickup.Rigidbody.AddTorque(push);

                CurrentValue--;
            }
        }

        bool ISpecialPickup.Pickup()
        {
            // Refuses when pickup is off, when the pile is empty, or when it is a single coin
            // without m_allowZero.
            if (!m_allowPickup || (m_currentValue <= 1 && !m_allowZero) || m_currentValue <= 0)
            {
                return false;
            }

            if (GameManager.Instance.Player.Stats.CurrentWeaponType == WeaponType.Gold || (GameManager.Instance.Player.Stats.HasWeapon && GameManager.Instance.Player.Stats.WeaponItem.GetComponentInChildren<GoldSack>()))
            {
                GoldSack sack = GameManager.Instance.Player.Stats.WeaponItem.GetComponentInChildren<GoldSack>();
                // Moves only what fits: a pile of 5 into a sack holding 18 of 20 moves 2 and
                // leaves 3.
                int ppickup = Mathf.Min(m_currentValue, sack.MaxGold - sack.CurrentGold);
                sack.AddCoin(ppickup);
                CurrentValue -= ppickup;
            }
            
            else
            {
                // Without a sack, coins are taken one at a time, each shown by a spawned coin in
                // the grab animation.
                PickupItem pickup = Instantiate(m_coinPrefab, transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                GameManager.Instance.Player.Actions.PickUpAnimation(pickup, "Grab");
                CurrentValue--;
            }
            
            return true;
        }

        private void EnableObjects(bool enable)
        {
            foreach (var item in m_children)
            {
                if (item == transform)
                {
                    continue;
                }

                item.gameObject.SetActive(enable);
            }
        }

        bool ISpecialEquip.Equip(Character c)
        {
            // Only the player may equip coins.
            if (c.Stats.CharacterType != LuckyTower.CharacterSystem.CharacterTypes.Player)
                return false;

            if (!m_allowPickup || (m_currentValue <= 1 && !m_allowZero) || m_currentValue <= 0)
            {
                return false;
            }

            Player player = GameManager.Instance.Player;
            
            if (player.Stats.CurrentWeaponType == WeaponType.Gold || player.Stats.CurrentGoldSack != null || player.Stats.ItemInSecondHand?.GetComponent<GoldSack>() != null)
            {
                GoldSack sack;
                // The first sack with room is used, checked in this order: current weapon, then
                // the equipped gold sack, then the second hand; if all are full, nothing is taken.
                if (player.Stats.CurrentWeapon.TryGetComponent<GoldSack>(out var currentWeaponGoldSack) && currentWeaponGoldSack.CurrentGold < currentWeaponGoldSack.MaxGold)
                    sack = currentWeaponGoldSack;
                else if (player.Stats.CurrentGoldSack != null && player.Stats.CurrentGoldSack.CurrentGold < player.Stats.CurrentGoldSack.MaxGold)
                    sack = player.Stats.CurrentGoldSack;
                else if(player.Stats.ItemInSecondHand != null && player.Stats.ItemInSecondHand.TryGetComponent<GoldSack>(out var secondHandGoldSack) && secondHandGoldSack.CurrentGold < secondHandGoldSack.MaxGold)
                    sack = secondHandGoldSack;
                else
                    return false;
                
                if (!player.Components.Animator.GetAnimationBool("UseCoinPhase"))
                {
                    // Outside the UseCoinPhase animation, an inactive coin spawned away from the
                    // pile gives PickupGoldCoin an object to animate, while the pile itself only
                    // loses one coin.
                    PickupItem dummy = Instantiate(m_coinPrefab, transform.position + Vector3.left * 3, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                    dummy.gameObject.SetActive(false);
                    player.Actions.PickupGoldCoin(sack, dummy.gameObject, fromHand: false);
                    // Turning Lootable off starts the sack's timed lockout, and its coroutine
                    // turns it back on.
                    sack.GetComponentInChildren<GoldSackSpecialItem>().Lootable = false;
                    CurrentValue--;
                }
                else
                {
                    // During the coin phase, a coin is added directly only while at least two
                    // slots are free; with MaxGold 20, the sack must hold 18 or fewer.
                    if (sack.CurrentGold < sack.MaxGold - 1)
                    {
                        sack.AddCoin(1);
                        CurrentValue--;
                        return true;
                    }
                    else
                        return false;
                }

                return true;
            }

            return false;
        }
    }
}
