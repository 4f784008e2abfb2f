/*
 * Chooses and sets up a task that the Evelius character gives the player. Task gathers the task
 * methods that the debug toggles, settings lists and player state allow, and passes them to the
 * controller's RandomMethod. Each task method only sets the controller's AppearState and stores a
 * local TaskBehaviour as EveliusBehaviour, which does the real work when it is invoked later.
 * Behaviours share state through the controller and its EveliusSettings, chiefly ReturnType,
 * DemandedItem and CurrentMood. They end by wiring dialogue callbacks, animator triggers and
 * events such as AfterEatEvent, so the outcome plays out after the opening line.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using LuckyTower.Utilities;
using LuckyTower.RoomGeneration;
using LuckyTower.Items;
using LuckyTower.CharacterSystem;
using LuckyTower.Village;

namespace LuckyTower.Evelius
{
    public static class EvTasks
    {
        /// <summary>
        /// Builds the candidate list from the debug toggles. NoReturn removes every task that sets
        /// a ReturnType: item, food, hidden item, nude, hourglass, kill and carry. SecondTask
        /// removes the food-now, gold, fetch, drink, nude and carry tasks. Some candidates also
        /// need data: the item, hidden and carry tasks need non-empty settings lists, food-now and
        /// nude need the player to hold any item, and gold needs an equipped gold sack.
        /// </summary>
        public static void Task(EveliusController ev)
        {
            if (ev.EveliusSettings.DebugSettings.DynamicGiveTask)
            {
                List<System.Action> tasks = new List<System.Action>();
                if (!ev.NoReturn && ev.EveliusSettings.DemandItems.Count > 0 && ev.EveliusSettings.DebugSettings.TaskDemandItem)
                    tasks.Add(() => TaskDemandItem(ev));
                if (!ev.NoReturn && ev.EveliusSettings.DebugSettings.TaskDemandFood)
                    tasks.Add(() => TaskDemandFood(ev));
                if (!ev.SecondTask && ev.EveliusSettings.DebugSettings.TaskDemandFoodNow && ev.PlayerRef.Stats.HasAnyItem)
                    tasks.Add(() => TaskDemandFoodNow(ev));
                if (!ev.SecondTask && ev.EveliusSettings.DebugSettings.TaskDemandGold && ev.PlayerRef.Stats.CurrentGoldSack != null)
                    tasks.Add(() => TaskDemandGold(ev));
                if (!ev.NoReturn && ev.EveliusSettings.HiddenItems.Count > 0 && ev.EveliusSettings.DebugSettings.TaskDemandHiddenItem)
                    tasks.Add(() => TaskDemandHiddenItem(ev));
                if (!ev.SecondTask && ev.EveliusSettings.DebugSettings.TaskFetch)
                    tasks.Add(() => TaskFetch(ev));
                if (!ev.SecondTask && ev.EveliusSettings.DebugSettings.TaskDrink)
                    tasks.Add(() => TaskDrink(ev));
                if (!ev.SecondTask && !ev.NoReturn && ev.EveliusSettings.DebugSettings.TaskNude && ev.PlayerRef.Stats.HasAnyItem)
                    tasks.Add(() => TaskNude(ev));
                if (!ev.NoReturn && ev.EveliusSettings.DebugSettings.TaskHourglass)
                    tasks.Add(() => TaskHourglass(ev));
                if (!ev.NoReturn && ev.EveliusSettings.DebugSettings.TaskKillEnemies)
                    tasks.Add(() => TaskKillEnemies(ev));
                if (!ev.NoReturn && !ev.SecondTask && ev.EveliusSettings.CarryItems.Count > 0 && ev.EveliusSettings.DebugSettings.TaskCarryItem)
                    tasks.Add(() => TaskCarryItem(ev));
                // Hands the candidates to RandomMethod. Each entry, when run, only configures
                // AppearState and EveliusBehaviour and does not start the task itself.
                ev.RandomMethod(tasks);
            }
            else
            {
                // With dynamic tasks disabled no task is queued; this branch only logs and leaves
                // EveliusBehaviour as it was.
                Debug.LogError("Neither Dynamic nor Unique Tasks allowed... Check Evelius Debug Settings!");
                return;
            }
        }
        #region DemandItem
        /// <summary>
        /// Demands a specific item that exists or can exist in a room behind the current room's
        /// exits, and stores it in DemandedItem with ReturnType DemandItem.
        /// </summary>
        private static void TaskDemandItem(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Demand Item)");

            ev.AppearState = EveliusController.StartState.Cloud;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                // Only a second task calls TurnToCloud and fires the Snap trigger here; a first
                // task only has AppearState set to Cloud above.
                if (ev.SecondTask)
                {
                    ev.TurnToCloud();
                    ev.Animator.SetTrigger(ev.Snap);
                }

                ev.SetInterruptionEvent(null, true, true, false);
                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.DemandItem;
                var weaponItem = ev.PlayerRef.Stats.CurrentWeapon.GetComponentInChildren<PickupItem>();
                var secondHandItem = ev.PlayerRef.Stats.ItemInSecondHand;

                // roomItems collects the IDs already spawned in the neighbouring rooms and
                // possibleItems the IDs that could spawn there; Distinct drops the duplicates that
                // appear where rooms share IDs.
                List<int> roomItems = new List<int>();
                List<int> possibleItems = new List<int>();
                foreach (var exit in GameManager.Instance.CurrentRoom.ExitDoors)
                {
                    roomItems.AddRange(exit.TargetRoom.SpawnedItemIDs);
                    possibleItems.AddRange(exit.TargetRoom.PotentialItemIDs);
                }
                roomItems = roomItems.Distinct().ToList();
                possibleItems = possibleItems.Distinct().ToList();

                ev.EveliusSettings.DemandedItem = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.DemandItems, true);
                // Rerolls the weighted pick while the item matches the weapon or second-hand item
                // the player already holds, or appears in neither neighbouring-room list. Example:
                // if the player holds a sword and the sword is drawn, another draw follows. The
                // count check alone never ends the loop, so some entry in DemandItems has to pass
                // both tests.
                while (((weaponItem != null && ev.EveliusSettings.DemandedItem.ItemID == weaponItem.ItemID) || (secondHandItem != null && ev.EveliusSettings.DemandedItem.ItemID == secondHandItem.ItemID)
                    || (!possibleItems.Contains(ev.EveliusSettings.DemandedItem.ItemID) && !roomItems.Contains(ev.EveliusSettings.DemandedItem.ItemID)))
                    && ev.EveliusSettings.DemandItems.Count >= 1)
                {
                    ev.EveliusSettings.DemandedItem = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.DemandItems, true);
                }
                // An item that can only spawn, and is not yet spawned, is registered with LootLog
                // as a required object across this floor's loot locations.
                if (!roomItems.Contains(ev.EveliusSettings.DemandedItem.ItemID))
                {
                    var locations = LootLog.Instance.GetNumberOfLootLocationsOnFloor(ev.FloorNumber);
                    LootLog.Instance.AddRequiredObject(ev.EveliusSettings.DemandedItem, locations, false);
                }

                System.Action WrapupAction = () =>
                {
                    ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, "demanditem_wrapup");
                };

                System.Action firstAction = () =>
                {
                    ev.StartEveliusDialogue(WrapupAction, "demanditem_" + ev.EveliusSettings.DemandedItem.ItemName);
                };

                // The start keys are fetched first because they decide the chain. When the first
                // key contains "generic", the generic start line is followed by an item-specific
                // line and then the wrap-up. Otherwise the start line is already item-specific and
                // leads straight to the wrap-up.
                var eveliusKeys = EveliusController.GetEveliusKeys("demanditem_start", true, ev.EveliusSettings.DemandedItem);

                if (!eveliusKeys[0].Contains("generic"))
                {
                    firstAction = WrapupAction;
                }
                ev.StartEveliusDialogue(firstAction, "demanditem_start", true, ev.EveliusSettings.DemandedItem, eveliusKeys);
            }
        }
        #endregion
        #region DemandFood
        /// <summary>
        /// Asks for food without naming any: DemandedItem becomes NullItem and ReturnType
        /// DemandFood, and the dialogue ends after its opening line.
        /// </summary>
        private static void TaskDemandFood(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Demand Food)");

            ev.AppearState = EveliusController.StartState.Cloud;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                if (ev.SecondTask)
                {
                    ev.TurnToCloud();
                    ev.Animator.SetTrigger(ev.Snap);
                }

                ev.SetInterruptionEvent(null, true, true, false);
                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.DemandFood;
                ev.EveliusSettings.DemandedItem = ev.EveliusSettings.NullItem;

                ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, "food_start");
            }
        }
        #endregion
        #region DemandHiddenItem
        /// <summary>
        /// Hides a weighted random item in a neighbouring room and announces it with a line keyed
        /// by the item's name, recording it as DemandedItem with ReturnType HiddenItem.
        /// </summary>
        private static void TaskDemandHiddenItem(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Demand Hidden Item)");

            ev.AppearState = EveliusController.StartState.Cloud;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                if (ev.SecondTask)
                {
                    ev.TurnToCloud();
                    ev.Animator.SetTrigger(ev.Snap);
                }

                ev.SetInterruptionEvent(null, true, true, false);
                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.HiddenItem;
                PickupItem targetItem = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.HiddenItems, true);
                ev.EveliusSettings.DemandedItem = targetItem;

                // Picks a random exit's target room and rerolls until that room has at least one
                // level element, so the element pick below has a valid index range.
                Room randomDoor = GameManager.Instance.CurrentRoom.ExitDoors[Random.Range(0, GameManager.Instance.CurrentRoom.ExitDoors.Count)].TargetRoom;
                while (randomDoor.LevelElements.Count <= 0)
                {
                    randomDoor = GameManager.Instance.CurrentRoom.ExitDoors[Random.Range(0, GameManager.Instance.CurrentRoom.ExitDoors.Count)].TargetRoom;
                }

                LevelElement randomLevelElement = randomDoor.LevelElements[Random.Range(0, randomDoor.LevelElements.Count)];
                // Rerolls the element while its SpecialElement flags include NoTrapItems, so the
                // item is only placed on elements that allow it.
                while (randomLevelElement.SpecialElement.HasFlag(SpecialElement.NoTrapItems))
                {
                    randomLevelElement = randomDoor.LevelElements[Random.Range(0, randomDoor.LevelElements.Count)];
                }
                // X is uniform between the element's in and out points, and Y sits 0.05 above the
                // element's transform; the item is then parented to the chosen room.
                Vector2 itemPosition = new Vector2(Random.Range(randomLevelElement.InPointWorld.x, randomLevelElement.OutPointWorld.x), randomLevelElement.transform.position.y + 0.05f);

                MonoBehaviour.Instantiate(targetItem, itemPosition, Quaternion.identity, randomDoor.transform);

                ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, "hidden_" + targetItem.ItemName);
            }
        }
        #endregion
        #region TaskFetch
        /// <summary>
        /// Throws an eyeball for the player to bring back. The drop area and item wall are enabled
        /// first so the returned item can be received.
        /// </summary>
        private static void TaskFetch(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Fetch)");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                ev.DropArea.gameObject.SetActive(true);
                ev.ItemWall.SetActive(true);
                string key = "task_01";
                System.Action firstAction = () =>
                {
                    ev.ThrowItem(ev.EveliusSettings.Eyeball);
                    ev.EveliusSettings.DemandedItem = ev.EveliusSettings.Eyeball;
                };
                // These two flags make the dialogue end only after both the drop animation and the
                // continuation audio have finished. Whichever callback runs second sees the other
                // flag already set and calls EndEveliusDialogue.
                bool audioEnd = false;
                bool animationEnd = false;

                ev.AfterDropEvent += () =>
                {
                    if (audioEnd) ev.EndEveliusDialogue(true);
                    animationEnd = true;
                };
                // Runs once the eyeball is eaten: interruption settings change, a bone is dropped,
                // DemandedItem is cleared and mood rises by one.
                ev.AfterEatEvent += () =>
                {
                    ev.SetInterruptionEvent(null, false, true, true);
                    ev.DropItem(ev.EveliusSettings.Bone, false);
                    ev.StartEveliusDialogue(() => { if (animationEnd) ev.EndEveliusDialogue(true); audioEnd = true; }, key + "_drop_contd");
                    ev.EveliusSettings.DemandedItem = null;
                    ev.CurrentMood += 1;
                };
                // After the throw, ItemAreaMethod watches for the eyeball under this key; its fail
                // callback lowers mood by two.
                ev.AfterThrowEvent += () => ev.ItemAreaMethod(ev.EveliusSettings.Eyeball, key, fail: () => ev.CurrentMood -= 2);

                ev.StartEveliusDialogue(firstAction, key + "_start");
            }
        }
        #endregion
        #region Drink
        /// <summary>
        /// Drops a random potion and waits for the player to drink that exact potion; breaking it
        /// or an interruption lowers mood instead.
        /// </summary>
        private static void TaskDrink(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Drink)");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                string key = "task_02";
                // The opening line has no callback; the potion is dropped while it plays.
                ev.StartEveliusDialogue(null, key + "_start");
                var item = ev.DropItem(WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.Potions, false), false);
                string audioKey = item.GetComponentInChildren<AudioTrigger>().Key;
                // Builds the player's one-liner key from the potion's audio trigger key by cutting
                // its last six characters and prefixing "drink_". The key must be at least six
                // characters long, or Remove throws.
                audioKey = audioKey.Remove(audioKey.Length - 6);
                audioKey = "drink_" + audioKey;
                item.GetComponentInChildren<BreakFromFall>().OnBreak.AddListener(BreakEvent);

                // OnDrink fires for any drink, so the handler returns unless the held weapon item
                // is this potion. It then assigns null to OnDrink, which drops every subscriber
                // including itself, and removes the break listener so a later break no longer
                // counts.
                ev.PlayerRef.Actions.OnDrink += () =>
                {
                    if (ev.PlayerRef.Stats.WeaponItem != item) return;
                    ev.SetInterruptionEvent(null, false, true, true);
                    ev.PlayerRef.Actions.OnDrink = null;
                    item.GetComponentInChildren<BreakFromFall>().OnBreak.RemoveListener(BreakEvent);

                    ev.StartEveliusDialogue(() =>
                    {
                        ev.CurrentMood += 1;
                        ev.EndEveliusDialogue(true);
                        ev.PlayerRef.Components.DialogueManager.PlayActionOneliner(audioKey, 100);
                    }, key + "_drink");
                };

                // On interruption the drink and break hooks are removed and dialogue stops. The
                // line depends on whether the player's current weapon has the same name as the
                // potion, but mood drops by two either way.
                ev.InterruptionAction = () =>
                {
                    ev.PlayerRef.Actions.OnDrink = null;
                    if (item != null)
                    {
                        item.GetComponentInChildren<BreakFromFall>().OnBreak.RemoveListener(BreakEvent);
                    }
                    ev.StopCurrentDialogue();
                    if (ev.PlayerRef.Stats.CurrentWeapon.GetComponentInChildren<PickupItem>() && item.name == ev.PlayerRef.Stats.CurrentWeapon.GetComponentInChildren<PickupItem>().name)
                    {
                        ev.StartEveliusDialogue(() => { ev.CurrentMood -= 2; ev.EndEveliusDialogue(true); }, key + "_leave");
                    }
                    else
                    {
                        ev.StartEveliusDialogue(() => { ev.CurrentMood -= 2; ev.EndEveliusDialogue(true); }, key + "_neutral");
                    }
                };
                ev.SetInterruptionEvent(ev.InterruptionAction, false, false, true);

                // Runs if the potion breaks before it is drunk: it removes the drink and break
                // hooks, and the break line then lowers mood by two.
                void BreakEvent()
                {
                    ev.PlayerRef.Actions.OnDrink = null;
                    item.GetComponentInChildren<BreakFromFall>().OnBreak.RemoveListener(BreakEvent);
                    ev.StartEveliusDialogue(() => { ev.SetInterruptionEvent(null, false, true, true); ev.CurrentMood -= 2; ev.EndEveliusDialogue(true); }, key + "_break");
                }
            }
        }
        #endregion
        #region CarryItem
        /// <summary>
        /// Hands the player a weighted carry item with ReturnType CarryItem; the damage collider
        /// stays disabled while this runs.
        /// </summary>
        private static void TaskCarryItem(EveliusController ev)
        {
            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                Debug.Log($"Evelius Behaviour: CarryItem ({ev.EveliusSettings.DemandedItem})");
                System.Action cloudRoutine = null;
                // StartCloudRoutine fills cloudRoutine through the ref parameter, and that action
                // becomes the interruption handler.
                ev.StartCloudRoutine(ref cloudRoutine);

                ev.SetInterruptionEvent(cloudRoutine, true, false, false);
                ev.DamageCollider.enabled = false;
                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.CarryItem;
                ev.EveliusSettings.DemandedItem = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.CarryItems, true);
                var item = ev.DropItem(ev.EveliusSettings.DemandedItem, true);
                // Only items with a BreakFromFall component get a break hook; other carry items
                // cannot fail this way.
                if (item != null && item.GetComponentInChildren<BreakFromFall>() != null)
                {
                    item.GetComponentInChildren<BreakFromFall>().OnBreak.AddListener(BreakEvent);
                }

                ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, "carry_" + ev.EveliusSettings.DemandedItem.ItemName);

                // On a break the listener removes itself first, then ReturnType is reset to None,
                // mood drops by two and the player is punished after the break line.
                void BreakEvent()
                {
                    item.GetComponentInChildren<BreakFromFall>().OnBreak.RemoveListener(BreakEvent);
                    // Unity's overloaded null check is true for a destroyed controller, so a break
                    // after that only removes the listener.
                    if (ev == null) return;
                    ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.None;
                    ev.StartEveliusDialogue(() => { ev.CurrentMood -= 2; EvPunishReward.PunishPlayer(ev); }, item.ItemName + "_break");
                }
            }
        }
        #endregion
        #region TaskNude
        /// <summary>
        /// Strips the player of all equipment and has the drop area take every piece for the
        /// character to eat, with ReturnType Nude.
        /// </summary>
        private static void TaskNude(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Nude)");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.Nude;
                // Each equipped piece (armor, helmet, weapon, second-hand item, gold sack) is
                // recorded as ItemData in ItemsTaken before anything is dropped.
                if (ev.PlayerRef.Stats.HasArmor)
                {
                    ev.EveliusSettings.ItemsTaken.Add(ItemData.GetData(ev.PlayerRef.Stats.CurrentArmor.ArmorObject.GetComponent<PickupItem>()));
                }
                if (ev.PlayerRef.Stats.HasHelmet)
                {
                    ev.EveliusSettings.ItemsTaken.Add(ItemData.GetData(ev.PlayerRef.Stats.CurrentHelmet.HelmetObject.GetComponent<PickupItem>()));
                }
                if (ev.PlayerRef.Stats.HasWeapon)
                {
                    ev.EveliusSettings.ItemsTaken.Add(ItemData.GetData(ev.PlayerRef.Stats.CurrentWeapon.GetComponentInChildren<PickupItem>()));
                }
                if (ev.PlayerRef.Stats.HasSecondItem)
                {
                    ev.EveliusSettings.ItemsTaken.Add(ItemData.GetData(ev.PlayerRef.Stats.ItemInSecondHand));
                }
                if (ev.PlayerRef.Stats.CurrentGoldSack != null)
                {
                    ev.EveliusSettings.ItemsTaken.Add(ItemData.GetData(ev.PlayerRef.Stats.CurrentGoldSack.GetComponent<PickupItem>()));
                }
                // The drop area accepts any item: facing is not required, wrong items are allowed
                // and several can be eaten. Drops are counted through OnWrongItemDropped, and once
                // the count reaches the number of recorded items the area closes and the eat
                // animation starts. Example: armor, weapon and gold sack recorded means the third
                // drop starts the eating.
                if (ev.DropArea)
                {
                    ev.DropArea.gameObject.GetComponentInChildren<DropToPosition>().OnlyWhenFacingTarget = false;
                    ev.DropArea.OnlyPickCorrect = false;
                    ev.DropArea.EatMultiple = true;
                    ev.DropArea.DemandedItemName = ev.EveliusSettings.NullItem;
                    ev.DropArea.gameObject.SetActive(true);
                    int count = 0;
                    ev.DropArea.OnWrongItemDropped.AddListener(() =>
                    {
                        count++;
                        if (count >= ev.EveliusSettings.ItemsTaken.Count)
                        {
                            ev.DropArea.gameObject.SetActive(false);
                            ev.Animator.SetTrigger(ev.EatItemString);
                        }
                    });
                }
                // SnapEvent does the actual stripping: throwing is disabled, the character
                // animator drops all equipment and interruption settings change.
                ev.SnapEvent += () =>
                {
                    ev.PlayerRef.Actions.ThrowItem = false;
                    ev.PlayerRef.GetComponentInChildren<CharacterAnimator>().DropAllEquipment();
                    ev.SetInterruptionEvent(null, false, true, true);
                };
                ev.AfterEatEvent += () => { ev.DropArea.gameObject.SetActive(false); };

                ev.Animator.SetTrigger(ev.Snap);
                ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, "task_nude_start", false);
            }
        }
        #endregion
        #region TaskHourglass
        /// <summary>
        /// Drops the hourglass with ReturnType Hourglass, using the same cloud-routine interruption
        /// and disabled damage collider as the carry task.
        /// </summary>
        private static void TaskHourglass(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Hourglass)");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                System.Action cloudRoutine = null;
                ev.StartCloudRoutine(ref cloudRoutine);
                ev.SetInterruptionEvent(cloudRoutine, true, false, false);
                ev.DamageCollider.enabled = false;
                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.Hourglass;
                ev.DropItem(ev.EveliusSettings.Hourglass, true);

                ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, "task_hourglass_start", false);
            }
        }
        #endregion
        #region KillEnemies
        /// <summary>
        /// Sets a kill target for the player; a coin flip chooses the "kill_more" or "kill_less"
        /// line and is stored in KillMore.
        /// </summary>
        private static void TaskKillEnemies(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Kill Enemies)");
            
            ev.AppearState = EveliusController.StartState.Cloud;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                if (ev.SecondTask)
                {
                    ev.TurnToCloud();
                    ev.Animator.SetTrigger(ev.Snap);
                }

                ev.SetInterruptionEvent(null, true, true, false);

                ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.KillEnemies;
                int totalSpawned = 0;
                bool killMore = UtilityFunctions.CoinFlip();
                ev.EveliusSettings.KillMore = killMore;
                Character monster = GameManager.Instance.EnemyLibrary.GetMonsterBySegment(GameManager.Instance.CurrentRoom.TowerSegment);
                string useKey = "kill_";
                useKey += killMore ? "more" : "less";
                if (killMore)
                {
                    foreach (var exit in GameManager.Instance.CurrentRoom.ExitDoors)
                    {
                        if (exit.TargetRoom.UniqueRoomType == UniqueRoomTypes.None)
                        {
                            // Only rooms without a unique type get monsters, and only on inner
                            // level elements: the loop skips the first and last element.
                            for (int i = 1; i < exit.TargetRoom.LevelElements.Count - 1; i++)
                            {
                                // Random.Range(0, 101) yields 0 to 100, so a MonsterChance of 30
                                // spawns on 31 of the 101 outcomes.
                                if (Random.Range(0, 101) <= ev.EveliusSettings.MonsterChance)
                                {
                                    totalSpawned++;
                                    // Each monster is placed one unit above its element, parented
                                    // to it and given the element's layer through ObjectLayerSet.
                                    var m = MonoBehaviour.Instantiate(monster, exit.TargetRoom.LevelElements[i].transform.position + Vector3.up, Quaternion.identity, exit.TargetRoom.LevelElements[i].transform);
                                    m.GetComponent<ObjectLayerSet>().Layer = exit.TargetRoom.LevelElements[i].Layer;
                                }
                            }
                        }
                    }
                    // The target is the current dead-enemy count plus half the spawned monsters,
                    // rounded down by integer division: 7 spawned with 10 dead gives 13.
                    ev.EveliusSettings.TargetKills = ev.PlayerRef.Stats.DeadEnemyCount + totalSpawned / 2;
                }
                else
                {
                    // Without spawning, the target is the kill count as it stands now.
                    ev.EveliusSettings.TargetKills = ev.PlayerRef.Stats.KillCount;
                }

                ev.StartEveliusDialogue(() => { ev.EndEveliusDialogue(true); }, useKey);
            }
        }
        #endregion
        #region TaskDemandFoodNow
        /// <summary>
        /// Asks to be fed at once through the drop area and judges the dropped food against
        /// TastyFood and PoopFood. After the opening line a BurpDelay timer starts, and if it runs
        /// out the fail path plays.
        /// </summary>
        private static void TaskDemandFoodNow(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Demand Food Now)");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                ev.DropArea.gameObject.SetActive(true);
                ev.ItemWall.SetActive(true);
                string key = "food_now";

                // The fail path clears interruption events, then triggers the burp; the fail line
                // only starts from AfterBurpEvent.
                System.Action failAction = () =>
                {
                    ev.ClearInterruptionEvents();
                    ev.AfterBurpEvent += () => ev.StartEveliusDialogue(() => ev.EndEveliusDialogue(true), key + "_fail");
                    ev.Animator.SetTrigger(ev.Burp);
                };

                Coroutine routine = null;

                // Judges the dropped food by ItemID. Tasty food raises mood by one and rewards the
                // player, then returns. Poop food sets Diarrhea and falls through to the bad
                // branch, and anything else goes straight there: mood drops by one and the player
                // is punished.
                System.Action firstAction = () =>
                {
                    ev.SetInterruptionEvent(null, false, true, true);
                    if (ev.EveliusSettings.TastyFood.Any(a => a.ItemID == ev.DroppedTemp.ItemID))
                    {
                        ev.CurrentMood += 1;
                        ev.StartEveliusDialogue(() => EvPunishReward.RewardPlayer(ev), key + "_tasty");
                        return;
                    }
                    else if (ev.EveliusSettings.PoopFood.Any(a => a.ItemID == ev.DroppedTemp.ItemID))
                    {
                        ev.EveliusSettings.Diarrhea = true;
                    }
                    ev.CurrentMood -= 1;
                    ev.StartEveliusDialogue(() => EvPunishReward.PunishPlayer(ev), key + "_bad");
                };
                
                // routine is a captured local, so this, secondAction and the interruption all stop
                // the timer BurpEvent started; it stays null until the opening dialogue has
                // finished.
                System.Action failMethod = () => { if (routine != null) ev.StopCoroutine(routine); ev.CurrentMood -= 2; };

                System.Action secondAction = () =>
                {
                    if (routine != null) ev.StopCoroutine(routine);
                    ev.SetInterruptionEvent(null, false, true, true);
                };

                System.Action BurpEvent = () =>
                {
                    routine = ev.StartCoroutine(UtilityFunctions.Wait(ev.EveliusSettings.BurpDelay, failAction));
                };

                // ItemAreaMethod gets NullItem as the item, so no particular food is named;
                // secondAction, firstAction and failMethod are passed as its callbacks.
                ev.ItemAreaMethod(ev.EveliusSettings.NullItem, key, secondAction, firstAction, failMethod, false, true);
                ev.StartEveliusDialogue(BurpEvent, key);
                // An interruption stops the timer, ends the current line and clears its text,
                // audio and the player's dialogue, then burps and ends the dialogue once the burp
                // reports back.
                ev.SetInterruptionEvent(() => 
                {
                    if (routine != null) ev.StopCoroutine(routine);
                    ev.EndCurrentDialogueRoutine();
                    ev.AudioComponents.TextBox.text = "";
                    ev.AudioComponents.AudioSource.Stop();
                    ev.PlayerRef.Components.DialogueManager.ResetCurrentDialogue();

                    ev.AfterBurpEvent += () => 
                    {
                        ev.EndEveliusDialogue(true);
                    };
                    ev.Animator.SetTrigger(ev.Burp);
                }, false, false, true);
            }
        }
        #endregion
        #region DemandGold
        /// <summary>
        /// Offers a new gold sack and asks the player to fill it with part of their gold. Filling
        /// it is rewarded; taking the sack or unequipping one's own sack leads to punishment or
        /// lost mood.
        /// </summary>
        private static void TaskDemandGold(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Task (Demand Gold)");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = TaskBehaviour;

            void TaskBehaviour()
            {
                // totalGold counts the equipped gold sack, gold sacks held in either hand, and one
                // for each coin held in either hand.
                int totalGold = 0;
                Character player = Player.CurrentPlayer;
                if (player.Stats.CurrentGoldSack) totalGold += player.Stats.CurrentGoldSack.CurrentGold;
                if (player.Stats.HasWeapon && player.Stats.CurrentWeapon.GetComponent<GoldSack>() != null) totalGold += player.Stats.CurrentWeapon.GetComponent<GoldSack>().CurrentGold;
                if (player.Stats.HasWeapon && player.Stats.CurrentWeapon.CompareTag("Coin")) totalGold += 1;
                if (player.Stats.HasSecondItem && player.Stats.ItemInSecondHand.GetComponent<GoldSack>() != null) totalGold += player.Stats.ItemInSecondHand.GetComponent<GoldSack>().CurrentGold;
                if (player.Stats.HasSecondItem && player.Stats.ItemInSecondHand.CompareTag("Coin")) totalGold += 1;

                // With no gold the task is dropped: SecondTask is set, which keeps this task out
                // of Task's list, and a new behaviour is picked and run at once.
                if (totalGold <= 0)
                {
                    ev.AppearState = EveliusController.StartState.Regular;
                    ev.SecondTask = true;
                    ev.PickBehaviour();
                    ev.EveliusBehaviour?.Invoke();
                    return;
                }

                GoldSack goldSack = MonoBehaviour.Instantiate(ev.EveliusSettings.GoldSack, ev.transform.parent);
                PickupItem goldSackItem = goldSack.GetComponent<PickupItem>();
                // Places the sack 1.5 units from Evelius on the side given by the parent's x
                // scale: a positive scale puts it to the left.
                goldSack.transform.position = ev.transform.position + Vector3.right * (ev.ParentElement.gameObject.transform.localScale.x > 0 ? -1.5f : 1.5f);

                ev.ItemWall.SetActive(true);
                ev.DropArea.gameObject.SetActive(false);

                // Random.Range with ints excludes the top value. With totalGold 6 and a new sack
                // holding 0, the draw is 1 to 5 and the clamp bound of 20 has no effect. Coins
                // already in the sack both raise the target and lower the upper bound.
                int targetGold = Mathf.Clamp(Random.Range(1, totalGold) + goldSack.CurrentGold, 0, 20 - goldSack.CurrentGold);

                // The handlers are declared before assignment so each lambda can remove the
                // others. They capture the variables, so after AddGold is reassigned, CleanUp and
                // the others remove the new handler.
                System.Action AddGold = null;
                System.Action<Character> TakeSack = null;
                System.Action CleanUp = null;
                System.Action Unequip = null;

                // Unequipping the player's gold sack ends the task badly: mood drops by one, the
                // offered sack is locked and set as the dropped item, and it is eaten before the
                // dialogue ends.
                Unequip = () =>
                {
                    ev.PlayerRef.Components.DialogueManager.StopAllAudio();
                    ev.StartEveliusDialogue(() => { ev.Animator.SetTrigger(ev.EatItemString); }, "demand_gold_negative");
                    ev.PlayerRef.Actions.OnUnequipGoldsack -= Unequip;
                    ev.StopInteractiveDialogue();
                    ev.CurrentMood -= 1;
                    goldSackItem.EnablePickup = false;
                    ev.AfterEatEvent += () => ev.EndEveliusDialogue(true);
                    goldSack.OnAddGold -= AddGold;
                    ev.DroppedTemp = goldSackItem;
                    ev.DropArea.DroppedItem = goldSackItem;
                };

                ev.PlayerRef.Actions.OnUnequipGoldsack += Unequip;

                // Runs on each added coin; once the sack reaches targetGold it plays the success
                // line, locks the sack, eats it and rewards the player after eating.
                AddGold = () =>
                {
                    if (goldSack.CurrentGold >= targetGold)
                    {
                        ev.StartEveliusDialogue(() => { ev.Animator.SetTrigger(ev.EatItemString); }, "demand_gold_success");
                        ev.PlayerRef.Actions.OnUnequipGoldsack -= Unequip;
                        goldSack.OnAddGold -= AddGold;
                        ev.DroppedTemp = goldSackItem;
                        ev.DropArea.DroppedItem = goldSackItem;
                        goldSackItem.EnablePickup = false;
                        ev.AfterEatEvent += () => EvPunishReward.RewardPlayer(ev); 
                    }
                };

                // Picking up the offered sack counts as stealing: every hook is removed and the
                // player is punished after the steal line.
                TakeSack = (c) =>
                {
                    ev.StopInteractiveDialogue();
                    goldSack.OnAddGold -= AddGold;
                    goldSackItem.OnPickupEvent -= TakeSack;
                    ev.PlayerRef.Actions.OnUnequipGoldsack -= Unequip;
                    ev.StartEveliusDialogue(() => EvPunishReward.PunishPlayer(ev), "demand_gold_steal");
                };

                // Registered on CleanupEvent so the controller's cleanup removes the gold, pickup
                // and unequip hooks.
                CleanUp = () =>
                {
                    goldSack.OnAddGold -= AddGold;
                    goldSackItem.OnPickupEvent -= TakeSack;
                    ev.PlayerRef.Actions.OnUnequipGoldsack -= Unequip;
                };

                goldSack.OnAddGold += AddGold;
                goldSack.GetComponent<PickupItem>().OnPickupEvent += TakeSack;
                ev.CleanupEvent += CleanUp;

                // The interactive dialogue gets three callbacks. The first two lock the sack and
                // eat it, with mood dropping by one or two. The third pays automatically and
                // raises mood by one.
                ev.StartInteractiveDialogue(() =>
                {
                    ev.CurrentMood -= 1;
                    goldSackItem.EnablePickup = false;
                    ev.AfterEatEvent += () => ev.EndEveliusDialogue(true);
                    goldSack.OnAddGold -= AddGold;
                    ev.DroppedTemp = goldSackItem;
                    ev.DropArea.DroppedItem = goldSackItem;
                    ev.Animator.SetTrigger(ev.EatItemString);
                }, 
                () =>
                {
                    ev.CurrentMood -= 2;
                    goldSackItem.EnablePickup = false;
                    ev.AfterEatEvent += () => ev.EndEveliusDialogue(true);
                    goldSack.OnAddGold -= AddGold;
                    ev.DroppedTemp = goldSackItem;
                    ev.DropArea.DroppedItem = goldSackItem;
                    ev.Animator.SetTrigger(ev.EatItemString);
                }, 
                () =>
                {
                    ev.CurrentMood += 1;
                    goldSackItem.EnablePickup = false;
                    PickupItem coinPrefab = GameManager.Instance.ItemLibrary.GetItem("GoldCoin");
                    float animTime = 1f;
                    Vector3 target = goldSack.transform.position;
                    int coinsRequired = targetGold;

                    // Automatic payment takes up to targetGold coins from the player in this
                    // order: a coin or sack in the weapon hand, a coin or sack in the second hand,
                    // then the equipped gold sack. Example: target 5, a coin in hand and 10 in the
                    // equipped sack takes 1, then 4.
                    if (ev.PlayerRef.Stats.HasWeapon)
                    {
                        if (ev.PlayerRef.Stats.CurrentWeapon.CompareTag("Coin") && coinsRequired > 0)
                        {
                            var weapon = ev.PlayerRef.Stats.CurrentWeapon;
                            ev.PlayerRef.Actions.EquipWeapon(null, false);
                            MonoBehaviour.Destroy(weapon.gameObject);
                            coinsRequired--;
                        }
                        else if (ev.PlayerRef.Stats.CurrentWeapon.TryGetComponent(out GoldSack weaponSack))
                        {
                            if (coinsRequired > 0)
                            {
                                int taken = Mathf.Min(weaponSack.CurrentGold, coinsRequired);
                                weaponSack.RemoveCoin(taken);
                                coinsRequired -= taken;
                            }
                        }
                    }

                    if (ev.PlayerRef.Stats.HasSecondItem && coinsRequired > 0)
                    {
                        if (ev.PlayerRef.Stats.ItemInSecondHand.CompareTag("Coin"))
                        {
                            var other = ev.PlayerRef.Stats.ItemInSecondHand;
                            ev.PlayerRef.Actions.DropItemInBackHand(true);
                            MonoBehaviour.Destroy(other.gameObject);
                            coinsRequired--;
                        }
                        else if (ev.PlayerRef.Stats.ItemInSecondHand.TryGetComponent(out GoldSack otherSack))
                        {
                            if (coinsRequired > 0)
                            {
                                int taken = Mathf.Min(otherSack.CurrentGold, coinsRequired);
                                otherSack.RemoveCoin(taken);
                                coinsRequired -= taken;
                            }
                        }
                    }

                    if (ev.PlayerRef.Stats.CurrentGoldSack && coinsRequired > 0)
                    {
                        int taken = Mathf.Min(ev.PlayerRef.Stats.CurrentGoldSack.CurrentGold, coinsRequired);
                        ev.PlayerRef.Stats.CurrentGoldSack.RemoveCoin(taken);
                        // The equipped sack's sprite is refreshed from its remaining gold.
                        ev.PlayerRef.Components.Animator.ChangeGoldSackSprite(GameManager.Instance.Player.Stats.CurrentGoldSack.CurrentGold);
                        coinsRequired -= taken;
                    }

                    System.Action coinEvent = () =>
                    {
                        PickupItem temp = MonoBehaviour.Instantiate(coinPrefab, ev.PlayerRef.transform.position + Vector3.up * 0.5f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                        temp.DroppedByPlayer = true;
                        temp.DisablePickupIndicator = true;
                        temp.Renderer.sortingLayerName = "BeforePlayer";

                        // Player-to-sack distance is clamped to 1..3 and mapped to 0..1, then
                        // lerps the launch speed from 85 down to 45. Example: distance 2 gives
                        // 0.5, a magnitude of 65 and a speed between 58.5 and 71.5.
                        float distance = (Mathf.Clamp(UtilityFunctions.GetDistance(ev.PlayerRef.transform.position, target), 1, 3) - 1) / 2;
                        float magnitude = Mathf.Lerp(85, 45, distance);
                        temp.Rigidbody.AddTorque(10f);
                        temp.Rigidbody.velocity = GameManager.Instance.Player.Utilities.CheckVelocityToPosition(temp.transform.position, target, Random.Range(magnitude * 0.9f, magnitude * 1.1f));
                    };

                    // The first AddGold is removed before reassignment, because removal needs the
                    // same delegate. The new version skips the success line and goes straight to
                    // eating and the reward.
                    goldSack.OnAddGold -= AddGold;
                    AddGold = () =>
                    {
                        if (goldSack.CurrentGold >= targetGold)
                        {
                            ev.Animator.SetTrigger(ev.EatItemString);
                            ev.PlayerRef.Actions.OnUnequipGoldsack -= Unequip;
                            goldSack.OnAddGold -= AddGold;
                            ev.DroppedTemp = goldSackItem;
                            ev.DropArea.DroppedItem = goldSackItem;
                            goldSackItem.EnablePickup = false;
                            ev.AfterEatEvent += () => EvPunishReward.RewardPlayer(ev);
                        }
                    };
                    goldSack.OnAddGold += AddGold;

                    // targetGold coins are spread over animTime: with a target of 4 they leave at
                    // 0, 0.25, 0.5 and 0.75 seconds. A target of 0 skips the loop.
                    float eachDelay = (float)animTime / (float)targetGold;
                    for (int i = 0; i < targetGold; i++)
                    {
                        ev.StartCoroutine(UtilityFunctions.Wait(eachDelay * i, coinEvent));
                    }
                },
                "demand_gold", "_start");
            }
        }
        #endregion
    }
}
