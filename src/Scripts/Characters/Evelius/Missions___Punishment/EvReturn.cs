/*
 * Settles a mission when Evelius returns to the player. Return dispatches on the stored return
 * type to one handler, then resets the type to None. Each handler sets AppearState and, for most
 * types, stores the real check in the EveliusBehaviour delegate instead of running it immediately.
 * That delegate inspects the player's equipment, kill counts or inventory, adjusts CurrentMood and
 * opens a dialogue whose completion callback hands off to EvPunishReward or ends the dialogue.
 * Dialogue keys are assembled from the mission prefix, the item name and the outcome, so the
 * strings must match existing dialogue entries.
 */
using LuckyTower.Items;
using LuckyTower.Village;
using System.Linq;
using UnityEngine;

namespace LuckyTower.Evelius
{
    /// <summary>
    /// Holds no state of its own; everything it reads or changes lives on the EveliusController
    /// passed in and its EveliusSettings.
    /// </summary>
    public static class EvReturn
    {

        /// <summary>
        /// Return types with no case here, such as None, run no handler, and only the reset below
        /// happens.
        /// </summary>
        public static void Return(EveliusController ev)
        {
            switch (ev.EveliusSettings.ReturnType)
            {
                case EveliusSettings.ReturnTypes.DemandItem:
                    DemandItemReturn(ev);
                    break;
                case EveliusSettings.ReturnTypes.DemandFood:
                    DemandFoodReturn(ev);
                    break;
                case EveliusSettings.ReturnTypes.HiddenItem:
                    DemandHiddenReturn(ev);
                    break;
                case EveliusSettings.ReturnTypes.CarryItem:
                    CarryItemReturn(ev);
                    break;
                case EveliusSettings.ReturnTypes.PoisonPlayer:
                    PoisonPlayerReturn(ev);
                    break;

                case EveliusSettings.ReturnTypes.KillEnemies:
                    KillEnemiesPlayerReturn(ev);
                    break;

                case EveliusSettings.ReturnTypes.Nude:
                    NudePlayerReturn(ev);
                    break;

                case EveliusSettings.ReturnTypes.Hourglass:
                    HourglassPlayerReturn(ev);
                    break;
            }
            // The reset runs after the handler has built its closure, so the deferred behaviour
            // still sees the other settings but a second Return call does nothing until a new type
            // is set.
            ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.None;
        }
        /// <summary>
        /// Grades the returned item in three steps, Correct, Better or Wrong, and only the first
        /// two open the item area for handing it over.
        /// </summary>
        private static void DemandItemReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Demand Item Return");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = () =>
            {
                ev.DropArea.gameObject.SetActive(true);
                ev.ItemWall.SetActive(true);
                PickupItem demandedItem = ev.EveliusSettings.DemandedItem;
                // The weapon slot's item is taken from the PickupItem under the current weapon
                // object; with no weapon it is null, so only the second hand is checked.
                PickupItem firstHand = ev.PlayerRef.Stats.HasWeapon ?
                    ev.PlayerRef.Stats.CurrentWeapon.gameObject.GetComponentInChildren<PickupItem>() : null;
                PickupItem secondHand = ev.PlayerRef.Stats.ItemInSecondHand != null ?
                    ev.PlayerRef.Stats.ItemInSecondHand : null;
                EveliusController.DemandedReturn returned = EveliusController.DemandedReturn.Wrong;

                // An exact ItemID match in either hand wins. The IsItemBetter test runs only when
                // neither hand matches, so a matching weapon and a better off-hand item still
                // grade as Correct. DemandedItem must be set, or reading its ItemID throws.
                if ((firstHand != null && firstHand.ItemID == demandedItem.ItemID) ||
                    (secondHand != null && secondHand.ItemID == demandedItem.ItemID))
                {
                    returned = EveliusController.DemandedReturn.Correct;
                }
                else if ((firstHand != null && demandedItem.IsItemBetter(firstHand)) ||
                    (secondHand != null && demandedItem.IsItemBetter(secondHand)))
                {
                    returned = EveliusController.DemandedReturn.Better;
                }

                // The setting is cleared before the dialogue starts; the local demandedItem keeps
                // the reference that the callbacks and ItemAreaMethod use afterwards.
                ev.EveliusSettings.DemandedItem = null;
                // Handing the item over raises mood by one and rewards the player after the
                // wrap-up line; walking away lowers mood by two and just ends the dialogue.
                System.Action DropWrapupAction = () =>
                {
                    ev.CurrentMood++;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.RewardPlayer(ev);
                    }, "demanditem_drop_wrapup");
                };
                System.Action LeaveWrapupAction = () =>
                {
                    ev.CurrentMood -= 2;
                    ev.StartEveliusDialogue(() =>
                    {
                        ev.EndEveliusDialogue();
                    }, "demanditem_leave_wrapup");
                };
                // The key uses the enum name, so a Better grade requests "demanditem_Better" and a
                // failed check "demanditem_Wrong".
                ev.StartEveliusDialogue(() =>
                {
                    if (returned == EveliusController.DemandedReturn.Correct || returned == EveliusController.DemandedReturn.Better)
                    {
                        ev.ItemAreaMethod(demandedItem, "demanditem", null, DropWrapupAction, LeaveWrapupAction, true, true, true);
                    }
                    else
                    {
                        // A Wrong grade skips the item area and goes straight to punishment once
                        // the opening line finishes.
                        EvPunishReward.PunishPlayer(ev);
                    }

                },
                string.Format("demanditem_{0}", returned),
                item: demandedItem);
            };
        }
        /// <summary>
        /// Unlike the other handlers, this one stages the scene immediately: it switches the
        /// animator to the table pose, reparents the table, raises the item wall and shifts Evelius
        /// 1.25 units left before the behaviour runs.
        /// </summary>
        private static void DemandFoodReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Demand Food Return");

            ev.Animator.SetBool(ev.AtTable, true);
            ev.Animator.SetTrigger(ev.TableTrigger);
            ev.Table.transform.SetParent(ev.ParentElement.transform);
            ev.ItemWall.SetActive(true);
            // Interruption listeners are cleared here and cleared again after the item area opens,
            // so any listener registered before that point is dropped.
            ev.InterruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
            ev.transform.Translate(-1.25f, 0, 0);

            ObjectLayerSet layerSet;
            // The layer is refreshed only when the table has an ObjectLayerSet child; otherwise
            // the table keeps its current layer.
            if (ev.Table.transform.GetComponentInChildren<ObjectLayerSet>())
            {
                layerSet = ev.Table.transform.GetComponentInChildren<ObjectLayerSet>();

                layerSet.UpdateCurrentLayer();
            }


            ev.AppearState = EveliusController.StartState.DiningTable;

            ev.EveliusBehaviour = () =>
            {
                bool hasArmor = ev.PlayerRef.Stats.HasArmor;
                bool hasHelmet = ev.PlayerRef.Stats.HasHelmet;
                bool hasWeapon = ev.PlayerRef.Stats.HasWeapon;
                PickupItem itemInSecondHand = ev.PlayerRef.Stats.ItemInSecondHand;
                bool returned = false;

                // Any armour, helmet, weapon or second-hand item counts as success; the
                // second-hand check uses Unity's object-to-bool conversion, so a destroyed item
                // counts as absent.
                if (hasArmor || hasHelmet || hasWeapon || itemInSecondHand)
                {
                    returned = true;
                }

                // The result only picks "food_success" or "food_fail" for the opening line; the
                // item area opens in both cases.
                string dialogue = returned ? "success" : "fail";

                System.Action DropAction = () =>
                {

                    // Marks the dropped item as no longer pickable, so food that has been offered
                    // cannot be taken back.
                    ev.DroppedTemp.EnablePickup = false;

                };

                // Shuts the drop area down, then judges the dropped item against the food lists.
                System.Action DropWrapupAction = () =>
                {
                    ev.DropArea.EatMultiple = false;
                    ev.DropArea.gameObject.SetActive(false);
                    ev.DropArea.GetComponent<Collider2D>().enabled = false;

                    // Tasty food is checked first and returns early, so an item in both lists
                    // counts as tasty. Poop food sets Diarrhea and then falls through to the same
                    // one-point mood drop and "food_bad" line as any other item.
                    if (ev.EveliusSettings.TastyFood.Any(a => a.ItemID == ev.DroppedTemp.ItemID))
                    {
                        ev.CurrentMood++;
                        ev.StartEveliusDialogue(() =>
                        {
                            ev.EndEveliusDialogue();
                        }, "food_tasty");

                        return;
                    }
                    else if (ev.EveliusSettings.PoopFood.Any(a => a.ItemID == ev.DroppedTemp.ItemID))
                    {
                        ev.EveliusSettings.Diarrhea = true;
                    }

                    ev.CurrentMood--;

                    ev.StartEveliusDialogue(() =>
                    {
                        ev.EndEveliusDialogue();
                    }, "food_bad");
                };

                System.Action LeaveWrapupAction = () =>
                {
                    ev.CurrentMood -= 2;
                    ev.StartEveliusDialogue(() =>
                    {
                        ev.EndEveliusDialogue();
                    }, "food_leave_wrapup");
                };

                ev.StartEveliusDialogue(() =>
                {
                    // NullItem is passed as the demanded item, and the drop area accepts any item
                    // because OnlyPickCorrect is off.
                    ev.ItemAreaMethod(ev.EveliusSettings.NullItem, "food", DropAction, DropWrapupAction, LeaveWrapupAction, false, true, false, null, true);
                    ev.InterruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
                }, "food_" + dialogue);

                // Eat item on trigger
                ev.DropArea.PlayerTrigger = true;
                // The listener removes itself first, so stepping into the area fires it only once.
                // It starts the eat animation and sets EatItemEvent, which blocks movement,
                // applies instakill damage to the player and ends the dialogue.
                ev.DropArea.OnPlayerEntered.AddListener(() =>
                {
                    ev.DropArea.OnPlayerEntered.RemoveAllListeners();

                    ev.Animator.SetTrigger(ev.EatItemString);
                    ev.EatItemEvent = () =>
                    {
                        ev.PlayerRef.Actions.AllowMovementInput = false;
                        ev.PlayerRef.Actions.GetDamaged(1, 0, DamageOnTouch.DamageTypes.Instakill,
                            DamageOnTouch.DamageAnimationTypes.Destruction, ev.gameObject);
                        ev.EndEveliusDialogue();
                    };
                });
            };

            // This drop area setup runs when the handler is called, before the behaviour.
            // EatMultiple is switched on here and back off in the drop wrap-up.
            ev.DropArea.gameObject.SetActive(true);
            ev.DropArea.OnlyPickCorrect = false;
            ev.DropArea.EatCorpses = true;
            ev.DropArea.EatMultiple = true;
            ev.DropArea.DemandedItemName = ev.EveliusSettings.NullItem;
        }
        /// <summary>
        /// A pass/fail variant of the demanded-item check with no Better grade; every dialogue key
        /// carries the item name, for example "hidden_&lt;ItemName&gt;_success".
        /// </summary>
        private static void DemandHiddenReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Demand HiddenReturn");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = () =>
            {
                ev.DropArea.gameObject.SetActive(true);
                ev.ItemWall.SetActive(true);

                PickupItem demandedItem = ev.EveliusSettings.DemandedItem;
                PickupItem firstHand = ev.PlayerRef.Stats.HasWeapon ?
                    ev.PlayerRef.Stats.CurrentWeapon.gameObject.GetComponentInChildren<PickupItem>() : null;
                PickupItem secondHand = ev.PlayerRef.Stats.ItemInSecondHand != null ?
                    ev.PlayerRef.Stats.ItemInSecondHand : null;
                bool returned = false;

                // Only an exact ItemID match in either hand passes; DemandedItem must be set or
                // this throws.
                if ((firstHand != null && firstHand.ItemID == demandedItem.ItemID) ||
                    (secondHand != null && secondHand.ItemID == demandedItem.ItemID))
                {
                    returned = true;
                }

                string dialogue = returned ? "success" : "fail";

                System.Action DropWrapupAction = () =>
                {
                    ev.CurrentMood++;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.RewardPlayer(ev);
                    }, "hidden_" + demandedItem.ItemName + "_drop_wrapup");
                };
                System.Action LeaveWrapupAction = () =>
                {
                    ev.CurrentMood -= 2;
                    ev.StartEveliusDialogue(() =>
                    {
                        ev.EndEveliusDialogue();
                    }, "hidden_" + demandedItem.ItemName + "_leave_wrapup");
                };
                ev.StartEveliusDialogue(() =>
                {
                    if (returned)
                    {
                        // The item area opens only on success, and a failed check is punished once
                        // the opening line ends.
                        ev.ItemAreaMethod(demandedItem, "hidden_" + demandedItem.ItemName, null, DropWrapupAction, LeaveWrapupAction, true);
                    }
                    else
                    {
                        EvPunishReward.PunishPlayer(ev);
                    }
                },
                "hidden_" + demandedItem.ItemName + "_" + dialogue, false, demandedItem);
            };
        }
        /// <summary>
        /// Checks that the player still holds the carried item and watches the weapon-slot item for
        /// breaking while the hand-over is in progress.
        /// </summary>
        private static void CarryItemReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Carry Item Return");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = () =>
            {
                ev.DropArea.gameObject.SetActive(true);
                ev.ItemWall.SetActive(true);

                PickupItem demandedItem = ev.EveliusSettings.DemandedItem;
                PickupItem firstItem = ev.PlayerRef.Stats.HasWeapon ? ev.PlayerRef.Stats.CurrentWeapon.gameObject.GetComponentInChildren<PickupItem>() : null;
                PickupItem secondItem = ev.PlayerRef.Stats.ItemInSecondHand != null ?
                    ev.PlayerRef.Stats.ItemInSecondHand : null;

                bool returned = false;

                if ((firstItem != null && firstItem.ItemID == demandedItem.ItemID) ||
                    (secondItem != null && secondItem.ItemID == demandedItem.ItemID))
                {
                    returned = true;
                }

                string dialogue = returned ? "success" : "fail";

                // Punish if the item breaks
                if (firstItem != null && firstItem.GetComponentInChildren<BreakFromFall>() != null)
                {
                    UnityEngine.Events.UnityAction onBreak = null;
                    // The handler is declared before it is assigned so that it can refer to itself
                    // when unsubscribing, which keeps one break from triggering punishment twice.
                    // The two-point mood drop and the punishment wait until the "<ItemName>_break"
                    // line finishes.
                    onBreak = () =>
                    {
                        firstItem.GetComponentInChildren<BreakFromFall>().OnBreak.RemoveListener(onBreak);
                        ev.StartEveliusDialogue(() =>
                        {
                            ev.CurrentMood -= 2;
                            EvPunishReward.PunishPlayer(ev);
                        }, demandedItem.ItemName + "_break");
                    };
                    firstItem.GetComponentInChildren<BreakFromFall>().OnBreak.AddListener(onBreak);
                }

                // Unlike the other drop wrap-ups, this one rewards at once without a wrap-up
                // dialogue line.
                System.Action DropWrapupAction = () =>
                {
                    ev.CurrentMood++;
                    EvPunishReward.RewardPlayer(ev);
                };


                System.Action LeaveWrapupAction = () =>
                {
                    ev.CurrentMood -= 2;
                    ev.StartEveliusDialogue(() =>
                    {
                        ev.EndEveliusDialogue();
                    }, "carry_" + demandedItem.ItemName + "_leave_wrapup");
                };

                // The opening line's callback only punishes a failure; on success it does nothing
                // further.
                ev.StartEveliusDialogue(() =>
                {
                    if (!returned)
                    {
                        EvPunishReward.PunishPlayer(ev);
                    }
                }, "carry_" + demandedItem.ItemName + "_" + dialogue, false, demandedItem);

                // The item area opens right after the dialogue starts, not in its callback, so on
                // success the hand-over is available while the line is still playing.
                if (returned)
                {
                    ev.ItemAreaMethod(ev.EveliusSettings.NullItem, "carry_" + demandedItem.ItemName, null, DropWrapupAction, LeaveWrapupAction);
                }

            };
        }
        /// <summary>
        /// Gives the player the anti-potion and ends the dialogue once both the drop and the spoken
        /// line have finished.
        /// </summary>
        private static void PoisonPlayerReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Posion Player Return");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = () =>
            {
                ev.DropItem(ev.EveliusSettings.AntiPotion);

                // Whichever event finishes second ends the dialogue. If the line ends first,
                // audioEnd is set, and the later drop callback sees it and ends the dialogue; in
                // the reverse order the dialogue callback does it.
                bool audioEnd = false;
                bool animationEnd = false;

                ev.AfterDropEvent += () => 
                {
                    if (audioEnd) 
                    {
                        ev.EndEveliusDialogue();
                    }

                    animationEnd = true;
                };

                ev.StartEveliusDialogue(() =>
                {
                    if (animationEnd) 
                    {
                        ev.EndEveliusDialogue();
                    }

                    audioEnd = true;
                }, "poison_anti_return");
            };
        }
        /// <summary>
        /// The dialogue key starts as "kill" and gets "_more" or "_less", then "_success" or
        /// "_fail", for example "kill_more_success".
        /// </summary>
        private static void KillEnemiesPlayerReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Kill Enemies Return");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                string dialogue = "kill";

                dialogue += ev.EveliusSettings.KillMore ? "_more" : "_less";

                // The two modes read different stats: "more" passes when DeadEnemyCount is at
                // least the target, and "less" passes only when KillCount equals it exactly. With
                // a target of 3, "more" passes at 3 or 5 dead enemies, but "less" fails at 2 or 4
                // kills.
                if ((ev.EveliusSettings.KillMore && ev.PlayerRef.Stats.DeadEnemyCount >= ev.EveliusSettings.TargetKills) ||
                    ((!ev.EveliusSettings.KillMore && ev.PlayerRef.Stats.KillCount == ev.EveliusSettings.TargetKills)))
                {
                    ev.CurrentMood++;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.RewardPlayer(ev);
                    }, dialogue + "_success");
                }
                else
                {
                    ev.CurrentMood--;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.PunishPlayer(ev);
                    }, dialogue + "_fail");
                }
            };
        }
        private static void NudePlayerReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Nude Return");
            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                // Holding any item at all fails the task; only an empty inventory succeeds.
                if (ev.PlayerRef.Stats.HasAnyItem)
                {
                    ev.CurrentMood--;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.PunishPlayer(ev);
                    }, "task_nude_return_fail");
                }
                else
                {
                    ev.CurrentMood++;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.RewardPlayer(ev);
                    }, "task_nude_return_success");

                    // On success each taken item is respawned in the current room. Entries where
                    // SpawnItem returns null are skipped.
                    foreach (var el in ev.EveliusSettings.ItemsTaken)
                    {
                        var pi = ItemData.SpawnItem(el, ev.gameObject.transform, GameManager.Instance.CurrentRoom.gameObject);
                        if (pi != null)
                        {
                            // Items land 0.5 to 2 units to one side of Evelius. A positive x scale
                            // on ParentElement places them to the left (side -1) and a zero or
                            // negative scale to the right, so a roll of 1.5 with positive scale
                            // gives an offset of -1.5.
                            float x = Random.Range(0.5f, 2f);
                            float side = ev.ParentElement.gameObject.transform.localScale.x > 0 ? -1f : 1f;
                            pi.transform.position = ev.transform.position + Vector3.right * x * side;
                        }
                    }
                }
            };
        }
        private static void HourglassPlayerReturn(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Hourglass Return");

            ev.AppearState = EveliusController.StartState.Regular;
            ev.EveliusBehaviour = () =>
            {
                // Success only requires that the player holds an item with the hourglass's ItemID.
                if (ev.PlayerRef.Stats.HasItem(ev.EveliusSettings.Hourglass.ItemID))
                {
                    ev.CurrentMood++;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.RewardPlayer(ev);
                    }, "task_hourglass_return_success");
                }
                else
                {
                    ev.CurrentMood--;
                    ev.StartEveliusDialogue(() =>
                    {
                        EvPunishReward.PunishPlayer(ev);
                    }, "task_hourglass_return_fail");
                }
            };
        }
    }
}
