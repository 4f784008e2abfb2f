/*
 * Runs a companion NPC's conversations with the player. It covers the first meeting and join
 * question, a captive's call for help, and a two-stage talk menu offering stay/follow, a special
 * ability and small talk. It also covers the NPC's own initiatives: suggesting a door and
 * demanding gold. The base DialogueTrigger calls DialogueLogic, ExternalDialogue and OpenMenu.
 * These route into the Start… methods, which set DialogueManager's current dialogue and partner
 * and start a coroutine. That coroutine chains PlayDialogueRoutine calls whose completion
 * callbacks open the next InteractionWindow or end the conversation. The three action fields are
 * shared by every menu and rebuilt before each window opens. Two watchdog coroutines, look-at and
 * inactivity, end the conversation when the player turns away or idles, and CancelThis stops both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

/// <summary>
/// This script is added to companions so they can feature their own dialogue/interaction paths
/// </summary>
public class CompanionDialogueTrigger : DialogueTrigger
{
    #region FIELDS
    /// <summary>
    /// Character whose stats decide every branch below; Start registers this trigger on its
    /// components, so it must be assigned before Start runs.
    /// </summary>
    [SerializeField] private Character m_character;
    /// <summary>
    /// Seconds the talk prompt and the stay/follow menu stay open, and the delay before OnTalkedTo
    /// fires; Talk replaces it with 0 when DialogueManager.KeepMenuOpen is set.
    /// </summary>
    [SerializeField] private float m_openMenuTime = 3f;

    [Header("If dialogue trigger is somewhere else for the help dialogue")]
    [SerializeField] private bool m_callForHelp = false;
    /// <summary>
    /// Box offset used once the companion is helped or grouped; it is also the offset given to any
    /// non-box collider in both layouts.
    /// </summary>
    [SerializeField] private Vector2 m_onCharacterOffset;
    [SerializeField] private Vector2 m_onCharacterSize;
    /// <summary>
    /// Box layout for a free companion who has not yet joined the player group.
    /// </summary>
    [SerializeField] private Vector2 m_nonCaptiveOffset;
    [SerializeField] private Vector2 m_nonCaptiveSize;

    [Header("Alva options")]
    [SerializeField] private List<LuckyTower.Utilities.WeightedElement<PickupItem>> m_potionPool;
    /// <summary>
    /// Shown read-only in the inspector; GivePotion instantiates a fresh copy by ItemID, and the
    /// death handler adds this one to the loot if it was never given.
    /// </summary>
    [SerializeField, ReadOnly] private PickupItem m_potion1;
    [SerializeField, ReadOnly] private PickupItem m_potion2;
    /// <summary>
    /// Set when the matching potion is handed over, so the death handler does not also drop it as
    /// loot.
    /// </summary>
    private bool m_usedPotion1;
    private bool m_usedPotion2;

    /// <summary>
    /// Seconds the player has to answer a persuasion or door-initiative menu before the neutral
    /// answer is played for them.
    /// </summary>
    private float m_autoShrugDelay = 7f;

    /// <summary>
    /// Member names are interpolated into localisation keys by GetBaseDialogueKeys, so renaming one
    /// changes which lines are looked up.
    /// </summary>
    public enum BaseDialogueTypes
    {
        None,
        Address,
        AskJoin,
        RejectJoin,
        AcceptJoin,
        AddParty,
        Stay,
        Follow,
        AddressCaptive,
        AddPartyCaptive,
    }

    /// <summary>
    /// Also used as a key segment by GetSmallTalkKeys; LoyalityCheck falls back to Regular unless a
    /// 20% roll succeeds.
    /// </summary>
    public enum SmallTalkTypes
    {
        None,
        Regular,
        Captive,
        Nude,
        LoyalityCheck,
    }

    /// <summary>
    /// Steps of a special-ability conversation, used as key segments by SpecialAbilityKeys;
    /// Success, Sceptical, Again and OrderSuccess also get a loyalty-level suffix.
    /// </summary>
    public enum EnterDoorSteps
    {
        None,
        Start,
        Success,
        Sceptical,
        Shrug,
        Persuade,
        Order,
        OrderSuccess,
        Attack,
        Again,
    }

    /// <summary>
    /// Menu callbacks shared by Talk, DontTalk, SendInRoom and GivePotion; they are multicast
    /// delegates, so += appends steps and each builder nulls them first.
    /// </summary>
    private Action action1;
    private Action action2;
    private Action action3;
    /// <summary>
    /// Set after the first captive address; from then on OpenMenu goes straight to the join
    /// question and DialogueLogic no longer starts the address.
    /// </summary>
    private bool m_talkedToCaptive = false;
    /// <summary>
    /// True once the balcony hatch is open, either at Start or via OnHatchOpen; until then Talk on
    /// a balcony only offers Stay in its first slot.
    /// </summary>
    private bool m_jumpedBalconyHatch = false;

    /// <summary>
    /// Loyalty strictly above this skips persuasion: 7 obeys at once, 6 gets the sceptical line and
    /// the player menu.
    /// </summary>
    private int m_loyalityThreshold = 6;

    /// <summary>
    /// Starting persuasion chance and per-failure increment: Medium starts at 0.10 and gains 0.05,
    /// Bummed and Angry start at 0.30 and gain 0.10, any other level gets 1.
    /// </summary>
    private float m_baseChanceMedium = 0.10f;
    private float m_baseIncrementMedium = 0.05f;
    private float m_baseChanceBummed = 0.30f;
    private float m_baseIncrementBummed = 0.10f;

    /// <summary>
    /// Seconds after thrown coins before the gold auto-shrug fires; every coin the NPC receives
    /// stops that timer.
    /// </summary>
    private float m_demandGoldTimer = 10;
    /// <summary>
    /// Kept in a field so an earlier gold listener can be removed before a new one is added, and
    /// the listener can remove itself after the last coin.
    /// </summary>
    private UnityAction m_receiveGoldListener;

    /// <summary>
    /// Handle of whichever auto-answer coroutine is running; each menu overwrites it, and every
    /// answer stops it so the automatic neutral reply does not also play.
    /// </summary>
    private Coroutine m_autoShrug;
    /// <summary>
    /// Watchdogs started by Talk; CancelThis and the ability menus stop them and clear the handles.
    /// </summary>
    private Coroutine m_lookAtRoutine;
    private Coroutine m_inactiveRoutine;

    /// <summary>
    /// WaitUntil coroutine that re-registers this trigger as external once the hub condition holds.
    /// </summary>
    private Coroutine m_externalTriggerCheck;
    /// <summary>
    /// Built once in Start so the same delegate instance can later be removed from the player's
    /// OnEnterDoor.
    /// </summary>
    private Action<Door> m_cancelExternalTriggerAction;
    /// <summary>
    /// Death handler that removes the door handler if the companion dies while the external wait is
    /// pending.
    /// </summary>
    private Action m_cancelCancelAction;

    /// <summary>
    /// Chance for a persuasion to succeed; reset by SpecialAbilityDialogue and raised after each
    /// failed persuasion.
    /// </summary>
    private float m_currentSuccessChance;

    /// <summary>
    /// Sprite identifiers GetPotionSprite hands to the potion menu.
    /// </summary>
    private string m_alcohol = "potion_alcohol";
    private string m_death = "potion_death";
    private string m_gold = "potion_gold";
    private string m_poison = "potion_poison";
    private string m_speed = "potion_speed";
    private string m_strength = "potion_strength";
    private string m_transform = "potion_transform";
    #endregion

    #region PROPERTIES
    public Character Character => m_character;
    public bool JumpedBalconyHatch
    {
        get => m_jumpedBalconyHatch;
        set => m_jumpedBalconyHatch = value;
    }
    #endregion

    #region BASE METHODS
    // Start is called before the first frame update
    public override void Start()
    {
        // The base setup runs first, then this trigger is registered on the character.
        base.Start();

        // SET COMPANION TO CHARACTER
        m_character.Components.DialogueTrigger = this;

        // DEACTIVATE IN CASE OF EVELIUS
        if (m_character.Stats.Evil)
        {
            // Evil companions are switched off and never talk; the early return skips every
            // subscription below.
            DialogueOptions.CanTalkToDuringDialogue = false;
            gameObject.SetActive(false);
            return;
        }

        // IN A DUND ROOM CHECK FOR BALCONY STATUS
        if (!m_character.Stats.Captive && GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.Balcony))
        {
            // If the hatch is already open the flag is set now; otherwise it is set when the hatch
            // opens later.
            if (SegmentManager.Instance.Balcony.GetComponent<BalconyGenerator>().Hatch.IsOpen)
                m_jumpedBalconyHatch = true;
            else
                SegmentManager.Instance.Balcony.GetComponent<BalconyGenerator>().Hatch.OnHatchOpen += () => { m_jumpedBalconyHatch = true; };
        }

        // A free companion gets the pre-group collider layout, which turns into the helped layout
        // if it is already grouped; captives keep the serialized layout until helped or freed.
        if (!m_character.Stats.Captive)
        {
            // SET DIALOGUE TRIGGER AFTER PLAYERGROUP OR HELP
            SetDialogueTriggerBeforePlayerGroup();
        }

        // On death the trigger is hidden and unregistered so DialogueManager no longer picks it.
        m_character.Actions.OnDeath += () =>
        {
            gameObject.SetActive(false);
            DialogueManager.RemoveDialogueTrigger(this);
        };

        // Only Alva carries potions; the extra death handler drops whichever of the two were never
        // given.
        if (m_character.CharacterName == LocaDatabase.Characters.Alva)
        {
            m_potion1 = LuckyTower.Utilities.WeightedElement<PickupItem>.GetRandomElement(m_potionPool);
            m_potion2 = LuckyTower.Utilities.WeightedElement<PickupItem>.GetRandomElement(m_potionPool);
            m_character.Actions.OnDeath += () =>
            {
                if (!m_usedPotion1)
                    m_character.Components.Loot.AddLoot(m_potion1.gameObject);
                if (!m_usedPotion2)
                    m_character.Components.Loot.AddLoot(m_potion2.gameObject);
            };
        }

        // Cancels a pending external-dialogue wait when the player enters a door. It stops the
        // wait, drops this trigger from ExternalTriggers if listed, and unsubscribes itself and
        // its death counterpart so it runs at most once per registration.
        m_cancelExternalTriggerAction = (x) =>
        {
            if (m_externalTriggerCheck != null)
                StopCoroutine(m_externalTriggerCheck);
            m_externalTriggerCheck = null;
            if (DialogueManager.ExternalTriggers.Contains(this))
            {
                DebugX.Log("removing external trigger on enter door", DebugX.Team.Braretra);
                DialogueManager.ExternalTriggers.Remove(this);
            }
            else
                DebugX.Log("no external triggers to remove on enter door", DebugX.Team.Braretra);
            GameManager.Instance.Player.Actions.OnEnterDoor -= m_cancelExternalTriggerAction;
            m_character.Actions.OnDeath -= m_cancelCancelAction;
        };
    }
    #endregion

    #region ABSTRACT METHODS
    /// <summary>
    /// Runs only for non-evil companions while no hunt is on and the player character is Wanst. A
    /// captive calling for help plays the help call, turns toward the player and walks to the wall.
    /// A companion never met and not yet addressed as a captive gets the address dialogue instead.
    /// </summary>
    protected override IEnumerator DialogueLogic()
    {
        if (!m_character.Stats.Evil && !LuckyTower.Evelius.EveliusHunter.OnTheHunt && Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Wanst)
        {
            if (m_character.Stats.Captive && m_callForHelp)
            {
                CallHelp();
                m_character.Components.Animator.SetAnimatorParameter("PlayerDetected", true);
                m_character.Actions.WalkToWall();
            }
            else if (!m_character.Stats.InPlayerGroup && !m_character.Stats.MetPlayer && !m_talkedToCaptive)
            {
                StartBaseDialogue(this.m_character, m_character.Stats.Captive ? BaseDialogueTypes.AddressCaptive : BaseDialogueTypes.Address);
                // Declared null first so the lambda can refer to itself and unsubscribe after one
                // exit.
                Action ExitHandler = null;
                ExitHandler = () =>
                {
                    CancelThis();
                    OnExitAction -= ExitHandler;
                };
                OnExitAction += ExitHandler;
                if (!m_character.Stats.Captive)
                    SetDialogueTriggerAfterHelp();
            }
        }

        // A single yield; the coroutine ends one frame later with no further work.
        yield return null;
    }

    /// <summary>
    /// Entry for conversations the NPC starts. Evil or hunted companions do nothing, captives
    /// calling for help play the help call, and a door transition cancels at once. Away from a
    /// valid hub the trigger waits and retries; in one it tries mood dialogue first, then the gold
    /// demand.
    /// </summary>
    protected override void ExternalDialogue()
    {
        if (m_character.Stats.Evil || LuckyTower.Evelius.EveliusHunter.OnTheHunt)
            return;

        if (m_character.Stats.Captive && m_callForHelp)
        {
            CallHelp();
            m_character.Components.Animator.SetAnimatorParameter("PlayerDetected", true);
            m_character.Actions.WalkToWall();
            return;
        }

        // Reaching here mid door-entry is logged with frame, coroutine and hub state, then the
        // dialogue is cancelled.
        if (GameManager.Instance.InEnterDoor)
        {
            DebugX.LogError($"If NOT in a Hubroom (or on the way out): Please tell Braretra, that he was right {Time.frameCount}: " +
                $"starting external dialogue. Coroutine running: {m_externalTriggerCheck != null} Current Dialogue Trigger this? {DialogueManager.CurrentDialogueTrigger == this} " +
                $"Hubroom check: {HubroomCheckForSpecialAbility()}", Color.yellow, DebugX.Team.All, gameObject);
            CancelThis();
            return;
        }

        DebugX.Log($"{Time.frameCount}: trying to start external dialogue", DebugX.Team.Braretra);

        // Not yet at a usable hub position: cancel, restart the wait, and rejoin ExternalTriggers
        // once HubroomCheckForSpecialAbility turns true. Entering a door before then fires
        // m_cancelExternalTriggerAction instead.
        if (!HubroomCheckForSpecialAbility())
        {
            CancelThis();

            if (m_externalTriggerCheck != null)
                StopCoroutine(m_externalTriggerCheck);

            m_externalTriggerCheck = UtilityFunctions.WaitUntil(() => HubroomCheckForSpecialAbility(), () =>
            {
                DialogueManager.ExternalTriggers.Add(this);
                GameManager.Instance.Player.Actions.OnEnterDoor -= m_cancelExternalTriggerAction;
                m_character.Actions.OnDeath -= m_cancelCancelAction;
                m_externalTriggerCheck = null;
            });

            GameManager.Instance.Player.Actions.OnEnterDoor += m_cancelExternalTriggerAction;
            // Replaced on each wait; it only removes the door handler, and both are unsubscribed
            // when the wait succeeds.
            m_cancelCancelAction = () => GameManager.Instance.Player.Actions.OnEnterDoor -= m_cancelExternalTriggerAction;
            m_character.Actions.OnDeath += m_cancelCancelAction;

            return;
        }

        // Set before the checks below, so it is also set when neither dialogue starts.
        DialogueOptions.Talking = true;

        // Mood dialogue has priority: the gold demand is checked only once the NPC has had its
        // dialogue at the current mood.
        if (m_character.Stats.HadDialogueAtCurrentMood() == false)
        {
            StartSpecialAbilityInitiativeDialogue(m_character);
            return;
        }

        if (m_character.Utilities.CheckGoldDemand() != 0)
        {
            StartDemandGoldDialogue(m_character);
            return;
        }
    }

    /// <summary>
    /// Returns true when this trigger handled the interaction itself. A grouped companion not in
    /// help-call state gets the full Talk menu when it owns the conversation and the stay/follow
    /// menu otherwise. An addressed captive gets the join question, and a met but ungrouped
    /// companion rejoins the group.
    /// </summary>
    protected override bool OpenMenu()
    {
        if (m_character.Stats.Evil || LuckyTower.Evelius.EveliusHunter.OnTheHunt)
            return false;

        // Excludes only a captive still calling for help; every other grouped companion is handled
        // here.
        if (!m_character.Stats.Captive || !m_callForHelp)
        {
            if (m_character.Stats.InPlayerGroup)
            {
                if (DialogueManager.CurrentDialogueTrigger == this)
                    Talk();
                else
                    DontTalk();
                return true;
            }
        }

        // Second interaction after the captive address opens the join question.
        if (this.m_talkedToCaptive)
        {
            this.AddPartyPlayerInput(m_character, m_character.Stats.Captive);
            return true;
        }

        // Rejoins with its previous follow state, and opens Talk only when this trigger already
        // owns the conversation.
        if (!m_character.Stats.InPlayerGroup && m_character.Stats.MetPlayer)
        {
            Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(m_character, m_character.Stats.WasFollowing);

            if (DialogueManager.CurrentDialogueTrigger == this)
            {
                Talk();
                return true;
            }
        }
        // IF NPC ADDED TO PARTY BY OTHER NPC'S
        else if (DialogueManager.InDialogue && !m_character.Stats.InPlayerGroup && !m_character.Stats.MetPlayer && !m_talkedToCaptive && !m_character.Stats.Captive)
        {
            Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(m_character, true);
            CancelThis();
        }

        // Any path that reaches here reports the interaction as not handled.
        return false;
    }
    #endregion

    #region FUNCTIONS

    /// <summary>
    /// Besides the base cancel, stops both watchdogs and clears their handles so Talk and the
    /// ability menus start from a clean state.
    /// </summary>
    public override void CancelThis(bool cancelInManager = true)
    {
        base.CancelThis(cancelInManager);

        if (m_lookAtRoutine != null)
        {
            StopCoroutine(m_lookAtRoutine);
            m_lookAtRoutine = null;
        }

        if (m_inactiveRoutine != null)
        {
            StopCoroutine(m_inactiveRoutine);
            m_inactiveRoutine = null;
        }
    }

    /// <summary>
    /// Stops the pending auto answer but leaves the handle set.
    /// </summary>
    public void CancelShrug()
    {
        if (m_autoShrug != null)
            StopCoroutine(m_autoShrug);
    }

    /// <summary>
    /// Plays a random captive idle line, then switches to the helped collider layout and calls
    /// ResetRoutine(false).
    /// </summary>
    private void CallHelp()
    {
        var keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{m_character.CharacterName}_idlecaptive");

        AudioComponents.TalkOver = true;
        StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
        {
            SetDialogueTriggerAfterHelp();
            ResetRoutine(false);
        }, m_character.Components.AudioComponents, keys));
    }

    /// <summary>
    /// Two-stage menu. The first window is a timed TalkPrompt whose three slots all run the same
    /// lambda; that lambda takes over the conversation and opens the real menu built by
    /// TalkRoutine. Each prompt slot also restarts the inactivity watchdog, and both watchdogs are
    /// restarted on every call.
    /// </summary>
    private void Talk()
    {
        DialogueManager.DialoguePartner = m_character;
        Player.CurrentPlayer.Actions.OnDialogue?.Invoke();

        // Local functions so they can be appended to the slot delegates below.
        void cancelInactive()
        {
            if (m_inactiveRoutine != null)
            {
                StopCoroutine(m_inactiveRoutine);
                m_inactiveRoutine = null;
            }
        }
        void restartInactive()
        {
            if (m_inactiveRoutine != null)
                StopCoroutine(m_inactiveRoutine);
            m_inactiveRoutine = StartCoroutine(WaitForInactivePlayer());
        }

        action1 = action2 = action3 = null;
        // All three prompt slots share one lambda: whichever button is pressed leads to the same
        // full menu.
        action1 = action2 = action3 = () =>
        {
            // Interrupts a playing dialogue, or a conversation owned by another companion, before
            // this trigger takes over.
            if (DialogueManager.InDialogue || (DialogueManager.CurrentDialogueTrigger.GetType() == typeof(CompanionDialogueTrigger) && DialogueManager.CurrentDialogueTrigger != this))
                DialogueManager.Interrupt(false);
            DialogueManager.CurrentDialogueTrigger = this;
            DialogueManager.DialoguePartner = m_character;

            Player.CurrentPlayer.Utilities.TalkToCharacter = m_character;

            void TalkRoutine()
            {
                // Clears the prompt's delegates so the full menu is built from scratch.
                action1 = action2 = action3 = null;
                TalkState state = TalkState.None;

                // On a balcony before the hatch opens, slot 1 only orders Stay and the other slots
                // just restore follow state.
                if (GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.Balcony) && m_jumpedBalconyHatch == false)
                {
                    state = TalkState.Balcony;

                    action1 += () =>
                    {
                        StartBaseDialogue(m_character, BaseDialogueTypes.Stay);
                        m_dialogueOptions.Talking = true;
                    };
                    action2 += () => { Player.CurrentPlayer.Stats.ResetFollowAfterDialouge(); };
                    action3 += () => { Player.CurrentPlayer.Stats.ResetFollowAfterDialouge(); };
                }
                else
                {
                    // Slot 1 toggles the current order: a following companion is told to stay,
                    // otherwise to follow, with the order feedback shown either way.
                    if (m_character.Stats.Following)
                    {
                        action1 += () =>
                        {
                            StartBaseDialogue(m_character, BaseDialogueTypes.Stay);
                            m_dialogueOptions.Talking = true;
                            StartCoroutine(PlayOrderFeedback(true));
                        };
                    }
                    else
                        action1 += () =>
                        {
                            StartBaseDialogue(m_character, BaseDialogueTypes.Follow);
                            m_dialogueOptions.Talking = true;
                            StartCoroutine(PlayOrderFeedback(false));
                        };

                    // SingleHub when standing in a usable dungeon hub. There slot 2 depends on the
                    // character: Alva gives a potion, Sobu shows the correct door, Hubert and all
                    // others are sent through a door.
                    state = this.HubroomCheckForSpecialAbility() ? TalkState.SingleHub : TalkState.Interact;

                    if (state == TalkState.SingleHub)
                    {
                        switch (m_character.CharacterName)
                        {
                            case LocaDatabase.Characters.Hubert:
                                action2 += () => { this.SendInRoom(m_character); };
                                break;
                            case LocaDatabase.Characters.Alva:
                                state = TalkState.Potion;
                                action2 += () => { this.GivePotion(m_character); };
                                break;
                            case LocaDatabase.Characters.Sobu:
                                state = TalkState.CorrectDoor;
                                action2 += () => { this.ShowCorrectDoor(m_character); };
                                break;
                            default:
                                action2 += () => { this.SendInRoom(m_character); };
                                break;
                        }
                        // Set after the ability step, because the step replaces the menu and
                        // starts its own dialogue.
                        action2 += () => { m_dialogueOptions.Talking = true; };
                    }
                    else if (m_character.CharacterName == LocaDatabase.Characters.Alva)
                    {
                        state = TalkState.Potion;
                        action2 += () => { GivePotion(m_character); };
                        action2 += () => { m_dialogueOptions.Talking = true; };
                    }
                    else
                        action2 += () => { Player.CurrentPlayer.Stats.ResetFollowAfterDialouge(); };

                    // Priority for small talk type: Captive, then LoyalityCheck if loyalty
                    // changed, then Nude when the player has no armor, else Regular.
                    action3 += () => { StartSmallTalk(this.m_character, m_character.Stats.Captive ? SmallTalkTypes.Captive : m_character.Stats.LoyalityChanged ? SmallTalkTypes.LoyalityCheck : !Player.CurrentPlayer.Stats.HasArmor ? SmallTalkTypes.Nude : SmallTalkTypes.Regular); };
                    action3 += () => { m_dialogueOptions.Talking = true; };
                }

                // Slots 1 and 3 end in a dialogue, so both watchdogs are stopped.
                action1 += cancelInactive;
                action1 += () =>
                {
                    if (m_lookAtRoutine != null)
                        StopCoroutine(m_lookAtRoutine);
                    m_lookAtRoutine = null;
                };
                // Runs after the ability step has stopped the watchdogs, so the follow-up menu
                // gets a fresh inactivity timer while the look-at watchdog stays stopped.
                action2 += restartInactive;
                action3 += cancelInactive;
                action3 += () =>
                {
                    if (m_lookAtRoutine != null)
                        StopCoroutine(m_lookAtRoutine);
                    m_lookAtRoutine = null;
                };

                // OPEN MENU
                Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
                Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(action1, action2, action3, state, 0f, false, m_character.Stats.Following, true);
            }

            TalkRoutine();
        };
        // Appended after the shared lambda, so pressing a prompt button also resets the idle
        // timer.
        action1 += restartInactive;
        action2 += restartInactive;
        action3 += restartInactive;

        // KeepMenuOpen passes 0 instead of the open time; the same choice sets the OnTalkedTo
        // delay below.
        Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(action1, action2, action3, TalkState.TalkPrompt, DialogueManager.KeepMenuOpen ? 0f : m_openMenuTime, false, m_character.Stats.Following, true);

        // Started on the character, not on this component, so it still fires if this component's
        // coroutines are stopped.
        m_character.StartCoroutine(UtilityFunctions.Wait(DialogueManager.KeepMenuOpen ? 0f : m_openMenuTime, () =>
        {
            m_character.Actions.OnTalkedTo?.Invoke();
        }));

        // Any earlier watchdogs are replaced so only one of each runs.
        if (m_lookAtRoutine != null)
            StopCoroutine(m_lookAtRoutine);
        m_lookAtRoutine = StartCoroutine(CheckPlayerLookAt());

        if (m_inactiveRoutine != null)
            StopCoroutine(m_inactiveRoutine);
        m_inactiveRoutine = StartCoroutine(WaitForInactivePlayer());

    }

    /// <summary>
    /// Stay/follow menu without a conversation. If another companion is the partner in small talk
    /// or base dialogue, the full Talk menu (which interrupts it) is opened instead.
    /// DialogueManager state is not changed here.
    /// </summary>
    private void DontTalk()
    {
        if (DialogueManager.DialoguePartner != null && DialogueManager.DialoguePartner != m_character)
        {
            if (DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.SmallTalk || DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.BaseDialogue)
            {
                Talk();
                return;
            }
        }
        DebugX.Log("give " + m_character.Stats.CharacterName + " a command without triggering a dialogue", Color.green, DebugX.Team.Braretra);
        // Only slot 1 is filled; slots 2 and 3 stay null in the StayFollowOnly window.
        action1 = action2 = action3 = null;

        if (m_character.Stats.Following)
        {
            action1 += () =>
            {
                m_character.Actions.Stay();
                StartCoroutine(PlayOrderFeedback(true));
            };
        }
        else
            action1 += () =>
            {
                m_character.Actions.Follow();
                StartCoroutine(PlayOrderFeedback(false));
            };

        // OPEN MENU
        Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(action1, action2, action3, TalkState.StayFollowOnly, m_openMenuTime, false, m_character.Stats.Following, true);
    }

    private void SendInRoom(Character npc)
    {
        // Works only in HUB rooms; elsewhere it only logs.
        if (GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.HUB))
        {
            action1 = action2 = action3 = null;

            var doorList = new List<GameObject>();

            // Exit doors plus an optional trap fake door are the candidates for the three slots.
            foreach (var d in GameManager.Instance.CurrentRoom.ExitDoors)
                doorList.Add(d.gameObject);

            var trapDoor = GameManager.Instance.CurrentRoom.GetComponentInChildren<TrapFakeDoor>();

            if (trapDoor != null)
                doorList.Add(trapDoor.gameObject);

            // Sorted left to right, so slot n is the nth door from the left: doors at x 4, -2 and
            // 1 become slots for -2, 1 and 4.
            doorList = doorList.OrderBy(d => d.transform.position.x).ToList();

            action1 += () =>
            {
                // The door's instance ID lets SpecialAbilityDialogue pick the Again step when the
                // companion already went through that door.
                StartSpecialAbilityDialogue(npc, () => { npc.Actions.EnterRoom(doorList[0]); }, DialogueManager.DialogueTypes.EnterDoor, doorList[0].gameObject.GetInstanceID());
            };

            action2 += () =>
            {
                StartSpecialAbilityDialogue(npc, () => { npc.Actions.EnterRoom(doorList[1]); }, DialogueManager.DialogueTypes.EnterDoor, doorList[1].gameObject.GetInstanceID());
            };

            action3 += () =>
            {
                StartSpecialAbilityDialogue(npc, () => { npc.Actions.EnterRoom(doorList[2]); }, DialogueManager.DialogueTypes.EnterDoor, doorList[2].gameObject.GetInstanceID());
            };

            // The door menu owns the screen now, so both watchdogs are stopped rather than
            // cancelling it.
            if (m_lookAtRoutine != null)
                StopCoroutine(m_lookAtRoutine);
            m_lookAtRoutine = null;

            if (m_inactiveRoutine != null)
                StopCoroutine(m_inactiveRoutine);
            m_inactiveRoutine = null;

            Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
            // Opens at once with duration 0 and the flag that differs from the talk menu set.
            Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(action1, action2, action3, TalkState.EnterDoor, 0, true, false, true);
        }
        else
            Debug.Log("Tried to send " + npc.Stats.CharacterName + " into a door, but the current room is not a HUB Room!");
    }

    /// <summary>
    /// Sobu's ability: stops the watchdogs, then runs the special-ability conversation; once it
    /// succeeds the companion walks to the correct door and loses 2 loyalty.
    /// </summary>
    private void ShowCorrectDoor(Character npc)
    {
        if (m_lookAtRoutine != null)
            StopCoroutine(m_lookAtRoutine);
        m_lookAtRoutine = null;

        if (m_inactiveRoutine != null)
            StopCoroutine(m_inactiveRoutine);
        m_inactiveRoutine = null;

        StartSpecialAbilityDialogue(npc, () => { npc.Actions.WalkToCorrectDoor(); npc.Stats.Loyality -= 2; }, DialogueManager.DialogueTypes.CorrectDoor);
    }

    /// <summary>
    /// Start dialouge from the npc
    /// </summary>
    /// <param name="npc"></param>
    public void WaitAtDoorDialogue(Character npc)
    {
        // Runs when the line ends: player movement is unlocked and the conversation cancelled.
        Action action = () =>
        {
            Player.CurrentPlayer.Stats.AllowMovement = true;
            CancelThis();
        };

        Transform player = null;

        // The action returned by WaitForPlayerUntil is appended, so it also runs after the line.
        action += npc.Actions.WaitForPlayerUntil(player);
        // Key uses the current character type, the NPC name and its loyalty level.
        StartCoroutine(DialogueManager.PlayDialogueRoutine(action, m_audioComponents, GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{DialogueManager.CharacterType}_{npc.CharacterName}_correctdoor_wait_{npc.Stats.GetLoyalityLevel()}")));
    }

    /// <summary>
    /// Alva's menu: slot 1 always offers Antipotion, slots 2 and 3 the two potions drawn in Start.
    /// On success each slot spawns the item at the eye target under the current room, equips it to
    /// Alva hidden, costs 2 loyalty, cancels and plays the GetItem animation.
    /// </summary>
    private void GivePotion(Character npc)
    {
        action1 = action2 = action3 = null;

        action1 += () =>
        {
            StartSpecialAbilityDialogue(npc, () =>
            {
                PickupItem item = Instantiate(GameManager.Instance.ItemLibrary.GetItem("Antipotion"), this.m_audioComponents.EyeTarget.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                npc.Actions.EquipWeapon(item.ItemWeapon, true, true);
                item.gameObject.SetActive(false);
                npc.Stats.Loyality -= 2;
                this.CancelThis();
                npc.Components.Animator.SetAnimatorParameter("GetItem", true);
            }, DialogueManager.DialogueTypes.GivePotion);
        };

        action2 += () =>
        {
            StartSpecialAbilityDialogue(npc, () =>
            {
                PickupItem item = Instantiate(GameManager.Instance.ItemLibrary.GetItem(this.m_potion1.ItemID), this.m_audioComponents.EyeTarget.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                npc.Actions.EquipWeapon(item.ItemWeapon, true, true);
                item.gameObject.SetActive(false);
                npc.Stats.Loyality -= 2;
                // Marks the drawn potion as given so the death handler does not drop it again.
                m_usedPotion1 = true;
                this.CancelThis();
                npc.Components.Animator.SetAnimatorParameter("GetItem", true);
            }, DialogueManager.DialogueTypes.GivePotion);
        };

        action3 += () =>
        {
            StartSpecialAbilityDialogue(npc, () =>
            {
                PickupItem item = Instantiate(GameManager.Instance.ItemLibrary.GetItem(this.m_potion2.ItemID), this.m_audioComponents.EyeTarget.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                npc.Actions.EquipWeapon(item.ItemWeapon, true, true);
                item.gameObject.SetActive(false);
                npc.Stats.Loyality -= 2;
                m_usedPotion2 = true;
                this.CancelThis();
                npc.Components.Animator.SetAnimatorParameter("GetItem", true);
            }, DialogueManager.DialogueTypes.GivePotion);
        };

        if (m_lookAtRoutine != null)
            StopCoroutine(m_lookAtRoutine);
        m_lookAtRoutine = null;

        if (m_inactiveRoutine != null)
            StopCoroutine(m_inactiveRoutine);
        m_inactiveRoutine = null;

        Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
        // The two sprite identifiers label slots 2 and 3 with their potion kinds.
        Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(action1, action2, action3, TalkState.Potion, 0f, true, false, true, null, default, null,
            GetPotionSprite(m_potion1),
            GetPotionSprite(m_potion2)
            );
    }

    /// <summary>
    /// Case-insensitive substring match on the item name; the first match in the listed order wins,
    /// so a name containing both alcohol and poison gives the alcohol sprite. No match returns
    /// null.
    /// </summary>
    private string GetPotionSprite(PickupItem i)
    {
        if (i.ItemName.ToLower().Contains("alcohol"))
            return m_alcohol;
        else if (i.ItemName.ToLower().Contains("death"))
            return m_death;
        else if (i.ItemName.ToLower().Contains("gold"))
            return m_gold;
        else if (i.ItemName.ToLower().Contains("poison"))
            return m_poison;
        else if (i.ItemName.ToLower().Contains("speed"))
            return m_speed;
        else if (i.ItemName.ToLower().Contains("strong"))
            return m_strength;
        else if (i.ItemName.ToLower().Contains("transform"))
            return m_transform;
        return null;
    }

    /// <summary>
    /// Layout for a free companion: already grouped means the helped layout; otherwise help flag
    /// and dialogue options are reset and a box collider takes the non-captive offset and size.
    /// </summary>
    private void SetDialogueTriggerBeforePlayerGroup()
    {
        // SET BACK DIALOGUE IN CASE ALREADY HELPED
        if (m_character.Stats.InPlayerGroup)
        {
            SetDialogueTriggerAfterHelp();
            return;
        }

        m_callForHelp = false;
        m_dialogueOptions.TalkOverCurrent = false;
        m_dialogueOptions.CanTalkToDuringDialogue = true;


        var collider = GetComponent<Collider2D>();
        if (collider.GetType() == typeof(BoxCollider2D))
        {
            (collider as BoxCollider2D).offset = m_nonCaptiveOffset;
            (collider as BoxCollider2D).size = m_nonCaptiveSize;
        }
        else
            collider.offset = m_onCharacterOffset;
    }

    /// <summary>
    /// Helped layout: clears the help call, lets the companion be talked to during other dialogue
    /// and moves a box collider onto the character.
    /// </summary>
    public void SetDialogueTriggerAfterHelp()
    {
        m_callForHelp = false;
        m_dialogueOptions.TalkOverCurrent = false;
        m_dialogueOptions.CanTalkToDuringDialogue = true;

        var collider = GetComponent<Collider2D>();
        if (collider.GetType() == typeof(BoxCollider2D))
        {
            (collider as BoxCollider2D).offset = m_onCharacterOffset;
            (collider as BoxCollider2D).size = m_onCharacterSize;
        }
        else
            collider.offset = m_onCharacterOffset;
    }

    /// <summary>
    /// True only in a dungeon-segment HUB room where the first exit door's sprite is visible to a
    /// camera and the second exit door is on the player's current layer. Both door checks
    /// short-circuit on hub, so door lists are only read in hubs.
    /// </summary>
    private bool HubroomCheckForSpecialAbility()
    {
        bool hub = GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.HUB) &&
                   GameManager.Instance.CurrentRoom.SegmentType == SegmentManager.SegmentType.Dungeon;

        bool near = hub && GameManager.Instance.CurrentRoom.ExitDoors[0].GetComponentInChildren<SpriteRenderer>().isVisible;

        bool inLayer = hub && GameManager.Instance.CurrentRoom.ExitDoors[1].OwnLayer == LayerManager.CurrentPlayerLayer;

        return hub && near && inLayer;
    }

    /// <summary>
    /// Shows the order feedback object for about one second, adding frame delta times until the
    /// total reaches 1.
    /// </summary>
    private IEnumerator PlayOrderFeedback(bool stay)
    {
        float time = 0;
        m_character.Components.OrderFeedback.SetActive(true);

        while (time < 1)
        {
            yield return null;
            time += Time.deltaTime;
        }

        m_character.Components.OrderFeedback.SetActive(false);
    }
    #endregion

    #region BASE DIALOGUE
    /// <summary>
    /// Starts the conversation after a captive is freed: collider switched to the helped layout,
    /// all audio stopped, other dialogue interrupted, the given lines played, then the AcceptJoin
    /// dialogue.
    /// </summary>
    public void StartSetFreeDialogue(string[] keys)
    {
        this.SetDialogueTriggerAfterHelp();
        DialogueManager.StopAllAudio();
        InterruptOther();
        StartCoroutine(DialogueManager.PlayDialogueRoutine(() => { this.StartBaseDialogue(m_character, BaseDialogueTypes.AcceptJoin); }, this.AudioComponents, keys));
        DialogueManager.DialoguePartner = m_character;
        DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.BaseDialogue;
        DialogueManager.CurrentDialogueTrigger = this;
        m_dialogueOptions.Talking = true;
    }

    /// <summary>
    /// Claims the conversation for this trigger before starting the routine, so OpenMenu and the
    /// watchdogs see it as current.
    /// </summary>
    public void StartBaseDialogue(Character npc, BaseDialogueTypes type)
    {
        DialogueManager.DialoguePartner = npc;
        DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.BaseDialogue;
        DialogueManager.CurrentDialogueTrigger = this;
        m_dialogueOptions.Talking = true;
        StartCoroutine(BaseDialogueRoutine(npc, type));
    }

    /// <summary>
    /// Each case waits for its lines and chains the next step in the completion callback.
    /// </summary>
    private IEnumerator BaseDialogueRoutine(Character npc, BaseDialogueTypes type)
    {
        switch (type)
        {
            case BaseDialogueTypes.AddressCaptive:
                // After the captive address the player gets the captive join choice; the first
                // time, that only marks the captive as addressed and cancels.
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() => { this.AddPartyPlayerInput(npc, true); }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.Address:
            case BaseDialogueTypes.AskJoin:
                // The companion is added to the group before its lines play, then AcceptJoin adds
                // it again and ends the conversation.
                Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(npc, sayNoise: true);
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() => { StartCoroutine(BaseDialogueRoutine(npc, BaseDialogueTypes.AcceptJoin)); }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.RejectJoin:
                // Refusing costs 2 loyalty and the companion stays; it leaves the group only after
                // its lines.
                npc.Stats.Loyality -= 2;
                npc.Actions.Stay();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                {
                    Player.CurrentPlayer.Stats.RemoveNPCFromPlayerGroup(npc);
                    DialogueManager.ResetCurrentDialogue();
                    npc.Actions.AfterJoinDialogue?.Invoke();
                }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.AcceptJoin:
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                {
                    Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(npc, sayNoise: true);
                    CancelThis();
                    npc.Actions.AfterJoinDialogue?.Invoke();
                }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.AddParty:
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                {
                    Player.CurrentPlayer.Stats.AddNPCToPlayerGroup(npc, sayNoise: true);
                    DialogueManager.ResetCurrentDialogue();
                    npc.Actions.AfterJoinDialogue?.Invoke();
                }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.AddPartyCaptive:
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                {
                    CancelThis();
                }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.Stay:
                // Stay and Follow are applied before the line plays, so the companion reacts while
                // speaking.
                npc.Actions.Stay();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() => { DialogueManager.ResetCurrentDialogue(); }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            case BaseDialogueTypes.Follow:
                npc.Actions.Follow();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() => { DialogueManager.ResetCurrentDialogue(); }, npc.Components.AudioComponents, GetBaseDialogueKeys(npc, type)));
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Join question. A free companion gets Yes/No with reject on slot 1 and accept on slot 3 (slot
    /// 2 null). A captive's first call only records the address and cancels; later calls offer join
    /// on slot 1 and captive small talk on slot 3.
    /// </summary>
    private void AddPartyPlayerInput(Character npc, bool captive)
    {
        if (!captive)
        {
            Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(() =>
            {
                StartCoroutine(BaseDialogueRoutine(npc, BaseDialogueTypes.RejectJoin));
                m_dialogueOptions.Talking = true;
            }, null, () =>
            {
                StartCoroutine(BaseDialogueRoutine(npc, BaseDialogueTypes.AcceptJoin));
                m_dialogueOptions.Talking = true;
            }, TalkState.YesNo, 0, true, false, false);
        }
        else
        {
            if (!m_talkedToCaptive)
            {
                this.m_talkedToCaptive = true;
                this.CancelThis();
            }
            else
            {
                Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(() =>
                {
                    StartCoroutine(BaseDialogueRoutine(npc, BaseDialogueTypes.AddPartyCaptive));
                    m_dialogueOptions.Talking = true;
                }, null, () =>
                {
                    StartSmallTalk(npc, SmallTalkTypes.Captive);
                    m_dialogueOptions.Talking = true;
                }, TalkState.AddParty, 0, true, false, true);
            }
        }
    }

    /// <summary>
    /// Get base dialogue keys for a companion character.
    /// </summary>
    /// <param name="npc"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    private static string[] GetBaseDialogueKeys(Character npc, BaseDialogueTypes type)
    {
        var character = npc.CharacterName;
        var charType = DialogueManager.CharacterType.ToString();
        var loyality = npc.Stats.GetLoyalityLevel();

        if (type == BaseDialogueTypes.Address || type == BaseDialogueTypes.AcceptJoin)
        {
            // Address and AcceptJoin above loyalty 6 use Perfect lines: loyalty 7 picks Perfect
            // whatever GetLoyalityLevel returns.
            if (npc.Stats.Loyality > 6)
                loyality = CharacterStats.LoyalityLevel.Perfect;
        }

        var specificKey = $"{charType}_{character}_{type}";
        var loyalityKey = $"{charType}_{character}_{type}_{loyality}";
        var randomKey = $"{charType}_{character}_{type}_random";
        var specialLoyalityKey = loyality == CharacterStats.LoyalityLevel.Perfect && type == BaseDialogueTypes.Follow ? CharacterStats.LoyalityLevel.Great.ToString() : string.Empty;

        var keys = new List<string>()
        {
            specificKey,
            loyalityKey,
            randomKey,
            specialLoyalityKey
        };

        string[] dialogueKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keys);

        // A chosen random line gets a reply appended. The reply key has a loyalty suffix except
        // for the plain types: Follow at Good looks up …_Follow_reply_Good, AddParty looks up
        // …_AddParty_reply.
        if (dialogueKeys[0].Contains("random"))
        {
            bool plainReply = type == BaseDialogueTypes.AddParty || type == BaseDialogueTypes.AddPartyCaptive
                || type == BaseDialogueTypes.Address || type == BaseDialogueTypes.AddressCaptive
                || type == BaseDialogueTypes.RejectJoin
                || (type == BaseDialogueTypes.AcceptJoin && npc.CharacterName == LocaDatabase.Characters.Hubert);
            var replyKeyKeb = plainReply ? string.Empty : "_" + loyality.ToString();
            string keysReply = $"{charType}_{character}_{type}_reply{replyKeyKeb}";

            string[] dialogueKeysReply = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keysReply);

            List<string> newKeys = new List<string>();
            newKeys.AddRange(dialogueKeys);
            newKeys.AddRange(dialogueKeysReply);

            dialogueKeys = newKeys.ToArray();
        }

        return dialogueKeys;
    }
    #endregion

    #region SMALLTALK
    /// <summary>
    /// A following companion is told to follow again first. Only the dialogue type and partner are
    /// set here; the current trigger is left unchanged.
    /// </summary>
    public void StartSmallTalk(Character npc, SmallTalkTypes type = SmallTalkTypes.Regular)
    {
        if (npc.Stats.Following)
            npc.Actions.Follow();
        DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.SmallTalk;
        DialogueManager.DialoguePartner = npc;
        StartCoroutine(SmallTalkRoutine(npc, type));
    }

    private IEnumerator SmallTalkRoutine(Character npc, SmallTalkTypes type)
    {
        // When the lines end, follow state is restored and the conversation cancelled.
        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() => { m_character.Stats.ResetFollowAfterDialouge(); CancelThis(); }, npc.Components.AudioComponents, GetSmallTalkKeys(npc, type)));
    }

    /// <summary>
    /// Captives get a single captive key. LoyalityCheck succeeds in 20% of calls: it clears
    /// LoyalityChanged and chains the check line, the level line and, for Perfect, Great and
    /// Bummed, a continuation. A failed roll plays Regular talk and leaves the flag set for a later
    /// try.
    /// </summary>
    public static string[] GetSmallTalkKeys(Character npc, SmallTalkTypes type)
    {
        var character = npc.CharacterName;
        var charType = DialogueManager.CharacterType.ToString();
        var loyality = npc.Stats.GetLoyalityLevel();

        if (type == SmallTalkTypes.Captive)
        {
            // CAPTIVE
            return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}");
        }
        else
        {
            if (type == SmallTalkTypes.LoyalityCheck && UnityEngine.Random.Range(0f, 1f) < 0.2f)
            {
                npc.Stats.LoyalityChanged = false;

                List<string> newKeys = new List<string>();
                newKeys.AddRange(GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(new List<string>() { $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}", }));
                newKeys.AddRange(GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(new List<string>() { $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}_{loyality}", }));
                if (loyality == CharacterStats.LoyalityLevel.Perfect || loyality == CharacterStats.LoyalityLevel.Great || loyality == CharacterStats.LoyalityLevel.Bummed)
                {
                    newKeys.AddRange(GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(new List<string>() { $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}_{loyality}_contd", }));
                }

                return newKeys.ToArray();
            }
            else if (type == SmallTalkTypes.LoyalityCheck)
                type = SmallTalkTypes.Regular;
        }

        var loyalityKey = $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}_{loyality}";
        var randomKey = $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}_random_{loyality}";
        var specialKeyRegular = $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}";

        var keys = new List<string>();
        // Nude talk also accepts Regular keys, so a character without nude lines still answers.
        if (type == SmallTalkTypes.Nude)
        {
            var specialKeyRegularRegular = $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{SmallTalkTypes.Regular}";
            var specialKeyRegularLoyality = $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{SmallTalkTypes.Regular}_{loyality}";
            var specialRandomRegularLoyality = $"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{SmallTalkTypes.Regular}_random_{loyality}";

            keys = new List<string>()
            {
                loyalityKey,
                randomKey,
                specialKeyRegular,
                specialKeyRegularLoyality,
                specialRandomRegularLoyality,
                specialKeyRegularRegular,
            };
        }
        else
        {
            keys = new List<string>()
            {
            loyalityKey,
            randomKey,
            specialKeyRegular,
            };
        }

        string[] dialogueKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keys);

        // A random line gets a continuation whose key puts contd before the loyalty level, unlike
        // the LoyalityCheck continuation.
        if (dialogueKeys[0].Contains("random"))
        {
            string[] dialogueKeysReply = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{charType}_{character}_{DialogueManager.DialogueTypes.SmallTalk}_{type}_contd_{loyality}");

            List<string> newKeys = new List<string>();
            newKeys.AddRange(dialogueKeys);
            newKeys.AddRange(dialogueKeysReply);

            dialogueKeys = newKeys.ToArray();
        }

        return dialogueKeys;
    }
    #endregion

    #region SPECIAL ABILITIES
    /// <summary>
    /// Sets type and partner, then runs the special-ability conversation; the default door ID -1 is
    /// used for abilities that are not doors.
    /// </summary>
    public void StartSpecialAbilityDialogue(Character npc, Action targetAction, DialogueManager.DialogueTypes type, int doorID = -1)
    {
        DialogueManager.CurrentDialogue = type;
        DialogueManager.DialoguePartner = npc;
        StartCoroutine(SpecialAbilityDialogue(npc, targetAction, type, doorID));
    }

    /// <summary>
    /// Plays the Start lines, then either runs the action or asks the player. Loyalty 8 at a new
    /// door gives Success lines and then the action; loyalty 4 gives Sceptical lines and then the
    /// persuasion menu. Again replaces the step for a door already entered, whatever the loyalty.
    /// </summary>
    private IEnumerator SpecialAbilityDialogue(Character npc, Action targetAction, DialogueManager.DialogueTypes type, int doorID = -1)
    {
        var loyality = npc.Stats.GetLoyalityLevel();
        // Chance is fixed from the loyalty level at the start and only raised by failed
        // persuasions afterwards.
        this.m_currentSuccessChance = (loyality == CharacterStats.LoyalityLevel.Medium) ? m_baseChanceMedium : (loyality == CharacterStats.LoyalityLevel.Bummed || loyality == CharacterStats.LoyalityLevel.Angry) ? m_baseChanceBummed : 1f;

        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Start, type)));

        var target = npc.Stats.Loyality > m_loyalityThreshold ? targetAction : () => SpecialAbilityPlayerInput(npc, targetAction, type);
        var step = (type == DialogueManager.DialogueTypes.EnterDoor && npc.Stats.EnteredDoors.Contains(doorID)) ? EnterDoorSteps.Again : npc.Stats.Loyality > m_loyalityThreshold ? EnterDoorSteps.Success : EnterDoorSteps.Sceptical;
        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(target, npc.Components.AudioComponents, SpecialAbilityKeys(npc, step, type)));
    }

    /// <summary>
    /// Persuasion menu: slot 1 orders, slot 2 shrugs, slot 3 persuades. The auto-shrug closes the
    /// window after the delay and plays the shrug, and each answer stops it first.
    /// </summary>
    private void SpecialAbilityPlayerInput(Character npc, Action targetAction, DialogueManager.DialogueTypes type, TalkState talkState = TalkState.Dialogue)
    {
        m_autoShrug = StartCoroutine(AutoShrug(m_autoShrugDelay));

        Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(() =>
        {
            StartCoroutine(NegativeRoutine());
        }
        , () =>
        {
            StartCoroutine(NeutralRoutine());
        }
        , () =>
        {
            StartCoroutine(PositiveRoutine());
        }, talkState, 0, true, false, true);

        // Persuade: rolls Random.value against the chance, so a chance of 1 always succeeds. On a
        // miss the chance grows and the menu reopens: Medium goes 0.10, 0.15, 0.20 on successive
        // failures.
        IEnumerator PositiveRoutine()
        {
            StopCoroutine(m_autoShrug);

            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Persuade, type)));

            // SUCCESS
            if (UnityEngine.Random.value <= m_currentSuccessChance)
            {
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(targetAction, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Success, type)));
                yield break;
            }

            // FAIL
            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Sceptical, type)));

            var loyality = npc.Stats.GetLoyalityLevel();
            var increment = loyality == CharacterStats.LoyalityLevel.Medium ? m_baseIncrementMedium : (loyality == CharacterStats.LoyalityLevel.Bummed || loyality == CharacterStats.LoyalityLevel.Angry) ? m_baseIncrementBummed : 1f;
            m_currentSuccessChance += increment;

            // SEND PLAYER BACK TO QUERY AGAIN
            SpecialAbilityPlayerInput(npc, targetAction, type);
        }

        // Order: costs 1 loyalty and succeeds while loyalty stays above 0. At loyalty 1 the order
        // drops it to 0, the Attack lines play and the companion turns evil.
        IEnumerator NegativeRoutine()
        {
            StopCoroutine(m_autoShrug);

            // order dialoue
            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Order, type)));

            // order success
            npc.Stats.Loyality -= 1;
            if (npc.Stats.Loyality > 0)
            {
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(targetAction, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.OrderSuccess, type)));
                yield break;
            }

            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                npc.Actions.TurnEvil(false);
                DialogueManager.ResetCurrentDialogue();
            }, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Attack, type)));
        }

        // Shrug: the ability is dropped, follow state restored and the dialogue reset.
        IEnumerator NeutralRoutine()
        {
            StopCoroutine(m_autoShrug);

            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_character.Stats.ResetFollowAfterDialouge();
                DialogueManager.ResetCurrentDialogue();
            }, npc.Components.AudioComponents, SpecialAbilityKeys(npc, EnterDoorSteps.Shrug, type)));
            yield break;
        }

        IEnumerator AutoShrug(float delay)
        {
            yield return UtilityFunctions.Wait(delay);
            Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
            StartCoroutine(NeutralRoutine());
        }
    }

    /// <summary>
    /// Key is character type, name, dialogue type and step; Success, Sceptical, Again and
    /// OrderSuccess add the loyalty level.
    /// </summary>
    private static string[] SpecialAbilityKeys(Character npc, EnterDoorSteps step, DialogueManager.DialogueTypes type)
    {
        var character = npc.CharacterName;
        var charType = DialogueManager.CharacterType.ToString();
        var loyality = npc.Stats.GetLoyalityLevel();

        // EnterHub_Hamlet_EnterDoor_Success
        var key = $"{charType}_{character}_{type}_{step}";

        if (step == EnterDoorSteps.Success || step == EnterDoorSteps.Sceptical || step == EnterDoorSteps.Again || step == EnterDoorSteps.OrderSuccess)
        {
            // EnterHub_Hamlet_EnterDoor_Success_Great
            key += $"_{loyality}";
        }

        var keys = new List<string>() { key };
        string[] dialogueKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keys);

        // Random.Range with integer bounds returns 0 to 100, so HesitationChance acts as a
        // percentage: at 30, 30 of the 101 values add the hesitation and reply lines after the
        // Start line.
        if (step == EnterDoorSteps.Start && UnityEngine.Random.Range(0, 101) < DialogueManager.HesitationChance)
        {
            // EnterHub_Hamlet_EnterDoor_Start_sceptical
            var keyHesitate = $"{charType}_{character}_{type}_{step}_sceptical";

            // EnterHub_Hamlet_EnterDoor_Start_reply
            var keyHesitateReply = $"{charType}_{character}_{type}_{step}_reply";

            string[] dialogueKeysHesitate = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keyHesitate);
            string[] dialogueKeysHesitateReply = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keyHesitateReply);

            List<string> newKeys = new List<string>();
            newKeys.AddRange(dialogueKeys);
            newKeys.AddRange(dialogueKeysHesitate);
            newKeys.AddRange(dialogueKeysHesitateReply);

            dialogueKeys = newKeys.ToArray();
        }

        return dialogueKeys;
    }

    /// <summary>
    /// NPC-started ability offer. Alva at loyalty Bad or lower makes no offer, since the comparison
    /// uses the enum's order.
    /// </summary>
    public void StartSpecialAbilityInitiativeDialogue(Character npc)
    {
        DebugX.Log(npc.Stats.CharacterName + " starting special ability dialogue", Color.red, DebugX.Team.Braretra);
        var loyality = npc.Stats.GetLoyalityLevel();

        // CANCEL ALVA INITIATIVE
        if (npc.CharacterName == LocaDatabase.Characters.Alva && loyality <= CharacterStats.LoyalityLevel.Bad)
        {
            CancelThis();
            return;
        }

        DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.DoorInitiative;
        DialogueManager.DialoguePartner = npc;
        StartCoroutine(SpecialAbilitInitiativeDialogueRoutine(npc));
    }

    /// <summary>
    /// Door is drawn before the lines play, so an accepted entry uses that door. Hubert, Excito,
    /// Traumato and Grosso enter it, Alva opens her potion menu, and Sobu walks to the correct
    /// door; other characters have no action.
    /// </summary>
    private IEnumerator SpecialAbilitInitiativeDialogueRoutine(Character npc)
    {
        var loyality = npc.Stats.GetLoyalityLevel();
        int door = UnityEngine.Random.Range(0, GameManager.Instance.CurrentRoom.ExitDoors.Count);
        Action action = null;

        Action npcAction = null;
        switch (npc.CharacterName)
        {
            case LocaDatabase.Characters.Hubert:
            case LocaDatabase.Characters.Excito:
            case LocaDatabase.Characters.Traumato:
            case LocaDatabase.Characters.Grosso:
                npcAction = () => { npc.Actions.EnterRoom(GameManager.Instance.CurrentRoom.ExitDoors[door].gameObject); };
                break;
            case LocaDatabase.Characters.Alva:
                npcAction = () => { GivePotion(npc); };
                break;
            case LocaDatabase.Characters.Sobu:
                npcAction = () => { npc.Actions.WalkToCorrectDoor(); };
                break;
        }

        // The Yes/No/Shrug window follows only at Good loyalty or above, or at Medium for anyone
        // but Hubert; otherwise the lines end the dialogue.
        if (loyality == CharacterStats.LoyalityLevel.Perfect || loyality == CharacterStats.LoyalityLevel.Great || loyality == CharacterStats.LoyalityLevel.Good
            || (loyality == CharacterStats.LoyalityLevel.Medium && npc.CharacterName != LocaDatabase.Characters.Hubert))
            action += () => OpenDoorInitiativeWindow(npc, npcAction);
        else
            action += () => DialogueManager.ResetCurrentDialogue();

        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(action, npc.Components.AudioComponents, GetDoorInitiativeKeys(npc)));
    }

    /// <summary>
    /// Negative and neutral answers switch the dialogue type to Other, play their response and
    /// reset. Positive plays its response and then runs the ability. Unanswered, it closes after
    /// the delay with the neutral response.
    /// </summary>
    private void OpenDoorInitiativeWindow(Character npc, Action targetAction)
    {
        m_autoShrug = StartCoroutine(AutoShrug(m_autoShrugDelay));

        Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(() =>
        {
            StopCoroutine(m_autoShrug);
            DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Other;
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() => DialogueManager.ResetCurrentDialogue(), npc.Components.AudioComponents, GetDoorInitiativeKeys(npc, DialogueManager.DialogueChoice.Negative)));
        }
        , () =>
        {
            StopCoroutine(m_autoShrug);
            DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Other;
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() => DialogueManager.ResetCurrentDialogue(), npc.Components.AudioComponents, GetDoorInitiativeKeys(npc, DialogueManager.DialogueChoice.Neutral)));
        }
        , () =>
        {
            StopCoroutine(m_autoShrug);
            StartCoroutine(DialogueManager.PlayDialogueRoutine(targetAction, npc.Components.AudioComponents, GetDoorInitiativeKeys(npc, DialogueManager.DialogueChoice.Positive)));
        }
        , TalkState.YesNoShrug, 0, true, false, true);

        IEnumerator AutoShrug(float delay)
        {
            yield return UtilityFunctions.Wait(delay);
            Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() => DialogueManager.ResetCurrentDialogue(), npc.Components.AudioComponents, GetDoorInitiativeKeys(npc, DialogueManager.DialogueChoice.Neutral)));
        }
    }

    /// <summary>
    /// Opening lines group Great and Good as High; other levels keep their own name, so Perfect
    /// looks up …_Perfect. Replies use the choice name instead of loyalty.
    /// </summary>
    private string[] GetDoorInitiativeKeys(Character npc, DialogueManager.DialogueChoice choice = DialogueManager.DialogueChoice.None)
    {
        string key;
        var character = npc.CharacterName;
        var charType = DialogueManager.CharacterType.ToString();

        if (choice == DialogueManager.DialogueChoice.None)
        {
            var loyality = npc.Stats.GetLoyalityLevel();
            string l = (loyality == CharacterStats.LoyalityLevel.Great || loyality == CharacterStats.LoyalityLevel.Good) ? "High" : loyality.ToString();

            key = $"{charType}_{character}_{DialogueManager.DialogueTypes.DoorInitiative}_{l}";
        }
        else
            key = $"{charType}_{character}_{DialogueManager.DialogueTypes.DoorInitiative}_{choice}";

        return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(key);
    }
    #endregion

    #region DEMAND GOLD
    /// <summary>
    /// RejectingGold is cleared before each demand; the routine plays the demand and then opens the
    /// answer window.
    /// </summary>
    public void StartDemandGoldDialogue(Character npc)
    {
        DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.DemandGold;
        DialogueManager.DialoguePartner = npc;
        npc.Actions.RejectingGold = false;
        StartCoroutine(DemandGoldDialogueRoutine(npc));
    }

    private IEnumerator DemandGoldDialogueRoutine(Character npc)
    {
        var loyality = npc.Stats.GetLoyalityLevel();

        Action action = () => OpenDemandGoldWindow(npc);
        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(action, npc.Components.AudioComponents, GetDemandGoldKeys(npc)));
        yield return null;
    }

    /// <summary>
    /// Gold demand answer. Refusing (slot 1) and shrugging (slot 2) both cost 2 loyalty and differ
    /// only in lines. Paying (slot 3) stops the player, plays the reply and throws coins.
    /// Unanswered, it replays the demand and then applies the refusal.
    /// </summary>
    private void OpenDemandGoldWindow(Character npc, Action targetAction = null)
    {
        Action actionA = () =>
        {
            StopCoroutine(m_autoShrug);
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                npc.Stats.Loyality -= 2;
                CancelThis();
            }, npc.Components.AudioComponents, GetDemandGoldKeys(npc, DialogueManager.DialogueChoice.Negative)));
        };
        Action actionB = () =>
        {
            StopCoroutine(m_autoShrug);
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                npc.Stats.Loyality -= 2;
                CancelThis();
            }, npc.Components.AudioComponents, GetDemandGoldKeys(npc, DialogueManager.DialogueChoice.Neutral)));
        };
        Action actionC = () =>
        {
            StopCoroutine(m_autoShrug);

            // STOP PLAYER MOVEMENT
            GameManager.Instance.Player.Utilities.StopInputImmediately();
            // The player is turned toward the NPC: standing right of it faces left. The facing is
            // kept in LastDirection, then Direction is zeroed so the player stands still.
            GameManager.Instance.Player.Stats.Direction = GameManager.Instance.Player.transform.position.x > npc.transform.position.x ? Vector2.left : Vector2.right;
            GameManager.Instance.Player.Actions.Look(null);
            GameManager.Instance.Player.Utilities.LastDirection = GameManager.Instance.Player.Stats.Direction;
            GameManager.Instance.Player.Stats.Direction = Vector2.zero;

            // AFTER SHRUG DIALOGUE
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                // GIVE GOLD
                var coinPrefab = GameManager.Instance.ItemLibrary.GetItem("GoldCoin");
                // Random.Range(1, 4) returns 1 to 3 and is capped by the demand: a demand of 2
                // with a roll of 3 gives 2 coins, thrown 0.25 s apart within 0.5 s.
                int amount = Mathf.Min(UnityEngine.Random.Range(1, 4), m_character.Utilities.CheckGoldDemand());

                var fullTime = 0.5f;
                var target = npc.transform.position;
                float singleTime = fullTime / amount;

                #region STEAL GOLD ROUTINE
                var player = GameManager.Instance.Player;

                // Gold is taken in order: a held coin or sack, then a coin or sack in the back
                // hand, then the carried gold sack, each only while gold is still owed.
                int goldAmount = amount;

                // check weapon
                if (player.Stats.HasWeapon)
                {
                    if (player.Stats.CurrentWeapon.CompareTag("Coin") && goldAmount > 0)
                    {
                        var coin = player.Stats.CurrentWeapon;
                        player.Actions.EquipWeapon(null, false, true);
                        Destroy(coin.gameObject);
                        goldAmount -= 1;
                    }
                    else if (player.Stats.CurrentWeapon.TryGetComponent(out GoldSack sack) && goldAmount > 0)
                    {
                        int sackCount = Mathf.Min(sack.CurrentGold, goldAmount);
                        sack.RemoveCoin(sackCount);
                        goldAmount -= sackCount;
                    }
                }
                // check backhand
                if (player.Stats.HasSecondItem && goldAmount > 0)
                {
                    if (player.Stats.ItemInSecondHand.CompareTag("Coin"))
                    {
                        var coin = player.Stats.ItemInSecondHand;
                        player.Actions.DropItemInBackHand();
                        Destroy(coin.gameObject);
                        goldAmount -= 1;
                    }
                    else if (player.Stats.ItemInSecondHand.TryGetComponent(out GoldSack sack) && goldAmount > 0)
                    {
                        int sackCount = Mathf.Min(sack.CurrentGold, goldAmount);
                        sack.RemoveCoin(sackCount);
                        goldAmount -= sackCount;
                    }
                }
                // check sack
                if (player.Stats.CurrentGoldSack && goldAmount > 0)
                {
                    int sackCount = Mathf.Min(player.Stats.CurrentGoldSack.CurrentGold, goldAmount);
                    player.Stats.CurrentGoldSack.RemoveCoin(sackCount);
                    player.Components.Animator.ChangeGoldSackSprite(GameManager.Instance.Player.Stats.CurrentGoldSack.CurrentGold);
                    goldAmount -= sackCount;
                }
                #endregion

                Action spawn = () =>
                {
                    var coin = Instantiate(coinPrefab, GameManager.Instance.Player.transform.position + Vector3.up * 0.5f, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                    coin.DroppedByPlayer = true;
                    coin.DisablePickupIndicator = true;
                    coin.Renderer.sortingLayerName = "BeforePlayer";

                    // make speed dependable on distance
                    float distInt = (Mathf.Clamp(UtilityFunctions.GetDistance(GameManager.Instance.Player.transform.position, target), 1, 3) - 1) / 2;
                    float speed = Mathf.Lerp(85, 45, distInt);

                    coin.Rigidbody.AddTorque(10);
                    coin.Rigidbody.velocity = GameManager.Instance.Player.Utilities.CheckVelocityToPosition(coin.transform.position, target, speed);
                };

                // spawn after time
                for (int i = 0; i < amount; i++)
                {
                    StartCoroutine(UtilityFunctions.Wait(singleTime * i, spawn));
                }

                int coinCount = 0;

                // Other group members that collect gold are switched off so only the demanding NPC
                // can catch the coins; the listener switches them back on.
                var takeGoldGroup = GameManager.Instance.Player.Stats.GetCurrentPlayerGroup().Where(x => x.Stats.TakeGold).ToList();
                foreach (var ch in takeGoldGroup)
                    ch.Stats.TakeGold = false;

                npc.Stats.TakeGold = true;
                if (m_receiveGoldListener != null)
                    npc.Actions.OnReceiveGold.RemoveListener(m_receiveGoldListener);
                // Counts coins received; at the last one the player is unfrozen, collectors
                // restored and the listener removed. Every coin also stops the pending auto-shrug.
                m_receiveGoldListener = () =>
                {
                    if (m_autoShrug != null)
                        StopCoroutine(m_autoShrug);
                    coinCount++;
                    if (coinCount >= amount)
                    {
                        GameManager.Instance.Player.Utilities.UnFreeze(true);
                        foreach (var ch in takeGoldGroup)
                            ch.Stats.TakeGold = true;
                        npc.Actions.OnReceiveGold.RemoveListener(m_receiveGoldListener);
                        m_receiveGoldListener = null;
                    }
                };
                npc.Actions.OnReceiveGold.AddListener(m_receiveGoldListener);
                // If coins are not all received in time, the auto-shrug replays the demand and
                // applies the refusal penalty.
                m_autoShrug = StartCoroutine(AutoShrug(m_demandGoldTimer));

                CancelThis();
            }, npc.Components.AudioComponents, GetDemandGoldKeys(npc, DialogueManager.DialogueChoice.Positive)));
        };

        // Started before the window opens, so every answer can stop it through m_autoShrug.
        m_autoShrug = StartCoroutine(AutoShrug(m_autoShrugDelay));

        Player.CurrentPlayer.Components.InteractionWindow.OpenWindow(actionA, actionB, actionC, TalkState.YesNoShrug, 0, true, false, true);

        IEnumerator AutoShrug(float delay)
        {
            yield return UtilityFunctions.Wait(delay);
            Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
            StartCoroutine(DialogueManager.PlayDialogueRoutine(actionA, npc.Components.AudioComponents, GetDemandGoldKeys(npc)));
        }
    }

    /// <summary>
    /// Neutral and None both use loyalty-level keys, but None writes the demandgold segment
    /// literally while Neutral uses the enum name. Negative appends the Neutral refusal lines, so
    /// refusing also plays the shrug text.
    /// </summary>
    private string[] GetDemandGoldKeys(Character npc, DialogueManager.DialogueChoice choice = DialogueManager.DialogueChoice.None)
    {
        string key;
        var character = npc.CharacterName;
        var charType = DialogueManager.CharacterType.ToString();
        var loyality = npc.Stats.GetLoyalityLevel();

        if (choice == DialogueManager.DialogueChoice.Neutral)
            key = $"{charType}_{character}_{DialogueManager.DialogueTypes.DemandGold}_{loyality}";
        else if (choice == DialogueManager.DialogueChoice.None)
            key = $"{charType}_{character}_demandgold_{loyality}";
        else
            key = $"{charType}_{character}_{DialogueManager.DialogueTypes.DemandGold}_{choice}";

        var keys = new List<string>() { key };
        string[] dialogueKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(keys);
        if (choice == DialogueManager.DialogueChoice.Negative)
        {
            string[] dialogueKeysRefuse = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{charType}_{character}_{DialogueManager.DialogueTypes.DemandGold}_{DialogueManager.DialogueChoice.Neutral}_{loyality}");

            List<string> newKeys = new List<string>();
            newKeys.AddRange(dialogueKeys);
            newKeys.AddRange(dialogueKeysRefuse);

            dialogueKeys = newKeys.ToArray();
        }

        return dialogueKeys;
    }
    #endregion

    #region LOOK AT ROUTINE
    /// <summary>
    /// First waits until the player has turned, is not looking at the companion and the window is
    /// open. It then counts toward TimeToCloseDialogue, also continuing while a dialogue plays.
    /// Looking back or a closed window restarts it from the waiting phase; running out cancels the
    /// conversation.
    /// </summary>
    private IEnumerator CheckPlayerLookAt()
    {
        yield return new WaitUntil(() => Player.CurrentPlayer.Utilities.LastDirection != Player.CurrentPlayer.Stats.Direction && !Player.CurrentPlayer.Utilities.LooksAtCompanion(m_character)
        && Player.CurrentPlayer.Components.InteractionWindow.isActiveAndEnabled);

        float time = 0;
        while (time < Player.CurrentPlayer.Stats.TimeToCloseDialogue || DialogueManager.InDialogue)
        {
            yield return null;

            time += Time.deltaTime;

            if (Player.CurrentPlayer.Utilities.LooksAtCompanion(m_character) || !Player.CurrentPlayer.Components.InteractionWindow.isActiveAndEnabled)
            {
                // Stops this run through its stored handle and starts a fresh one, which then
                // waits for the player to turn away again.
                StopCoroutine(m_lookAtRoutine);
                m_lookAtRoutine = StartCoroutine(CheckPlayerLookAt());
            }
        }

        CancelThis();
        m_lookAtRoutine = null;
    }
    #endregion

    #region WAIT FOR INACTIVE
    /// <summary>
    /// Counts time while no dialogue plays, the window is open and the player stands still. Past
    /// InectiveTimeToCloseDialogue the trigger gets a long cooldown if a talk happened, a short one
    /// otherwise, and the conversation is cancelled.
    /// </summary>
    private IEnumerator WaitForInactivePlayer()
    {
        float time = 0;
        while (!DialogueManager.InDialogue && Player.CurrentPlayer.Components.InteractionWindow.isActiveAndEnabled && Player.CurrentPlayer.Stats.Direction == Vector2.zero)
        {
            yield return null;
            time += Time.deltaTime;

            if (time > Player.CurrentPlayer.Stats.InectiveTimeToCloseDialogue)
            {
                if (m_dialogueOptions.Talking)
                {
                    m_cooldown = 1000;
                    StartCoroutine(ResetCooldown());
                }
                else
                {
                    m_cooldown = 10;
                    StartCoroutine(ResetCooldown());
                }

                // When this run is the one stored in m_inactiveRoutine, CancelThis stops it here.
                CancelThis();
            }
        }

        // After movement, a dialogue or a closed window, it waits until idle again or until
        // another trigger took over.
        yield return new WaitUntil(() => (!DialogueManager.InDialogue && Player.CurrentPlayer.Components.InteractionWindow.isActiveAndEnabled && Player.CurrentPlayer.Stats.Direction == Vector2.zero)
        || DialogueManager.CurrentDialogueTrigger != this);

        // restart if still in dialogue...
        if (DialogueManager.CurrentDialogueTrigger == this)
        {
            m_inactiveRoutine = StartCoroutine(WaitForInactivePlayer());
        }
        else
            m_inactiveRoutine = null;
    }

    /// <summary>
    /// Waits until the player moves or the cooldown has run out. Moving zeroes a cooldown still
    /// above CooldownTime: 1000 is cleared at the first step, while 10 is cleared only if
    /// CooldownTime is below 10.
    /// </summary>
    private IEnumerator ResetCooldown()
    {
        yield return new WaitUntil(() => Player.CurrentPlayer.Stats.Direction != Vector2.zero || m_cooldown <= 0);

        if (m_cooldown > m_dialogueOptions.CooldownTime)
            m_cooldown = 0;
    }
    #endregion
}
