/*
 * Sets up the mother of Hubert's family from how much gold has been saved for Hubert, and runs her
 * dialogue. Initialize compares VillageData.HubertGold with thresholds of 100, 50 and 25. From
 * that it picks a dialogue-key suffix, a lip-sync component and an animator integer, and it may
 * spawn Hubert in the room. Dialogue starts when the player first enters the room, or from the
 * talk prompt in OpenMenu. DialogueLogic builds the key from m_suffix and m_dialogueEnd. Its close
 * callbacks chain a second dialogue by changing those fields and calling StartDialogue again.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using CrazyMinnow.SALSA;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;

namespace LuckyTower.Village
{
    public class HubertsMom : DialogueTrigger
    {
        /// <summary>
        /// Spawn point for the Hubert instance created in Initialize.
        /// </summary>
        [SerializeField] private Transform m_hubertPosition = null;
        /// <summary>
        /// Anchor passed to the interaction window so the talk prompt appears here.
        /// </summary>
        [SerializeField] private Transform m_textPosition = null;
        /// <summary>
        /// True while a dialogue is running or queued; OpenMenu offers no prompt while it is set.
        /// </summary>
        private bool m_talking = false;
        /// <summary>
        /// Selects the closing dialogue ("_end" or "endhubert") on the next DialogueLogic run
        /// instead of the opening one.
        /// </summary>
        private bool m_dialogueEnd = false;
        /// <summary>
        /// Initialize runs from both OnEnable and Start, so this flag keeps the room events from
        /// being subscribed twice.
        /// </summary>
        private bool m_initialized = false;
        [SerializeField] private Room m_room = null;
        [Space]
        [SerializeField] private Salsa m_sickSalsa = null;
        [SerializeField] private Salsa m_mediumSalsa = null;
        [SerializeField] private Salsa m_goodSalsa = null;
        [SerializeField] private Salsa m_healedSalsa = null;
        /// <summary>
        /// Gold thresholds, checked from highest to lowest against the saved HubertGold.
        /// </summary>
        private int m_healGold = 100;
        private int m_goodGold = 50;
        private int m_mediumGold = 25;
        /// <summary>
        /// Start of every dialogue key passed to GetKeys; the healed chain switches it between
        /// "healed" and "healedhubert".
        /// </summary>
        private string m_suffix = "";
        private readonly int c_healed = Animator.StringToHash("Heal");
        private bool m_hubertLeft = false;
        /// <summary>
        /// Stays null unless Initialize spawned Hubert, so the "healedhubert" and "endhubert" paths
        /// rely on that spawn having happened.
        /// </summary>
        private Character m_hubert = null;
        private Animator m_familyAnimator = null;
        /// <summary>
        /// Voice and lip-sync target for PlayDialogueRoutine; it swaps to Hubert's components while
        /// he speaks and back to m_audioComponents afterwards.
        /// </summary>
        private CharacterAudioComponents m_currentAudioComponents = null;
        private bool m_healedBool = false;

        private void OnEnable()
        {
            Initialize();
        }

        private void Start()
        {
            base.Start();
            Initialize();
        }

        private void Initialize()
        {
            if (m_initialized) return;
            m_npcName = "hubertsmom";
            m_familyAnimator = GetComponent<Animator>();

            // Once the tower is destroyed the NPC removes itself before any state or room event is
            // set up.
            if (DataManager.Instance.GameData.DestroyedTower)
            {
                Destroy(gameObject);
                return;
            }
            m_currentAudioComponents = m_audioComponents;
            var goldSave = DataManager.Instance.VillageData.HubertGold;

            // Hubert is spawned if the family is already healed, he was saved this run, or he is
            // in the player's current group.
            if (DataManager.Instance.VillageData.HubertsHealed || DataManager.Instance.VillageData.HubertSavedRun
                || GameManager.Instance.Player.Stats.GetCurrentPlayerGroup().Any(x => x.CharacterName == LocaDatabase.Characters.Hubert))
            {

                //Create Hubert
                var h = Instantiate(VillageManager.Instance.HubertPrefab, m_hubertPosition.position, Quaternion.identity, m_room.transform);
                m_hubert = h.GetComponent<Character>();
                // Hubert's own dialogue trigger is switched off one frame after spawning, so the
                // player talks to him only through this NPC.
                StartCoroutine(UtilityFunctions.WaitFrames(1, () =>
                {
                    m_hubert.Components.DialogueTrigger.gameObject.SetActive(false);
                }));
                m_hubert.Actions.Stay();
            }
            // Healing is permanent once reached: the stored flag skips the gold check on later
            // loads. Example: gold 60 fails 100, passes 50, and gives "fewsick" with Heal = 2;
            // gold 10 falls through to "allsick" with Heal = 0.
            if (DataManager.Instance.VillageData.HubertsHealed || goldSave >= m_healGold)
            {
                DataManager.Instance.VillageData.HubertsHealed = true;
                DataManager.Instance.VillageData.Save();
                AchievementManager.Instance.TrackSavedHubertsFamily();
                // With Hubert saved this run, the healed conversation opens in Hubert's voice.
                if (DataManager.Instance.VillageData.HubertSavedRun)
                {
                    m_suffix = "healedhubert";
                    m_currentAudioComponents = m_hubert.Components.AudioComponents;
                }
                else
                {
                    m_suffix = "healed";
                }

                m_healedSalsa.enabled = true;
                m_audioComponents.Animator.Salsa = m_healedSalsa;

                m_familyAnimator.SetInteger(c_healed, 3);
            }
            else if (goldSave >= m_goodGold)
            {
                m_suffix = "fewsick";
                m_goodSalsa.enabled = true;
                m_audioComponents.Animator.Salsa = m_goodSalsa;
                m_familyAnimator.SetInteger(c_healed, 2);
            }
            else if (goldSave >= m_mediumGold)
            {
                m_suffix = "manysick";
                m_mediumSalsa.enabled = true;
                m_audioComponents.Animator.Salsa = m_mediumSalsa;
                m_familyAnimator.SetInteger(c_healed, 1);
            }
            else
            {
                m_suffix = "allsick";
                m_sickSalsa.enabled = true;
                m_audioComponents.Animator.Salsa = m_sickSalsa;
                m_familyAnimator.SetInteger(c_healed, 0);
            }

            // On the first entry into the room, movement is locked and the dialogue starts without
            // a prompt.
            Action enterAction = () =>
            {
                GameManager.Instance.Player.Stats.AllowMovement = false;
                m_talking = true;
                StartDialogue();
            };

            // Leaving the room resets both flags, so the next visit starts again with the opening
            // dialogue.
            Action exitAction = () =>
            {
                m_talking = false;
                m_dialogueEnd = false;
                CancelThis(true);
            };

            m_room.OnPlayerEntersFirst += enterAction;

            m_room.OnPlayerExits += exitAction;
            m_initialized = true;
        }

        protected override bool OpenMenu()
        {
            // No prompt is shown while a conversation or its chained follow-up is pending.
            if (m_dialogueEnd || m_talking)
            {
                return false;
            }

            else
            {
                // Every callback of the interaction window starts the same dialogue.
                Action sameAction = () =>
                {
                    DialogueOptions.Talking = true;
                    m_talking = true;
                    StartDialogue();
                };
                GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(sameAction, sameAction, sameAction,
                    TalkState.TalkPrompt, 0f, true, false, true, m_textPosition);
                return true;
            }
        }

        /// <summary>
        /// Picks the dialogue key and the close callback, then waits for the dialogue to finish.
        /// The callbacks set the next state before StartDialogue runs again.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            Action onClose = null;
            string dialogueKeyStart = "";

            if (m_dialogueEnd)
            {
                // Hubert gives the closing lines himself only if he was saved this run, has not
                // already left, and the family is not healed.
                if (DataManager.Instance.VillageData.HubertSavedRun
                    && !m_hubertLeft && !DataManager.Instance.VillageData.HubertsHealed)
                {
                    dialogueKeyStart = "endhubert";
                    m_currentAudioComponents = m_hubert.Components.AudioComponents;


                    onClose = () =>
                    {
                        if (DataManager.Instance.VillageData.HubertsHealed == false)
                        {
                            // Hubert is removed only after he reaches the door. Movement returns
                            // and the state resets in that handler, so the player stays locked
                            // while he walks.
                            m_hubert.Utilities.OnTargetReached += () =>
                            {
                                m_dialogueEnd = false;
                                m_talking = false;
                                m_hubertLeft = true;
                                Destroy(m_hubert.gameObject);
                                m_currentAudioComponents = m_audioComponents;
                                GameManager.Instance.Player.Stats.AllowMovement = true;
                                DataManager.Instance.VillageData.Save();
                                CancelThis(true);
                            };
                            // Hubert walks to the x position of the room's entrance door.
                            m_hubert.Actions.MoveTo(m_room.EntranceDoor.transform.position.x, 0);
                        }
                        else
                        {
                            m_hubert.Stats.Loyality = 99;
                            m_dialogueEnd = false;
                            m_talking = false;
                            GameManager.Instance.Player.Stats.AllowMovement = true;
                            CancelThis(true);
                        }
                    };
                }
                else
                {
                    // For example, "manysick" becomes "manysick_end".
                    dialogueKeyStart = m_suffix + "_end";
                    
                    onClose = () =>
                    {
                        m_dialogueEnd = false;
                        m_talking = false;
                        
                        GameManager.Instance.Player.Stats.AllowMovement = true;
                        CancelThis(true);
                    };
                }
            }
            else
            {
                dialogueKeyStart = m_suffix;

                onClose = () =>
                {
                    // For a healed family the callback alternates "healed" and "healedhubert". The
                    // first close restarts the dialogue in Hubert's voice. The second restores the
                    // mother's voice and movement.
                    if (DataManager.Instance.VillageData.HubertsHealed)
                    {
                        if (m_suffix == "healed") //INITIATE HUBERT
                        {
                            m_suffix = "healedhubert";
                            m_currentAudioComponents = m_hubert.Components.AudioComponents;
                            m_healedBool = true;
                            m_talking = true;
                            CancelThis(true);
                            StartDialogue();
                        }
                        else
                        {
                            m_suffix = "healed";
                            m_talking = false;
                            m_currentAudioComponents = m_audioComponents;
                            GameManager.Instance.Player.Stats.AllowMovement = true;
                            CancelThis(true); //PLAYER LEAVE
                        }
                    }
                    else
                    {
                        // For a family that is not healed, the opening talk always chains straight
                        // into the closing dialogue.
                        m_dialogueEnd = true;
                        m_talking = true;
                        CancelThis(true);
                        StartDialogue();
                    }
                };
            }

            yield return StartCoroutine(DialogueManager
                .PlayDialogueRoutine(
                    onClose,
                    m_currentAudioComponents,
                    GetKeys(dialogueKeyStart)));
        }
    }
}
