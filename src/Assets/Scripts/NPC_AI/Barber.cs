/*
 * Runs a village barber scene as a state machine held in m_currentState, which OpenMenu and
 * DialogueLogic both branch on. The flow is intro, then style choice in the head room, then a
 * yes/no payment prompt, then coins or a coupon thrown into a trigger zone, then the haircut and a
 * closing dialogue. Several public methods with no callers here (EnableDialogueTrigger, Pay,
 * ChangeHair, StartWalking, ContinueTalking) advance the flow from outside. DestroyCoinTrigger is
 * subscribed only after a successful purchase and unsubscribes itself once enough has arrived.
 * Leaving the room always drops the flow back to style choice.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static DataManager;
using static LuckyTower.GameManager;

namespace LuckyTower.Village
{
    /// <summary>
    /// Dialogue-driven NPC whose behaviour depends on m_currentState, and whose price and chosen
    /// style persist between states.
    /// </summary>
    public class Barber : DialogueTrigger
    {
        [SerializeField] private Room m_room;
        [SerializeField] private Animator m_animator;
        [SerializeField] private Transform m_chairPosition;
        [SerializeField] private TriggerTagEvents m_destroyCoins;

        /// <summary>
        /// Counts payment objects that reached the m_destroyCoins zone; reset to 0 when payment
        /// completes.
        /// </summary>
        private int m_coinCount;
        /// <summary>
        /// m_voucher is set by the PickYes branch and read by Pay() to choose between throwing a
        /// coupon and spending gold.
        /// </summary>
        private bool m_payed, m_voucher;
        /// <summary>
        /// Time.time of the last counted trigger, so several trigger events in one frame count
        /// once.
        /// </summary>
        private float m_lastTrigger;
        private Collider2D m_collider;
        private LuckyTower.Items.CoinSpecialItem m_coin;

        private Action<int> OnStashUpdate;
        private UnityAction<GameObject> DestroyCoinTrigger;

        private BarberState m_currentState;
        /// <summary>
        /// m_price starts at 5 and is overwritten by the chosen item's GoldValue; m_hairIndex is
        /// the chosen item ID, or -1 for none.
        /// </summary>
        private int m_price = 5, m_hairIndex = -1;
        private float m_goldDuration = 1f;

        /// <summary>
        /// Animator trigger hashes, computed once instead of hashing the string on every
        /// SetTrigger.
        /// </summary>
        private readonly int c_takeMoney = Animator.StringToHash("TakeMoney");
        private readonly int c_walkBack = Animator.StringToHash("WalkBack");

        private enum BarberState
        {
            None,
            Intro,
            PickStyle,
            Head,
            Cutcutcut,
            Pay,
            PickYes,
            PickNo,
            Wrapup
        }

        /// <summary>
        /// Wires the room events and builds the coin-counting handler; nothing here advances the
        /// state.
        /// </summary>
        private void Start()
        {
            base.Start();

            m_npcName = "barber";

            m_collider = GetComponent<Collider2D>();
            GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();

            // Entry handlers only reset the shadow for the Wanst character, while the exit handler
            // sets the village shadow for every character.
            m_room.OnPlayerEntersFirst += () =>
            {
                if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
                    GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
            };

            m_room.OnPlayerEnters += () =>
            {
                if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
                    GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
            };

            // Leaving mid-flow always cancels any dialogue and returns to style choice, so a paid
            // or half-finished haircut is not resumed.
            m_room.OnPlayerExits += () =>
            {
                GameManager.Instance.Player.Components.Shadow.Set2DShadowVillage();
                m_currentState = BarberState.PickStyle;
                CancelThis(true);
            };

            // Stored in a field so the same delegate instance can be removed again in
            // RemoveListener.
            DestroyCoinTrigger = x =>
            {
                // Time.time is constant within a frame, so a second trigger in the same frame is
                // ignored here.
                if (Time.time == m_lastTrigger)
                {
                    return;
                }

                m_lastTrigger = Time.time;

                m_coinCount++;

                // TriggeringObject is looked up twice, and the coupon check must run before the
                // object is destroyed.
                bool coupon = m_destroyCoins.TriggeringObject.GetComponentInParent<PickupItem>().ItemName == "Coupon";

                Destroy(m_destroyCoins.TriggeringObject.GetComponentInParent<PickupItem>().gameObject);

                // With a price of 5, the fifth counted coin ends payment; a coupon ends it at once
                // whatever the count.
                if (m_coinCount >= m_price * 1 || coupon)
                {
                    m_coinCount = 0;
                    m_destroyCoins.OnTriggerEnterEvent.RemoveListener(DestroyCoinTrigger);
                    m_currentState = BarberState.Cutcutcut;
                }
            };
        }

        /// <summary>
        /// Returns false to refuse opening a prompt while the barber is introducing, the head room
        /// is open, or the cut is running.
        /// </summary>
        protected override bool OpenMenu()
        {
            if (m_currentState == BarberState.Intro || m_currentState == BarberState.Head || m_currentState == BarberState.Cutcutcut)
            {
                return false;
            }

            switch (m_currentState)
            {
                case BarberState.PickStyle:
                    Action okay = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = BarberState.Head;
                        StartDialogue();
                    };
                    // Every button in the talk prompt runs the same action, so any choice moves on
                    // to Head.
                    GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(okay, okay, okay, TalkState.TalkPrompt, 0f, true, false, true, transform, new Vector2(1.5f, 1.66f));
                    return true;

                case BarberState.Pay:

                    Action no = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = BarberState.PickYes;
                        StartDialogue();
                    };

                    Action yes = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = BarberState.PickNo;
                        StartDialogue();
                    };

                    // The action in the first slot sets PickNo and the one in the third slot sets
                    // PickYes; the slot meaning is defined by OpenWindow.
                    GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(yes, null, no, TalkState.YesNo, 0f, true, false, true, transform, new Vector2(1.5f, 1.66f));
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Plays the dialogue for the current state; each branch's end callback sets the next
        /// state, so the state changes only when its dialogue finishes.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            // None marks waiting on animation or payment, so no dialogue starts.
            if (m_currentState == BarberState.None) yield break;

            GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Barber;

            Action dialogueEnd = null;
            string suffix = string.Empty;
            
            if (m_currentState == BarberState.Intro)
            {
                dialogueEnd = () =>
                {
                    m_currentState = BarberState.PickStyle;
                    CancelThis(true);
                };

                // Chooses "introendgame" after the tower is destroyed, otherwise "introfirst" on
                // the first visit and "intro" afterwards.
                suffix = DataManager.Instance.GameData.DestroyedTower ? "introendgame" : (!DataManager.Instance.VillageData.BarberFirst ? "introfirst" : "intro");

                // The first-visit flag is saved immediately so the "introfirst" lines play only
                // once across sessions.
                if (!DataManager.Instance.VillageData.BarberFirst)
                {
                    DataManager.Instance.VillageData.BarberFirst = true;
                    DataManager.Instance.VillageData.Save();
                }

                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd, m_audioComponents, GetKeys(suffix)));
            }

            else if (m_currentState == BarberState.Head)
            {
                // Movement stays locked from here until the head room reports its exit through
                // ExitHeadHandler.
                GameManager.Instance.Player.Stats.AllowMovement = false;
                Action<int> ExitHeadHandler = null;
                // Declared before assignment so the lambda can unsubscribe itself from OnExitHead
                // and run only once per visit.
                ExitHeadHandler = (x) =>
                {
                    GameManager.Instance.Player.Stats.AllowMovement = true;
                    GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Barber;
                   
                    // x is the picked item ID, or -1 when nothing was chosen.
                    if (x == -1) suffix = "dontbuy";
                    else
                    {
                        // A style of 3 gives the suffix "haircut03"; without localized keys for
                        // it, "random" lines are used.
                        suffix = string.Format("haircut{0:D2}", GetHairStyle(x));

                        if (GetKeys(suffix) == null || GetKeys(suffix).Length == 0)
                            suffix = "random";
                    }

                    if (x != -1)
                    {
                        int hairStyle = GetHairStyle(x);
                        if (!DataManager.Instance.GameData.UnlockedHaircuts.Contains(hairStyle))
                        {
                            DataManager.Instance.GameData.UnlockedHaircuts.Add(hairStyle);
                            DataManager.Instance.GameData.Save();
                        }
                    }

                    // Items without a library entry fall back to a price of 5.
                    if (GameManager.Instance.ItemLibrary.GetItem(x) != null)
                    {
                        m_price = GameManager.Instance.ItemLibrary.GetItem(x).GoldValue;
                    }
                    else
                    {
                        m_price = 5;
                    }

                    m_hairIndex = x;

                    // A large cooldown is set while the result and "pay" dialogues play, and set
                    // back to 0 when they end.
                    m_cooldown = 9999f;

                    VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;
                    StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd = () =>
                    {
                        // Declining returns straight to style choice; otherwise the "pay" line
                        // chains before moving to Pay.
                        if (x == -1)
                        {
                            CancelThis(true);
                            m_currentState = BarberState.PickStyle;
                            m_cooldown = 0f;
                            return;
                        }

                        StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                        {
                            CancelThis(true);
                            m_currentState = BarberState.Pay;
                            m_cooldown = 0f;
                        }, m_audioComponents, GetKeys("pay")));
                    }, m_audioComponents, GetKeys(suffix)));
                };

                // Subscribed before the "pick" dialogue so the exit event cannot be missed once
                // EnterHeadRoom opens the room.
                VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;

                // The head room opens only after the "pick" line ends, with 30f passed as the
                // duration argument.
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd = () =>
                {
                    VonWanstHeadManager.Instance.EnterHeadRoom(HeadroomType.BarberShop, 30f, "", null);
                }, m_audioComponents, GetKeys("pick")));
            }

            else if (m_currentState == BarberState.PickYes)
            {
                // A coupon in either hand counts as a voucher and overrides the gold check below.
                m_voucher = ((GameManager.Instance.Player.Stats.HasWeapon && GameManager.Instance.Player.Stats.CurrentWeapon.Item.ItemName == "Coupon") ||
                    (GameManager.Instance.Player.Stats.HasSecondItem && GameManager.Instance.Player.Stats.ItemInSecondHand.ItemName == "Coupon"));

                // With a price of 5 and 3 gold and no coupon, the purchase fails and returns to
                // style choice.
                if (m_price > GameManager.Instance.Player.Stats.CurrentGoldCount() && !m_voucher)
                {
                    dialogueEnd = () =>
                    {
                        CancelThis(true);
                        m_currentState = BarberState.PickStyle;
                    };

                    yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd, m_audioComponents, GetKeys("buyfail")));
                }
                else
                {
                    // Movement remains locked through payment and the cut until the Wrapup
                    // dialogue ends.
                    GameManager.Instance.Player.Stats.AllowMovement = false;

                    dialogueEnd = () =>
                    {
                        // Payment counting starts only after the success line ends, and state None
                        // stops further dialogue while the TakeMoney animation runs.
                        m_destroyCoins.OnTriggerEnterEvent.AddListener(DestroyCoinTrigger);
                        m_currentState = BarberState.None;

                        m_animator.SetTrigger(c_takeMoney);
                    };

                    yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd, m_audioComponents, GetKeys("buysuccess")));
                }
            }

            else if (m_currentState == BarberState.PickNo)
            {
                dialogueEnd = () =>
                {
                    CancelThis(true);
                    m_currentState = BarberState.PickStyle;
                };

                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd, m_audioComponents, GetKeys("dontbuy")));
            }

            else if (m_currentState == BarberState.Wrapup)
            {
                // Ends the whole flow with state None, so later interaction prompts are refused.
                dialogueEnd = () =>
                {
                    m_currentState = BarberState.None;
                    CancelThis(true);

                    m_animator.SetTrigger(c_walkBack);

                    m_dialogueOptions.MustLookAtTrigger = false;
                    GameManager.Instance.Player.Stats.AllowMovement = true;

                    // Sets the offset to (1, 0) after ChangeHair moved it to (-4, 1).
                    m_collider.offset = Vector2.right;

                    // Subtracts exactly the offset ChangeHair added, putting the text box back
                    // where it was.
                    m_audioComponents.TextBox.transform.position -= new Vector3(-6.5f, 1f);
                };

                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(dialogueEnd, m_audioComponents, GetKeys("finish")));
            }

            yield return null;
        }

        /// <summary>
        /// Starts the flow at the intro dialogue.
        /// </summary>
        public void EnableDialogueTrigger()
        {
            m_currentState = BarberState.Intro;
            StartDialogue();
        }

        /// <summary>
        /// Like the intro's end state, but the player must also face the barber to trigger
        /// dialogue.
        /// </summary>
        public void SetPickStyleTrigger()
        {
            m_currentState = BarberState.PickStyle;
            m_dialogueOptions.MustLookAtTrigger = true;
            StartDialogue();
        }

        /// <summary>
        /// Applies the style parsed from the chosen item, then moves the trigger collider and text
        /// box for the Wrapup dialogue.
        /// </summary>
        public void ChangeHair()
        {
            GameManager.Instance.Player.Components.Animator.SetHairStyle(GetHairStyle(m_hairIndex), false);
            m_currentState = BarberState.Wrapup;
            m_collider.offset = new Vector2(-4f, 1f);

            m_audioComponents.TextBox.transform.position += new Vector3(-6.5f, 1f);

            CancelThis(true);
            GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Barber;
        }

        /// <summary>
        /// Sends payment toward the m_destroyCoins zone, either as one thrown coupon or as m_price
        /// spawned coins; DestroyCoinTrigger counts what arrives.
        /// </summary>
        public void Pay()
        {
            if (m_voucher)
            {
                var player = GameManager.Instance.Player;

                PickupItem voucher = null;

                // The weapon hand is checked first, so with coupons in both hands only the weapon
                // one is thrown.
                if (player.Stats.HasWeapon)
                {
                    if (player.Stats.CurrentWeapon.Item.ItemName == "Coupon")
                    {
                        voucher = player.Stats.CurrentWeapon.Item;
                        player.Actions.EquipWeapon(null, false, true);
                    }
                }
                if (voucher == null && player.Stats.HasSecondItem)
                {
                    if (player.Stats.ItemInSecondHand.ItemName == "Coupon")
                    {
                        voucher = player.Stats.ItemInSecondHand;
                        player.Actions.DropItemInBackHand(true);
                    }
                }

                voucher.DisablePickupIndicator = true;
                voucher.EnablePickup = false;
                voucher.Renderer.sortingLayerName = "BeforePlayer";

                // Distance is clamped to 1..2 and mapped to 0..1; 1.5 gives 0.5 and an 82° throw,
                // 2 or more gives 75°, and 1 or less gives 89°.
                float perc = (Mathf.Clamp(UtilityFunctions.GetDistance(GameManager.Instance.Player.transform.position, m_destroyCoins.transform.position), 1f, 2f) - 1f) / 1f;
                float throwAngle = Mathf.Lerp(89, 75, perc);

                // Torque only spins the coupon; the velocity from CheckVelocityToPosition aims it
                // at the zone.
                voucher.Rigidbody.AddTorque(10);
                voucher.Rigidbody.velocity = GameManager.Instance.Player.Utilities.CheckVelocityToPosition(voucher.transform.position, m_destroyCoins.transform.position, throwAngle);

            }
            else
            {
                // Gold is removed first, then the same number of coins is spawned at the zone, so
                // each spawned coin counts once toward m_price.
                GameManager.Instance.Player.Utilities.RemoveCoins(m_price);
                GameManager.Instance.Player.Utilities.SpawnCoins(m_price, m_destroyCoins.transform.position, 0.0f, duration: m_goldDuration);
            }
        }

        /// <summary>
        /// Walks the player to the chair's x position.
        /// </summary>
        public void StartWalking()
        {
            GameManager.Instance.Player.Actions.MoveTo(m_chairPosition.position.x, 0, LuckyTower.CharacterSystem.WalkBehaviours.MoveToPlayer, false, "", false);
        }

        /// <summary>
        /// Resumes the closing dialogue in Wrapup without requiring the player to face the barber.
        /// </summary>
        public void ContinueTalking()
        {
            m_currentState = BarberState.Wrapup;
            m_dialogueOptions.MustLookAtTrigger = false;
            StartDialogue();
        }

        /// <summary>
        /// Reads the last character of the item name as the style number, so a name ending in "4"
        /// gives 4.
        /// </summary>
        private int GetHairStyle(int itemID)
        {
            var str = GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;
            int number;
            if (int.TryParse(str.Substring(str.Length - 1, str.Length - (str.Length - 1)), out number))
                return number;

            // Names not ending in a digit get a random style from 0 to 6, since the integer Range
            // excludes its upper bound.
            return UnityEngine.Random.Range(0, 7);
        }

        /// <summary>
        /// Builds "&lt;character&gt;_headroom_&lt;item&gt;" keys, using "fail" for ID -1.
        /// </summary>
        private string[] GetItemKeys(int itemID)
        {
            string name = GameManager.Instance.Player.CharacterName.ToString();
            string item = itemID == -1 ? "fail" : GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;

            // Falls back to the character's "fail" keys when the item has no dialogue of its own.
            var keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(name + "_headroom_" + item);
            if(keys.Length == 0)
                keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(name + "_headroom_fail");

            return keys;
        }
    }
}
