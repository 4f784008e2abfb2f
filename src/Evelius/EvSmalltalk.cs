/*
 * Chooses and sets up one small-talk encounter for Evelius. Smalltalk either sets up a headroom
 * variant, drawn from a list of keys that are used up, or passes the list built by
 * UniqueSmallTalkList to RandomMethod and records the returned index in SmallTalkRemoved so that
 * entry is not offered again. Each variant only sets AppearState and assigns EveliusBehaviour, and
 * its dialogue starts only when that behaviour is invoked. The first three callbacks given to
 * StartInteractiveDialogue change CurrentMood, and some variants chain follow-up dialogue through
 * events on the controller.
 */
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower.Evelius
{
    public static class EvSmalltalk
    {
        /// <param name="ev">Reference to EveliusController</param>
        public static void Smalltalk(EveliusController ev)
        {
            // The headroom branch runs only when the random roll is at or below
            // SmalltalkDynamicChance and at least one headroom key remains. A chance of 0 still
            // passes when Random.value returns exactly 0.
            if (UnityEngine.Random.value <= ev.EveliusSettings.SmalltalkDynamicChance
                && ev.EveliusSettings.HeadroomSmalltalkKeys.Count > 0)
            {
                HeadroomSmalltalk(ev);
                return;
            }

            // The returned index points into the filtered list, which already has earlier picks
            // removed. It is not yet a position in the full list.
            int smalltalkIndex = ev.RandomMethod(UniqueSmallTalkList(ev));
            // Maps the filtered index back to a full-list position by stepping past every removed
            // slot at or before it, in ascending order. Example: full list of 7, removed {1,3},
            // filtered index 2: 1≤2 gives 3, then 3≤3 gives 4. Negative indices are left
            // unchanged.
            foreach (int removed in ev.EveliusSettings.SmallTalkRemoved.OrderBy(r => r))
                if (smalltalkIndex >= 0 && removed >= 0 && removed <= smalltalkIndex) smalltalkIndex++;

            // A negative index is also recorded, but UniqueSmallTalkList ignores it because of its
            // range check.
            ev.EveliusSettings.SmallTalkRemoved.Add(smalltalkIndex);
        }

        private static void HeadroomSmalltalk(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Headroom Smalltalk");

            // Like the regular variants, this stores deferred work. The key is picked and removed
            // only when EveliusBehaviour runs, not when this method is called.
            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                int randomKeyIndex = UnityEngine.Random.Range(0, ev.EveliusSettings.HeadroomSmalltalkKeys.Count);
                string key = ev.EveliusSettings.HeadroomSmalltalkKeys[randomKeyIndex];
                // Removing the chosen key means each headroom talk plays at most once. Smalltalk
                // stops choosing this branch once the list is empty.
                ev.EveliusSettings.HeadroomSmalltalkKeys.RemoveAt(randomKeyIndex);

                string returnKey = "smalltalk_headroom_" + key + "_return_";

                // play startup dialogue
                ev.StartEveliusDialogue(
                    () =>
                    {
                        // This runs as the completion callback of the start dialogue, so the head
                        // room is entered only after that dialogue finishes.
                        ev.InHead = true;

                        ev.CameraSnap.ReleaseCamera(true);

                        VonWanstHeadManager.Instance.EnterHeadRoom(
                            HeadroomType.PillarWalk,
                            30f,
                            "",
                            (List<int>)null
                        );
                    },
                    "smalltalk_headroom_" + key + "_start",
                    generic: false,
                    null, null);

                // The handler is declared as null first so the lambda can refer to itself when it
                // unsubscribes. A lambda cannot use the variable it is being assigned to.
                Action<int> ExitHeadHandler = null;
                ExitHeadHandler = (int x) =>
                {
                    GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Evelius;

                    System.Action endDialogueAction;
                    // Maps the head room result to a suffix: 0 is bad, 1 okay, 2 good, 3 great.
                    // Any other value falls to the default and is treated as bad. Every branch
                    // ends the dialogue the same way, and only the return key differs.
                    switch (x)
                    {
                        // bad
                        case 0:
                        default:
                            // returnKey is captured by the closure, so appending here changes it
                            // for good. Because the handler unsubscribes after one call, the
                            // suffix is only appended once.
                            returnKey += "bad";
                            endDialogueAction = () =>
                                ev.EndEveliusDialogue(true, false);
                            break;
                        // okay
                        case 1:
                            returnKey += "okay";
                            endDialogueAction = () =>
                                ev.EndEveliusDialogue(true, false);
                            break;
                        // good
                        case 2:
                            returnKey += "good";
                            endDialogueAction = () =>
                                ev.EndEveliusDialogue(true, false);
                            break;
                        // great
                        case 3:
                            returnKey += "great";
                            endDialogueAction = () =>
                                ev.EndEveliusDialogue(true, false);
                            break;
                    }

                    ev.InHead = false;

                    // evelius returns to normal state
                    ev.StartEveliusDialogue(
                        endDialogueAction, returnKey,
                        generic: false,
                        null, null);

                    // Unsubscribing keeps a later head exit from replaying this return dialogue
                    // and appending a second suffix.
                    VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;
                };

                // The handler is subscribed as soon as the behaviour runs, before the start
                // dialogue finishes. It is therefore already in place when EnterHeadRoom is
                // called.
                VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;
            };
        }

        /// <param name="ev">Reference to EveliusController</param>
        /// <returns>
        /// Unique list of all remaining dialogues that can play
        /// </returns>
        private static List<System.Action> UniqueSmallTalkList(EveliusController ev)
        {
            // Entries are added in a fixed order, and only those whose debug flag is set are
            // included. The stored removed indices are positions in this list, so they are only
            // meaningful while the same flags and conditions apply.
            List<Action> smalltalkActionList = new List<Action>();

            if (ev.EveliusSettings.DebugSettings.SmalltalkWeather)
                smalltalkActionList.Add(() => SmalltalkWeather(ev));

            if (ev.EveliusSettings.DebugSettings.SmalltalkRightDoor)
                smalltalkActionList.Add(() => SmalltalkRightDoor(ev));

            if (ev.EveliusSettings.DebugSettings.SmalltalkJoke)
                smalltalkActionList.Add(() => SmalltalkJoke(ev));

            if (ev.EveliusSettings.DebugSettings.SmalltalkSurvey)
                smalltalkActionList.Add(() => SmalltalkSurvey(ev));

            if (ev.EveliusSettings.DebugSettings.SmalltalkFamousHero)
                smalltalkActionList.Add(() => SmalltalkFamousHero(ev));

            if (ev.EveliusSettings.DebugSettings.SmalltalkRandomNumber)
                smalltalkActionList.Add(() => SmalltalkRandomNumber(ev));

            // The sword entry needs a held weapon whose PickupItem is named "Sword", and Trick02
            // must not yet be set.
            if (ev.EveliusSettings.DebugSettings.SmalltalkSwordMaterial
                && ev.PlayerRef.Stats.HasWeapon
                && ev.PlayerRef.Stats.CurrentWeapon.GetComponentInChildren<PickupItem>().ItemName == "Sword"
                && !ev.Trick02)
            {
                smalltalkActionList.Add(() => SmalltalkSwordMaterial(ev));
                // Trick02 is set while the list is being built, not when the talk is picked. After
                // one build the entry is left out of every later list.
                ev.Trick02 = true;
            }

            // Sort SmallTalkRemoved in descending order (go backwards)
            ev.EveliusSettings.SmallTalkRemoved.Sort((a, b) => b.CompareTo(a));

            // Loops go backwards unless index mutated on forward
            foreach (int index in ev.EveliusSettings.SmallTalkRemoved)
            {
                // SmallTalkRemoved was sorted in place in descending order, so removing a higher
                // index never shifts a lower one still to be removed. Example: list of 5, removed
                // {3,1}: remove 3, then 1. Indices out of range for this list are skipped.
                if (index >= 0 && index < smalltalkActionList.Count)
                    smalltalkActionList.RemoveAt(index);
            }

            return smalltalkActionList;
        }

        /// <summary>
        /// Player asks about the weather.
        /// </summary>
        private static void SmalltalkWeather(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Weather)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                // The player's armor state picks the dialogue. With armor the mood changes are -1,
                // -2 and +1. Without armor the "nude" variant is used, and its first option hands
                // out armor.
                if (ev.PlayerRef.Stats.HasArmor)
                    ev.StartInteractiveDialogue(
                        () => ev.CurrentMood -= 1,
                        () => ev.CurrentMood -= 2,
                        () => ev.CurrentMood += 1,
                        "smalltalk_01", "_start",
                        generic: false,
                        null, true, false, false, false, true, true, true);
                else ev.StartInteractiveDialogue(
                        () =>
                        {
                            // Clearing the interruption listeners keeps the drop sequence from
                            // being cut off by the interruption trigger.
                            ev.InterruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
                            ev.CurrentMood += 1;

                            // The handler is subscribed before DropItem is called, so it is
                            // already attached when the drop completes and it ends the dialogue.
                            ev.AfterDropEvent +=
                            () =>
                            {
                                ev.EndEveliusDialogue(true, false);
                            };

                            // Picks a weighted random armor from EveliusSettings.Armors.
                            ev.DropItem(
                                WeightedElement<PickupItem>.GetRandomElement(ev.EveliusSettings.Armors, false),
                                false);
                        },
                        () => ev.CurrentMood -= 2,
                        () => ev.CurrentMood -= 1,
                        "smalltalk_01_nude", "_start",
                        generic: false,
                        null, true, false, false, false, false, true, true);
            };
        }

        /// <summary>
        /// Player asks about the right door.
        /// </summary>
        /// <param name="ev">Reference to EveliusController</param>
        private static void SmalltalkRightDoor(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Right Door)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                int doorNumber = -1;
                string doorKey = string.Empty;
                List<Door> doors = GameManager.Instance.CurrentRoom.ExitDoors;

                // Keeps the 1-based position of the last door whose target room is flagged Exit or
                // SegmentEnd. Example: doors [normal, Exit, SegmentEnd] give 3. If no door
                // matches, the value stays -1.
                for (int i = 0; i < doors.Count; i++)
                {
                    // last matching door number
                    if (doors[i].TargetRoom.RoomType.HasFlag(RoomType.Exit)
                        || doors[i].TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))
                    {
                        doorNumber = i + 1;
                    }
                }

                // Only positions 1 to 3 have a suffix. For -1 or 4 and above, doorKey stays empty
                // and the plain "smalltalk_02_negative" key is used.
                switch (doorNumber)
                {
                    case 1:
                        doorKey = "_first";
                        break;
                    case 2:
                        doorKey = "_second";
                        break;
                    case 3:
                        doorKey = "_third";
                        break;
                }

                string hintKey = "smalltalk_02_negative" + doorKey;

                Action GiveHint =
                    () => ev.StartEveliusDialogue(
                        () => ev.EndEveliusDialogue(true, false),
                        hintKey,
                        generic: false,
                        null, null);

                // Only the first option gives the hint. It lowers mood by 1 and then plays the
                // door dialogue, which ends the encounter.
                ev.StartInteractiveDialogue(
                    () =>
                    {
                        ev.CurrentMood -= 1;
                        GiveHint?.Invoke();
                    },
                    () => ev.CurrentMood -= 2,
                    () => ev.CurrentMood += 1,
                    "smalltalk_02", "_start",
                    generic: false,
                    null, true, false, false, false, false, true, true);
            };
        }

        /// <summary>
        /// Player asks for a joke.
        /// </summary>
        /// <param name="ev">Reference to EveliusController</param>
        private static void SmalltalkJoke(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Joke)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                ev.StartInteractiveDialogue(
                    () => ev.CurrentMood += 1,
                    () => ev.CurrentMood -= 2,
                    () =>
                    {
                        // The third option lowers mood by 1 and then delays the punchline. If the
                        // delayed line plays, it adds the point back.
                        ev.CurrentMood -= 1;
                        ev.AfterLaughEvent += () =>
                        {
                            ev.StartEveliusDialogue(
                                () =>
                                {
                                    ev.CurrentMood += 1;
                                    ev.EndEveliusDialogue(true, false);
                                },
                                "smalltalk_03_delayed",
                                generic: false,
                                null, null);
                        };

                        // After three seconds the Laugh trigger is set. The follow-up dialogue is
                        // subscribed to AfterLaughEvent just above, so it is linked to that laugh.
                        var waitRoutine = ev.StartCoroutine(UtilityFunctions.Wait(3.0f, () =>
                        {
                            ev.Animator.SetTrigger(ev.Laugh);
                        }));

                        // If an interruption happens during the three seconds, it stops the wait
                        // coroutine, so the Laugh trigger is never set.
                        ev.InterruptionAction = () =>
                        {
                            ev.StopCoroutine(waitRoutine);
                        };

                        ev.SetInterruptionEvent(ev.InterruptionAction, false, true, true);
                    },
                    "smalltalk_03", "_start",
                    generic: false,
                    null, true, false, false, false, true, true, false);
            };
        }

        /// <summary>
        /// Player asks for a survey on the quality of the tower for small-talk improvement.
        /// </summary>
        private static void SmalltalkSurvey(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Survey)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                ev.StartInteractiveDialogue(
                    () => ev.CurrentMood -= 1,
                    () => ev.CurrentMood -= 2,
                    () => ev.CurrentMood += 1,
                    "smalltalk_04", "_start",
                    generic: false,
                    null, true, false, false, false, true, true, true);
            };
        }

        private static void SmalltalkFamousHero(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Famous Hero)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                // Every option in this talk lowers mood, by -1, -2 and -2.
                ev.StartInteractiveDialogue(
                () => ev.CurrentMood -= 1,
                () => ev.CurrentMood -= 2,
                () => ev.CurrentMood -= 2,
                "smalltalk_05", "_start",
                generic: false,
                null, true, false, false, false, true, true, true);
            };
        }

        private static void SmalltalkRandomNumber(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Random Number)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                // The mood changes are -2, +1 and -1. Unlike the other variants, the first flag
                // after the key arguments is false here.
                ev.StartInteractiveDialogue(
                () => ev.CurrentMood -= 2,
                () => ev.CurrentMood += 1,
                () => ev.CurrentMood -= 1,
                "trick_01", "_start",
                generic: false,
                null, false, false, false, false, true, true, true);
            };
        }

        private static void SmalltalkSwordMaterial(EveliusController ev)
        {
            Debug.Log("Evelius Behaviour: Smalltalk (Sword Material)");

            ev.AppearState = EveliusController.StartState.Regular;

            ev.EveliusBehaviour = () =>
            {
                // This talk is only reachable through the sword condition in UniqueSmallTalkList,
                // which Trick02 limits to a single offering.
                ev.StartInteractiveDialogue(
                () => ev.CurrentMood -= 2,
                () => ev.CurrentMood -= 1,
                () => ev.CurrentMood += 1,
                "trick_02", "_start",
                generic: false,
                null, true, false, false, false, true, true, true);
            };
        }
    }
}
