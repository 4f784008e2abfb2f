/*
 * Runs the village pawnshop keeper as a state machine over PawnShopStates. Player interactions
 * (OpenMenu), dialogue coroutines (DialogueLogic), trigger listeners registered in Start and
 * public methods called from outside each move m_currentState to the next step. Buying goes Buy,
 * Head (the player picks an item in the head room), Pay, then PickYes or PickNo. OpenSack,
 * GiveItem and the coin-destroying trigger then finish the purchase before Wrapup. Selling goes
 * through the sell-area trigger, dropped items naming a price (NamePrice), then Cash, after which
 * TakeItems turns items into m_rewardCoins and GiveMoney pays them out. Both flows share the saved
 * PawnshopItems dictionary of item ID to stock count.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.Potions;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace LuckyTower.Village
{
    public class PawnshopMain : DialogueTrigger
    {
        /// <summary>
        /// Room whose exit event restocks an unbought item and saves village data; it is also the
        /// parent for released items and payout coins.
        /// </summary>
        [SerializeField] private Room m_room;

        [SerializeField] private DropToPosition m_dropCoins;

        [SerializeField] private Animator m_animator;

        /// <summary>
        /// Parent of the item offered for purchase; it is hidden when an unbought item is taken
        /// back.
        /// </summary>
        [SerializeField] private Transform m_buyItemHolder;

        /// <summary>
        /// Items dropped for selling are reparented here while they are priced.
        /// </summary>
        [SerializeField] private Transform m_sellItemHolder;

        [SerializeField] private TriggerTagEvents m_sellAreaTrigger;

        [SerializeField] private DropToPosition m_coinDropToPosition;

        [SerializeField] private DropToPosition m_itemDropToPosition;

        /// <summary>
        /// Counter trigger: while DestroyCoinTrigger listens, each coin entering it is destroyed
        /// and counted toward m_currentPrice.
        /// </summary>
        [SerializeField] private TriggerTagEvents m_destroyCoins;

        /// <summary>
        /// Takes any dropped item; ItemsInArea is the batch that UpdatePrice prices and TakeItems
        /// consumes.
        /// </summary>
        [SerializeField] private EveliusDropArea m_itemDropArea;

        /// <summary>
        /// Payout container used by GiveMoney for more than 20 coins; m_rewardSack covers 2 to 20
        /// and m_rewardCoin exactly one.
        /// </summary>
        [SerializeField] private GoldSack m_bigSack;

        [SerializeField] private GoldSack m_rewardSack;

        [SerializeField] private PickupItem m_rewardCoin;

        [SerializeField] private Transform m_rewardPos;

        /// <summary>
        /// Shows the batch total computed by UpdatePrice.
        /// </summary>
        [SerializeField] private TMP_Text m_price;

        /// <summary>
        /// Coins owed from the last TakeItems, paid out and reset to zero by GiveMoney.
        /// </summary>
        private int m_rewardCoins;

        /// <summary>
        /// Time.time of the last counted coin, so at most one coin is counted per frame.
        /// </summary>
        private float m_lastTrigger;

        /// <summary>
        /// Coins destroyed so far for the current purchase; reset to zero when it reaches
        /// m_currentPrice.
        /// </summary>
        private int m_coinCount;

        /// <summary>
        /// Price of the item in m_buyItemHolder, never below 1.
        /// </summary>
        private int m_currentPrice;

        /// <summary>
        /// True while the player stands in the sell area; after the greeting it decides between
        /// Sell and Buy.
        /// </summary>
        private bool m_sellArea;

        /// <summary>
        /// Share of gold value paid for an ordinary item whose ID is already in stock, rounded up.
        /// </summary>
        private float m_duplicate = 0.1f;

        /// <summary>
        /// Stock count added to PawnshopItems for each sold item.
        /// </summary>
        private int m_sellMultiplier = 999;

        /// <summary>
        /// Kept in a field so the same delegate instance can be removed from m_destroyCoins once
        /// the price is paid.
        /// </summary>
        private UnityAction<GameObject> DestroyCoinTrigger;

        private bool m_payed;

        /// <summary>
        /// Item currently on offer; null once GiveItem hands it over or it is destroyed.
        /// </summary>
        private PickupItem m_itemInstance;

        /// <summary>
        /// Set after the buy introduction dialogue; OpenMenu shows the buy prompt only when it is
        /// set.
        /// </summary>
        private bool m_buyIntro;

        /// <summary>
        /// Set after the sell introduction dialogue; OpenMenu shows the sell prompt only when it is
        /// set.
        /// </summary>
        private bool m_sellIntro;

        /// <summary>
        /// Coin special item found under the coin drop position in SetGoldEvents.
        /// </summary>
        private CoinSpecialItem m_coin;

        /// <summary>
        /// Duration passed to SpawnCoins when the player pays.
        /// </summary>
        private float m_goldDuration = 0.3F;

        System.Action<int> OnStashUpdate;

        // KEYS
        private const string c_enterShop = "entershop";

        /// <summary>
        /// Holds the "sellaccept" key and is the dialogue played in the Cash step.
        /// </summary>
        private const string c_buyIntro = "sellaccept";

        private const string c_buyPrice = "buyprice";

        private const string c_buyFail = "buyfail";

        private const string c_buySuccess = "buysuccess";

        private const string c_buyWrapup = "buywrapup";

        private const string c_dontBuy = "dontbuy";

        private const string c_pickItem = "pickitem";

        private const string c_pickNewItem = "picknewitem";

        private const string c_pickItemFail = "pickitemfail";

        // ANIMATOR
        private int c_getItemBuy = Animator.StringToHash("GetItem");

        /// <summary>
        /// Trigger hashes are computed once per instance, so SetTrigger never hashes strings per
        /// call.
        /// </summary>
        private int c_removeItem = Animator.StringToHash("RemoveItem");

        private int c_takeMoney = Animator.StringToHash("TakeMoney");

        private int c_switchToSell = Animator.StringToHash("SwitchToSell");

        private int c_switchToBuy = Animator.StringToHash("SwitchToBuy");

        private int c_showPrice = Animator.StringToHash("ShowPrice");

        private int c_takeItems = Animator.StringToHash("TakeItems");

        private int c_idle = Animator.StringToHash("Idle");

        // PAWN SHOP STATES
        private enum PawnShopStates
        {
            /// <summary>
            /// No prompt opens in this state; it is used while a purchase is being paid and right
            /// after leaving the head room.
            /// </summary>
            None,
            EnterShop,
            Buy,
            Pay,
            /// <summary>
            /// Set when an item is dropped for selling; its dialogue then returns the shop to Sell.
            /// </summary>
            NamePrice,
            Sell,
            /// <summary>
            /// The player chooses an item in the head room.
            /// </summary>
            Head,
            /// <summary>
            /// Sale confirmed; the sell-area exit handler leaves this state untouched.
            /// </summary>
            Cash,
            PickYes,
            PickNo,
            Wrapup
        }

        /// <summary>
        /// State to return to when the player leaves the sell area.
        /// </summary>
        private PawnShopStates m_prevState = PawnShopStates.EnterShop;

        /// <summary>
        /// Starts at EnterShop so the first dialogue is the greeting.
        /// </summary>
        private PawnShopStates m_currentState = PawnShopStates.EnterShop;

        private void Start()
        {
            base.Start();

            // Once the tower is destroyed, the pawnshop removes itself and registers no listeners.
            if (DataManager.Instance.GameData.DestroyedTower)
            {
                Destroy(gameObject);
                return;
            }

            m_npcName = "pawnshop";

            // Leaving the room returns an offered but unpaid item to stock, saves village data and
            // ends any dialogue.
            m_room.OnPlayerExits += () =>
            {
                if (m_itemInstance != null)
                {
                    ItemListRef[m_itemInstance.ItemID]++;
                    Destroy(m_itemInstance.gameObject);
                    m_buyItemHolder.gameObject.SetActive(false);
                }

                DataManager.Instance.VillageData.Save();

                CancelThis(true);
            };

            // During the greeting only the flag and animation change; otherwise the current state
            // is remembered for the return trip and an active buy dialogue is cancelled.
            m_sellAreaTrigger.OnTriggerEnterEvent.AddListener((GameObject x) =>
            {
                m_sellArea = true;
                m_animator.SetTrigger(c_switchToSell);

                if (m_currentState == PawnShopStates.EnterShop) return;

                m_prevState = m_currentState;
                m_currentState = PawnShopStates.Sell;

                if (m_buyIntro) CancelThis(true);
            });

            m_sellAreaTrigger.OnTriggerExitEvent.AddListener((GameObject x) =>
            {
                m_sellArea = false;
                m_animator.ResetTrigger(c_switchToSell);
                m_animator.SetTrigger(c_switchToBuy);

                // The greeting, a confirmed sale and a purchase being paid keep their state when
                // the player steps out.
                if (m_currentState == PawnShopStates.EnterShop) return;
                if (m_currentState == PawnShopStates.Cash) return;
                if (m_currentState == PawnShopStates.None) return;

                // Restores the remembered state, but a remembered greeting or price dialogue maps
                // to Buy; leaving during NamePrice, for example, lands in Buy.
                m_currentState = m_prevState == PawnShopStates.EnterShop || m_prevState == PawnShopStates.NamePrice ?
                    PawnShopStates.Buy : m_prevState;

                if (m_sellIntro) CancelThis(true);

                m_animator.SetTrigger(c_idle);
            });

            // Destroys and counts each coin that touches the counter trigger; with a price of 3,
            // the third coin resets the count to 0 and unsubscribes this listener.
            DestroyCoinTrigger = (GameObject x) =>
            {
                // A second trigger in the same frame is ignored and that coin is not destroyed
                // here.
                if (Time.time == m_lastTrigger)
                    return;

                m_lastTrigger = Time.time;
                m_coinCount++;

                Destroy(m_destroyCoins.TriggeringObject.GetComponentInParent<PickupItem>().gameObject);

                if (m_coinCount >= m_currentPrice)
                {
                    m_coinCount = 0;
                    m_destroyCoins.OnTriggerEnterEvent.RemoveListener(DestroyCoinTrigger);
                }
            };

            // The drop area is set to accept any item and several at once; this shop reacts to
            // drops through OnWrongItemDropped.
            m_itemDropArea.OnlyPickCorrect = false;
            m_itemDropArea.TakeAnyItem = true;
            m_itemDropArea.EatMultiple = true;
            m_itemDropArea.OnWrongItemDropped.AddListener(() =>
            {
                m_animator.ResetTrigger(c_idle);
                m_animator.SetTrigger(c_showPrice);

                // Captured locally so the pickup handler below still refers to this item after
                // DroppedItem changes.
                var item = m_itemDropArea.DroppedItem;
                m_itemDropArea.DroppedItem.transform.SetParent(m_sellItemHolder);
                m_currentState = PawnShopStates.NamePrice;

                // Declared before assignment so the lambda can unsubscribe itself.
                System.Action<Character> pickup = null;

                // Picking a dropped item back up removes it from the batch; the price stays shown
                // while other items remain, otherwise the keeper returns to idle.
                pickup = (Character c) =>
                {
                    m_itemDropArea.ItemsInArea.Remove(item);
                    item.OnPickupEvent -= pickup;

                    if (m_itemDropArea.ItemsInArea.Count > 0)
                    {
                        m_animator.SetTrigger(c_showPrice);
                        return;
                    }

                    m_animator.SetTrigger(c_idle);
                };

                item.EnablePickup = true;
                item.OnPickupEvent += pickup;

                if (m_sellIntro)
                    CancelThis(true);
            });

            SetGoldEvents();
        }

        /// <summary>
        /// Takes the coin special item under the coin drop position, initialises it, hides its item
        /// and disables the drop component.
        /// </summary>
        private void SetGoldEvents()
        {
            m_coin = m_coinDropToPosition.ItemPosition.GetComponentInChildren<CoinSpecialItem>();
            m_coin.InitializeSpecialItem();
            m_coin.ParentItem.gameObject.SetActive(false);
            m_coinDropToPosition.enabled = false;
        }

        /// <summary>
        /// Chooses the interaction window for the current state and returns true only when one was
        /// opened. Buy before the buy intro, Sell before the sell intro or with nothing dropped,
        /// and every other state return false.
        /// </summary>
        protected override bool OpenMenu()
        {
            System.Action negAction, neutAction, posAction;

            switch (m_currentState)
            {
                case PawnShopStates.Buy:
                    if (!m_buyIntro) return false;

                    // All three options lead into the head room.
                    negAction = neutAction = posAction = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = PawnShopStates.Head;
                        StartDialogue();
                    };

                    GameManager.Instance.Player.Components.InteractionWindow.
                        OpenWindow(negAction, neutAction, posAction, TalkState.TalkPrompt, 0, true, false, true, transform, Vector2.up * 1.66f);

                    return true;

                case PawnShopStates.Pay:
                    // In the window below, the first slot runs neutAction (PickNo), the second
                    // runs negAction (back to Head to choose another item) and the third runs
                    // posAction (PickYes).
                    negAction = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = PawnShopStates.Head;
                        StartDialogue();
                    };

                    posAction = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = PawnShopStates.PickYes;
                        StartDialogue();
                    };

                    neutAction = () =>
                    {
                        DialogueOptions.Talking = true;
                        m_currentState = PawnShopStates.PickNo;
                        StartDialogue();
                    };

                    GameManager.Instance.Player.Components.InteractionWindow.
                        OpenWindow(neutAction, negAction, posAction, TalkState.YesNoShrug, 0, true, false, true, transform, Vector2.up * 1.66f);

                    return true;

                case PawnShopStates.Sell:
                    if (!m_sellIntro || m_itemDropArea.ItemsInArea.Count == 0) return false;

                    negAction = neutAction = posAction = () =>
                    {
                        // Dropped items are locked so the batch cannot change while the sale is
                        // confirmed.
                        foreach (var item in m_itemDropArea.ItemsInArea)
                        {
                            item.EnablePickup = false;
                            item.EnableItemPush = false;
                        }

                        DialogueOptions.Talking = true;
                        m_currentState = PawnShopStates.Cash;
                        StartDialogue();
                    };

                    GameManager.Instance.Player.Components.InteractionWindow.
                        OpenWindow(negAction, neutAction, posAction, TalkState.TalkPrompt, 0, true, false, true, transform, Vector2.up * 1.66f);

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Plays the dialogue for the current state; each completion callback sets the next state
        /// and calls CancelThis, so the next interaction starts from that state.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            if (m_currentState == PawnShopStates.EnterShop)
            {
                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                        () =>
                        {
                            // After the greeting, the state follows where the player stands.
                            m_currentState = m_sellArea ? PawnShopStates.Sell : PawnShopStates.Buy;
                            CancelThis(true);
                        }, m_audioComponents, GetKeys(c_enterShop)));
            }
            else if (m_currentState == PawnShopStates.Buy && !m_buyIntro)
            {
                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                        () =>
                        {
                            m_buyIntro = true;
                            CancelThis(true);
                        }, m_audioComponents, GetKeys("buyintro")));
            }
            else if (m_currentState == PawnShopStates.Sell)
            {
                // Sell after the intro plays nothing here; the OpenMenu prompt handles it.
                if (!m_sellIntro)
                {
                    yield return StartCoroutine(
                        DialogueManager.PlayDialogueRoutine(
                            () =>
                            {
                                m_sellIntro = true;
                                CancelThis(true);
                            }, m_audioComponents, GetKeys("sellintro")));
                }
            }
            else if (m_currentState == PawnShopStates.NamePrice)
            {
                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                        () =>
                        {
                            m_currentState = PawnShopStates.Sell;
                            CancelThis(true);

                        }, m_audioComponents, GetKeys("sellprice")));
            }       
            else if (m_currentState == PawnShopStates.Cash)
            {
                // The player stays frozen until the sale dialogue finishes.
                GameManager.Instance.Player.Utilities.Freeze();

                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                        () =>
                        {
                            // Keeps Buy if the state was switched to Buy during the dialogue;
                            // otherwise returns to Sell.
                            if (m_currentState != PawnShopStates.Buy)
                                m_currentState = PawnShopStates.Sell;

                            GameManager.Instance.Player.Utilities.UnFreeze();
                            CancelThis(true);
                            m_animator.SetTrigger(c_takeItems);
                        }, m_audioComponents, GetKeys(c_buyIntro)));
            }
            else if (m_currentState == PawnShopStates.Head)
            {
                // Order: subscribe ExitHeadHandler, play the pick-item dialogue, then enter the
                // head room with all stocked IDs; leaving plays the item's comment and then
                // returnAction with the chosen ID.
                Action<int> returnAction;
                System.Action<int> ExitHeadHandler = null;

                returnAction = (x) =>
                {
                    // An ID of -1 or a locked item means nothing usable was chosen, which leads to
                    // the fail dialogue and back to Buy.
                    bool locked = VonWanstHeadManager.Instance.IsItemLocked(x);
                    PickupItem item = x == -1 || locked ? null : GameManager.Instance.ItemLibrary.GetItem(x);

                    if (item)
                    {
                        m_itemInstance = Instantiate(item, m_buyItemHolder.transform.position, Quaternion.identity, m_buyItemHolder);
                        // The price is the item's gold value with a floor of 1, so an item worth 0
                        // costs 1.
                        m_currentPrice = Mathf.Max(1, m_itemInstance.GoldValue);

                        m_itemInstance.AddPriceTag(-1);

                        // The offered copy is made inert (gold, damage, special triggers, pickup
                        // and physics off); GiveItem reverses each step.
                        if (m_itemInstance.TryGetComponent(out GoldSack gold))
                            gold.enabled = false;

                        if (m_itemInstance.GetComponentInChildren<Damagable>() != null)
                            m_itemInstance.GetComponentInChildren<Damagable>().enabled = false;

                        if (m_itemInstance.GetComponentInChildren<SpecialItem>() != null)
                        {
                            var specialItem = m_itemInstance.GetComponentInChildren<SpecialItem>();
                            specialItem.InitializeSpecialItem();
                            specialItem.AllowTrigger = false;
                        }

                        m_itemInstance.EnablePickup = false;
                        m_itemInstance.Rigidbody.isKinematic = true;
                        m_itemInstance.EnableItemPush = false;
                        m_dropCoins.gameObject.SetActive(true);
                        m_animator.SetTrigger(c_getItemBuy);

                        if (m_coin != null)
                            OnStashUpdate?.Invoke(m_coin.CurrentValue);

                        StartCoroutine(
                            DialogueManager.PlayDialogueRoutine(
                                () =>
                                {
                                    CancelThis(true);
                                    m_currentState = PawnShopStates.Pay;
                                }, m_audioComponents, GetKeys(c_buyPrice)));
                    }
                    else
                    {
                        StartCoroutine(
                            DialogueManager.PlayDialogueRoutine(
                                () =>
                                {
                                    CancelThis(true);
                                    m_currentState = PawnShopStates.Buy;
                                }, m_audioComponents, GetKeys(c_pickItemFail)));
                    }

                    // Cleared after use, so a later call through the exit handler's ?.Invoke does
                    // nothing.
                    returnAction = null;
                };

                ExitHeadHandler = (int x) =>
                {
                    // A previously offered item is returned to stock and removed before the new
                    // choice is handled.
                    if (m_itemInstance != null)
                    {
                        ItemListRef[m_itemInstance.ItemID]++;
                        Destroy(m_itemInstance.gameObject);
                        m_buyItemHolder.gameObject.SetActive(false);
                    }

                    m_currentState = PawnShopStates.None;
                    // Unsubscribes itself, so each head-room visit is handled once.
                    VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;

                    StartCoroutine(
                        DialogueManager.PlayDialogueRoutine(
                            () => returnAction?.Invoke(x), m_audioComponents, GetItemKeys(x)));
                };

                // Every stocked ID is offered, whatever its count.
                List<int> objectPool = new();
                foreach (var pair in ItemListRef)
                    objectPool.Add(pair.Key);

                System.Action action = () =>
                {
                    VonWanstHeadManager.Instance.EnterHeadRoom(HeadroomType.Pawnshop, 30, "", objectPool);           
                };

                VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;

                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                                   action, m_audioComponents, GetKeys(c_pickItem)));
            }
            else if (m_currentState == PawnShopStates.PickYes)
            {
                // If the player's gold is below the price, the fail dialogue plays and the state
                // goes back to Pay.
                if (m_currentPrice > GameManager.Instance.Player.Stats.CurrentGoldCount())
                {
                    yield return StartCoroutine(
                        DialogueManager.PlayDialogueRoutine(
                            () =>
                            {
                                CancelThis(true);
                                m_currentState = PawnShopStates.Pay;
                            }, m_audioComponents, GetKeys(c_buyFail)));

                    yield break;
                }

                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                    () =>
                    {
                        CancelThis(true);
                        // None keeps OpenMenu from opening any prompt while DestroyCoinTrigger
                        // collects the coins.
                        m_currentState = PawnShopStates.None;
                        m_destroyCoins.OnTriggerEnterEvent.AddListener(DestroyCoinTrigger);
                        m_animator.SetTrigger(c_takeMoney);

                    }, m_audioComponents, GetKeys(c_buySuccess)));
            }
            else if (m_currentState == PawnShopStates.PickNo)
            {
                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                    () =>
                    {
                        CancelThis(true);
                        m_currentState = PawnShopStates.Buy;
                        // Declining plays the remove-item animation and returns to Buy.
                        m_animator.SetTrigger(c_removeItem);

                    }, m_audioComponents, GetKeys(c_dontBuy)));
            }
            else if (m_currentState == PawnShopStates.Wrapup)
            {
                yield return StartCoroutine(
                    DialogueManager.PlayDialogueRoutine(
                    () =>
                    {
                        CancelThis(true);
                        m_currentState = PawnShopStates.Buy;

                    }, m_audioComponents, GetKeys(c_buyWrapup)));
            }
        }

        /// <summary>
        /// Hands the paid item to the player. It re-enables what the Head step disabled, moves the
        /// item into the room, lowers its stock count and removes the ID at zero, then moves to
        /// Wrapup.
        /// </summary>
        public void GiveItem()
        {
            m_itemInstance.EnablePickup = true;
            m_itemInstance.Rigidbody.isKinematic = false;
            m_itemInstance.EnableItemPush = true;
            m_itemInstance.gameObject.transform.SetParent(m_room.transform);

            if (m_itemInstance.TryGetComponent(out PuzzlePotion puzzle))
                puzzle.GetComponent<Animator>().SetTrigger("EnablePickup");

            if (m_itemInstance.TryGetComponent(out GoldSack gold))
                gold.enabled = true;

            if (m_itemInstance.GetComponentInChildren<Damagable>() != null)
                m_itemInstance.GetComponentInChildren<Damagable>().enabled = true;

            if (m_itemInstance.GetComponentInChildren<SpecialItem>() != null)
            {
                var specialItem = m_itemInstance.GetComponentInChildren<SpecialItem>();
                specialItem.InitializeSpecialItem();
                specialItem.AllowTrigger = true;
            }

            // Example: a count of 1 becomes 0 and the ID is removed, so it no longer appears in
            // the head room.
            ItemListRef[m_itemInstance.ItemID]--;

            if (ItemListRef[m_itemInstance.ItemID] == 0)
                ItemListRef.Remove(m_itemInstance.ItemID);

            m_itemInstance = null;
            m_payed = false;
            m_currentState = PawnShopStates.Wrapup;
            CancelThis(true);
        }

        /// <summary>
        /// Pays m_rewardCoins as follows: 21 or more in m_bigSack, 2 to 20 in m_rewardSack, exactly
        /// 1 as a single coin, and 0 pays nothing; the amount is then reset.
        /// </summary>
        public void GiveMoney()
        {
            if (m_rewardCoins > 1)
            {
                GoldSack gold = Instantiate(m_rewardCoins > 20 ? m_bigSack : m_rewardSack, m_rewardPos.position, Quaternion.identity, m_room.transform);
                gold.Initialize();
                gold.SetCoins(m_rewardCoins);
            }
            else if (m_rewardCoins == 1)
            {
                Instantiate(m_rewardCoin, m_rewardPos.position, Quaternion.identity, m_room.transform);
            }

            m_rewardCoins = 0;
            CancelThis(true);
        }

        /// <summary>
        /// Converts the dropped batch into m_rewardCoins and added stock, destroying each item.
        /// </summary>
        public void TakeItems()
        {
            foreach (var item in m_itemDropArea.ItemsInArea)
            {
                if (item == null)
                    continue;

                int value = item.GoldValue;
                bool isMultiplier = true;

                // Coins and gold sacks are worth their current content and are always paid in
                // full; other items use GoldValue.
                if (item.GetComponentInChildren<CoinSpecialItem>() != null)
                    value = item.GetComponentInChildren<CoinSpecialItem>().CurrentValue;
                else if (item.TryGetComponent(out GoldSack gold))
                    value = gold.CurrentGold;
                else
                    isMultiplier = false;

                // An ID already in stock, including one added earlier in this batch, pays 10%
                // rounded up for ordinary items (GoldValue 25 gives ceil(2.5) = 3); a new ID pays
                // full value. Either way the stock count rises by m_sellMultiplier.
                if (ItemListRef.ContainsKey(item.ItemID))
                {
                    ItemListRef[item.ItemID] += m_sellMultiplier;
                    m_rewardCoins += Mathf.CeilToInt(value * (isMultiplier ? 1 : m_duplicate));
                }
                else
                {
                    ItemListRef.Add(item.ItemID, m_sellMultiplier);
                    m_rewardCoins += value;
                }

                Destroy(item.gameObject);
            }

            // Clearing the list means the next batch starts empty.
            m_itemDropArea.ItemsInArea.Clear();
            CancelThis(true);
        }

        /// <summary>
        /// Recomputes the shown price with the same rules as TakeItems. IDs seen earlier in the
        /// batch count as duplicates, so two unstocked items worth 25 show 25 + 3 = 28.
        /// </summary>
        public void UpdatePrice()
        {
            int amount = 0;
            List<int> itemIds = new List<int>();

            foreach (var item in m_itemDropArea.ItemsInArea)
            {
                if (item == null)
                    continue;

                int value = item.GoldValue;
                bool isMultiplier = true;

                if (item.GetComponentInChildren<CoinSpecialItem>() != null)
                    value = item.GetComponentInChildren<CoinSpecialItem>().CurrentValue;
                else if (item.TryGetComponent(out GoldSack gold))
                    value = gold.CurrentGold;
                else
                    isMultiplier = false;

                if ((!itemIds.Contains(item.ItemID)) && !ItemListRef.ContainsKey(item.ItemID))
                {
                    amount += value;
                }
                else
                {
                    amount += Mathf.CeilToInt(value * (isMultiplier ? 1 : m_duplicate));
                }

                itemIds.Add(item.ItemID);
            }

            m_price.text = amount.ToString();
        }

        /// <summary>
        /// Removes the price from the player's gold and spawns that many coins at the counter
        /// trigger, where DestroyCoinTrigger counts them.
        /// </summary>
        public void OpenSack()
        {
            GameManager.Instance.Player.Utilities.RemoveCoins(m_currentPrice);
            GameManager.Instance.Player.Utilities.SpawnCoins(m_currentPrice, m_destroyCoins.transform.position, 0f, m_goldDuration);
        }

        /// <summary>
        /// Saved stock mapping item ID to count; every read goes to the current VillageData.
        /// </summary>
        private Dictionary<int, int> ItemListRef => DataManager.Instance.VillageData.PawnshopItems;

        /// <summary>
        /// Builds the player-specific head-room key from the item's name, or "fail" for -1, and
        /// falls back to the fail keys when the item has no dialogue.
        /// </summary>
        private string[] GetItemKeys(int itemID)
        {
            string playerName = GameManager.Instance.Player.CharacterName.ToString();
            string itemName = itemID == -1 ? "fail" : GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;

            var keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(playerName + "_headroom_" + itemName, Int32.MaxValue);
            if (keys.Length == 0)
                keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(playerName + "_headroom_" + "fail", Int32.MaxValue);

            return keys;
        }

        private void OnCoinsDropped(int x)
        {
            if (m_payed || m_itemInstance == null) return; // dont repeat

            int value = Mathf.Max(1, m_itemInstance.GoldValue);

            if (x >= value && m_itemInstance != null)
            {
                m_payed = true;

                m_coin.CurrentValue -= value;
                m_coinDropToPosition.gameObject.SetActive(false);

                StartCoroutine(
                           DialogueManager.PlayDialogueRoutine(
                           () =>
                           {
                               CancelThis(true);
                           }, m_audioComponents, GetKeys("payed")));

                m_animator.SetTrigger(c_takeMoney);
                m_payed = false;
            }
        }
    }

}
