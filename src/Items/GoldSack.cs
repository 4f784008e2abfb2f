/*
 * Keeps a coin count for a sack that is both a weapon and a pickup. Every change updates the
 * pickup's weight, gold value, sound material and throw damage, the animator's Gold float and the
 * drop area. Initialize runs once, from Start or earlier from a caller: it seeds a random starting
 * amount and hooks Hit to weapon use. AddCoin clamps all changes to 0..m_maxCoin and returns the
 * part that did not fit or was missing. RemoveCoin, SetCoins and the DropCoin overloads build on
 * it. Dropping spawns a coin pickup in the current room, flung toward the player's last facing
 * direction.
 */
using System;
using UnityEngine;
using LuckyTower.CharacterSystem;

namespace LuckyTower.Items
{
    public class GoldSack : MonoBehaviour
    {
        /// <summary>
        /// x..y is the starting-gold range; AddCoin later overwrites x with the count before each
        /// clamped change.
        /// </summary>
        [SerializeField]
        [MinMaxSlider(0, 100)]
        private Vector2 m_startGold = new Vector2(3, 7);

        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private Weapon m_sackWeapon;

        public int CurrentGold { get; set; }
        public int MaxGold { get; set; }
        public int PreviousWeight { get; set; }
        [SerializeField]
        private int m_maxCoin = 20;
        [SerializeField]
        private int m_coinsOutOnShake = 2;

        [SerializeField]
        private GameObject m_goldCoin;
        [SerializeField]
        private PickupItem m_pickupItem;
        [SerializeField]
        private DropToPosition m_dropToArea;
        public Animator SackAnimator
        {
            get
            {
                return m_animator;
            }
        }

        public WeightedStepParent WeightedStep { get; set; }

        public Weapon SackWeapon => m_sackWeapon;
        public Rigidbody2D Rigidbody => m_pickupItem.Rigidbody;
        public float RotationMultiplier = 1f;

        private bool m_initialized = false;
        private PickupItem m_goldPickupItem;

        public Action OnAddGold;
        public Action OnRemoveGold;

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            if (m_initialized)
                return;

            if (m_dropToArea == null)
            {
                m_dropToArea = GetComponentInChildren<DropToPosition>();
            }

            // The integer Random.Range excludes its maximum, so the default (3, 7) gives 3 to 6
            // coins.
            AddCoin(UnityEngine.Random.Range((int)m_startGold.x, (int)m_startGold.y));

            m_sackWeapon.OnWeaponUse.AddListener(Hit);

            // Integer division: floor(gold/5)+1, with 4 raised to 5; for example, 17 gold gives 4,
            // which becomes 5. This overwrites the weight AddCoin just set but does not touch
            // player stats.
            m_pickupItem.Weight = Mathf.FloorToInt(CurrentGold / 5) + 1 == 4 ? 5 : Mathf.FloorToInt(CurrentGold / 5) + 1;
            PreviousWeight = m_pickupItem.Weight;

            MaxGold = m_maxCoin;

            m_initialized = true;
        }

        public int RemoveCoin(int amount)
        {
            // AddCoin also fires OnAddGold, so every removal raises both events, the remove event
            // first.
            OnRemoveGold?.Invoke();
            return AddCoin(-amount);
        }

        public int SetCoins(int amount)
        {
            // The return value is AddCoin's overflow or shortfall for the difference.
            return AddCoin(amount - CurrentGold);
        }

        public int AddCoin(int amount = 1)
        {
            OnAddGold?.Invoke();

            // Maps gold to weight: 0–4 gives 1, 5–9 gives 2, 10–14 gives 3, 15–49 gives 5, 50–99
            // and 105+ give 10, and 100–104 gives 9999.
            int GetWeight()
            {
                int weight = Mathf.FloorToInt(CurrentGold / 5) + 1;
                if (weight == 21)
                {
                    weight = 9999;
                }
                else if (weight >= 11)
                {
                    weight = 10;
                }
                else if (weight >= 4)
                {
                    weight = 5;
                }
                return weight;
            }

            // Overflow: for example, 18 gold plus 5 with a cap of 20 fills the sack and returns
            // (18+5)-20 = 3 leftover coins.
            if (CurrentGold + amount >= m_maxCoin)
            {
                // The sound plays only on the step that crosses into full from below.
                if (CurrentGold < m_maxCoin)
                {
                    if (Player.CurrentPlayer.Stats.CurrentGoldSack == this || Player.CurrentPlayer.Stats.CoinToPickup != null)
                        Player.CurrentPlayer.Sounds.PlaySound(SoundEffects.AddGold);
                }

                m_startGold.x = CurrentGold;
                CurrentGold = m_maxCoin;

                m_pickupItem.GoldValue = CurrentGold;
                m_pickupItem.SoundMaterial = SoundMaterials.CLOTH | SoundMaterials.GOLDSACK;
                
                m_animator.SetFloat("Gold", CurrentGold);

                AdjustWeight(GetWeight());

                AdjustDamage();

                // A full sack hides its drop area; the other branches show it again.
                if (m_dropToArea != null && m_dropToArea.gameObject.activeSelf)
                    m_dropToArea.gameObject.SetActive(false);

                if (Player.CurrentPlayer.Stats.CurrentGoldSack == this || Player.CurrentPlayer.Stats.CoinToPickup != null)
                {
                    GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(
                        LocaDatabase.ActionType.SackFull);

                }

                // Update the WeightedStep
                if (WeightedStep != null)
                {
                    WeightedStep.UpdateWeight();
                }

                return ((int)m_startGold.x + amount) - m_maxCoin;
            }
            // Underflow: for example, 1 gold minus 3 empties the sack and returns |1-3| = 2
            // missing. A result of exactly 0 also lands here, returning 0.
            if (CurrentGold + amount <= 0)
            {
                m_startGold.x = CurrentGold;
                CurrentGold = 0;

                m_pickupItem.GoldValue = CurrentGold;
                m_pickupItem.SoundMaterial = SoundMaterials.CLOTH;

                m_animator.SetFloat("Gold", CurrentGold);

                // An empty sack weighs 0, not the 1 that GetWeight would give.
                AdjustWeight(0);

                AdjustDamage();

                if (m_dropToArea != null && !m_dropToArea.gameObject.activeSelf)
                    m_dropToArea.gameObject.SetActive(true);

                // Update the WeightedStep
                if (WeightedStep != null)
                {
                    WeightedStep.UpdateWeight();
                }

                return Mathf.Abs((int)m_startGold.x + amount);
            }
            else
            {
                CurrentGold += amount;

                m_pickupItem.GoldValue = CurrentGold;
                m_pickupItem.SoundMaterial = SoundMaterials.CLOTH | SoundMaterials.GOLDSACK;

                m_animator.SetFloat("Gold", CurrentGold);

                AdjustWeight(GetWeight());

                AdjustDamage();

                if (m_dropToArea != null && !m_dropToArea.gameObject.activeSelf)
                    m_dropToArea.gameObject.SetActive(true);

                // Removals update state silently; only gains play the sound and the money
                // one-liner.
                if (amount > 0)
                {
                    if (Player.CurrentPlayer.Stats.CurrentGoldSack == this || Player.CurrentPlayer.Stats.CoinToPickup != null)
                    {
                        Player.CurrentPlayer.Sounds.PlaySound(SoundEffects.AddGold);
                        GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(
                            LocaDatabase.ActionType.Money, LocaDatabase.ObjectType.None, "goldcoin");
                    }
                }

                // Update the WeightedStep
                if (WeightedStep != null)
                {
                    WeightedStep.UpdateWeight();
                }

                return 0;
            }
        }

        public void Hit()
        {
            DropCoin(true);
        }

        public void Loot()
        {
            // Each drop stops at an empty sack, so fewer than m_coinsOutOnShake coins may come
            // out.
            for (int i = 0; i < m_coinsOutOnShake; i++)
            {
                DropCoin();
            }
        }

        public int DropCoin(int amount)
        {
            int goldBefore = CurrentGold;
            for (int i = 0; i < amount; i++)
            {
                DropCoin();
            }

            // Returns the coins that could not be dropped: with 3 gold, asking for 5 returns 5-3 =
            // 2.
            return amount - (goldBefore - CurrentGold);
        }

        private void DropCoin(bool checkAttackIndex = false)
        {
            // RemoveCoin(1) returns 1 on an empty sack, so a coin spawns only when one was really
            // removed.
            if (RemoveCoin(1) == 0)
            {
                Vector3 _spawnPos = transform.position;

                // Only Hit passes true; the coin then starts at an offset on the player's facing
                // side when AttackIndex is 0.
                if (checkAttackIndex && Player.CurrentPlayer.Components.Animator.GetAnimatorFloat("AttackIndex") == 0)
                {
                    _spawnPos.x += 0.42f * Mathf.Sign(Player.CurrentPlayer.Utilities.LastDirection.x);
                    _spawnPos.y += 0.39f;
                }

                m_goldPickupItem = Instantiate(m_goldCoin, _spawnPos, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).GetComponent<PickupItem>();

                Vector2 _rotationRange = new Vector2(0.5f, 1f);

                // The push is scaled by mass and applied as an impulse, so the resulting velocity
                // change does not depend on the coin's mass. The coin first takes the player's
                // velocity.
                Vector2 _pushDirection = new Vector2(Player.CurrentPlayer.Utilities.LastDirection.x, 2) * Player.CurrentPlayer.Components.ItemDropForce * m_goldPickupItem.Rigidbody.mass;

                m_goldPickupItem.Rigidbody.velocity = Player.CurrentPlayer.Components.Rigidbody.velocity;

                m_goldPickupItem.Rigidbody.AddForce(_pushDirection, ForceMode2D.Impulse);
                m_goldPickupItem.Rigidbody.AddTorque(UnityEngine.Random.Range(_rotationRange.x, _rotationRange.y) * Player.CurrentPlayer.Components.MaxItemDropRotationForce * m_goldPickupItem.Rigidbody.mass);

                // Extra handling applies only when this sack is the player's equipped gold weapon:
                // the coin is marked as dropped by the player and sent to the current drop area,
                // if there is one.
                if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Gold && Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<GoldSack>() == this)
                {
                    Player.CurrentPlayer.Actions.AddRandomDropVector = true;
                    Player.CurrentPlayer.Actions.ThrowItem = false;
                    m_goldPickupItem.DroppedByPlayer = true;
                    m_goldPickupItem.DisablePushUntilGounded();

                    DebugX.Log(string.Format("player in drop area {0}", Player.CurrentPlayer.Stats.ItemDropArea != null), DebugX.Team.Braretra, Player.CurrentPlayer.Stats.ItemDropArea);
                    if (Player.CurrentPlayer.Stats.ItemDropArea != null)
                    {
                        Player.CurrentPlayer.Stats.ItemDropArea.DropItemToPosition(m_goldPickupItem);
                    }
                }

                m_animator.SetFloat("Gold", CurrentGold);
            }
        }

        private void AdjustWeight(int weight)
        {
            // PreviousWeight keeps the old value so the player's total weight can be shifted by
            // the difference: a change from 3 to 5 adds 2.
            PreviousWeight = m_pickupItem.Weight;
            m_pickupItem.Weight = weight;

            // Player stats follow the sack only while it is held as the gold weapon or as the
            // second-hand item.
            if (Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.Gold && Player.CurrentPlayer.Stats.CurrentWeapon.GetComponent<GoldSack>() == this
                || Player.CurrentPlayer.Stats.ItemInSecondHand != null && Player.CurrentPlayer.Stats.ItemInSecondHand == m_pickupItem)
            {
                Player.CurrentPlayer.Stats.RemoveMultiplier(m_pickupItem.gameObject, true);

                Player.CurrentPlayer.Stats.AddMultiplier(m_pickupItem.gameObject, m_pickupItem.Weight);

                Player.CurrentPlayer.Stats.Weight += m_pickupItem.Weight - PreviousWeight;
            }
        }

        private void AdjustDamage()
        {
            // Throw damage thresholds: 0–4 gold gives None, 5–15 gives Light, and 16 or more gives
            // Medium.
            if (CurrentGold < 5)
            {
                m_pickupItem.ThrowDamage = Weapon.DamageSteps.None;
                m_pickupItem.ItemWeapon.ThrowDamage = Weapon.DamageSteps.None;
            }
            else if (CurrentGold < 16)
            {
                m_pickupItem.ThrowDamage = Weapon.DamageSteps.Light;
                m_pickupItem.ItemWeapon.ThrowDamage = Weapon.DamageSteps.Light;
            }
            else
            {
                m_pickupItem.ThrowDamage = Weapon.DamageSteps.Medium;
                m_pickupItem.ItemWeapon.ThrowDamage = Weapon.DamageSteps.Medium;
            }
        }
    }
}
