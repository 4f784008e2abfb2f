/*
 * Restores a character's saved loadout and runs companion cutscene steps: balcony jumps, being
 * called to the player, evade dialogue and gold demands. SetPlayerInvetory turns a PlayerInventory
 * record into fresh item instances copied from the ItemLibrary, picks them up and equips them,
 * then reapplies saved values, statuses and price tags. The cutscene methods pass control on
 * through callbacks: dialogue coroutines run on m_character and call the next step when they
 * finish, and each gold payment is counted through the companion's OnReceiveGold event. Dialogue
 * lookups build keys from the player's and the NPC's CharacterName, so the localisation data must
 * hold matching entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace LuckyTower.CharacterSystem
{
    public partial class CharacterUtilities
    {
        /// <summary>
        /// Slots are restored in a fixed order: armor, helmet, gold sack, second item, main item,
        /// then character statuses and finally the teeth and hair style for Wanst.
        /// </summary>
        public void SetPlayerInvetory(PlayerInventory values)
        {
            DebugX.Log("Set Player Inventory");

            ItemLibrary lib = GameManager.Instance.ItemLibrary;

            // An ID of 0 counts as an empty slot, the same as a null record.
            if (values.ArmorData != null && values.ArmorData.ID != 0)
            {
                PickupItem item = lib.GetItem(values.ArmorData.ID);
                // If the library has no item for this ID, the armor slot is skipped and nothing
                // else changes.
                if (item)
                {
                    // A new instance is created, so the library's own item is never picked up or
                    // modified.
                    PickupItem newItem = Object.Instantiate(item);

                    m_character.Actions.PickUp(newItem, false);

                    DebugX.Log("Setting Armor: " + newItem.ItemName);

                    // The Armor is read from the current weapon, so this relies on PickUp having
                    // placed newItem there.
                    Armor armor = m_character.Stats.CurrentWeapon.GetComponent<Armor>();
                    armor.Initialize();
                    m_character.Actions.EquipArmor(armor);
                    
                    // This is assigned after EquipArmor, so the saved Value is the one left on the
                    // equipped armor instance.
                    m_character.Stats.CurrentArmorInstance.CurrentArmorValue = values.ArmorData.Value;

                    // Statuses are stored as numbers and cast back to the Status enum, then added
                    // as effects on the item's weapon.
                    foreach (var status in values.ArmorData.Status)
                    {
                        newItem.ItemWeapon.AddEffect((Status)status);
                    }

                    // A saved price tag is restored with the argument -1.
                    if (values.ArmorData.PriceTag) newItem.AddPriceTag(-1);
                }
            }

            if (values.HelmetData != null && values.HelmetData.ID != 0)
            {
                PickupItem item = lib.GetItem(values.HelmetData.ID);
                if (item)
                {
                    PickupItem newItem = Object.Instantiate(item);

                    m_character.Actions.PickUp(newItem, false);

                    DebugX.Log("Setting Helmet: " + newItem.ItemName);

                    // This follows the same pattern as the armor slot: pick up, read the Helmet
                    // from the current weapon, initialize it, equip it, then restore its value.
                    Helmet helmet = m_character.Stats.CurrentWeapon.GetComponent<Helmet>();
                    helmet.Initialize();
                    m_character.Actions.EquipHelmet(helmet);

                    m_character.Stats.CurrentHelmetInstance.CurrentArmorValue = values.HelmetData.Value;

                    foreach (var status in values.HelmetData.Status)
                    {
                        newItem.ItemWeapon.AddEffect((Status)status);
                    }

                    if (values.HelmetData.PriceTag) newItem.AddPriceTag(-1);

                    // For a helmet with a HiveSpecialItem, random bee counts are turned off and
                    // the saved BonusValue becomes the fixed BeeCount.
                    if (newItem.GetComponentInChildren<HiveSpecialItem>() != null)
                    {
                        HiveSpecialItem special = newItem.GetComponentInChildren<HiveSpecialItem>();
                        special.RandomCount = false;
                        special.BeeCount = values.HelmetData.BonusValue;
                    }
                }
            }

            // The gold sack is a flag, not a record, so it is always loaded by the library key
            // GoldSack01 and filled with values.Gold coins.
            if (values.GoldSack)
            {
                PickupItem item = lib.GetItem("GoldSack01");
                if (item)
                {
                    PickupItem newItem = Object.Instantiate(item);

                    // The special item is initialized before pickup, while the gold sack component
                    // itself is initialized after it has become the current weapon.
                    newItem.GetComponentInChildren<LuckyTower.Items.SpecialItem>().InitializeSpecialItem();

                    m_character.Actions.PickUp(newItem, false);

                    LuckyTower.Items.GoldSack goldSack = m_character.Stats.CurrentWeapon.GetComponent<LuckyTower.Items.GoldSack>();
                    goldSack.Initialize();
                    goldSack.SetCoins(values.Gold);

                    m_character.Actions.EquipGoldSack(goldSack);
                }
            }

            // Unlike armor and helmet, the second item is fully configured before it is picked up.
            if (values.SecondData != null && values.SecondData.ID != 0)
            {
                PickupItem item = lib.GetItem(values.SecondData.ID);
                
                PickupItem newItem = Object.Instantiate(item);

                DebugX.Log("Setting Second: " + newItem.ItemName);
                
                // Only the first matching component type is configured, in the order Armor,
                // Helmet, GoldSack, MagicLampSpecialItem, and Value means something different for
                // each one.
                if (newItem.TryGetComponent<Armor>(out Armor armor))
                {
                    armor.Initialize();
                    armor.CurrentArmorValue = values.SecondData.Value;
                }
                else if (newItem.TryGetComponent<Helmet>(out Helmet helmet))
                {
                    helmet.Initialize();
                    helmet.CurrentArmorValue = values.SecondData.Value;
                }
                else if (newItem.TryGetComponent<LuckyTower.Items.GoldSack>(out LuckyTower.Items.GoldSack gold))
                {
                    gold.Initialize();
                    gold.SetCoins(values.SecondData.Value);
                }
                else if (newItem.TryGetComponent<LuckyTower.Items.MagicLampSpecialItem>(out LuckyTower.Items.MagicLampSpecialItem magic))
                {
                    magic.InitializeSpecialItem();
                    // For a magic lamp, a Value of exactly 1 makes it usable; any other number
                    // makes it unusable.
                    magic.Usable =  values.SecondData.Value == 1;
                }
                
                if (newItem.GetComponentInChildren<LuckyTower.Items.SpecialItem>() != null)
                {
                    newItem.GetComponentInChildren<LuckyTower.Items.SpecialItem>().InitializeSpecialItem();
                }
                
                m_character.Actions.PickUp(newItem, false);

                if (values.SecondData.ID == 0)
                {
                    m_character.Actions.SwapItemsInHand(false);
                }

                foreach (var status in values.SecondData.Status)
                {
                    newItem.ItemWeapon.AddEffect((Status)status);
                }

                if (values.SecondData.PriceTag) newItem.AddPriceTag(-1);
            }

            // The main item is restored after the second item, and it is also the only slot that
            // applies statuses and the price tag before PickUp.
            if (values.MainData != null && values.MainData.ID != 0)
            {
                PickupItem item = lib.GetItem(values.MainData.ID);

                PickupItem newItem = Object.Instantiate(item);

                DebugX.Log("Setting Main: " + newItem.ItemName);

                if (newItem.TryGetComponent<Armor>(out Armor armor))
                {
                    armor.Initialize();
                    armor.CurrentArmorValue = values.MainData.Value;
                }
                else if (newItem.TryGetComponent<Helmet>(out Helmet helmet))
                {
                    helmet.Initialize();
                    helmet.CurrentArmorValue = values.MainData.Value;
                }
                else if (newItem.TryGetComponent<LuckyTower.Items.GoldSack>(out LuckyTower.Items.GoldSack gold))
                {
                    gold.Initialize();
                    gold.SetCoins(values.MainData.Value);
                }
                else if (newItem.TryGetComponent<LuckyTower.Items.MagicLampSpecialItem>(out LuckyTower.Items.MagicLampSpecialItem magic))
                {
                    magic.InitializeSpecialItem();
                    magic.Usable =  values.MainData.Value == 1;
                }
                
                if (newItem.GetComponentInChildren<LuckyTower.Items.SpecialItem>() != null) newItem.GetComponentInChildren<LuckyTower.Items.SpecialItem>().InitializeSpecialItem();
                
                foreach (var status in values.MainData.Status)
                {
                    newItem.ItemWeapon.AddEffect((Status)status);
                }

                if (values.MainData.PriceTag) newItem.AddPriceTag(-1);

                m_character.Actions.PickUp(newItem, false);
                
            }

            // These statuses go onto the character's own status effects, not onto an item.
            foreach (var status in values.Status)
            {
                m_character.StatusEffects.AddStatusEffect((Status) status);
            }

            // Hair style and teeth are restored only when the character is Wanst.
            if (m_character.CharacterName == LocaDatabase.Characters.Wanst)
            {
                m_character.Components.Animator.SetHairStyle(values.HairStyle, false);
                // An empty saved teeth list resets the teeth to their defaults; otherwise the
                // saved list replaces the inventory and ColorInTeeth runs on it.
                if(values.Teeth.Count == 0)
                {
                    m_character.Stats.ResetCurrentTeeth();
                }
                else
                {
                    m_character.Stats.TeethInventory = values.Teeth;
                    m_character.Stats.ColorInTeeth();
                }
            }
        }


        private void JustJumped()
        {
            // This only raises m_justJumped; nothing in this method clears it.
            m_justJumped = true;
        }

        /// <summary>
        /// With no wall ahead, the turn waits 1 s before m_turn is set, giving 2 s in total; with a
        /// wall ahead it takes 1 s. Clearing m_turnAroundRoutine at the end marks the countdown as
        /// finished.
        /// </summary>
        private IEnumerator TurnAroundCountdown(bool turnRight)
        {
            if (!WallAhead())
            {
                yield return new WaitForSeconds(1f);
            }
            m_turn = true;
            yield return new WaitForSeconds(1f);
            patrolRight = turnRight;
            m_turn = false;

            m_turnAroundRoutine = null;
        }

        private bool KeyButtonPressed(Key key)
        {
            // mod is a field that is reset on every call, so the sign flip from an earlier key
            // never carries over.
            mod = 1;

            // Only the up key under InvertYAxis and the right key under InvertXAxis flip the
            // expected sign.
            if ((key.KeyCode == m_character.Stats.CommandPattern.WalkUpKey && m_character.Stats.CommandPattern.InvertYAxis ||
                key.KeyCode == m_character.Stats.CommandPattern.WalkRightKey && m_character.Stats.CommandPattern.InvertXAxis))
            {
                mod = -1;
            }


            // Unity's Mathf.Sign returns 1 for 0, so an axis at rest matches Direction 1. For
            // example, Direction 1 with the axis inverted gives mod -1, so a raw axis of -1 gives
            // -1 == -1 and returns true.
            return Mathf.Sign(Input.GetAxisRaw(InputHandler.AxesJoystickKeys[key.KeyCode])) == key.Direction * mod;
        }

        internal static string[] GetEvadeDialogueKey(Character npc, string suffix)
        {
            // The key has the form player_npc_eva_suffix_level. For example, suffix gold with
            // loyalty level 2 gives a key ending in _eva_gold_2.
            var playerType = GameManager.Instance.Player.CharacterName.ToString();

            return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{playerType}_{npc.CharacterName}_eva_{suffix}_{npc.Stats.GetLoyalityLevel()}");
        }

        internal static string[] GetGoldDemandDialogue(Character npc, bool accept)
        {
            var playerType = GameManager.Instance.Player.CharacterName.ToString();
            // The accept flag picks the ending demandgold_positive or demandgold_negative.
            var positiveOrNegative = accept ? "positive" : "negative";

            return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{playerType}_{npc.CharacterName}_demandgold_{positiveOrNegative}");
        }

        /// <summary>
        /// The enter and exit handlers stay attached to the exit balcony until the first exit door
        /// is entered; OnEnterDoor then removes them and also removes itself.
        /// </summary>
        private IEnumerator balconyToTheRight()
        {
            var exit = SegmentManager.Instance.Balcony.ExitDoors[0].GetComponentInParent<BalconyDepthSwitch>();

            void playerEntersExitBalcony()
            {
                m_character.Actions.Follow();
                exit.SetCharacterToBalcony(m_character);
                (m_character.Components.DialogueTrigger as CompanionDialogueTrigger).JumpedBalconyHatch = true;
            }

            void playerExitsExitBalcony()
            {
                // An exit that happens while the player is going through a door is ignored, so the
                // companion keeps following.
                if (GameManager.Instance.InEnterDoor) return;
                m_character.Actions.Stay();
                exit.SetCharacterToBalcony(m_character);
                (m_character.Components.DialogueTrigger as CompanionDialogueTrigger).JumpedBalconyHatch = false;
            }

            exit.OnPlayerEnter += playerEntersExitBalcony;
            exit.OnPlayerExit += playerExitsExitBalcony;

            void OnEnterDoor()
            {
                exit.OnPlayerEnter -= playerEntersExitBalcony;
                exit.OnPlayerExit -= playerExitsExitBalcony;
                SegmentManager.Instance.Balcony.ExitDoors[0].OnEnterDoor.RemoveListener(OnEnterDoor);
            }

            SegmentManager.Instance.Balcony.ExitDoors[0].OnEnterDoor.AddListener(OnEnterDoor);

            IEnumerator jumpOffBalcony()
            {
                // Only members of the active player group jump; the others leave this step without
                // a jump.
                if (!Player.CurrentPlayer.Stats.GetActivePlayerGroup().Contains(m_character))
                {
                    yield break;
                }

                // Jumps are staggered by group index. For example, index 2 waits 0.5 + 2 × 0.2 =
                // 0.9 s.
                yield return new WaitForSeconds(0.5f +
                                                Player.CurrentPlayer.Stats.GetActivePlayerGroup().IndexOf(m_character) * 0.2f);

                // The collider is switched off so the companion falls through the scene, and it is
                // switched back on once it is out of view.
                m_character.Components.Collider.gameObject.SetActive(false);

                // The integer Random.Range(1, 5) gives 1 to 4, which is multiplied by a random
                // sign for the sideways push and added to an upward push of JumpForce.
                m_character.Actions.AddForce(Vector2.right * UnityEngine.Random.Range(1, 5) *
                                             (UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1 : -1) +
                                             Vector2.up * m_character.Stats.JumpForce);
            }

            IEnumerator returnToExitDoor()
            {
                // The companion is moved back only when it can no longer be seen, so the move is
                // never visible on screen.
                yield return new WaitUntil(() => !IsVisible());

                GameManager.Instance.CompCountForBalcony--;
                m_character.Components.Collider.gameObject.SetActive(true);
                m_character.Components.Rigidbody.velocity = Vector2.zero;

                // Companions are lined up behind the door at 0.1 units per group index, and the
                // line faces the other way when the door's x scale is negative.
                Vector3 toDoorPos = SegmentManager.Instance.Balcony.ExitDoors[0].transform.position +
                                    Vector3.left * 0.1f * Player.CurrentPlayer.Stats.GetActivePlayerGroup().IndexOf(m_character) *
                                    Mathf.Sign(SegmentManager.Instance.Balcony.ExitDoors[0].transform.localScale.x);
                m_character.transform.position = toDoorPos;
            }

            // The jump must finish before the return starts, because the return waits for the
            // companion to leave the view.
            yield return jumpOffBalcony();

            yield return returnToExitDoor();
        }
        
        internal void MoveCompanionToPlayer(Character npc, Vector2 positionOffset)
        {
            DebugX.Log($"{Time.time}: moving {npc.Stats.CharacterName} to {positionOffset}", DebugX.Team.Braretra);

            // positionOffset is assigned as an absolute world position, not added to the current
            // position.
            npc.transform.position = positionOffset;

            // Activates companion and calls him to player
            npc.gameObject.SetActive(true);
            npc.Stats.WalkBehaviour = WalkBehaviours.MoveToPlayer;

            // Input, velocity and direction are cleared so the companion does not keep moving from
            // its earlier state while it drops in.
            npc.Stats.InputAllowed = false;
            npc.Components.Rigidbody.velocity = Vector2.zero;

            npc.Stats.Direction = Vector2.zero;

            // Input is allowed again once the companion is grounded
            UtilityFunctions.WaitUntil(() => npc.Utilities.IsGrounded(), () => npc.Stats.InputAllowed = true);
        }

        private void CutsceneOutroRoutine()
        {
            m_character.Stats.ClearPlayerGroup();
            m_character.Stats.AllowMovement = true;

            m_character.Components.DialogueManager.StopAllAudio();

            // An OverrideCamSize above 0 on the current room wins over the regular camera size.
            float camSizeCam =
                GameManager.Instance.CurrentRoom.OverrideCamSize > 0
                    ? GameManager.Instance.CurrentRoom.OverrideCamSize
                    : CameraManager.Instance.RegularCamSize;
            CameraManager.Instance.LerpCamSize(camSizeCam, 1.0f);

            // The village doors are connected before the village data is saved.
            VillageManager.Instance.ConnectDoors();

            DataManager.Instance.VillageData.Save();

            m_character.Components.DialogueManager.StopAllAudio();
            // Audio is stopped again right before the current dialogue is cleared to None.
            m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
        }

        private void RemoveOnScreenChar(List<Character> onScreenChars, int temp, Character comp, Action DialogueEnd)
        {
            // The slot is set to null instead of being removed, so the indices the other callbacks
            // hold stay valid and other loops have to skip null entries.
            onScreenChars[temp] = null;

            UnityEngine.GameObject.Destroy(comp.gameObject);

            // DialogueEnd runs only when the last slot is removed. For example, with three
            // characters only temp 2 fires it.
            if (temp == onScreenChars.Count - 1)
            {
                DialogueEnd?.Invoke();
            }
        }

        private void PlayEndDialogue(Character comp, Action onDialogueDone)
        {
            // The coroutine runs on m_character while the voice comes from comp's audio
            // components, using the evade key with the suffix end.
            m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(onDialogueDone, comp.Components.AudioComponents, CharacterUtilities.GetEvadeDialogueKey(comp, "end")));
        }

        private void CutsceneScorpGold(List<Character> onScreenChars, Character comp, int amount, Action onDialogueDone)
        {
            // Only the paying companion is marked to take gold; the null slots left by
            // RemoveOnScreenChar are skipped.
            foreach (var other in onScreenChars)
            {
                if (other == null) continue;
                other.Stats.TakeGold = false;
            }

            comp.Stats.TakeGold = true;

            int coin = 0;

            // Each coin received adds to coin, and the end dialogue starts once the count reaches
            // amount.
            UnityAction OnLastCoin = () =>
            {
                coin++;

                if (coin >= amount)
                {
                    PlayEndDialogue(comp, onDialogueDone);
                }
            };

            // This runs only after the positive gold-demand dialogue has finished.
            Action LastCoinSpawn = () =>
            {
                comp.Actions.OnReceiveGold.AddListener(OnLastCoin);

                // Try gather all coins from all players possession

                int gold = amount;

                var player = GameManager.Instance.Player;

                // Gold is taken in this order: the front-hand item, the second-hand item, then the
                // equipped gold sack, each only while some of the amount is still owed. For
                // example, with an amount of 5, a coin in hand takes 1, a sack holding 3 takes 3,
                // and the equipped sack gives the last 1.
                if (player.Stats.HasWeapon)
                {
                    if (player.Stats.CurrentWeapon.CompareTag("Coin") && gold > 0)
                    {
                        var coinItem = player.Stats.CurrentWeapon;
                        player.Actions.EquipWeapon(null, false);
                        UnityEngine.GameObject.Destroy(coinItem.gameObject);

                        gold--;
                    }
                    else if (player.Stats.CurrentWeapon.TryGetComponent<LuckyTower.Items.GoldSack>(out LuckyTower.Items.GoldSack sack)
                             && gold > 0)
                    {
                        int get = Mathf.Min(sack.CurrentGold, gold);
                        sack.RemoveCoin(get);

                        gold -= get;
                    }
                }

                if (player.Stats.HasSecondItem && gold > 0)
                {
                    if (player.Stats.ItemInSecondHand.CompareTag("Coin"))
                    {
                        var coinItem = player.Stats.ItemInSecondHand;
                        player.Actions.DropItemInBackHand();
                        UnityEngine.GameObject.Destroy(coinItem.gameObject);

                        gold--;
                    }
                    else if (player.Stats.ItemInSecondHand.TryGetComponent<LuckyTower.Items.GoldSack>(out LuckyTower.Items.GoldSack sack)
                            && gold > 0)
                    {
                        int get = Mathf.Min(sack.CurrentGold, gold);
                        sack.RemoveCoin(get);

                        gold -= get;
                    }
                }

                if (player.Stats.CurrentGoldSack && gold > 0)
                {
                    int get = Mathf.Min(player.Stats.CurrentGoldSack.CurrentGold, gold);
                    player.Stats.CurrentGoldSack.RemoveCoin(get);
                    // The sack sprite is refreshed to match the coins that remain.
                    player.Components.Animator.ChangeGoldSackSprite(GameManager.Instance.Player.Stats.CurrentGoldSack.CurrentGold);


                    gold -= get;
                }

                PickupItem coinPrefab = GameManager.Instance.ItemLibrary.GetItem("GoldCoin");

                // Each spawned coin appears 0.5 units above the player in the current room, marked
                // as dropped by the player with its pickup indicator hidden, and is drawn on the
                // BeforePlayer layer.
                Action coinRoutine = () =>
                {
                    var val = Object.Instantiate(coinPrefab,
                        GameManager.Instance.Player.transform.position + Vector3.up * 0.5f,
                        Quaternion.identity,
                        GameManager.Instance.CurrentRoom.transform);
                    val.DroppedByPlayer = true;
                    val.DisablePickupIndicator = true;
                    val.Renderer.sortingLayerName = "BeforePlayer";

                    // The distance is clamped to between 1 and 3 and mapped to t between 0 and 1,
                    // so the angle runs from 85° up close to 45° at 3 or more. For example, a
                    // distance of 2 gives t = 0.5 and an angle of 65°.
                    float t = (Mathf.Clamp(UtilityFunctions.GetDistance(GameManager.Instance.Player.transform.position, comp.transform.position), 1, 3) - 1) / 2f;
                    float dropAngle = Mathf.Lerp(85, 45, t);
                    
                    val.Rigidbody.AddTorque(10);
                    val.Rigidbody.velocity =
                        GameManager.Instance.Player.Utilities.CheckVelocityToPosition(val.transform.position,
                            comp.transform.position,
                            dropAngle,
                            false);
                };

                // Exactly amount coins are thrown, one every 0.2 s, so the last one leaves after
                // 0.2 × (amount − 1) s.
                for (int i = 0; i < amount; i++)
                {
                    m_character.StartCoroutine(UtilityFunctions.Wait(0.2f * i, coinRoutine));
                }
            };

            m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(LastCoinSpawn, comp.Components.AudioComponents, CharacterUtilities.GetGoldDemandDialogue(comp, true)));
        }

        /// <summary>
        /// The evade gold dialogue plays first, and then a yes/no window decides between refusing
        /// and paying.
        /// </summary>
        private void CutsceneGold(List<Character> onScreenChars, Character comp, int amount, Action onDialogueDone, Action OnDialogueEnd)
        {
            void OnGoldWindow()
            {
                System.Action refuseDialogue = () =>
                {
                    // Refusing lowers loyalty by 2 but never below 1. For example, 5 becomes 3 and
                    // 2 becomes 1.
                    comp.Stats.Loyality = Mathf.Max(1, comp.Stats.Loyality - 2);
                    m_character.StartCoroutine(
                        m_character.Components.DialogueManager.PlayDialogueRoutine(OnDialogueEnd,
                            comp.Components.AudioComponents, CharacterUtilities.GetGoldDemandDialogue(comp, false)));
                };

                // Paying hands over to CutsceneScorpGold, which calls onDialogueDone, while
                // refusing ends with OnDialogueEnd instead.
                System.Action payDialogue = () => CutsceneScorpGold(onScreenChars, comp, amount, onDialogueDone);

                GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(refuseDialogue, null,
                    payDialogue, TalkState.YesNo, 0, true, false);
            }

            m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(OnGoldWindow,
                comp.Components.AudioComponents, CharacterUtilities.GetEvadeDialogueKey(comp, "gold")));
        }
    }
}
