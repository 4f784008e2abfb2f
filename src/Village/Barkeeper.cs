/*
 * Runs the tavern barkeeper, from the offer of a drink to the end-of-run screen. A small state
 * machine (TavernState) decides what OpenMenu shows and which dialogue DialogueLogic plays. Each
 * dialogue's end callback moves the state on and raises or lowers the wooden bar. Accepting starts
 * CutScene, which walks the player to a target and fades out. It then switches to the tavern room,
 * seats the player and any rescued companions and randos, saves all data and opens the end screen
 * with text built by GetBarText. SetEndScreen builds the same seated scene directly, without the
 * walk, the fades or the saving.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static GlobalSettings;
using Cinemachine;
using System;

namespace LuckyTower.Village
{

    public class Barkeeper : DialogueTrigger, IEndScreenHelper, ISaveHelper
    {
        [SerializeField] private float m_waitTime = 5f;
        [SerializeField] private RoomGeneration.Room m_room;
        [SerializeField] private Collider2D m_blocker;
        [SerializeField] private Transform m_walktarget;
        [SerializeField] private Transform m_playerPosition;
        [SerializeField] private Animator m_woodenBar;
        [SerializeField] private GameObject m_stare;
        /// <summary>
        /// Orthographic camera size used for the tavern view, in both CutScene and SetEndScreen.
        /// </summary>
        private float m_camSize = 3.3f;
        /// <summary>
        /// Trigger names are hashed once here so SetTrigger does not hash the strings on every
        /// call.
        /// </summary>
        private readonly int c_woodenBarDown = Animator.StringToHash("barDown");
        private readonly int c_woodenBarUp = Animator.StringToHash("barUp");

        [Space]
        [SerializeField] private Button m_menuButton;
        [SerializeField] private Button m_newRunButton;

        [Space]
        [SerializeField] private CharacterSystem.Character m_randoPrefab;
        [SerializeField] private RuntimeAnimatorController m_randoAnimator;
        [SerializeField] private RandoTavernSpot[] m_randoPositions;

        [Space]
        [SerializeField] private GameObject m_alva;
        [SerializeField] private GameObject m_hubert;
        [SerializeField] private GameObject m_sobu;

        /// <summary>
        /// Set when a dialogue starts and cleared by the Intro and Reject end callbacks and on room
        /// exit, so OpenMenu refuses input while a line is playing.
        /// </summary>
        private bool m_talking;
        private TavernState m_state = TavernState.Intro;
        /// <summary>
        /// Count of companions placed in the tavern, passed to the achievement tracker and used to
        /// pick the no-rescue text. It is only ever added to, so each scene build counts once.
        /// </summary>
        private int m_friendsInTavern = 0;
        /// <summary>
        /// The same value is used both as the fade length and as the wait after it, so the next
        /// step starts once the fade has finished.
        /// </summary>
        private float m_fadeDuration = 3f;

        /// <summary>
        /// Flow: Intro leads to Choice after the first dialogue. From Choice the player goes to
        /// Accept or Reject. Accept leads to None once the cutscene starts, and Reject returns to
        /// Intro.
        /// </summary>
        private enum TavernState
        {
            None = 0,
            Intro = 1,
            Choice = 2,
            Accept = 3,
            Reject = 4,
        }

        void Start()
        {
            base.Start();
            m_npcName = "barkeeper";
            // Leaving the room resets the whole exchange: the state goes back to Intro, the bar is
            // raised and any running dialogue is cancelled, so the next visit starts from the
            // greeting.
            m_room.OnPlayerExits += delegate { m_state = TavernState.Intro; m_talking = false; m_woodenBar.SetTrigger(c_woodenBarUp); DialogueOptions.Talking = false; CancelThis(true); };

            // Once the tower has been destroyed the barkeeper is removed from the village.
            if (DataManager.Instance.GameData.DestroyedTower)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Returns false to reject the interaction while talking or while the Accept or Reject
        /// dialogue is pending. Otherwise it opens the prompt that fits the current state and
        /// returns true.
        /// </summary>
        protected override bool OpenMenu()
        {
            if (m_talking || m_state == TavernState.Accept || m_state == TavernState.Reject)
            {
                return false;
            }

            switch (m_state)
            {
                case TavernState.Intro:
                    {
                        // All three window callbacks get the same action, so any button starts the
                        // greeting dialogue.
                        Action method = delegate
                        {
                            DialogueOptions.Talking = true;
                            m_talking = true;
                            StartDialogue();
                        };

                        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(method, method, method, TalkState.TalkPrompt, 0, true, false, true, transform, Vector2.up * 1.66f, null, null, null);
                    }
                    break;
                case TavernState.Choice:
                    {
                        Action methodYes = delegate
                        {
                            DialogueOptions.Talking = true;
                            m_talking = true;
                            m_state = TavernState.Accept;
                            StartDialogue();
                        };

                        Action methodNo = delegate
                        {
                            DialogueOptions.Talking = true;
                            m_talking = true;
                            m_state = TavernState.Reject;
                            StartDialogue();
                        };

                        // methodNo goes in the first callback slot and methodYes in the third,
                        // with the middle slot null. Each answer sets its state before
                        // StartDialogue so DialogueLogic picks the matching lines.
                        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(methodNo, null, methodYes, TalkState.YesNo, 0, true, false, true, transform, Vector2.up * 1.66f, null, null, null);
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Picks a dialogue key and an end callback from m_state, then plays the lines through the
        /// DialogueManager and waits for them to finish. In the None state the key stays empty and
        /// the callback stays null.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            Action endCallback = null;
            string key = string.Empty;

            switch (m_state)
            {
                case TavernState.Intro:
                    // After the greeting the bar is lowered and the state becomes Choice, so the
                    // next interaction offers yes or no.
                    endCallback = delegate
                    {
                        m_talking = false;
                        m_state = TavernState.Choice;
                        m_woodenBar.SetTrigger(c_woodenBarDown);
                        CancelThis(true);
                    };
                    key = "first";
                    break;
                case TavernState.Accept:
                    // m_talking is left true here, so OpenMenu keeps refusing input while the
                    // cutscene runs.
                    endCallback = delegate
                    {
                        m_state = TavernState.None;
                        m_woodenBar.SetTrigger(c_woodenBarUp);
                        CancelThis(true);
                        StartCoroutine(CutScene());
                    };
                    // The player is locked in place as soon as the accept dialogue begins, not
                    // just when the cutscene starts.
                    GameManager.Instance.Player.Stats.AllowMovement = false;
                    key = "acceptdrink";
                    break;
                case TavernState.Reject:
                    // Rejecting raises the bar and returns to Intro, so the player must hear the
                    // greeting again before the offer comes back.
                    endCallback = delegate
                    {
                        m_talking = false;
                        m_state = TavernState.Intro;
                        m_woodenBar.SetTrigger(c_woodenBarUp);
                        CancelThis(true);
                    };
                    key = "rejectdrink";
                    break;
            }

            // GetKeys turns the short key into the dialogue keys for this NPC, and the end
            // callback fires after the last line.
            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(endCallback, m_audioComponents, GetKeys(key)));
        }

        /// <summary>
        /// The ordered sequence after accepting. Each step waits for the previous one, such as the
        /// walk before the fade and the fade before the room switch. The end-screen state is
        /// written and saved only after the tavern scene is fully built.
        /// </summary>
        private IEnumerator CutScene()
        {
            var player = GameManager.Instance.Player;

            m_blocker.enabled = false;
            // Removes the blocking collider and this object's BoxCollider2D so the player can walk
            // past the counter and no further interaction with the barkeeper happens.
            Destroy(GetComponent<BoxCollider2D>());

            if (m_stare != null)
            {
                m_stare.SetActive(true);
            }

            // move player to target
            player.Stats.AllowMovement = false;
            // Only the x of the walk target is passed; the coroutine then polls HasMovementTarget
            // until the player arrives.
            player.Actions.MoveTo(m_walktarget.position.x, 0, CharacterSystem.WalkBehaviours.MoveToPlayer);

            // wait while he walks
            yield return new WaitUntil(() => !player.Stats.HasMovementTarget);

            // fade balck
            CameraManager.Instance.FadeOut(m_fadeDuration);

            // wait
            yield return new WaitForSeconds(m_fadeDuration);

            // The room switch happens while the screen is black, so the jump to the tavern room is
            // hidden.
            GameManager.Instance.CurrentRoom = VillageManager.Instance.SpawnTavernRoom;
            GameManager.Instance.CurrentRoom.EnterRoom();

            SpawnRandos();

            HandleUniqueCompanions();

            // The achievement call below reads m_friendsInTavern, so it has to stay after
            // SpawnRandos and HandleUniqueCompanions, which fill that count.
            SetPlayer(player);

            // call achievement manager to track entering the tavern
            AchievementManager.Instance.TrackEnterTavern(m_friendsInTavern);

            // correct camera x-size
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);
            CameraManager.Instance.SetCamSize(m_camSize);

            // set tavern camera
            CameraManager.Instance.VirtualCamera.Follow = null;
            // The camera stops following the player and is pinned at a fixed world position for
            // the seated tavern view. SetEndScreen uses the same values.
            CameraManager.Instance.VirtualCamera.ForceCameraPosition(new Vector3(-277.75f, -177.6f, -10), Quaternion.identity);

            // The camera fades back in over the finished scene before the data is saved and the
            // menu appears.
            CameraManager.Instance.FadeIn(m_fadeDuration);
            yield return new WaitForSeconds(m_fadeDuration);

            // ShowEndScreen
            DataManager.Instance.VillageData.EndScreen = VillageManager.EndScreenType.Tavern;

            // EndScreen is set to Tavern first, so the saved village data records that this run
            // ended in the tavern.
            VillageManager.Instance.SaveAll();
            DataManager.Instance.VillageData.Save();
            DataManager.Instance.GameData.Save();
            DataManager.Instance.GlobalSettings.Save();

            ShowEndscreenMenu();
        }

        /// <summary>
        /// Turns the live player into a seated figure. It parents the player to the seat transform
        /// with zero offset and unit scale, which also removes any left-facing flip. It then stops
        /// blinking and the salsa, plays the sit-down animation and hides effects. Finally it
        /// stashes held items, freezes physics and turns off dialogue and comments.
        /// </summary>
        void SetPlayer(CharacterSystem.Player player)
        {
            // set parent
            player.transform.SetParent(m_playerPosition);

            // set local postion
            player.transform.localPosition = Vector3.zero;

            // set local scale
            player.transform.localScale = Vector3.one;

            // reset body parts
            player.Components.Animator.DeativateBlinkBool();
            player.Components.Animator.DeactivateSalsa();

            // play sitting anim
            player.Components.Animator.PlayAnimationState("sitdown", 2);
            // The SitDown bool is set as well as the state being played, presumably so the
            // animator's transitions keep the sitting pose.
            player.Components.Animator.AnimatorComponent.SetBool("SitDown", true);

            // clear effects
            player.Components.ColorReplacer.ClearEffect.SetActive(false);
            player.Components.ColorReplacer.StrengthFX.SetActive(false);
            player.Components.ColorReplacer.SpeedFX.SetActive(false);
            player.Components.ShowEquipFX = false;

            foreach (var fx in player.Components.ColorReplacer.m_hitGroundFX)
            {
                fx.gameObject.SetActive(false);
            }

            // handle statuseffects
            player.StatusEffects.RemoveStatusEffect(CharacterSystem.Status.Poisoned);

            // The equipped weapon is kept in WeaponFrontTemp, removed from the hand and hidden, so
            // the item object survives but does not show.
            if (player.Stats.HasWeapon)
            {
                player.Utilities.WeaponFrontTemp = player.Stats.WeaponItem;
                player.Actions.EquipWeapon(null);
                player.Utilities.WeaponFrontTemp.gameObject.SetActive(false);
            }

            if (player.Stats.HasSecondItem)
            {
                player.Utilities.WeaponBackTemp = player.Stats.ItemInSecondHand;
                player.Actions.DropItemInBackHand(false);
                player.Utilities.WeaponBackTemp.gameObject.SetActive(false);
            }

            player.Utilities.ForceStandardEyeTarget = true;
            // With a kinematic body, gravity and collisions no longer move the player out of the
            // seat.
            player.Components.Rigidbody.isKinematic = true;

            // stop dialoguing
            player.Components.DialogueManager.IdleAllowed = false;
            // The player's dialogue manager is disabled and commenting is blocked; UpdateInput
            // then applies the changed player settings.
            player.Components.DialogueManager.enabled = false;
            player.Stats.CommandPattern.CanComment = false;
            player.Utilities.UpdateInput();
        }


        /// <summary>
        /// Opens the end screen with two actions and the text from GetBarText. The first action
        /// loads the main menu. The second prepares village data for a fresh run and loads the
        /// tavern intro scene.
        /// </summary>
        private void ShowEndscreenMenu()
        {
            UnityEngine.Events.UnityAction restartAction = delegate
            {
                // Despite the name restartAction, this path only loads the main menu and changes
                // no saved data.
                StartCoroutine(LoadScene(VillageManager.LoadScene.MainMenu));
            };

            UnityEngine.Events.UnityAction newGameAction = delegate
            {
                // Clears the tavern end screen so a reload does not show it again.
                DataManager.Instance.VillageData.EndScreen = VillageManager.EndScreenType.None;

                // Stuffs
                if (DataManager.Instance.VillageData.AlvaSavedRun)
                {
                    // A run in which Alva was saved unlocks Alva permanently before the per-run
                    // flags are cleared below.
                    DataManager.Instance.VillageData.Alva = true;
                }

                // reset saved runs
                DataManager.Instance.VillageData.AlvaSavedRun = false;
                DataManager.Instance.VillageData.AlvaSavedRun = false;
                DataManager.Instance.VillageData.SobuSavedRun = false;
                DataManager.Instance.VillageData.HubertSavedRun = false;
                DataManager.Instance.VillageData.HubertHappyRun = false;

                // interest
                DataManager.Instance.VillageData.InterestPayed = false;

                // reset status
                DataManager.Instance.VillageData.HubertMood = CharacterSystem.CharacterStats.LoyalityLevel.Postal;

                // Only VillageData is saved here, before the scene load begins.
                DataManager.Instance.VillageData.Save();
                StartCoroutine(LoadScene(VillageManager.LoadScene.TavernIntro));
            };

            UIManager.Instance.ShowEndScreen(restartAction, newGameAction, GetBarText());
        }

        /// <summary>
        /// Builds the end-screen text from localized pieces. The start and end pieces are always
        /// present, and in between comes either the no-rescue line or lines for Hubert, Sobu, Alva
        /// and the rando count. Each piece ends with a newline from LocalizeString.
        /// </summary>
        private string GetBarText()
        {
            string text = string.Empty;

            // write start
            text += LocalizeString("tavern_start");

            // write interaction
            if (m_friendsInTavern == 0)
            {
                // Uses m_friendsInTavern, so the tavern scene must be built before this text is
                // requested.
                text += LocalizeString("tavern_norescue");
            }
            else
            {
                string friendDegree = string.Empty;
                var status = DataManager.Instance.VillageData.HubertMood;

                // If Hubert is healed, his mood is capped at Good and then lowercased into the
                // key. For example, a mood of Good gives "tavern_hubertgood". This relies on the
                // LoyalityLevel values being ordered.
                if (DataManager.Instance.VillageData.HubertsHealed)
                {
                    if (status > CharacterSystem.CharacterStats.LoyalityLevel.Good)
                        status = CharacterSystem.CharacterStats.LoyalityLevel.Good;

                    friendDegree = status.ToString().ToLower();
                    text += LocalizeString("tavern_hubert" + friendDegree);
                }
                else if (DataManager.Instance.VillageData.HubertSavedRun)
                {
                    // If Hubert is saved but not healed, his mood is raised to at least Medium,
                    // giving "tavern_hubertmedium" for any lower mood.
                    if (status < CharacterSystem.CharacterStats.LoyalityLevel.Medium)
                        status = CharacterSystem.CharacterStats.LoyalityLevel.Medium;

                    friendDegree = status.ToString().ToLower();
                    text += LocalizeString("tavern_hubert" + friendDegree);
                }
                else
                {
                    text += LocalizeString("tavern_nohubert");
                }

                if (DataManager.Instance.VillageData.SobuTavern)
                {
                    text += LocalizeString("tavern_sobu");
                }

                if (DataManager.Instance.VillageData.AlvaTavern)
                {
                    text += LocalizeString("tavern_alva");
                }

                friendDegree = string.Empty;
                // Buckets the rando count into a key suffix. 1 and 2 are exact, and larger counts
                // take the highest threshold they reach: for example, 7 gives "5" and 23 gives
                // "20". A count of 0 leaves the suffix empty, giving the key "tavern_rando".
                if (DataManager.Instance.VillageData.RandoData.Count == 1)
                {
                    friendDegree = 1.ToString();
                }
                else if (DataManager.Instance.VillageData.RandoData.Count == 2)
                {
                    friendDegree = 2.ToString();
                }
                else if (DataManager.Instance.VillageData.RandoData.Count >= 20)
                {
                    friendDegree = 20.ToString();
                }
                else if (DataManager.Instance.VillageData.RandoData.Count >= 15)
                {
                    friendDegree = 15.ToString();
                }
                else if (DataManager.Instance.VillageData.RandoData.Count >= 10)
                {
                    friendDegree = 10.ToString();
                }
                else if (DataManager.Instance.VillageData.RandoData.Count >= 5)
                {
                    friendDegree = 5.ToString();
                }
                else if (DataManager.Instance.VillageData.RandoData.Count >= 3)
                {
                    friendDegree = 3.ToString();
                }

                // This line is added even when friends are present but no randos were rescued,
                // using the bare "tavern_rando" key.
                text += LocalizeString("tavern_rando" + friendDegree);
            }

            // write end
            text += LocalizeString("tavern_end");

            // send
            return text;
        }

        /// <summary>
        /// Seats the rescued randos in shuffled order, one per RandoTavernSpot, until the spots or
        /// the data run out. Each figure is dressed from its saved data and then stripped down to a
        /// static, animated figure.
        /// </summary>
        void SpawnRandos()
        {
            var data = UtilityFunctions.ShuffleList(DataManager.Instance.VillageData.RandoData);
            // Every rescued rando is counted, even those that get no seat. For example, 12 randos
            // and 8 spots seat 8 but add 12.
            m_friendsInTavern += data.Count;

            // iterate over positions or data
            for (int i = 0; i < m_randoPositions.Length; i++)
            {
                // Stops once all data entries are seated when there are fewer randos than spots.
                if (i >= data.Count || i >= m_randoPositions.Length)
                    break;

                // instantiate character
                var e = Instantiate(m_randoPrefab,
                                    m_randoPositions[i].transform.position,
                                    Quaternion.identity,
                                    m_randoPositions[i].transform);

                // Turn off equip fx
                e.Components.ShowEquipFX = false;

                // drop all equipped items
                if (e.Stats.HasHelmet)
                {
                    // Items the prefab starts with are taken off and the dropped copies destroyed,
                    // so only what ApplyRandoDataInstance puts on stays visible.
                    e.Actions.UnequipHelmet();
                    Destroy(e.Stats.LastDroppedItem.gameObject);
                }

                if (e.Stats.HasArmor)
                {
                    e.Actions.UnequipArmor();
                    Destroy(e.Stats.LastDroppedItem.gameObject);
                }

                if (e.Stats.HasWeapon)
                {
                    e.Actions.EquipWeapon(null);
                    Destroy(e.Stats.LastDroppedItem.gameObject);
                }

                // init group members
                var rando = e.GetComponentInChildren<CompanionRandomizer>();
                rando.RandoDataInstance = data[i];
                rando.ApplyRandoDataInstance();

                // set anims
                e.Components.Animator.AnimatorComponent.runtimeAnimatorController = m_randoAnimator;
                // Each seated rando gets a random value between 0 and the spot's MaxBlend on its
                // blend parameter, so figures in the same pose vary. It then plays the animation
                // state that the spot names.
                e.Components.Animator.AnimatorComponent.SetFloat(m_randoPositions[i].BlendParam, UnityEngine.Random.Range(0, m_randoPositions[i].MaxBlend));
                e.Components.Animator.PlayAnimationState(m_randoPositions[i].Anim.ToString(), 0);

                // Destroy non-essential components
                Destroy(e.Components.Rigidbody);
                // Unity runs Destroy at the end of the frame, so the setup above still works.
                // Afterwards no physics, dialogue trigger or Character logic runs on the seated
                // figure.
                Destroy(e.Components.Animator);
                Destroy(e.gameObject.GetComponentInChildren<DialogueTrigger>().gameObject);
                Destroy(e);
            }
        }

        /// <summary>
        /// Shows Alva, Hubert and Sobu only when their village flags say they reached the tavern,
        /// and adds one to the friend count for each one shown.
        /// </summary>
        void HandleUniqueCompanions()
        {
            m_alva.SetActive(DataManager.Instance.VillageData.AlvaTavern);

            if (DataManager.Instance.VillageData.AlvaTavern)
                m_friendsInTavern++;

            m_hubert.SetActive(DataManager.Instance.VillageData.HubertsHealed);

            if (DataManager.Instance.VillageData.HubertsHealed)
                m_friendsInTavern++;

            m_sobu.SetActive(DataManager.Instance.VillageData.SobuTavern);

            if (DataManager.Instance.VillageData.SobuTavern)
                m_friendsInTavern++;
        }

        /// <summary>
        /// Fades the screen out for one second and then loads the scene, so the cut is hidden.
        /// </summary>
        IEnumerator LoadScene(VillageManager.LoadScene scene)
        {
            SceneFadeManager.Instance.FadeOut(1);
            yield return new WaitForSeconds(1);
            SceneLoader.LoadSceneByName(scene);
        }

        /// <summary>
        /// Builds the seated tavern scene right away for the current room, with no walk, fade, room
        /// switch or saving. It then opens the end screen menu.
        /// </summary>
        public void SetEndScreen()
        {
            var player = GameManager.Instance.Player;
            player.Stats.AllowMovement = false;

            // Companions are handled before randos here, unlike in CutScene. The friend count ends
            // the same, since both only add to it.
            HandleUniqueCompanions();
            SpawnRandos();
            SetPlayer(player);

            // correct camera x-size
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);
            CameraManager.Instance.SetCamSize(m_camSize);

            // set tavern camera
            CameraManager.Instance.VirtualCamera.Follow = null;
            CameraManager.Instance.VirtualCamera.ForceCameraPosition(new Vector3(-277.75f, -177.6f, -10), Quaternion.identity);

            ShowEndscreenMenu();
        }

        /// <summary>
        /// Tells VillageManager listeners that the barkeeper is gone; this also runs when Start
        /// destroys it after the tower is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            VillageManager.Instance.OnDestroy?.Invoke();
        }

        /// <summary>
        /// Stores the player's inventory in GameData only when the player is Wanst or Monster, and
        /// always returns true.
        /// </summary>
        public bool Save()
        {
            if(GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst ||
               GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Monster)
            {
                DataManager.Instance.GameData.Inventory = GameManager.Instance.Player.Utilities.GetPlayerInventory();
            }

            return true;
        }

        /// <summary>
        /// Looks up the key in the UI localization dictionary and returns the text for the current
        /// language. A newline is always appended, so pieces joined in GetBarText each end their
        /// own line.
        /// </summary>
        internal static string LocalizeString(string key)
        {
            string text = string.Empty;
            GlobalSettings.LocalizedTexts localizedTexts;

            if (DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue(key, out localizedTexts))
            {
                text = localizedTexts.GetText(DataManager.Instance.GlobalSettings.TextLanguage);
            }
            else
            {
                // A missing key is logged, and only the newline is returned, so the end screen
                // gets an empty line.
                DebugX.Log("Something went wrong! Check key " + key, DebugX.Team.All, null);
            }

            // Environment.NewLine is "\r\n" on Windows and "\n" on other platforms.
            text += Environment.NewLine;
            return text;
        }
    }
}
