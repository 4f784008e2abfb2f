/*
 * Runs the end-of-run companion scene as coroutines on m_character, the leader.
 * CompanionSelfScreenGold first stops the leader, destroys dead group members and writes each
 * on-screen companion's village progress. It then works out one shared gold amount for the
 * companions that demand gold, walks everyone to shuffled spots beside the leader, and plays one
 * dialogue per companion in turn, each waiting for its callbacks before that companion is sent
 * off. PlayerTp waits for a full segment transition, places the character on the balcony and hooks
 * balcony and exit door events that drive its walk orders.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Provides utility and debug functionalities for a character, including movement state management and debug output.
    /// </summary>
    public partial class CharacterUtilities
    {
        public enum DebugMovementStates
        {
            None,
            Evaluate,
            Waypoints,
            MovementTarget,
            TargetCharacter,
            Player
        }
        
        /// <summary>
        /// Must be started with StartCoroutine; it writes DataManager village data, the player's
        /// gold and every on-screen companion's state, so a second concurrent run would apply those
        /// changes twice.
        /// </summary>
        public IEnumerator CompanionSelfScreenGold()
        {
            // Set cutscene dialogue state & stop movement
            m_character.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Other;
            m_character.Stats.AllowMovement = false;
            //Destroy dead
            foreach (Character c in m_character.Stats.GetCurrentPlayerGroup())
            {
                if (c.Stats.Health <= 0)
                {
                    DebugX.Log($"Destroying {c.CharacterName}, because Health was <= 0!");
                    // Destroy is deferred to the end of the frame, so the group being iterated is
                    // not changed during this loop.
                    GameObject.Destroy(c.gameObject);
                }
            }

            List<Character> onScreenChars = m_character.Stats.GetOnScreenPlayerGroup();
            // The shuffled order decides both the order of the dialogues and the index each
            // companion has in goldDemanders.
            onScreenChars = UtilityFunctions.ShuffleList(onScreenChars);

            var activeGrp = m_character.Stats.GetActivePlayerGroup();
            string strActive = string.Empty, strOnSceen = string.Empty;
            foreach (var active in activeGrp)
            {
                strActive += $"{active.CharacterName}. ";
            }
            DebugX.Log("Active Characters: " + strActive);

            foreach (Character c2 in onScreenChars)
            {
                strOnSceen += $"{c2.CharacterName}. ";
            }
            DebugX.Log("On Screen Characters: " + strOnSceen);

            for (int i = 0; i < onScreenChars.Count; i++)
            {
                Character character = onScreenChars[i];
                // Loyalty threshold for the cases below: Alva and Sobu need more than 5 for the
                // tavern flag, while the Excito, Traumato and Grosso case needs 5 or more, so
                // loyalty 5 adds rando data but sets no tavern flag.
                int num = 5;
                AchievementManager.Instance.TrackLiberate(character.CharacterName);           
                switch (character.CharacterName)
                {
                    case LocaDatabase.Characters.Alva:
                        {
                            if (character.Stats.Loyality > num)
                            {
                                DataManager.Instance.VillageData.AlvaTavern = true;
                            }
                            DataManager.Instance.VillageData.AlvaSavedRun = true;
                            VillageManager.Instance.ConnectAlvaDoor();
                            break;
                        }

                    case LocaDatabase.Characters.Sobu:
                        {
                            if (character.Stats.Loyality > num)
                            {
                                DataManager.Instance.VillageData.SobuTavern = true;
                            }
                            DataManager.Instance.VillageData.Sobu = true;
                            DataManager.Instance.VillageData.SobuSavedRun = true;
                            break;
                        }

                    case LocaDatabase.Characters.Hubert:
                        {
                            // Hubert's start gold moves into the village total and is zeroed, so
                            // the same gold cannot be counted twice.
                            DataManager.Instance.VillageData.HubertGold += character.Stats.StartGold;
                            character.Stats.StartGold = 0;
                            DataManager.Instance.VillageData.HubertSavedRun = true;
                            DataManager.Instance.VillageData.HubertMood = character.Stats.GetLoyalityLevel();
                            // Compares LoyalityLevel by its enum order; only levels at or below
                            // Good mark Hubert as saved and happy.
                            if (character.Stats.GetLoyalityLevel() <= CharacterStats.LoyalityLevel.Good)
                            {
                                DataManager.Instance.VillageData.HubertSaved = true;
                                DataManager.Instance.VillageData.HubertHappyRun = true;
                            }

                            break;
                        }

                    case LocaDatabase.Characters.Excito:
                    case LocaDatabase.Characters.Traumato:
                    case LocaDatabase.Characters.Grosso:
                        {
                            if (character.Stats.Loyality >= num)
                            {
                                // Expects a CompanionRandomizer somewhere under the companion; the
                                // rolled status effects and armor are stored through its
                                // RandoDataInstance.
                                CompanionRandomizer componentInChildren = character.GetComponentInChildren<CompanionRandomizer>();
                                componentInChildren.GetRandoStatusEffects();
                                componentInChildren.GetRandoHelmetArmor();
                                DataManager.Instance.VillageData.RandoData.Add(componentInChildren.RandoDataInstance);
                            }

                            break;
                        }
                }
            }

            CameraManager.Instance.SetCutSceneCamSize();
            List<int> goldDemanders = new List<int>();
            int total = 0;
            int amount = 0;
            for (int i = 0; i < onScreenChars.Count; i++)
            {
                int temp = onScreenChars[i].Utilities.CheckGoldDemand();
                if (temp != 0)
                {
                    onScreenChars[i].Stats.TakeGold = true;
                    // Stores the index into onScreenChars, not the character; the dialogue loop
                    // later matches it against its own loop index.
                    goldDemanders.Add(i);
                    total += temp;
                }
            }

            if (goldDemanders.Count > 0)
            {
                // The sum of demands is capped by the player's gold and by 4 per demander, then
                // split evenly with a floor of 1. Example: demands 5, 2 and 1 give 8; with 10
                // gold, min(10, 8) = 8 and min(12, 8) = 8, so each demander takes 8 / 3 = 2. With
                // 0 gold the amount is still 1.
                total = Mathf.Min(GameManager.Instance.Player.Stats.CurrentGoldCount(), total);
                total = Mathf.Min(4 * goldDemanders.Count, total);
                amount = Mathf.Max(1, total / goldDemanders.Count);
            }            

            // Offsets
            List<float> offsets = new List<float>();
            // Builds one x position per companion: pairs at plus and minus 1.5 times i around the
            // leader. For 3 companions this gives x+1.5 and x-1.5, and the odd one out goes to x +
            // (2/2)*1.5 + 1.5 = x+3, past the outermost right spot.
            for (int i = 1; i <= onScreenChars.Count / 2; i++)
            {
                offsets.Add(m_character.transform.position.x + i * 1.5f);
                offsets.Add(m_character.transform.position.x - i * 1.5f);
            }

            if (onScreenChars.Count % 2 == 1)
            {
                offsets.Add(m_character.transform.position.x + (offsets.Count / 2) * 1.5f + 1.5f);
            }

            // Shuffling assigns the spots at random; offsets always has exactly
            // onScreenChars.Count entries, so offsets[i] is in range.
            offsets = UtilityFunctions.ShuffleList(offsets);
            for (int i = 0; i < onScreenChars.Count; i++)
            {
                // Removing the DialogueTrigger component stops the usual dialogue from starting
                // during the scene.
                GameObject.Destroy(onScreenChars[i].Components.DialogueTrigger);
                onScreenChars[i].StatusEffects.ClearStatusEffects();
                onScreenChars[i].Actions.Stay();
                onScreenChars[i].Actions.MoveTo(offsets[i]);
            }

            // Every companion must reach its spot before any dialogue starts.
            while (onScreenChars.Any(x => x.Stats.HasMovementTarget))
            {
                yield return null;
            }

            foreach (Character c in onScreenChars)
            {
                c.Actions.Stay();
                // Faces the companion toward the player for Look, keeps the leader's direction as
                // LastDirection, then zeroes Direction so the companion stands still.
                c.Stats.Direction = GameManager.Instance.Player.transform.position.x < c.transform.position.x ? Vector2.left : Vector2.right;
                c.Actions.Look();
                c.Utilities.LastDirection = GameManager.Instance.Player.Stats.Direction;
                c.Stats.Direction = Vector2.zero;
                c.Actions.RejectingGold = false;
            }

            // Captures amount as computed above; each call takes that amount from the player's
            // gold.
            System.Action DialogueEnd = () => GameManager.Instance.Player.Stats.Gold -= amount;

            for (int i = 0; i < onScreenChars.Count; i++)
            {
                // Local copy so the closures below keep this companion's index and not the shared
                // loop variable.
                int temp = i;
                Character comp = onScreenChars[temp];

                // Rotate Leader to comp
                GameManager.Instance.Player.Stats.Direction = GameManager.Instance.Player.transform.position.x > comp.transform.position.x ? Vector2.left : Vector2.right;
                GameManager.Instance.Player.Actions.Look();
                GameManager.Instance.Player.Utilities.LastDirection = GameManager.Instance.Player.Stats.Direction;
                GameManager.Instance.Player.Stats.Direction = Vector2.zero;

                // Subscribe to reach end
                bool wait = true;
                // wait is also cleared when this companion reaches a movement target.
                comp.Utilities.OnTargetReached += () => wait = false;


                // Check if takes gold
                if (goldDemanders.Contains(temp))
                {
                    // The delegates are declared as null first so they can refer to each other;
                    // dialogueOpened reads OnGoldWindow only when it is called, after the
                    // assignment below.
                    System.Action OnDialogueEnd = null;
                    System.Action dialogueOpened = null;
                    System.Action OnGoldWindow = null;
                    OnDialogueEnd = () =>
                    {
                        DialogueEnd();
                        wait = false;
                    };
                    dialogueOpened = () => OnGoldWindow();
                    // Runs when the first dialogue calls back: gives the companion its share,
                    // lowers TarGold and starts a second dialogue, whose end callback takes the
                    // gold from the player and releases the wait.
                    OnGoldWindow = () =>
                    {
                        comp.Stats.Gold += amount;
                        comp.Actions.CheckingGold(true);
                        GameManager.Instance.Player.Stats.TarGold -= amount;
                        m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(OnDialogueEnd, comp.Components.AudioComponents, AdditionalDialogueEntries(comp, "start")));
                    };
                    // Yielding on StartCoroutine waits for the first dialogue routine; the loop
                    // below then waits for the second dialogue, which OnGoldWindow started, to
                    // end.
                    yield return m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(dialogueOpened, comp.Components.AudioComponents, AdditionalDialogueEntries(comp, "start")));

                    while (wait)
                    {
                        yield return null;
                    }
                }
                else
                {
                    System.Action dialogueOpened = null;
                    // Without a gold demand, the first dialogue's callback alone ends the wait.
                    dialogueOpened = () => wait = false;
                    yield return m_character.StartCoroutine(m_character.Components.DialogueManager.PlayDialogueRoutine(dialogueOpened, comp.Components.AudioComponents, AdditionalDialogueEntries(comp, "start")));

                    while (wait)
                    {
                        yield return null;
                    }
                }                    

                // Sends the companion 15 units left of the leader before the next companion's
                // dialogue.
                comp.Actions.MoveTo(m_character.transform.position.x - 15);
            }
        }
        IEnumerator PlayerTp(int v)
        {
            // Only characters other than the current player get the balcony materials.
            if (m_character != Player.CurrentPlayer)
                m_character.Components.ColorReplacer.SetCompanionBalconyMaterials();

            // Without a BalconyDepthSwitch above the first exit door the coroutine ends here,
            // before the character is made invulnerable.
            if (!UtilityFunctions.TryGetComponentInParent(SegmentManager.Instance.Balcony.ExitDoors[0].gameObject, out BalconyDepthSwitch exit))
                yield break;

            m_character.Stats.IsInvulnerable = true;

            // The first wait needs a transition that is unfinished and not faded, and the second
            // needs it finished and faded. Together they make the character wait for the next
            // complete transition, not a finished state left over from an earlier one.
            yield return new WaitUntil(() => SegmentManager.Instance.CurrentSegment.HasSecondTransitionFinished == false && SceneFadeManager.Instance.IsFaded == false);
            yield return new WaitUntil(() => SegmentManager.Instance.CurrentSegment.HasSecondTransitionFinished == true && SceneFadeManager.Instance.IsFaded == true);
            m_character.Actions.Stay();
            exit.SetCharacterToBalcony(m_character);
            // When the player enters the exit balcony, the follower's movement and path are
            // cleared and Avoidance is disabled and enabled again, so it stays put.
            var playerEntersExitBalcony = new System.Action(delegate ()
            {
                DebugX.Log("Follower on Reset Movement");
                m_character.Actions.ResetMovement();
                m_character.Movement.StopMoving();
                m_character.Avoidance.enabled = false;
                m_character.Avoidance.enabled = true;
                m_character.Actions.Stay();
                m_character.Movement.StopMoving();
            });

            // When the player leaves the exit balcony, the follower stops and its walk orders
            // switch to approaching the player.
            var playerExitsExitBalcony = new System.Action(delegate ()
            {
                m_character.Movement.StopMoving();
                m_character.Utilities.OverridingWalkOrders = WalkBehaviours.ApproachPlayer;
            });

            exit.OnPlayerEnter += playerEntersExitBalcony;
            exit.OnPlayerExit += playerExitsExitBalcony;

            // A new listener is added on each call. Entering the exit door resets the path,
            // toggles Avoidance and sets the walk orders to Teleport.
            SegmentManager.Instance.Balcony.ExitDoors[0].OnEnterDoor.AddListener(() =>
            {
                DebugX.LogError($"{m_character.CharacterName} Path Reset Reset");
                m_character.Actions.ResetPath();
                m_character.Avoidance.enabled = false;
                m_character.Avoidance.enabled = true;

                m_character.Avoidance.enabled = false;
                m_character.Avoidance.enabled = true;
                m_character.Utilities.OverridingWalkOrders = WalkBehaviours.Teleport;
            });
        }
    }
}
