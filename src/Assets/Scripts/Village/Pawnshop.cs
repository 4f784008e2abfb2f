/*
 * Runs a village shop NPC whose counter has a buy side and a sell side, with a separate state
 * field for each, chosen by whether the player stands in the sell-area trigger. Buying goes
 * through a head-room pick from the shop's stock (ItemListRef), a price dialogue, coin payment
 * through the coin trigger, and handover of the spawned item. Selling gathers items dropped in the
 * sell area, prices them with UpdatePrice, and after acceptance converts them into stock and
 * reward coins. DialogueLogic turns the current states into dialogue, and its callbacks advance
 * the states. The public methods GiveItem, GiveMoney, TakeItems, OpenSack and DestroyItemInstance
 * finish each step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using TMPro;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.RoomGeneration;
using LuckyTower.Items;
using LuckyTower.Potions;

public class Pawnshop : DialogueTrigger
{
    [SerializeField] private Room m_room;
    [SerializeField] private DropToPosition m_dropCoins;
    [SerializeField] private Animator m_animator;

    [SerializeField] private Transform m_buyItemHolder;
    [SerializeField] private Transform m_sellItemHolder;

    [SerializeField] private TriggerTagEvents m_sellAreaTrigger;
    [SerializeField] private TriggerTagEvents m_destroyCoins;
    [SerializeField] private EveliusDropArea m_itemSellDropArea;


    [SerializeField] private GoldSack m_bigSack;
    [SerializeField] private GoldSack m_rewardSack;
    [SerializeField] private PickupItem m_rewardCoin;
    [SerializeField] private Transform m_rewardPos;

    [SerializeField] private TMP_Text m_price;

    [Space]
    [SerializeField] private Animator m_buySignAnimator;
    [SerializeField] private Animator m_sellSignAnimator;

    #region private variables 
    /// <summary>
    /// Coins owed to the player for sold items: TakeItems adds to it and GiveMoney pays it out and
    /// sets it back to 0.
    /// </summary>
    private int m_rewardCoins;

    /// <summary>
    /// Rate applied to an item's value when its ID is already stocked or appears earlier in the
    /// same sale, e.g. value 5 gives CeilToInt(1.25) = 2 coins. Gold sacks and coin items ignore
    /// it.
    /// </summary>
    private float m_duplicate = 0.25f;
    /// <summary>
    /// Amount added to an item's stock count in ItemListRef for each item sold.
    /// </summary>
    private int m_sellMultiplier = 999;

    /// <summary>
    /// Time.time of the last counted payment coin, so only one coin is counted per frame.
    /// </summary>
    private float m_lastTrigger;
    /// <summary>
    /// Coins counted toward m_currentPrice so far; it goes back to 0 once the price is reached.
    /// </summary>
    private int m_coinCount = 0;

    /// <summary>
    /// Price of the item on display, set when it is spawned and never below 1.
    /// </summary>
    private int m_currentPrice = 0;
    private float m_goldDuration = 1.0f;

    private int c_getItemBuyAnim = Animator.StringToHash("GetItem");
    private int c_removeItemAnim = Animator.StringToHash("RemoveItem");
    private int c_takeMoneyAnim = Animator.StringToHash("TakeMoney");

    private int c_switchToSellAnim = Animator.StringToHash("SwitchToSell");
    private int c_switchToBuyAnim = Animator.StringToHash("SwitchToBuy");
    private int c_showPriceAnim = Animator.StringToHash("ShowPrice");
    private int c_takeItemsAnim = Animator.StringToHash("TakeItems");
    private int c_idleAnim = Animator.StringToHash("Idle");

    private int c_sellItemAnim = Animator.StringToHash("SellItem");
    private int c_signActiveAnim = Animator.StringToHash("Active");    
    
    private string c_enterShopKey = "entershop";
    private string c_sellIntroKey = "sellintro";
    private string c_sellPriceKey = "sellprice";
    private string c_sellAcceptKey = "sellaccept";
    
    private string c_buyIntroKey = "buyintro";
    private string c_pickItemKey = "pickitem";
    private string c_pickItemFailKey = "pickitemfail";
    private string c_buyPriceKey = "buyprice";
    private string c_buySuccessKey = "buysuccess";
    private string c_dontBuyKey = "dontbuy";
    private string c_buyFailKey = "buyfail";
    private string c_buyWrapupKey = "buywrapup";


    /// <summary>
    /// Stays false until the entry dialogue has finished. Until then OpenMenu refuses to open and
    /// DialogueLogic only plays the entry lines.
    /// </summary>
    private bool m_enteredRoom = false;

    [SerializeField][ReadOnly] private bool m_sellArea;

    private PawnShopState m_currentState = PawnShopState.None;

    /// <summary>
    /// Buy and sell progress are kept apart, so leaving the sell area can restore the buy state
    /// from whether an item is still on display.
    /// </summary>
    [SerializeField][ReadOnly] private PawnShopStates m_buyState = PawnShopStates.BuyIdle;
    [SerializeField][ReadOnly] private PawnShopStates m_sellState = PawnShopStates.SellIdle;

    private UnityEngine.Events.UnityAction<GameObject> DestroyCoinTrigger;
    private PickupItem m_itemInstance;

    private bool m_buyIntro = false;
    private bool m_sellIntro = false;

    private float m_time = 0.0f;
    private float m_idleDuration = 10.0f;
    private bool m_idleLine = false;
    #endregion

    /// <summary>
    /// Shop stock as item ID to count. It lives in the village save data and is saved when the
    /// player leaves the room.
    /// </summary>
    private Dictionary<int, int> ItemListRef => DataManager.Instance.VillageData.PawnshopItems;

    private enum PawnShopState
    {
        None,
        EnterShop,
        Buy,
        Pay,
        NamePrice,
        Sell,
        Head,
        Cash,
        PickYes,
        PickNo,
        Wrapup
    }

    /// <summary>
    /// States of the buy and sell flows, stored in m_buyState and m_sellState. Head means an item
    /// pick from the head room is in progress, and None blocks both menus until an animation-driven
    /// method resets the state.
    /// </summary>
    private enum PawnShopStates
    {
        None,
        EnterShop,
        Head,
        BuyIdle,
        BuyIntro,
        BuyPickItem,
        BuyPickFail,
        BuyPrice,
        BuySuccess,
        BuyDontBuy,
        BuyFail,
        BuyWrapup,
        SellIdle,
        SellIntro,
        SellPrice,
        SellWait,
        SellAccept
    }

    /// <summary>
    /// Removes the shop when the tower has been destroyed, then wires the room, sell-area, coin and
    /// drop-area events that drive both flows.
    /// </summary>
    private void Start()
    {
        base.Start();

        m_buyState = PawnShopStates.BuyIdle;
        m_sellState = PawnShopStates.SellIdle;

        // Returning here skips all event wiring, so none of the listeners below exist on a removed
        // shop.
        if (DataManager.Instance.GameData.DestroyedTower)
        {
            Destroy(gameObject);
            return;
        }

        m_npcName = "pawnshop";

        GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();

        m_room.OnPlayerEntersFirst += () =>
        {
            if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
            {
                GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
            }
        };

        m_room.OnPlayerEnters += () =>
        {
            if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
            {
                GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
            }
        };

        // Leaving the room with an unbought item on display destroys it, adds one to its stock
        // count and hides the holder, then saves the village data.
        m_room.OnPlayerExits += () =>
        {
            GameManager.Instance.Player.Components.Shadow.Set2DShadowVillage();

            if (m_itemInstance != null)
            {
                ItemListRef[m_itemInstance.ItemID] += 1;

                Destroy(m_itemInstance.gameObject);

                m_buyItemHolder.gameObject.SetActive(false);
            }

            DataManager.Instance.VillageData.Save();
            CancelThis(true);
        };


        // Entering the sell area switches the keeper to selling. Items left on the counter resume
        // at SellWait with their price shown, otherwise the flow starts at SellIdle. CancelThis is
        // only called once the entry dialogue has run.
        m_sellAreaTrigger.OnTriggerEnterEvent.AddListener((GameObject x) =>
        {
            m_sellArea = true;

            m_animator.SetTrigger(c_switchToSellAnim);

            // ItemsInArea can still hold items from an earlier visit to the sell side.
            if (m_itemSellDropArea.ItemsInArea.Count == 0)
            {
                m_sellState = PawnShopStates.SellIdle;
            }
            else
            {
                m_animator.SetTrigger(c_showPriceAnim);

                m_sellState = PawnShopStates.SellWait;
            }

            m_sellSignAnimator.SetBool(c_signActiveAnim, true);
            m_buySignAnimator.SetBool(c_signActiveAnim, false);

            if(m_enteredRoom)
            {
                CancelThis(true);
            }
        });

        // Leaving the sell area clears the pending sell trigger so it cannot fire after the switch
        // back to buying.
        m_sellAreaTrigger.OnTriggerExitEvent.AddListener((GameObject x) =>
        {
            m_sellArea = false;

            m_animator.ResetTrigger(c_switchToSellAnim);
            
            m_animator.SetTrigger(c_switchToBuyAnim);

            m_animator.SetTrigger(c_idleAnim);

            // An item still on display goes straight back to BuyPrice, so the buy/decline prompt
            // opens again instead of a new pick.
            if (m_itemInstance == null)
            {
                m_buyState = PawnShopStates.BuyIdle;
            }
            else
            {
                m_buyState = PawnShopStates.BuyPrice;
            }

            m_sellSignAnimator.SetBool(c_signActiveAnim, false);
            m_buySignAnimator.SetBool(c_signActiveAnim, true);

            if (m_enteredRoom)
            {
                CancelThis(true);
            }
        });

        // Counts each payment coin that enters the m_destroyCoins trigger and destroys it. The
        // listener is only added after a successful purchase and removes itself once
        // m_currentPrice coins are counted. With price 3, three coins entering on three different
        // frames end the payment.
        DestroyCoinTrigger = (GameObject x) =>
        {
            // Several trigger events in one frame share the same Time.time, so only the first is
            // counted.
            if (Time.time == m_lastTrigger)
            {
                return;
            }

            m_lastTrigger = Time.time;

            m_coinCount += 1;

            Destroy(m_destroyCoins.TriggeringObject.GetComponentInParent<PickupItem>().gameObject);

            // The count resets before the listener is removed, so the next purchase starts again
            // from 0.
            if (m_coinCount >= m_currentPrice)
            {
                m_coinCount = 0;

                m_destroyCoins.OnTriggerEnterEvent.RemoveListener(DestroyCoinTrigger);
            }
            
        };

        // The drop area is set to accept any item and to hold several, so every drop is reported
        // through OnWrongItemDropped, which handles the sale.
        m_itemSellDropArea.OnlyPickCorrect = false;

        m_itemSellDropArea.TakeAnyItem = true;

        m_itemSellDropArea.EatMultiple = true;

        // Every item dropped on the counter reprices the whole area. A price of 0 or less releases
        // all items back to the player instead of starting a sale.
        m_itemSellDropArea.OnWrongItemDropped.AddListener(() =>
        {
            int pricing = UpdatePrice();

            if (pricing <= 0)
            {
                m_itemSellDropArea.Dropped = false;
                foreach (PickupItem item in m_itemSellDropArea.ItemsInArea)
                {
                    item.EnablePickup = true;
                    item.EnableItemPush = true;
                }

                return;
            }

            m_animator.ResetTrigger(c_idleAnim);

            m_animator.SetTrigger(c_showPriceAnim);

            m_animator.SetBool(c_sellItemAnim, true);

            PickupItem droppedItem = m_itemSellDropArea.DroppedItem;

            droppedItem.Rigidbody.velocity = Vector2.zero;


            // Keeps the item's offset from its ImpactFxTarget so that point lands on the drop
            // area's position, with the item resting on the counter.
            var droppedHeight = droppedItem.transform.position - droppedItem.ImpactFxTarget.position;
            droppedItem.transform.position = m_itemSellDropArea.transform.position + droppedHeight;

            droppedItem.EnableItemPush = false;

            m_itemSellDropArea.DroppedItem.transform.SetParent(m_sellItemHolder);

            m_sellState = PawnShopStates.SellPrice;

            if (m_enteredRoom)
            {
                CancelThis(true);
            }

            // The handler is declared as null first so the lambda can pass itself to RemoveItem,
            // which unsubscribes it after the first pickup.
            System.Action<Character> pickup = null;

            pickup = (c) => RemoveItem(droppedItem, pickup);

            droppedItem.EnablePickup = true;

            droppedItem.OnPickupEvent += pickup;
        });
    }

    /// <summary>
    /// Called when the player takes an item back off the counter. It drops the item from the area
    /// and unhooks its pickup handler, then either reprices what is left or shuts the sell flow.
    /// </summary>
    private void RemoveItem(PickupItem item, System.Action<Character> pickup)
    {
        m_itemSellDropArea.ItemsInArea.Remove(item);

        item.EnableItemPush = true;

        if(pickup != null)
            item.OnPickupEvent -= pickup;

        // UpdatePrice runs only when items remain, because of the short-circuit, and it also
        // refreshes the price label.
        if (m_itemSellDropArea.ItemsInArea.Count > 0 && UpdatePrice() > 0)
        {
            m_sellState = PawnShopStates.SellPrice;

            m_animator.SetTrigger(c_showPriceAnim);

            if (m_enteredRoom)
            {
                CancelThis(true);
            }
        }
        else
        {
            // Nothing sellable is left: the keeper goes idle and puts the board down, and any
            // remaining items can be picked up and pushed again.
            m_sellState = PawnShopStates.SellIdle;

            m_animator.SetBool(c_sellItemAnim, false);

            m_animator.SetTrigger(c_idleAnim);

            m_animator.Play("pawn_put_down_board");

            m_itemSellDropArea.Dropped = false;

            foreach (PickupItem holder in m_itemSellDropArea.ItemsInArea)
            {
                holder.EnablePickup = true;
                holder.EnableItemPush = true;
            }

            if (m_enteredRoom)
            {
                CancelThis(true);
            }
        }
    }

    /// <summary>
    /// Counts idle time while no dialogue is running and either flow is idle. After m_idleDuration
    /// seconds (10) it sets m_idleLine and starts the idle dialogue.
    /// </summary>
    private void Update()
    {
        base.Update();

        if(m_talkRoutine == null)
        {
            if (m_buyState == PawnShopStates.BuyIdle ||
                m_sellState == PawnShopStates.SellIdle)
            {
                // Once the idle line is pending, the timer keeps resetting until DialogueLogic
                // plays it and clears m_idleLine.
                if (!m_idleLine)
                {
                    m_time += Time.deltaTime;

                    if (m_time > m_idleDuration)
                    {
                        m_idleLine = true;
                        StartDialogue();
                    }

                    // The early return keeps the accumulated time. Every other path falls through
                    // and resets it.
                    return;
                }
            }
        }

        m_time = 0.0f;
    }

    /// <summary>
    /// Opens the interaction prompt for the current state and returns whether one opened. Nothing
    /// opens before the entry dialogue or while an idle line is pending.
    /// </summary>
    protected override bool OpenMenu()
    {
        if (!m_enteredRoom)
            return false;

        if (m_idleLine)
            return false;

        // The sell side only prompts at SellWait, after the price dialogue. Accepting locks every
        // counter item in place, so nothing can be removed while the sale plays out.
        if (m_sellArea)
        {
            if(m_sellState == PawnShopStates.SellWait)
            {
                System.Action yes = () =>
                {
                    foreach (PickupItem holder in m_itemSellDropArea.ItemsInArea)
                    {
                        holder.EnablePickup = false;
                        holder.EnableItemPush = false;
                    }

                    DialogueOptions.Talking = true;
                    m_sellState = PawnShopStates.SellAccept;
                    StartDialogue();
                };
                // All three choices share one callback, so any answer accepts the sale.
                GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(yes, yes, yes, TalkState.ThumbsUp, 0.0f, true, false, true, transform, Vector2.up * 1.66f);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            //buying!
            switch (m_buyState)
            {
                case PawnShopStates.BuyIdle:
                    System.Action Yes = () =>
                    {
                        GameManager.Instance.Player.Utilities.StopInputImmediately();
                        DialogueOptions.Talking = true;
                        m_buyState = PawnShopStates.Head;
                        StartDialogue();
                    };

                    // From BuyIdle, any answer stops player input and starts the head-room pick
                    // (Head state).
                    GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(Yes, Yes, Yes, TalkState.TalkPrompt, 0.0f, true, false, true, transform, Vector2.up * 1.66f);
                    return true;

                case PawnShopStates.BuyPrice:

                    Yes = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_buyState = PawnShopStates.Head;
                        StartDialogue();
                    };

                    System.Action yes = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_buyState = PawnShopStates.BuySuccess;
                        StartDialogue();
                    };

                    System.Action yes2 = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_buyState = PawnShopStates.BuyDontBuy;
                        StartDialogue();
                    };

                    // The three callbacks are decline (BuyDontBuy), pick again (Head) and buy
                    // (BuySuccess).
                    GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(yes2, Yes, yes, TalkState.YesNoShrug, 0.0f, true, false, true, transform, Vector2.up * 1.66f);
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Picks the dialogue for the current situation. Each dialogue's completion callback sets the
    /// next state, which the next OpenMenu or DialogueLogic call reads. The first call only plays
    /// the entry lines and marks the room as entered.
    /// </summary>
    protected override IEnumerator DialogueLogic()
    {
        if (!m_enteredRoom)
        {
            

            // The trigger collider is set to zero offset and 6 by 3 units once the entry dialogue
            // starts.
            BoxCollider2D coll = GetComponent<BoxCollider2D>();
            coll.offset = Vector2.zero;
            coll.size = new Vector2(6.0f, 3.0f);

            m_buySignAnimator.SetBool(c_signActiveAnim, true);

            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_enteredRoom = true;

                CancelThis(true);
            }, m_audioComponents, GetKeys(c_enterShopKey)));
        }
        else
        {
            // Both sides give a pending idle line priority over their states, and clearing
            // m_idleLine first lets OpenMenu work again.
            if (m_sellArea)
            {
                if (m_idleLine)
                {
                    m_idleLine = false;

                    yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                    {
                        m_time = 0.0f;
                        CancelThis(true);
                    }, m_audioComponents, GetKeys(c_sellIntroKey)));
                }
                else if (m_sellState == PawnShopStates.SellPrice)
                {
                    yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                    {
                        m_sellState = PawnShopStates.SellWait;

                        CancelThis(true);
                    }, m_audioComponents, GetKeys(c_sellPriceKey)));
                }
                else if (m_sellState == PawnShopStates.SellAccept)
                {
                    // Movement stays locked through the sale. GiveMoney restores input and
                    // movement after TakeItems has settled the reward.
                    GameManager.Instance.Player.Utilities.StopInputImmediately();
                    GameManager.Instance.Player.Stats.AllowMovement = false;

                    m_animator.SetBool(c_sellItemAnim, true);

                    yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                    {
                        m_sellState = PawnShopStates.None;

                        m_animator.SetTrigger(c_takeItemsAnim);

                        CancelThis(true);                    
                    }, m_audioComponents, GetKeys(c_sellAcceptKey)));


                }
            }
            else
            {
                //i.e. we're not selling, so we're going to be buying.

                if (m_idleLine)
                {
                    m_idleLine = false;

                    yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                    {
                        m_time = 0.0f;
                        CancelThis(true);
                    }, m_audioComponents, GetKeys(c_buyIntroKey)));
                }
                else
                {
                    // Head flow: ExitHeadHandler is subscribed, the pick dialogue plays and then
                    // enters the head room with the stocked IDs. On exit the handler unsubscribes
                    // itself, plays a reaction for the chosen ID and then runs ReturnAction with
                    // it.
                    if (m_buyState == PawnShopStates.Head)
                    {
                        System.Action<int> ReturnAction = null;

                        System.Action<int> ExitHeadHandler = null;

                        // Receives the chosen ID from the head room. A -1 or a locked ID plays the
                        // fail lines and returns to BuyIdle. Otherwise the item is spawned in the
                        // holder as a display copy with no physics, no pickup, no pushing and its
                        // gold sack, Damagable and special trigger switched off, and the price
                        // dialogue moves to BuyPrice.
                        ReturnAction = (int itemID) =>
                        {
                            GameManager.Instance.Player.Stats.AllowMovement = false;

                            bool itemLocked = VonWanstHeadManager.Instance.IsItemLocked(itemID);

                            PickupItem pickupItem = (itemID == -1 || itemLocked) ? null : GameManager.Instance.ItemLibrary.GetItem(itemID);

                            
                            if (pickupItem)
                            {
                                m_buyItemHolder.gameObject.SetActive(true);

                                m_itemInstance = Instantiate(pickupItem, m_buyItemHolder.transform.position, Quaternion.identity);

                                // A zero or negative GoldValue still costs 1 coin, so the coin
                                // counter always has a target.
                                m_currentPrice = Mathf.Max(1, m_itemInstance.GoldValue);

                                m_itemInstance.AddPriceTag(-1);

                                if (m_itemInstance.TryGetComponent<GoldSack>(out GoldSack goldSack))
                                {
                                    goldSack.enabled = false;
                                }

                                if (m_itemInstance.GetComponentInChildren<Damagable>() != null)
                                {
                                    m_itemInstance.GetComponentInChildren<Damagable>().enabled = false;
                                }

                                if (m_itemInstance.GetComponentInChildren<SpecialItem>() != null)
                                {
                                    SpecialItem special = m_itemInstance.GetComponentInChildren<SpecialItem>();

                                    special.InitializeSpecialItem();

                                    special.AllowTrigger = false;
                                }

                                m_itemInstance.transform.SetParent(m_buyItemHolder);

                                m_itemInstance.EnablePickup = false;
                                m_itemInstance.Rigidbody.isKinematic = true;
                                m_itemInstance.EnableItemPush = false;


                                m_dropCoins.gameObject.SetActive(true);

                                m_animator.SetTrigger(c_getItemBuyAnim);

                                StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                                {
                                    m_buyState = PawnShopStates.BuyPrice;

                                    CancelThis(true);
                                }, m_audioComponents, GetKeys(c_buyPriceKey)));
                            }
                            else
                            {
                                StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                                {
                                    GameManager.Instance.Player.Stats.AllowMovement = true;
                                    m_buyState = PawnShopStates.BuyIdle;
                                    CancelThis(true);
                                }, m_audioComponents, GetKeys(c_pickItemFailKey)));
                            }

                            // Clears the captured variable, so any later ReturnAction?.Invoke from
                            // ExitHeadHandler does nothing.
                            ReturnAction = null;
                        };

                        // Runs when the head room closes. Any item still on display is destroyed
                        // and its stock count raised by one before the new choice is handled.
                        ExitHeadHandler = (int itemDestroyed) =>
                        {
                            if (m_itemInstance != null)
                            {
                                ItemListRef[m_itemInstance.ItemID] += 1;
                                Destroy(m_itemInstance.gameObject);
                                m_buyItemHolder.gameObject.SetActive(false);
                            }

                            

                            m_buyState = PawnShopStates.None;

                            GameManager.Instance.Player.Stats.AllowMovement = false;

                            // Unsubscribing here limits each head visit to one handling.
                            VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;

                            // The reaction lines come from GetItemKeys, and ReturnAction runs only
                            // after they finish.
                            StartCoroutine(DialogueManager.PlayDialogueRoutine(() => ReturnAction?.Invoke(itemDestroyed), m_audioComponents, GetItemKeys(itemDestroyed)));
                        };

                        // The pool holds every stocked ID once, whatever its count.
                        List<int> objectPool = new List<int>();

                        foreach (KeyValuePair<int, int> pair in ItemListRef)
                        {
                            objectPool.Add(pair.Key);
                        }

                        // Entering the head room is the completion callback of the pick dialogue,
                        // so it only happens after those lines finish. The 30.0f and empty string
                        // are passed to EnterHeadRoom unchanged.
                        System.Action triggerHead = () =>
                        {
                            VonWanstHeadManager.Instance.EnterHeadRoom(HeadroomType.Pawnshop, 30.0f, "", objectPool);
                        };

                        // Subscribed before the dialogue starts so the head room's exit event
                        // cannot be missed.
                        VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;

                        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(triggerHead, m_audioComponents, GetKeys(c_pickItemKey)));
                    }
                    else if(m_buyState == PawnShopStates.BuySuccess)
                    {
                        // Compares the price with the player's gold before any coins move. When
                        // gold is short, the item display is removed and the flow returns to
                        // BuyIdle.
                        if(m_currentPrice > GameManager.Instance.Player.Stats.CurrentGoldCount())
                        {
                            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                            {
                                GameManager.Instance.Player.Stats.AllowMovement = true;
                                m_buyState = PawnShopStates.BuyIdle;

                                m_animator.SetTrigger(c_removeItemAnim);

                                CancelThis(true);

                            }, m_audioComponents, GetKeys(c_buyFailKey)));
                        }
                        else
                        {
                            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                            {
                                GameManager.Instance.Player.Stats.AllowMovement = true;
                                m_buyState = PawnShopStates.None;
                                // Payment starts here: the coin trigger listener is added before
                                // the take-money animation, so the coins spawned by OpenSack are
                                // counted as they arrive.
                                m_destroyCoins.OnTriggerEnterEvent.AddListener(DestroyCoinTrigger);

                                m_animator.SetTrigger(c_takeMoneyAnim);

                                CancelThis(true);

                            }, m_audioComponents, GetKeys(c_buySuccessKey)));
                        }
                    }
                    else if(m_buyState == PawnShopStates.BuyDontBuy)
                    {
                        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                        {
                            GameManager.Instance.Player.Stats.AllowMovement = true;
                            m_buyState = PawnShopStates.BuyIdle;

                            m_animator.SetTrigger(c_removeItemAnim);

                            CancelThis(true);
                        }, m_audioComponents, GetKeys(c_dontBuyKey)));
                    }
                    else if (m_buyState == PawnShopStates.BuyWrapup)
                    {
                        // The state goes back to BuyIdle after CancelThis, inside the completion
                        // callback of the wrap-up lines.
                        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                        {
                            CancelThis(true);

                            m_buyState = PawnShopStates.BuyIdle;
                        }, m_audioComponents, GetKeys(c_buyWrapupKey)));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the dialogue key prefix from the player's character name, "_headroom_" and the item's
    /// name, or "fail" for ID -1. For example, ID -1 gives "&lt;character&gt;_headroom_fail".
    /// </summary>
    private string[] GetItemKeys(int itemID)
    {
        string character = GameManager.Instance.Player.CharacterName.ToString();

        string itemName = itemID == -1 ? "fail" : GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;

        // int.MaxValue is passed as the key count.
        string[] keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(character + "_headroom_" + itemName, int.MaxValue);

        // Items without their own reaction lines fall back to the character's fail lines.
        if (keys.Length == 0)
        {
            keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(character + "_headroom_fail", int.MaxValue);
        }

        return keys;
    }

    /// <summary>
    /// Turns the display copy into a real item: it is moved under the room with physics, pickup,
    /// pushing, gold sack, Damagable and special trigger restored. The stock count drops by one and
    /// the ID is removed at 0, then the flow moves to BuyWrapup.
    /// </summary>
    public void GiveItem()
    {
        m_itemInstance.EnablePickup = true;
        m_itemInstance.Rigidbody.isKinematic = false;
        m_itemInstance.EnableItemPush = true;

        m_itemInstance.gameObject.transform.SetParent(m_room.transform);

        if (m_itemInstance.TryGetComponent<PuzzlePotion>(out PuzzlePotion potion))
        {
            potion.GetComponent<Animator>().SetTrigger("EnablePickup");
        }

        if (m_itemInstance.TryGetComponent<GoldSack>(out GoldSack goldSack))
        {
            goldSack.enabled = true;
        }

        if (m_itemInstance.GetComponentInChildren<Damagable>() != null)
        {
            m_itemInstance.GetComponentInChildren<Damagable>().enabled = true;
        }

        if (m_itemInstance.GetComponentInChildren<SpecialItem>() != null)
        {
            SpecialItem special = m_itemInstance.GetComponentInChildren<SpecialItem>();

            special.InitializeSpecialItem();

            special.AllowTrigger = true;
        }

        // This is the only place a bought item leaves the stock. Showing an item on display does
        // not lower its count.
        ItemListRef[m_itemInstance.ItemID] -= 1;

        if (ItemListRef[m_itemInstance.ItemID] == 0)
            ItemListRef.Remove(m_itemInstance.ItemID);

        m_itemInstance = null;

        m_buyState = PawnShopStates.BuyWrapup;
        CancelThis(true);
    }

    /// <summary>
    /// Pays out m_rewardCoins at m_rewardPos inside the room. Above 20 coins a big sack is used,
    /// from 2 to 20 a normal sack, 1 gives a single coin and 0 gives nothing. Input and movement
    /// are then restored and selling returns to SellIdle.
    /// </summary>
    public void GiveMoney()
    {
        if(m_rewardCoins > 1)
        {
            GoldSack reward = Instantiate((m_rewardCoins > 20 ? m_bigSack : m_rewardSack), m_rewardPos.position, Quaternion.identity, m_room.transform);
            reward.Initialize();

            reward.SetCoins(m_rewardCoins);
        }
        else if(m_rewardCoins == 1)
        {
            Instantiate(m_rewardCoin, m_rewardPos.position, Quaternion.identity, m_room.transform);
        }

        m_animator.ResetTrigger(c_takeItemsAnim);

        m_rewardCoins = 0;

        m_sellState = PawnShopStates.SellIdle;
        GameManager.Instance.Player.Stats.InputAllowed = true;
        GameManager.Instance.Player.Stats.AllowMovement = true;
        CancelThis(true);
    }

    /// <summary>
    /// Settles the sale: each counter item is valued like UpdatePrice, added to stock and
    /// destroyed, and its coins go to m_rewardCoins for GiveMoney.
    /// </summary>
    public void TakeItems()
    {
        foreach (PickupItem item in m_itemSellDropArea.ItemsInArea)
        {
            if (item == null)
                continue;

            int price = item.GoldValue;

            // Coin items use CurrentValue and gold sacks use CurrentGold, both paid in full. Every
            // other item uses GoldValue and may be reduced.
            bool goldSack = true;

            if (item.GetComponentInChildren<CoinSpecialItem>() != null)
            {
                price = item.GetComponentInChildren<CoinSpecialItem>().CurrentValue;
            }
            else if (item.TryGetComponent<GoldSack>(out GoldSack sack))
            {
                price = sack.CurrentGold;
            }
            else
            {
                goldSack = false;
            }

            //basically no matter what we add these items to the value
            if (ItemListRef.ContainsKey(item.ItemID))
            {
                // Stock is raised by m_sellMultiplier even for IDs already held. Since new IDs are
                // added in this same loop, a second item with the same ID in one sale gets the
                // duplicate rate, as in UpdatePrice.
                ItemListRef[item.ItemID] += m_sellMultiplier;

                // For example, GoldValue 8 on a stocked ID gives CeilToInt(8 × 0.25) = 2 coins.
                m_rewardCoins += Mathf.CeilToInt(price * (goldSack ? 1.0f : m_duplicate));             
            }
            else
            {
                ItemListRef.Add(item.ItemID, m_sellMultiplier);

                m_rewardCoins += price;
            }

            Destroy(item.gameObject);                          
        }

        m_itemSellDropArea.ItemsInArea.Clear();

        m_animator.SetBool(c_sellItemAnim, false);

        CancelThis(true);
    }

    /// <summary>
    /// Computes the offer for everything in the sell area, writes it to the price label and returns
    /// it. An empty area gives 0.
    /// </summary>
    public int UpdatePrice()
    {
        int sellValue = 0;

        List<int> itemlist = new List<int>();

        foreach (PickupItem item in m_itemSellDropArea.ItemsInArea)
        {
            if (item == null)
                continue;

            int itemValue = item.GoldValue;

            bool goldSack = true;

            if (item.GetComponentInChildren<CoinSpecialItem>() != null)
            {
                itemValue = item.GetComponentInChildren<CoinSpecialItem>().CurrentValue;
            }
            else if (item.TryGetComponent<GoldSack>(out GoldSack sack))
            {
                itemValue = sack.CurrentGold;
            }
            else
            {
                goldSack = false;
            }

            // Full value only for the first item of an ID the shop does not stock. For example,
            // two new items worth 4 each sum to 4 + CeilToInt(1) = 5.
            if (!itemlist.Contains(item.ItemID) && !ItemListRef.ContainsKey(item.ItemID))
            {
                sellValue += itemValue;
            }
            else
            {
                // Gold sacks and coin items keep their full value even when repeated, because
                // their rate is 1.0.
                sellValue += Mathf.CeilToInt(itemValue * (goldSack ? 1.0f : m_duplicate));
            }

            itemlist.Add(item.ItemID);
        }

        m_price.text = sellValue.ToString();

        return sellValue;
    }

    /// <summary>
    /// Takes m_currentPrice coins from the player and spawns the same number at the coin trigger,
    /// where the DestroyCoinTrigger listener counts them.
    /// </summary>
    public void OpenSack()
    {
        GameManager.Instance.Player.Utilities.RemoveCoins(m_currentPrice);

        GameManager.Instance.Player.Utilities.SpawnCoins(m_currentPrice, m_destroyCoins.transform.position, 0.0f, m_goldDuration);
    }

    /// <summary>
    /// Destroys the displayed item without changing the stock count and clears the reference, so
    /// leaving the room afterwards does not raise the count again.
    /// </summary>
    public void DestroyItemInstance()
    {
        Destroy(m_itemInstance.gameObject);

        m_itemInstance = null;
    }
}
