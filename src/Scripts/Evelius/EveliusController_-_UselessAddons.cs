/*
 * Runs Evelius's extra behaviours on an EveliusController: a random "any mood" encounter (two
 * chests, or sleeping among horns) and an item hand-out wrapped in dialogue. AnyMood builds the
 * list of allowed moods, removes those already recorded in AnyMoodRemoved, lets the controller
 * pick one and records its index. Each mood sets the appear state and queues callbacks on the
 * controller's events. When those callbacks fire, they set SecondTask, call PickBehaviour and
 * start a dialogue that ends by invoking EveliusBehaviour. GiveItem works differently: it only
 * stores a cloud-and-dialogue sequence in EveliusBehaviour for the controller to invoke later.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

namespace LuckyTower.Evelius{
    public static class EvAnyMood {
        public static void AnyMood(EveliusController ev) {
            Debug.Log("Pick any mood behaviour");
            // Get a list of the different moods, but remove the ones that were triggered already.
            var pickRandom = new List<System.Action>();
            if (!ev.SecondTask && ev.EveliusSettings.DebugSettings.AnyChest)
                pickRandom.Add(() => AnyChest(ev));
            if (!ev.SecondTask && ev.EveliusSettings.DebugSettings.AnySleep)
                pickRandom.Add(() => AnySleep(ev));
            // Removal goes from the highest index down so earlier removals don't shift the
            // positions still to be removed; when SecondTask is set the list stays empty and
            // nothing is removed.
            if (pickRandom.Count > 0) {
                foreach (int removed in ev.EveliusSettings.AnyMoodRemoved.OrderByDescending(r => r))
                    pickRandom.RemoveAt(removed);
            }
            // The returned value is used as an index into the shortened list; a negative value is
            // treated as no pick below.
            int picked = ev.RandomMethod(pickRandom);
            // Maps the index in the shortened list back to the full list by stepping past each
            // removed slot, in ascending order. For example, with both moods allowed and {0}
            // removed, the shortened list is [Sleep]; a pick of 0 becomes 1, and 1 is recorded.
            foreach (int removed in ev.EveliusSettings.AnyMoodRemoved.OrderBy(r => r))
                if (picked >= 0 && removed >= 0 && removed <= picked) picked++;
            if (pickRandom.Count > 0 && picked >= 0)
                ev.EveliusSettings.AnyMoodRemoved.Add(picked);
        }
        
        private static void AnyChest(EveliusController ev) {
            Debug.Log("Evelius Behaviour: Any Mood (Two Chests)");
            // The interruption collider stays armed for repeated triggers, and interrupting only
            // releases the camera snap.
            ev.InterruptionCollider.TriggerOnce = false;
            ev.SetInterruptionEvent(() => ev.CameraSnap.ReleaseCamera(true), false, true, false);
            ev.AppearState = EveliusController.StartState.TwoChests;
            // Evelius can't be hit while posing as a chest: both his damage collider and his
            // Damagable are turned off.
            ev.DamageCollider.enabled = false;
            ev.GetComponentInChildren<Damagable>().enabled = false;
            // Normal Chest
            PickupItem regChest = GameObject.Instantiate(ev.EveliusSettings.RegularChest, ev.transform.parent);
            regChest.transform.position = ev.transform.position;
            // Evellius Chest
            PickupItem evChest = GameObject.Instantiate(ev.EveliusSettings.EvelliusChest, ev.transform.parent);
            evChest.GetComponent<LuckyTower.CharacterSystem.DropItem>().AddToLootLog = false;
            evChest.transform.position = ev.transform.position;

            // The side shift is 3 units opposite to where the parent element faces (positive x
            // scale gives -3).
            Vector3 dir = Vector3.right * (ev.ParentElement.gameObject.transform.localScale.x > 0 ? -3 : 3);
            // About half the time the regular chest moves aside; otherwise the Evelius chest
            // moves, and Evelius moves with it so he stays at that chest.
            if (Random.value > 0.5)
                regChest.transform.position += dir;
            else {
                evChest.transform.position += dir;
                ev.transform.position += dir;
            }

            if (evChest.GetComponentInChildren<Damagable>() != null) {
                // Opening the Evelius chest runs this handler: Evelius appears at the chest and
                // the other chest is removed. Setting SecondTask before PickBehaviour means a
                // later AnyMood call adds no mood.
                System.Action OnChestOpen = () => {
                    // Spawn point is the chest's Damagable plus 0.5 units toward the side opposite
                    // the parent's facing.
                    ev.InterruptionCollider.transform.position = evChest.GetComponentInChildren<Damagable>().transform.position +                        // Appear position
                        Vector3.right * (ev.ParentElement.gameObject.transform.localScale.x > 0 ? -0.5f : 0.5f);                                             // Offset based on direction
                    ev.AppearState = EveliusController.StartState.FromChest;
                    ev.AppearAnimation(true, true);
                    ev.SecondTask = true;
                    ev.PickBehaviour();
                    // Open dialogue after appear animation
                    ev.AfterAppearEvent += delegate{
                        ev.PlayerRef.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Evelius;
                        ev.StartEveliusDialogue(delegate{
                            ev.EveliusBehaviour?.Invoke();
                        }, "chest", false);
                    };
                    // Destroy the normal chest
                    if (regChest)
                        GameObject.Destroy(regChest.gameObject);
                };
                Damagable chest = evChest.GetComponentInChildren<Damagable>();
                chest.DamageEvent.AddListener(delegate {
                    OnChestOpen?.Invoke();
                });
                // Picking the chest up goes through the same open path: one frame later
                // EquipWeapon is called with null and the chest's damage event is invoked by hand.
                if (evChest.TryGetComponent<PickupItem>(out PickupItem i)) {
                    i.OnPickupEvent += delegate(LuckyTower.CharacterSystem.Character c){
                        ev.StartCoroutine(UtilityFunctions.WaitFrames(1, delegate{
                            ev.PlayerRef.Actions.EquipWeapon(null, false, true);
                            chest.DamageEvent?.Invoke();
                        }));
                    };
                }   
            }
        }

        private static void AnySleep(EveliusController ev) {
            Debug.Log("Evelius Behaviour: Any Mood (Sleeping)");
            // No interruption action is set for the sleeping mood.
            ev.SetInterruptionEvent(null, false, true, false);
            ev.AppearState = EveliusController.StartState.Sleeping;
            ev.Awake = false;
            // Drops three HonkHorn pickups, each a random 0 to 3 units toward the side opposite
            // the parent's facing.
            for (int i = 0; i < 3; i++){
                float xRandOffset = Random.Range(0.0f, 3.0f);
                Vector3 dir = Vector3.right * xRandOffset * (ev.ParentElement.gameObject.transform.localScale.x > 0 ? -1 : 1);
                PickupItem item = GameObject.Instantiate(ev.EveliusSettings.HonkHorn, ev.transform.position + dir, Quaternion.identity, ev.transform.parent);
            }
            ev.Animator.SetTrigger(ev.Sleeping);
            // After waking, CurrentMood goes down by one and Evelius returns to the regular appear
            // state before the next behaviour is picked and the wake-up dialogue runs.
            ev.AfterWakeUpEvent += delegate{
                ev.PlayerRef.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Evelius;
                ev.CurrentMood--;
                ev.AppearState = EveliusController.StartState.Regular;
                ev.SecondTask = true;
                ev.PickBehaviour();
                ev.StartEveliusDialogue(delegate{
                    ev.EveliusBehaviour?.Invoke();
                }, "wakeup", false);
            };
        }


        private static void AnyDilemma() {

        }

        private static void AnyDiarrhea() {

        }

        private static void AnyTrap() {

        }
    }

    public static class EvGiveItem {
        public static void GiveItem(EveliusController ev) {
            Debug.Log("Evelius Behaviour: GiveItem");
            ev.AppearState = EveliusController.StartState.Regular;
            // Nothing happens yet: the cloud sequence only runs when the controller invokes
            // EveliusBehaviour.
            ev.EveliusBehaviour = () => {
                StartCloud();        
            };
            
            void StartCloud() {
                System.Action onCloudComplete = null;
                // StartCloudRoutine fills onCloudComplete through the ref, and that delegate is
                // then handed to the interruption event.
                ev.StartCloudRoutine(ref onCloudComplete);
                ev.SetInterruptionEvent(onCloudComplete, true, false, false);
                ev.DamageCollider.enabled = false;                                                         // Invulnerable
                // Pick an item
                bool useful = ev.EveliusSettings.UsefulItems.Count > 0 &&                                              // Always useful, if there are useful items, and
                    (ev.EveliusSettings.SillyItems.Count <= 0 ||                                                    // player has no silly item or there aren't any silly items
                    Random.Range(0, 101) <= ev.EveliusSettings.UsefulChance);                                       // or the chance allows it
                PickupItem item = useful ? 
                    LuckyTower.Utilities.WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.UsefulItems, true) : 
                    LuckyTower.Utilities.WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.SillyItems, true);   // Get the Nonuseful
                string startKey = "giveitem_start";
                string comebackKey = "giveitem_comeback";
                // Gives "giveitem_comeback_useful" or "giveitem_comeback_silly", so dialogue data
                // needs both keys.
                comebackKey += useful ? "_useful" : "_silly";
                // The item drops before the opening dialogue starts, and both dialogues get the
                // item.
                ev.DropItem(item, true);
                ev.StartEveliusDialogue(delegate {
                    ev.EndEveliusDialogue(true);
                    // Right after the beginning dialogue, set to Evelius so that the player can't interact.
                    ev.StartEveliusDialogue(() => {
                        ev.PlayerRef.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;         // then end interaction
                    }, comebackKey, true, item);
                    ev.PlayerRef.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Evelius;         // first set it to Evelius
                }, startKey, true, item);
            }
        
        }
    }

}
