/*
 * Runs the village bank: a coin item holds the banked balance, which is mirrored into
 * VillageData.CoinsBank, and a state machine of dialogues sells house upgrades paid from that
 * balance. SetGoldEvents binds the coin once, and every room entry reloads its value from the
 * save. OpenMenu opens the interaction window for the current state, and each dialogue's
 * completion callback sets the next state, so a purchase runs House → Input → Accept or Decline →
 * Buy → House. Leaving the room saves the balance and resets the state to Intro or House.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using System.Collections;
using UnityEngine;

namespace LuckyTower.Village
{
    public class Banker : DialogueTrigger, ISaveHelper
    {
        /// <summary>
        /// Interest rate used by SpawnInterest: 0.1 means 10% of the banked coins.
        /// </summary>
        private float m_interestPerc = 0.1f;
        [SerializeField] private Room m_room;
        [SerializeField] private Transform m_interestPos;
        [SerializeField] private Transform m_iconPosition;
        [SerializeField] private GoldSack m_reward;
        [SerializeField] private Animator m_bankerAnimator;
        [SerializeField] private Animator m_gateAnimator;
        [SerializeField] private DropToPosition m_dropToPosition;

        private BankerState m_state = BankerState.Intro;
        /// <summary>
        /// Per-instance flags: m_introDone decides which state a room exit resets to, and
        /// m_gateOpen makes the gate open only once per visit.
        /// </summary>
        private bool m_introDone;
        private bool m_gateOpen;
        private bool m_talking;
        /// <summary>
        /// Price of the next house, indexed by the current HouseLevel 0–3. m_maxHouseLevel equals
        /// the array length, and levels at or above it never reach the price lookup.
        /// </summary>
        private int[] m_housePrices = new int[4] { 15, 30, 60, 150 };
        private int m_maxHouseLevel = 4;

        private GoldSack m_interest;
        private CoinSpecialItem m_coin;

        readonly int c_interestTrigger = Animator.StringToHash("Interest");
        readonly int c_gateTrigger = Animator.StringToHash("OpenGate");

        private void Start()
        {
            base.Start();
            m_npcName = "banker";
            SetGoldEvents();
            System.Action a = null;

            // On every room entry the coin is reinitialized from the saved balance and locked on
            // the ground. Pickup is allowed again only after the intro callback or the gate
            // opening in OpenMenu.
            a = () =>
            {
                m_coin.InitializeSpecialItem();
                m_coin.CurrentValue = DataManager.Instance.VillageData.CoinsBank;
                m_coin.OnGround = true;
                m_coin.AllowPickup = false;
            };

            m_room.OnPlayerEntersFirst += a;

            m_room.OnPlayerEnters += a;

            // The exit resets per-visit state: the intro replays on the next visit until it has
            // run once in this instance, and the coin value is written back to the save data.
            m_room.OnPlayerExits += delegate
            {
                m_gateOpen = false;
                m_talking = false;
                m_state = m_introDone ? BankerState.House : BankerState.Intro;
                Save();
                CancelThis(true);
            };
        }

        /// <summary>
        /// Copies the coin's value into the save data; returns false when no coin is bound and
        /// leaves the stored balance unchanged.
        /// </summary>
        public bool Save()
        {
            if (m_coin == null)
            {
                return false;
            }

            DataManager.Instance.VillageData.CoinsBank = m_coin ? m_coin.CurrentValue : 0;
            return true;
        }

        /// <summary>
        /// Binds the coin found under the drop target. A stored balance of zero keeps the coin's
        /// initialized value, and the kinematic body keeps the coin in place. Every value change is
        /// written to CoinsBank and reported to the bank achievement.
        /// </summary>
        private void SetGoldEvents()
        {
            m_coin = m_dropToPosition.ItemPosition.GetComponentInChildren<CoinSpecialItem>();
            m_coin.InitializeSpecialItem();
            if (DataManager.Instance.VillageData.CoinsBank > 0)
            {
                m_coin.CurrentValue = DataManager.Instance.VillageData.CoinsBank;
            }

            m_coin.OnGround = true;
            m_coin.AllowPickup = false;
            m_coin.ParentItem.Rigidbody.isKinematic = true;
            m_coin.OnValueUpdate += delegate (int x)
            {
                DataManager.Instance.VillageData.CoinsBank = x;
                AchievementManager.Instance.TrackVillageBank(x);
            };
            m_dropToPosition.ItemPosition = m_coin.transform;
        }

        /// <summary>
        /// Returns false during a conversation and in any state other than House or Input.
        /// </summary>
        protected override bool OpenMenu()
        {
            if (m_talking)
            {
                return false;
            }

            // After the intro, the first interaction of each visit opens the gate once and lets
            // the player take the coin.
            if (m_introDone && !m_gateOpen)
            {
                m_bankerAnimator.SetTrigger(c_gateTrigger);
                m_coin.AllowPickup = true;
                m_gateOpen = true;
            }

            if (m_state == BankerState.House)
            {
                // At the maximum level the state switches to MaxHouse just before the dialogue
                // starts, so the price branches are never reached with HouseLevel 4.
                System.Action a = delegate
                {
                    if (DataManager.Instance.VillageData.HouseLevel >= m_maxHouseLevel)
                    {
                        m_state = BankerState.MaxHouse;
                    }

                    DialogueOptions.Talking = true;
                    m_talking = true;
                    StartDialogue();
                };
                GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(a, a, a, TalkState.House, 0f, true, false, true, m_iconPosition, default,  null, null,  null);

                return true;
            }

            if (m_state == BankerState.Input)
            {
                System.Action b = delegate
                {
                    DialogueOptions.Talking = true;
                    m_talking = true;
                    m_state = BankerState.Accept;
                    StartDialogue();
                };
                System.Action c = delegate
                {
                    DialogueOptions.Talking = true;
                    m_talking = true;
                    m_state = BankerState.Decline;
                    StartDialogue();
                };
                TalkState tState = TalkState.None;
                // The prompt matches m_housePrices for the current level; any other level leaves
                // TalkState.None.
                switch (DataManager.Instance.VillageData.HouseLevel)
                {
                    case 0:
                        tState = TalkState.Banker15;
                        break;
                    case 1:
                        tState = TalkState.Banker30;
                        break;
                    case 2:
                        tState = TalkState.Banker60;
                        break;
                    case 3:
                        tState = TalkState.Banker150;
                        break;
                }
                // Decline goes in the first callback slot and accept in the third; the middle slot
                // has no action.
                GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(c, null, b, tState, 0f, true, false, true, m_iconPosition, default,  null, null,  null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the dialogue key and completion callback from m_state. Each callback moves the
        /// state machine forward, and every one ends the talk and cancels the trigger.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            System.Action a = null;
            string text = string.Empty;
            if (m_state == BankerState.Intro)
            {
                // Set as soon as the intro starts, so a room exit afterwards resets to House even
                // if the dialogue was cut short.
                m_introDone = true;
                // Existing account holders go straight to House with the gate opening. A new
                // account is created and saved, and IntroContd continues the explanation.
                a = delegate
                {
                    if (DataManager.Instance.VillageData.BankAccount)
                    {
                        m_bankerAnimator.SetTrigger(c_gateTrigger);
                    }

                    if (m_coin != null)
                    {
                        m_coin.AllowPickup = true;
                    }

                    m_state = DataManager.Instance.VillageData.BankAccount ? BankerState.House : BankerState.IntroContd;
                    if (!DataManager.Instance.VillageData.BankAccount)
                    {
                        DataManager.Instance.VillageData.BankAccount = true;
                        DataManager.Instance.VillageData.Save();
                    }
                    m_talking = false;
                    CancelThis(true);
                };
                // Key priority: first visit (input stays stopped until the first_contd callback
                // restores it), then end game (introendgame once, randomendgame after that), then
                // interest when coins are banked and interest is unpaid, otherwise open.
                if (!DataManager.Instance.VillageData.BankAccount)
                {
                    text = "first";
                    Player.CurrentPlayer.Utilities.StopInputImmediately();
                }
                else if (DataManager.Instance.GameData.DestroyedTower)
                {
                    text = DataManager.Instance.VillageData.BankIntroEnd ? "randomendgame" : "introendgame";
                    DataManager.Instance.VillageData.BankIntroEnd = true;
                    DataManager.Instance.VillageData.Save();
                }
                else if (DataManager.Instance.VillageData.CoinsBank > 0 && !DataManager.Instance.VillageData.InterestPayed)
                {
                    text = "interest";
                    m_bankerAnimator.SetTrigger(c_interestTrigger);
                }
                else
                {
                    text = "open";
                }
                // Interest is marked paid whatever text was chosen, so only an intro that starts
                // with the flag unset and a positive balance plays interest.
                DataManager.Instance.VillageData.InterestPayed = true;
                DataManager.Instance.VillageData.Save();
            }
            else if (m_state == BankerState.IntroContd)
            {
                a = delegate
                {
                    GameManager.Instance.Player.Stats.InputAllowed = true;
                    m_state = BankerState.House;
                    m_talking = false;
                    CancelThis(true);
                };
                text = "first_contd";
            }
            else if (m_state == BankerState.House)
            {
                // The text depends on whether a house is already owned. The callback moves to
                // Input so the next interaction shows the price prompt.
                text = DataManager.Instance.VillageData.HouseLevel > 0 ? "upgrade" : "house";
                a = delegate
                {
                    m_state = BankerState.Input;
                    m_talking = false;
                    CancelThis(true);
                };
            }
            else if (m_state == BankerState.MaxHouse)
            {
                text = "maxhouse";
                a = delegate
                {
                    m_state = BankerState.House;
                    m_talking = false;
                    CancelThis(true);
                };
            }
            else if (m_state == BankerState.Decline)
            {
                text = "house_decline";
                a = delegate
                {
                    m_state = BankerState.House;
                    m_talking = false;
                    CancelThis(true);
                };
            }
            else if (m_state == BankerState.Accept)
            {
                // Input stays stopped through the accept and Buy dialogues; every Buy outcome
                // re-enables it.
                GameManager.Instance.Player.Utilities.StopInputImmediately();
                text = "accept";
                a = delegate
                {
                    m_state = BankerState.Buy;
                    m_talking = false;
                    CancelThis(true);
                };
            }
            else if (m_state == BankerState.Buy)
            {
                // Affordability is checked against the saved balance at the current level; for
                // example, HouseLevel 1 with 40 coins against a price of 30 gives house_accept.
                bool canBuy = DataManager.Instance.VillageData.CoinsBank >= m_housePrices[DataManager.Instance.VillageData.HouseLevel];
                text = canBuy ? "house_accept" : "nomoney";
                a = delegate
                {
                    if (!canBuy)
                    {
                        Player.CurrentPlayer.Stats.InputAllowed = true;
                        m_state = BankerState.House;
                        m_talking = false;
                        CancelThis(true);
                        return;
                    }
                    System.Action Handler = null;
                    // Runs once, after the fade-out ends. HouseLevel has already been incremented,
                    // so the price is read at HouseLevel - 1; for example, a level now at 2
                    // deducts m_housePrices[1] = 30, leaving 10 of 40.
                    Handler = delegate
                    {
                        CameraManager.Instance.OnStoryBoardFadeEnd -= Handler;
                        CameraManager.Instance.FadeIn(1f);
                        m_coin.CurrentValue -= m_housePrices[DataManager.Instance.VillageData.HouseLevel - 1];
                        VillageManager.Instance.ConnectDoors();
                        VillageManager.Instance.UpdatePlayerhut();
                        Player.CurrentPlayer.Stats.InputAllowed = true;
                        AchievementManager.Instance.TrackVillageHouse(DataManager.Instance.VillageData.HouseLevel);
                        m_state = BankerState.House;
                        m_talking = false;
                        CancelThis(true);
                    };
                    // The level is incremented and saved before the fade starts; the coins are
                    // deducted only in Handler, after the fade ends.
                    DataManager.Instance.VillageData.HouseLevel++;
                    DataManager.Instance.VillageData.Save();
                    CameraManager.Instance.OnStoryBoardFadeEnd += Handler;
                    CameraManager.Instance.FadeOut(1f);
                };
            }
            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(a, m_audioComponents, GetKeys(text)));
        }

        /// <summary>
        /// Fires the OpenGate trigger on the gate animator (OpenMenu fires it on the banker
        /// animator) and marks the gate open for this visit.
        /// </summary>
        public void OpenGate()
        {
            m_gateAnimator.SetTrigger(c_gateTrigger);
            m_gateOpen = true;
        }

        /// <summary>
        /// Creates the interest sack under m_interestPos and holds it kinematic until DropInterest.
        /// The coin count is 10% of the balance truncated, with a minimum of 1; for example, 25
        /// gives 2 and 5 gives 1.
        /// </summary>
        public void SpawnInterest()
        {
            m_interest = Instantiate(m_reward, m_interestPos.position, Quaternion.identity, m_interestPos);
            m_interest.Initialize();
            m_interest.SetCoins(Mathf.Max(1, (int)((float)DataManager.Instance.VillageData.CoinsBank* m_interestPerc)));
            m_interest.SackWeapon.Initialization();
            m_interest.SackWeapon.Item.Rigidbody.isKinematic = true;
        }

        /// <summary>
        /// Needs SpawnInterest to have run first, since m_interest is assigned only there. Hands
        /// the sack to physics and reparents it to the room so it no longer follows m_interestPos.
        /// </summary>
        public void DropInterest()
        {
            m_interest.SackWeapon.Item.Rigidbody.isKinematic = false;
            m_interest.transform.SetParent(m_room.transform);
        }

        /// <summary>
        /// States of the bank conversation. Decline and MaxHouse both return to House after their
        /// dialogue.
        /// </summary>
        private enum BankerState
        {
            None,
            Intro,
            IntroContd,
            House,
            Input,
            Accept,
            Decline,
            Buy,
            MaxHouse
        }
    }
}
