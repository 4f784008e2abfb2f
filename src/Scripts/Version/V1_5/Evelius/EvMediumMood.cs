/*
 * Static behaviours for the Evelius encounter. Each public method logs its name, sets AppearState
 * to Regular and stores a delegate in ev.EveliusBehaviour, so nothing runs until the controller
 * invokes that delegate. Inside, handlers are added to controller events such as SnapEvent,
 * AfterSnapEvent, AfterEatEvent, OpenDoorEvent and CleanupEvent before a dialogue starts, because
 * the dialogue callbacks set the animator triggers that raise them. DemandOffering falls back to
 * EvPunishReward.PunishPlayer when the player owns nothing it can demand. EvPunishReward builds a
 * list of candidate actions from CurrentMood and the non-empty EveliusSettings lists, then passes
 * the list to ev.RandomMethod.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Utilities;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Evelius
{
    /// <summary>
    /// Holds no instance state; every member is static and works only through the EveliusController
    /// passed in.
    /// </summary>
    public class EvMediumMood : MonoBehaviour
    {
        /// <summary>
        /// Demands the player's armor, helmet, weapon or an on-screen companion through an
        /// interactive dialogue and a drop area. CurrentMood changes depending on which callback
        /// runs: -1, -2 or a net +1 in the dialogue, and -1 or -3 in the item area.
        /// </summary>
        public static void DemandOffering(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Demand Offering");
            ev.AppearState = EveliusController.StartState.Regular;

            // The locals are declared inside the delegate, so every run of the behaviour reads the
            // player's equipment at that moment, not when DemandOffering was called.
            ev.EveliusBehaviour = delegate
            {
                ev.ItemWall.SetActive(true);   
                
                // determine possible items for the offering
                bool hasArmor = ev.PlayerRef.Stats.HasArmor;
                bool hasHelmet = ev.PlayerRef.Stats.HasHelmet;
                bool hasWeapon = ev.PlayerRef.Stats.HasWeapon;
                bool hasOffhand = ev.PlayerRef.Stats.ItemInSecondHand != null;
                // A companion counts only if it is in the on-screen player group.
                bool hasCompanion = ev.PlayerRef.Stats.GetOnScreenPlayerGroup().Count > 0;
                
                // find the demand and target
                PickupItem demand = null;
                Character targetComp = null;
                List<PickupItem> allPossible = new List<PickupItem>();
                // key picks the dialogue id ("offering_" + key) and the branch taken in the third
                // dialogue callback. It stays empty only on the punish path, which never reads it.
                string key = "";
                string reaction = "offering";
                // At least one flag must be true here, otherwise the rejection loop below would
                // never end.
                if (hasArmor || hasHelmet || hasWeapon || hasCompanion)
                {
                    // draw an item that is to be demanded
                    bool[] possibilities = {hasArmor, hasHelmet, hasWeapon, hasCompanion};
                    bool foundValid = false;
                    int randomVal = -1;
                    // Rejection sampling. Random.Range with ints excludes the maximum, so each
                    // draw is 0..3, and draws repeat until they land on a true slot. Example:
                    // {false, true, false, true} discards 0 and 2, so helmet and companion each
                    // come up with probability 1/2.
                    while (!foundValid)
                    {
                        randomVal = Random.Range(0, possibilities.Length);
                        foundValid = possibilities[randomVal];
                    }
                
                    // The case numbers must match the order of the possibilities array: armor,
                    // helmet, weapon, companion.
                    switch (randomVal)
                    {
                        case 0:
                            demand = ev.PlayerRef.Stats.CurrentArmor.ArmorObject.GetComponentInChildren<PickupItem>();
                            key = "armor";
                            break;
                        case 1:
                            demand = ev.PlayerRef.Stats.CurrentHelmet.HelmetObject.GetComponentInChildren<PickupItem>();
                            key = "helmet";
                            break;
                        case 2:
                            // A weapon demand uses the key "item", which selects the
                            // "offering_item" dialogue and the weapon branch later.
                            demand = ev.PlayerRef.Stats.CurrentWeapon.GetComponentInChildren<PickupItem>();
                            key = "item";
                            break;
                        case 3:
                            // Collects a PickupItem from every on-screen companion. allPossible is
                            // also passed to ItemAreaMethod, and it stays empty for equipment
                            // demands.
                            foreach (Character character in ev.PlayerRef.Stats.GetOnScreenPlayerGroup())
                            {
                                allPossible.Add(character.GetComponentInChildren<PickupItem>());
                            }
                            key = "companion";
                            // The chosen companion gets strength FX and a scared face.
                            // AfterEatEvent and the first two dialogue callbacks undo both,
                            // restoring the face from its loyalty.
                            demand = UtilityFunctions.GetRandomElement(allPossible);
                            targetComp = demand.GetComponentInParent<Character>();
                            targetComp.Components.ColorReplacer.AddStrengthFX(100);
                            targetComp.Components.Animator.SetFaceEmotion(FaceEmotion.EmotionTypes.Scared);
                            break;
                    }
                    
                    // Runs after the eat animation, which the drop-area listener triggers. It
                    // restores the companion's look and closes the dialogue.
                    ev.AfterEatEvent += delegate
                    {
                        if (targetComp != null)
                        {
                            targetComp.Components.ColorReplacer.RemoveStrengthFX();
                            targetComp.Components.Animator.SwitchFaceAnimationWithLoyality(targetComp.Stats.Loyality);
                        }
                        ev.EndEveliusDialogue();
                    };

                    // Passed to ItemAreaMethod. It clears the Prio flags that the armor and helmet
                    // branches set, and the null checks cover a player who has no armor or helmet
                    // equipped.
                    System.Action onTimerEnded = null;
                    onTimerEnded = delegate
                    {
                        if (ev.PlayerRef.Stats.CurrentArmor != null)
                        {
                            ev.PlayerRef.Stats.CurrentArmor.Prio = false;
                        }
                        if (ev.PlayerRef.Stats.CurrentHelmet != null)
                        {
                            ev.PlayerRef.Stats.CurrentHelmet.Prio = false;
                        }
                        ev.StopInteractiveDialogue();
                    };
                    
                    // The first two callbacks lower mood by 1 and 2, hide the drop area and undo
                    // the companion effects. The third takes the demanded thing from the player
                    // and arms the drop area.
                    ev.StartInteractiveDialogue(delegate
                    {
                        ev.CurrentMood--;
                        ev.DropArea.gameObject.SetActive(false);
                        if (targetComp != null)
                        {
                            targetComp.Components.ColorReplacer.RemoveStrengthFX();
                            targetComp.Components.Animator.SwitchFaceAnimationWithLoyality(targetComp.Stats.Loyality);
                        }
                    }, delegate
                    {
                        ev.CurrentMood -= 2;
                        ev.DropArea.gameObject.SetActive(false);
                        if (targetComp != null)
                        {
                            targetComp.Components.ColorReplacer.RemoveStrengthFX();
                            targetComp.Components.Animator.SwitchFaceAnimationWithLoyality(targetComp.Stats.Loyality);
                        }
                    }, delegate
                    {
                        // The item area is reset before the demanded thing is removed from the
                        // player and the drop area is armed.
                        ev.ResetItemArea();
                        switch (key)
                        {
                            case "armor":
                                // Prio is set before unequipping and is cleared again in
                                // onTimerEnded.
                                ev.PlayerRef.Stats.CurrentArmor.Prio = true;
                                ev.PlayerRef.Actions.UnequipArmor();
                                break;
                            case "helmet":
                                ev.PlayerRef.Stats.CurrentHelmet.Prio = true;
                                ev.PlayerRef.Actions.UnequipHelmet();
                                break;
                            case "item":
                                // ThrowItem is cleared before a null weapon is equipped in place
                                // of the current one.
                                ev.PlayerRef.Actions.ThrowItem = false;
                                ev.PlayerRef.Actions.EquipWeapon(null, true, true);
                                break;
                            case "companion":
                                // A companion is not unequipped. On the Snap animation event it
                                // jumps to the drop area, and the handler is subscribed before the
                                // trigger is set so it is in place when the event fires.
                                ev.SnapEvent += delegate
                                { 
                                    targetComp.Actions.JumpToPoint(ev.DropArea.transform.position); 
                                };
                                ev.Animator.SetTrigger(ev.Snap);
                                break;
                        }

                        ev.DropArea.DemandedItemName = demand;
                        // Removing old listeners keeps a listener from an earlier offering from
                        // also firing. Only this one listener stays registered.
                        ev.DropArea.OnCorrectItemDropped.RemoveAllListeners();
                        ev.DropArea.OnCorrectItemDropped.AddListener(delegate
                        {
                            // Stores the dropped item and starts the EatItem animation, which
                            // leads to AfterEatEvent and the end of the dialogue.
                            ev.DroppedTemp = ev.DropArea.DroppedItem;
                            ev.Animator.SetTrigger(Animator.StringToHash("EatItem"));
                            ev.DropArea.gameObject.SetActive(false);
                        });

                        // Raises mood by one when this callback completes.
                        ev.CurrentMood++;
                    }, "offering_" + key, "", true, null, true, true, true, true, true, true, false,
                        "", "", "", "offering", "offering", "offering", true, true, true);

                    // Hands the item area the demanded item, the "offering" reaction,
                    // onTimerEnded, and two callbacks that lower mood by 1 and 3.
                    ev.ItemAreaMethod(demand, reaction, onTimerEnded, delegate
                        {
                            ev.CurrentMood--;
                        }, delegate
                        {
                            ev.CurrentMood -= 3;
                        }, true, true, false, allPossible, false);
                }
                else
                {
                    // if there is nothing viable to demand
                    EvPunishReward.PunishPlayer(ev);
                }
            };
        }
          
        /// <summary>
        /// Sets AttackOnHit and starts the "spawnmonsters" dialogue, whose callback sets the Snap
        /// trigger. On SnapEvent, monsters spawn and the "spawnmonsters_comeback" dialogue starts;
        /// AfterSnapEvent ends it.
        /// </summary>
        public static void SpawnMonsterBehaviour(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Spawn Monsters");
            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = delegate(){
                ev.AttackOnHit = true;

                // Both handlers are added before the dialogue starts, because the dialogue
                // callback sets the trigger that raises these events.
                ev.SnapEvent += delegate {
                    ev.SpawnMonsters(true);
                    ev.StartEveliusDialogue(null, "spawnmonsters_comeback");
                };
                ev.AfterSnapEvent += delegate {
                    ev.EndEveliusDialogue();
                };
                
                ev.StartEveliusDialogue(delegate
                {
                    ev.Animator.SetTrigger(ev.Snap);
                }, "spawnmonsters");
            };
        }

        /// <summary>
        /// Sets the Poison trigger and starts a dialogue whose callback ends it. giveAnti chooses
        /// "poison_anti" over "poison" and sets the settings' ReturnType to PoisonPlayer.
        /// </summary>
        public static void PoisonPlayer(EveliusController ev, bool giveAnti)
        {
            Debug.Log("Evelius Behaviour: PosionPlayer");
            ev.AppearState = EveliusController.StartState.Regular;
            
            ev.EveliusBehaviour = delegate()
            {
                if (giveAnti)
                {
                    // Without giveAnti, ReturnType keeps whatever value it already had.
                    ev.EveliusSettings.ReturnType = EveliusSettings.ReturnTypes.PoisonPlayer;
                }
                ev.Animator.SetTrigger(ev.Poison);
                ev.StartEveliusDialogue(delegate {
                    ev.EndEveliusDialogue();
                }, giveAnti ? "poison_anti" : "poison");
            };
        }
        
        /// <summary>
        /// Marks the player as transformed and sets AttackOnHit. If exitEvelius is set, the player
        /// is frozen until one of the dialogue callbacks runs.
        /// </summary>
        public static void MonsterTransform(EveliusController ev, bool exitEvelius = false)
        {
            Debug.Log("Evelius Behaviour: Monster Transformation)");
            ev.AppearState = EveliusController.StartState.Regular;
            
            ev.EveliusBehaviour = delegate()
            {
                ev.TransformedPlayer = true;
                ev.AttackOnHit = true;
                
                string droppingCall = "transform";
                if (exitEvelius)
                {
                    // Zeroing Direction as well as blocking movement stops leftover motion. All
                    // three dialogue callbacks set AllowMovement back to true.
                    ev.PlayerRef.Stats.AllowMovement = false;
                    ev.PlayerRef.Stats.Direction = Vector2.zero;
                }
                
                ev.SnapEvent += delegate
                {
                    // The status effect goes to GameManager.Instance.Player rather than
                    // ev.PlayerRef.
                    GameManager.Instance.Player.StatusEffects.AddStatusEffect(Status.Transform);
                };
                ev.AfterSnapEvent += delegate {
                    ev.EndEveliusDialogue();
                };
                
                // The first two callbacks free the player and attack. The third frees the player,
                // schedules SpawnGinger on cleanup when exitEvelius is set, and sets the Snap
                // trigger that applies the transform.
                ev.StartInteractiveDialogue(delegate
                {
                    ev.PlayerRef.Stats.AllowMovement = true;
                    ev.AttackPlayer();
                }, delegate
                {
                    ev.PlayerRef.Stats.AllowMovement = true;
                    ev.AttackPlayer();
                }, delegate()
                {
                    ev.PlayerRef.Stats.AllowMovement = true;
                    if (exitEvelius)
                    {
                        ev.CleanupEvent += delegate
                        {
                            ev.SpawnGinger();
                        };    
                    }
                    ev.Animator.SetTrigger(ev.Snap);
                }, droppingCall, "_start", false, null, true, false, false, false, true, true, true,
                    "", "", "", "", "", "", false, false, false);
            };
        }
        
        /// <summary>
        /// Freezes the player and starts the "opendoor" dialogue, whose callback sets the
        /// OpenDoorParam trigger. OpenDoorEvent plays the door animation, AfterOpenDoorEvent ends
        /// the dialogue, and cleanup plays a one-liner from the player.
        /// </summary>
        public static void OpenDoor(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Open Door)");
            ev.AppearState = EveliusController.StartState.Regular;
            
            ev.EveliusBehaviour = delegate()
            {
                ev.AttackOnHit = true;

                string droppingCall = "opendoor";
                
                ev.PlayerRef.Stats.AllowMovement = false;
                ev.PlayerRef.Stats.Direction = Vector2.zero;
                ev.OpenDoorEvent += delegate
                {
                    // Expects the current room to have at least one exit door; only the first one
                    // is animated.
                    GameManager.Instance.CurrentRoom.ExitDoors[0].GetComponent<Animator>().Play("DoorInDoorOpen");
                };
                ev.AfterOpenDoorEvent += delegate
                {
                    ev.EndEveliusDialogue();
                };
                // The player can move again only when the one-liner's completion callback runs,
                // not when cleanup starts.
                ev.CleanupEvent += delegate
                {
                    ev.PlayerRef.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
                    ev.PlayerRef.Components.DialogueManager.PlayOneliner("evelius_opendoorreaction", delegate
                    {
                        ev.PlayerRef.Stats.AllowMovement = true;
                    });
                };
                
                ev.StartEveliusDialogue(delegate
                {
                    ev.Animator.SetTrigger(ev.OpenDoorParam);
                }, droppingCall);
            };
        }
    }
    
    /// <summary>
    /// Builds mood-dependent reward or punishment candidates, and ev.RandomMethod runs one of them.
    /// </summary>
    public static class EvPunishReward
    {
        public static void RewardPlayer(EveliusController ev)
        {
            Debug.Log("Evelius rewards Player!");
            
            // The reward path clears the interruption event before choosing, which the punish path
            // does not do.
            ev.SetInterruptionEvent(null);
            
            ev.RandomMethod(GetPossibleMethodsReward(ev));
        }
        
        public static void PunishPlayer(EveliusController ev)
        {
            Debug.Log("Evelius punishes Player!");
            ev.RandomMethod(GetPossibleMethodsPunish(ev));
        }

        /// <summary>
        /// Uses the threshold CurrentMood &gt;= 7. The plain dialogue is always added, and a drop
        /// or throw candidate is added for each non-empty settings list, giving one to three
        /// entries. Example: mood 7 with only RewardGoodThrow filled gives two candidates; mood 6
        /// uses the RewardBad lists and the "reward_bad" dialogues.
        /// </summary>
        private static List<System.Action> GetPossibleMethodsReward(EveliusController ev)
        {
            List<System.Action> rewardMethods = new List<System.Action>();
            
            int currentTier = (int)EveliusController.GetMood(ev.CurrentMood);

            if (ev.CurrentMood >= 7)
            {
                rewardMethods.Add(delegate
                {
                    ev.StartEveliusDialogue(delegate
                    {
                        ev.EndEveliusDialogue();
                    }, "reward_good");  
                });
                if (ev.EveliusSettings.RewardGoodDrop.Count > 0)
                {
                    rewardMethods.Add(delegate
                    {
                        // The item is drawn when the chosen action runs, not when the list is
                        // built.
                        PickupItem item = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.RewardGoodDrop, false);
                        // Subscribed before the dialogue starts, so the handler is in place when
                        // DropItem finishes and raises AfterDropEvent.
                        ev.AfterDropEvent += delegate
                        {
                            ev.EndEveliusDialogue();
                        };
                        ev.StartEveliusDialogue(delegate()
                        {
                            ev.DropItem(item);
                        }, "reward_good_item");
                    });
                }
                if (ev.EveliusSettings.RewardGoodThrow.Count > 0)
                {
                    rewardMethods.Add(delegate
                    {
                        PickupItem item = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.RewardGoodThrow, false);
                        ev.AfterThrowEvent += delegate
                        {
                            ev.EndEveliusDialogue();
                        };
                        ev.StartEveliusDialogue(delegate()
                        {
                            ev.ThrowItem(item);
                        }, "reward_good_item");
                    });
                }
            }
            else
            {
                rewardMethods.Add(delegate 
                {
                    ev.StartEveliusDialogue(delegate
                    {
                        ev.EndEveliusDialogue();
                    }, "reward_bad");
                });
                if (ev.EveliusSettings.RewardBadDrop.Count > 0)
                {
                    rewardMethods.Add(delegate
                    {
                        PickupItem item = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.RewardBadDrop, false);
                        ev.AfterDropEvent += delegate
                        {
                            ev.EndEveliusDialogue();
                        };
                        ev.StartEveliusDialogue(delegate()
                        {
                            ev.DropItem(item);
                        }, "reward_bad_item");
                    });
                }
                if (ev.EveliusSettings.RewardBadThrow.Count > 0)
                {
                    rewardMethods.Add(delegate
                    {
                        PickupItem item = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.RewardBadThrow, false);
                        ev.AfterThrowEvent += delegate
                        {
                            ev.EndEveliusDialogue();
                        };
                        ev.StartEveliusDialogue(delegate()
                        {
                            ev.ThrowItem(item);
                        }, "reward_bad_item");
                    });
                }
            }
            return rewardMethods;
        }
        
        /// <summary>
        /// At mood 7 or higher, the candidates are the plain "punish_good" dialogue, a thrown item
        /// if PunishGoodThrow has entries, and SpawnMonsters(false). Below 7, they are a thrown
        /// item if PunishBadThrow has entries and SpawnMonsters(true). The list always has at least
        /// one monster entry.
        /// </summary>
        private static List<System.Action> GetPossibleMethodsPunish(EveliusController ev)
        {
            List<System.Action> punishMethods = new List<System.Action>();
            
            int currentTier = (int)EveliusController.GetMood(ev.CurrentMood);

            if (ev.CurrentMood >= 7)
            {
                punishMethods.Add(delegate
                {
                    ev.StartEveliusDialogue(delegate
                    {
                        ev.EndEveliusDialogue();
                    }, "punish_good"); 
                });
                if (ev.EveliusSettings.PunishGoodThrow.Count > 0)
                {
                    punishMethods.Add(delegate
                    {
                        PickupItem item = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.PunishGoodThrow, false);
                        ev.AfterThrowEvent += delegate
                        {
                            ev.EndEveliusDialogue();
                        };
                        ev.StartEveliusDialogue(delegate()
                        {
                            ev.ThrowItem(item);
                        }, "punish_good");
                    });
                }
                punishMethods.Add(delegate
                {
                    ev.StartEveliusDialogue(delegate
                    {
                        // Ends the dialogue right after spawning in the same callback, whereas the
                        // throw candidates wait for AfterThrowEvent.
                        ev.SpawnMonsters(false);
                        ev.EndEveliusDialogue();
                    }, "punish_good");  
                });
            }
            else
            {
                if (ev.EveliusSettings.PunishBadThrow.Count > 0)
                {
                    punishMethods.Add(delegate
                    {
                        PickupItem item = WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.PunishBadThrow, false);
                        ev.AfterThrowEvent += delegate
                        {
                            ev.EndEveliusDialogue();
                        };
                        ev.StartEveliusDialogue(delegate()
                        {
                            ev.ThrowItem(item);
                        }, "punish_bad_item");
                    });
                }
                punishMethods.Add(delegate  
                {
                    ev.StartEveliusDialogue(delegate
                    {
                        ev.SpawnMonsters(true);
                        ev.EndEveliusDialogue();
                    }, "punish_bad_monster");
                });
            }
            return punishMethods;
        }
    }
}
