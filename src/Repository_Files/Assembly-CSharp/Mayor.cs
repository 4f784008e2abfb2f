/*
 * Runs the village mayor, who keeps a dialogue state machine in m_dialogueType. Start and every
 * room exit choose the starting state from save flags in priority order: first meeting, first
 * fortune after the tower is destroyed, stranger welcome, then Base. OpenMenu offers a prompt only
 * in Base, and nearly every close callback returns the state to Base. Until the player is a
 * citizen, a coin stash counts deposits through OnValueUpdate. Each deposit under the target
 * triggers a "paysome" talk, and reaching the target grants citizenship. Killed monsters pay a
 * bounty of 20 gold each through GiveReward.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;

namespace LuckyTower.Village
{
    public class Mayor : DialogueTrigger, ISaveHelper
    {
        [SerializeField] private UnityEngine.Transform m_iconPosition = null;
        [SerializeField] private GoldSack m_reward = null;
        [SerializeField] private GoldSack m_rewardBig = null;
        [SerializeField] private PickupItem m_voucher = null;
        [SerializeField] private Transform m_rewardPos = null;
        [SerializeField] private Transform m_voucherPos = null;
        /// <summary>
        /// Current conversation state; DialogueLogic reads it to pick the key and the close
        /// callback.
        /// </summary>
        private MayorDialogue m_dialogueType = MayorDialogue.Welcome;
        [SerializeField] private Animator m_animator = null;
        [SerializeField] private DropToPosition m_dropToPosition = null;
        [SerializeField] private TMP_Text m_bountyText = null;
        [SerializeField] private TMP_Text m_citizenText = null;

        private enum MayorDialogue
        {
            None,
            First,
            Welcome,
            Base,
            Monster,
            Gold,
            NewCitizen,
            OldCitizen,
            Smalltalk,
            FirstFortune,
            Fortune
        }
        /// <summary>
        /// Stash value needed for citizenship.
        /// </summary>
        private int m_targetCount = 100;
        /// <summary>
        /// Gold per killed monster.
        /// </summary>
        private int m_rewardMulti = 20;
        /// <summary>
        /// Bounty set in the Monster close callback and paid out and cleared by GiveReward.
        /// </summary>
        private int m_rewardCoins = 0;

        /// <summary>
        /// Null once the player is a citizen or after DisableGold, which makes Save do nothing.
        /// </summary>
        private CoinSpecialItem m_coin = null;
        /// <summary>
        /// Kept in a field so the same delegate can be unsubscribed once the target is reached.
        /// </summary>
        private Action<int> OnStashUpdate;
        [SerializeField] private Room m_room = null;

        readonly int c_citizenParam = Animator.StringToHash("Citizen");
        readonly int c_getMoneyParam = Animator.StringToHash("GetMoney");
        readonly int c_rewardParam = Animator.StringToHash("Reward");
        readonly int c_voucherParam = Animator.StringToHash("Voucher");

        private void Start()
        {
            base.Start();
            m_npcName = "mayor";
            // Each condition applies only if the ones before it fail. A first meeting wins even
            // after the tower is destroyed.
            if (DataManager.Instance.VillageData.FirstMayor == false)
            {
                m_dialogueType = MayorDialogue.First;
            }
            else if (DataManager.Instance.GameData.DestroyedTower && !DataManager.Instance.VillageData.FirstFortune)
            {
                m_dialogueType = MayorDialogue.FirstFortune;
            }
            else if (DataManager.Instance.VillageData.Citizen == false)
            {
                m_dialogueType = MayorDialogue.Welcome;
            }
            else
            {
                m_dialogueType = MayorDialogue.Base;
            }

            // The bounty label shows m_targetCount (100) and the citizen label shows m_rewardMulti
            // (20).
            m_bountyText.text = string.Format("{0} GOLD", m_targetCount);
            m_citizenText.text = string.Format("{0} GOLD", m_rewardMulti);

            // On leaving, the stash value is stored and the state is re-chosen with the same
            // priority as in Start, which drops any unfinished conversation state.
            m_room.OnPlayerExits += () =>
            {
                Save();
                if (DataManager.Instance.VillageData.FirstMayor == false)
                {
                    m_dialogueType = MayorDialogue.First;
                }
                else if (DataManager.Instance.GameData.DestroyedTower && !DataManager.Instance.VillageData.FirstFortune)
                {
                    m_dialogueType = MayorDialogue.FirstFortune;
                }
                else if (DataManager.Instance.VillageData.Citizen == false)
                {
                    m_dialogueType = MayorDialogue.Welcome;
                }
                else
                {
                    m_dialogueType = MayorDialogue.Base;
                }
                CancelThis(true);
            };

            SetGoldEvents();
        }

        private void OnDestroy()
        {
            Save();
        }

        /// <summary>
        /// Copies the stash value into VillageData in memory only; writing to disk happens
        /// elsewhere in this class through VillageData.Save. Returns false when there is no stash.
        /// </summary>
        public bool Save()
        {
            if (m_coin == null) return false;



            DataManager.Instance.VillageData.CoinsMayor = m_coin.CurrentValue;

            return true;
        }

        private void SetGoldEvents()
        {
            // Citizens have no stash, so it is destroyed and m_coin stays null.
            if(DataManager.Instance.VillageData.Citizen)
            {
                Destroy(m_dropToPosition.gameObject);
                return;
            }
            m_coin = m_dropToPosition.ItemPosition.GetComponentInChildren<CoinSpecialItem>();
            m_coin.InitializeSpecialItem();

            // A stored value of zero or less leaves the coin at the value it was given in
            // InitializeSpecialItem.
            if (DataManager.Instance.VillageData.CoinsMayor > 0)
            {
                m_coin.CurrentValue = DataManager.Instance.VillageData.CoinsMayor;
            }

            // The coin is fixed in place behind the player and cannot be picked up or pushed, so
            // it only serves as a deposit target.
            m_coin.OnGround = true;
            m_coin.AllowPickup = false;
            m_coin.ParentItem.EnablePickup = false;
            m_coin.ParentItem.EnableItemPush = false;
            m_coin.ParentItem.SortingGroup.sortingLayerName = "BehindPlayer";
            m_coin.ParentItem.Rigidbody.isKinematic = true;

            m_dropToPosition.ItemPosition = m_coin.transform;
            // Example: a value of 40 plays the GetMoney trigger, stores 40, and opens "paysome"
            // unless the state is already Gold. The Gold check stops repeated deposits from
            // restarting the talk until it closes back to Base. A value of 100 or more ends the
            // stash and starts the NewCitizen dialogue.
            OnStashUpdate = (int x) =>
            {
                if (x >= m_targetCount)
                {
                    m_coin.OnValueUpdate -= OnStashUpdate;
                    m_dropToPosition.gameObject.SetActive(false);
                    DataManager.Instance.VillageData.Citizen = true;
                    DataManager.Instance.VillageData.Save();
                    m_dialogueType = MayorDialogue.NewCitizen;
                    StartDialogue();
                }
                else
                {
                    m_animator.SetTrigger(c_getMoneyParam);
                    DataManager.Instance.VillageData.CoinsMayor = x;
                    if (m_dialogueType != MayorDialogue.Gold)
                    {
                        m_dialogueType = MayorDialogue.Gold;
                        StartDialogue();
                    }
                }
            };

            m_coin.OnValueUpdate += OnStashUpdate;
        }

        protected override bool OpenMenu()
        {
            // Only Base offers a prompt. Once the tower is destroyed the prompt leads to the
            // fortune talk; before that it leads to the bounty talk.
            if (m_dialogueType == MayorDialogue.Base)
            {
                Action sameAction;
                sameAction = () =>
                {
                    m_dialogueType = MayorDialogue.Monster;
                    CancelThis(true);
                    StartDialogue();
                };

                Action fortuneAction;
                fortuneAction = () =>
                {
                    m_dialogueType = MayorDialogue.Fortune;
                    CancelThis(true);
                    StartDialogue();
                };

                if (DataManager.Instance.GameData.DestroyedTower)
                {
                    GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(fortuneAction, fortuneAction, fortuneAction,
                        TalkState.MayorBase, target: m_iconPosition);
                }
                else
                {
                    GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(sameAction, sameAction, sameAction,
                        TalkState.MayorMonster, target: m_iconPosition);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each case sets a key and a close callback. First, FirstFortune and NewCitizen stop
        /// player input on open and give it back on close. Every callback goes back to Base.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            Action onClose = null;
            string dialogueKeyStart = string.Empty;
            switch (m_dialogueType)
            {
                case MayorDialogue.First:
                    onClose = () =>
                    {
                        GameManager.Instance.Player.Stats.InputAllowed = true;
                        DataManager.Instance.VillageData.FirstMayor = true;
                        DataManager.Instance.VillageData.Save();
                        m_dialogueType = MayorDialogue.Base;
                        CancelThis(true);
                    };
                    dialogueKeyStart = "first";
                    GameManager.Instance.Player.Utilities.StopInputImmediately();
                    break;
                case MayorDialogue.Welcome:
                    onClose = () =>
                    {
                        m_dialogueType = MayorDialogue.Base;
                        CancelThis(true);
                    };
                    dialogueKeyStart = "stranger";
                    break;
                case MayorDialogue.Monster:

                    onClose = () =>
                    {
                        // Example: 3 kills pay 3 × 20 = 60 coins. The Reward trigger plays, and
                        // the kill count is reset and saved so the bounty is paid only once.
                        if (DataManager.Instance.VillageData.MonstersKilled > 0)
                        {
                            m_rewardCoins = DataManager.Instance.VillageData.MonstersKilled * m_rewardMulti;
                            m_animator.SetTrigger(c_rewardParam);
                            DataManager.Instance.VillageData.MonstersKilled = 0;
                            DataManager.Instance.VillageData.Save();
                            AchievementManager.Instance.TrackBounty();
                        }

                        m_dialogueType = MayorDialogue.Base;
                        CancelThis(true);
                    };

                    // The key is chosen before the callback clears the count, so "monster_killed"
                    // matches the bounty being paid. Otherwise an empty MonsterData picks
                    // "no_monster", else "monster_found".
                    dialogueKeyStart = DataManager.Instance.VillageData.MonstersKilled > 0 ? "monster_killed"
                        : DataManager.Instance.VillageData.MonsterData.Count <= 0 ? "no_monster" 
                        : "monster_found";
                    break;
                case MayorDialogue.Gold:

                    onClose = () =>
                    {
                        m_dialogueType = MayorDialogue.Base;
                        CancelThis(true);
                    };

                    dialogueKeyStart = "paysome";
                    break;
                case MayorDialogue.NewCitizen:
                    GameManager.Instance.Player.Utilities.StopInputImmediately();

                    onClose = () =>
                    {
                        m_dialogueType = MayorDialogue.Base;
                        m_animator.SetTrigger(c_voucherParam);
                        GameManager.Instance.Player.Stats.InputAllowed = true;
                        CancelThis(true);
                    };

                    dialogueKeyStart = "newcitizen";
                    // The Citizen trigger and the achievement fire when the dialogue opens; the
                    // Voucher trigger waits for it to close.
                    m_animator.SetTrigger(c_citizenParam);
                    AchievementManager.Instance.TrackCitizenship();
                    break;
                case MayorDialogue.FirstFortune:
                    onClose = () =>
                    {
                        GameManager.Instance.Player.Stats.InputAllowed = true;
                        DataManager.Instance.VillageData.FirstFortune = true;
                        DataManager.Instance.VillageData.Save();
                        m_dialogueType = MayorDialogue.Base;
                        CancelThis(true);
                    };
                    dialogueKeyStart = "firstfortune";
                    GameManager.Instance.Player.Utilities.StopInputImmediately();
                    break;
                case MayorDialogue.Fortune:
                    onClose = () =>
                    {
                        m_dialogueType = MayorDialogue.Base;
                        CancelThis(true);
                    };
                    dialogueKeyStart = "fortune";
                    break;
            }
            yield return StartCoroutine(DialogueManager
                .PlayDialogueRoutine(onClose, m_audioComponents, GetKeys(dialogueKeyStart)));
        }

        /// <summary>
        /// Pays the bounty stored by the Monster close callback and clears it. Example: 60 is over
        /// 20 and spawns the big sack; a single kill (20) spawns the small one.
        /// </summary>
        public void GiveReward()
        {
            GameObject g = null;
            if(m_rewardCoins > 20)
            {
                g = Instantiate(m_rewardBig.gameObject, m_rewardPos.position, Quaternion.identity, m_room.transform);
            }
            else
            {
                g = Instantiate(m_reward.gameObject, m_rewardPos.position, Quaternion.identity, m_room.transform);
            }
            
            g.GetComponent<GoldSack>().SetCoins(m_rewardCoins);
            m_rewardCoins = 0;
        }

        /// <summary>
        /// Spawns the voucher item at its position inside the room.
        /// </summary>
        public void GiveVoucher()
        {
            Instantiate(m_voucher.gameObject, m_voucherPos.position, Quaternion.identity, m_room.transform);
        }

        /// <summary>
        /// Removes the stash coin; clearing m_coin makes later Save calls return false.
        /// </summary>
        public void DisableGold()
        {
            Destroy(m_coin.gameObject);
            m_coin = null;
        }
    }
}
