/*
 * Drives the player's spoken lines and conversations. It picks localisation keys for random
 * one-liners, idle chatter and scripted dialogues, then plays each line by loading its voice clip
 * through Addressables, setting the speaker's talking animation and showing subtitles. Every
 * frame, Update calls CheckValidDialogueTrigger, which starts one queued external or overlapping
 * DialogueTrigger; PlayDialogue runs PlayDialogueRoutine, which calls StartDialogue, plays each
 * key with TalkRoutine and ends with EndDialogue. InDialogue, CurrentDialogue, DialoguePartner,
 * m_talking and the talking list decide whether new audio may start, and StopAllAudio and
 * Interrupt clear them. Initialize must run first, because it caches the player, its audio source
 * and the handler delegates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using UnityEngine.Events;
using Rewired;
using LuckyTower;
using Cinemachine;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.ResourceLocations;

/// <summary>
/// Other code reaches this component through the player's components, as
/// Player.Components.DialogueManager in this class shows.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public enum DialogueChoice { None, Positive, Negative, Neutral }
    public enum DialogueTypes { None, BaseDialogue, EnterDoor, SmallTalk, Other, DemandGold, DoorInitiative, Gambler, Evelius, Djinn, RiddleMaster, CorrectDoor, GivePotion, Barber }
    /// <summary>
    /// Static so static helpers like GetTopOfTowerKeys can read it; it starts as Wanst and is
    /// overwritten with the player's character name in Initialize.
    /// </summary>
    public static LocaDatabase.Characters CharacterType { get => m_characterType; }
    public bool InDialogue { get => m_inDialogue; set => m_inDialogue = value; }
    public bool AllowAudio { get => m_allowAudio; set => m_allowAudio = value; }

    public bool AllowPause { get => m_allowPause; set => m_allowPause = value; }
    /// <summary>
    /// Setting it to true restarts the counter, so CheckValidDialogueTrigger keeps the flag true
    /// until m_keepMenuOpenTimeLimit (0.1 s) of frame time has built up, and then clears it.
    /// </summary>
    public bool KeepMenuOpen 
    { 
        get => m_keepMenuOpen;
        set
        {
            m_keepMenuOpen = value;
            if (value == true)
                m_keepMenuOpenCounter = 0f;
        }
    }
    public float SubtitlesDelay { get => m_subtitlesDelay; set => m_subtitlesDelay = value; }
    public List<string> VisibleObjects { get => m_visibleObjects; set => m_visibleObjects = value; }
    public Character DialoguePartner { get => m_dialoguePartner; set => m_dialoguePartner = value; }
    public DialogueTypes CurrentDialogue { get => m_currentDialogue; set => m_currentDialogue = value; }
    /// <summary>
    /// Changing the trigger also swaps the cached partner audio components and clears
    /// NonTalkingDialogueTrigger and IgnoreTriggers, so triggers set aside for the previous
    /// conversation can be picked again.
    /// </summary>
    public DialogueTrigger CurrentDialogueTrigger {
        get => m_currentTrigger;
        set
        {
            m_currentTrigger = value;
            if (value != null)
            {
                m_partnerComponents = value.AudioComponents;
            }
            else
                m_partnerComponents = null;
            NonTalkingDialogueTrigger = null;
            IgnoreTriggers.Clear();
        }
    }
    /// <summary>
    /// Triggers the player currently stands in; CheckValidDialogueTrigger drops null entries and
    /// picks from the rest.
    /// </summary>
    public List<DialogueTrigger> OverlappingTriggers { get; set; } = new List<DialogueTrigger>();
    /// <summary>
    /// Queued triggers started from outside; they take precedence over overlapping ones and are
    /// started first-in, first-out, one per frame.
    /// </summary>
    public List<DialogueTrigger> ExternalTriggers { get; set; } = new List<DialogueTrigger>();
    /// <summary>
    /// Triggers skipped during selection; the list is emptied whenever CurrentDialogueTrigger is
    /// assigned.
    /// </summary>
    public List<DialogueTrigger> IgnoreTriggers { get; set; } = new List<DialogueTrigger>();
    public CharacterAudioComponents PartnerComponents { get => m_partnerComponents; set => m_partnerComponents = value; }
    public CharacterAudioComponents CurrentlyTalking { get; private set; }
    public DialogueTrigger NonTalkingDialogueTrigger { get; set; }
    public static int HesitationChance { get => m_hesitationChance; }
    public bool DialogueRework { get => m_dialogueRework; }
    public bool IdleAllowed { get => m_idleAllowed; set => m_idleAllowed = value; }


    /// <summary>
    /// Percent chance that a one-liner plays. PlayOneliner multiplies it by TalkFrequency and
    /// compares the result with a roll from 0 to 100.
    /// </summary>
    [SerializeField] [Range(1, 100)] int m_onelinerChance = 30;
    /// <summary>
    /// Seconds after the last EndDialogue during which non-forced, delayed dialogue is refused.
    /// </summary>
    [SerializeField] float m_audioDelay = 5;
    [SerializeField] float m_subtitlesDelay = 0.5f;
    [SerializeField] string m_overrideKey = "";
    [SerializeField] bool m_dialogueRework = false;
    /// <summary>
    /// When set, TalkRoutine splits subtitle text at '#' into parts that are switched in time with
    /// the clip.
    /// </summary>
    [SerializeField] bool m_useNew = false;
    bool m_allowAudio = true;
    bool m_allowPause = true;
    [SerializeField] bool m_useOverrideKey = false;
    float m_keepMenuOpenTimeLimit = 0.1f;
    bool m_idleAllowed = true;
    float m_idleDelay = 15f;
    float m_autoShrugDelay = 7f;
    float m_demandGoldTimer = 10f;

    [SerializeField]
    [ReadOnly]
    DialogueTrigger m_currentTrigger = null;
    /// <summary>
    /// Audio components whose TalkRoutine is running; StopAllAudio stops these, and a forced
    /// PlayDialogue checks the list for the player or the given npc.
    /// </summary>
    List<CharacterAudioComponents> m_talkingCharacters = new List<CharacterAudioComponents>();
    /// <summary>
    /// Every reason for the current pause; audio resumes only when the list is empty again.
    /// </summary>
    List<PauseTypes> m_pausedBy = new List<PauseTypes>();
    bool m_inDialogue = false;
    bool m_paused = false;
    /// <summary>
    /// While true, PlayDialogue refuses every new line so the current one can finish. The finished
    /// callback or StopAllAudio clears it.
    /// </summary>
    bool m_forceFinish = false;
    /// <summary>
    /// True for the whole run of PlayDialogueRoutine; AudioAllowed refuses non-forced audio while
    /// it is set.
    /// </summary>
    bool m_talking = false;
    bool m_keepMenuOpen = false;
    float m_keepMenuOpenCounter = 0f;
    /// <summary>
    /// Time of the last EndDialogue; PlayDialogue compares it with m_audioDelay.
    /// </summary>
    float m_lastAudio;
    Character m_character;
    Character m_dialoguePartner = null;
    AudioSource m_audioSource;
    CharacterAnimator m_charaterAnimator;
    Coroutine m_autoShrug;
    CharacterAudioComponents m_partnerComponents;

    [SerializeField][Range(1, 100)] static int m_hesitationChance = 25;


    static LocaDatabase.Characters m_characterType = LocaDatabase.Characters.Wanst;
    const string m_talkingParam = "Talking";
    const string m_enterDoorParam = "EnterDoor";
    const string m_masterscene = "MasterScene";
    DialogueTypes m_currentDialogue = DialogueTypes.None;
    /// <summary>
    /// When true, PlayDialogueRoutine stops before the next key and skips its finished callback;
    /// the routine then resets it.
    /// </summary>
    bool m_breakAfterLine = false;
    List<string> m_visibleObjects = new List<string>();
    public enum PauseTypes
    {
        Jump,
        Hurt,
        Menu
    }


    /// <summary>
    /// One-shot callback: StopAllAudio invokes it and then removes all subscribers.
    /// </summary>
    public Action OnStopAudio;
    /// <summary>
    /// Kept as a field so that EndDialogue removes the same delegate instance that StartDialogue
    /// added; a new lambda would not unsubscribe.
    /// </summary>
    Action InterruptionHandler;
    Coroutine m_idleTalkRoutine;
    /// <summary>
    /// Like InterruptionHandler, stored once so the DeadEvent listener can be removed again.
    /// </summary>
    UnityAction DialoguePartnerDeath;

    /// <summary>
    /// Clears the trigger's Talking flag before dropping it, so that trigger can be picked again;
    /// the CurrentDialogueTrigger setter then also clears IgnoreTriggers and
    /// NonTalkingDialogueTrigger.
    /// </summary>
    public void ResetCurrentDialogue()
    {
        DebugX.Log($"resetting dialogue ({CurrentDialogue})", Color.red, DebugX.Team.Braretra);
        CurrentDialogue = DialogueTypes.None;
        DialoguePartner = null;
        InDialogue = false;
        m_partnerComponents = null;
        if (CurrentDialogueTrigger != null)
        {
            CurrentDialogueTrigger.DialogueOptions.Talking = false;
            CurrentDialogueTrigger = null;
        }
    }


    /// <summary>
    /// Must run before any dialogue plays: it caches the player character, its audio source and
    /// animator, sets the audio delay clock and builds the handler delegates.
    /// </summary>
    public void Initialize()
    {
        m_character = GameManager.Instance.Player;
        m_characterType = m_character.CharacterName;
        m_audioSource = m_character.Components.AudioSource;
        m_charaterAnimator = m_character.Components.Animator;
        m_lastAudio = Time.time;
        InterruptionHandler = () => { Interrupt(); };
        // If the partner dies mid-conversation, all audio stops and the dialogue type is cleared,
        // so PlayOneliner accepts lines again.
        DialoguePartnerDeath = () =>
            {
                StopAllAudio();
                CurrentDialogue = DialogueTypes.None;
            };
        // Idle chatter only ever runs in the master scene.
        if ((GameManager.Instance.SceneName == GameData.SceneName.Master) && m_idleAllowed)
            StartIdleRoutine();
    }

    /// <summary>
    /// Plays the intro line at most once while PlayIntroLine is set, because it clears the flag. It
    /// passes force, which skips the audio delay and the busy check.
    /// </summary>
    public void PlayerTopOfTower()
    {
        if ((GameManager.Instance.SceneName == GameData.SceneName.Master) && (m_characterType ==  LocaDatabase.Characters.Wanst) && GameManager.Instance.PlayIntroLine)
        {
            GameManager.Instance.PlayIntroLine = false;
            PlayDialogue(null, null, GetTopOfTowerKeys(), false, true);
        }
    }
    private void Update()
    {
        // Debug shortcut: the U key plays m_overrideKey through PlayLine.
        if (GameManager.Instance.EnableDebugKeys && Input.GetKeyDown(KeyCode.U))
            PlayLine();


        // Runs every frame, so trigger selection reacts right away to movement, facing and
        // cooldowns.
        CheckValidDialogueTrigger();


        if (InDialogue && CurrentDialogueTrigger != null)
        {
            // Without a renderer for the conversation partner, the visibility check below cannot
            // run, so the rest of Update is skipped.
            if (CurrentDialogueTrigger.AudioComponents.TalkingToRenderer == null)
                return;
            // When the partner's renderer leaves every camera, and the player is not going through
            // a door, the conversation is cancelled and the player says a forced Interrupted line.
            if (!GameManager.Instance.InEnterDoor && !CurrentDialogueTrigger.AudioComponents.TalkingToRenderer.isVisible)
            {
                CurrentDialogueTrigger.CancelThis(true);
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Interrupted, null, -1, null, true);
            }
        }
    }

    /// <summary>
    /// Returns true only if a line actually started. It refuses while any dialogue type is active
    /// or there is no current player, and a dead player may only say Death or DeadIdle lines.
    /// </summary>
    public bool PlayOneliner(string key = "", Action targetAction = null, LocaDatabase.ActionType actionType = LocaDatabase.ActionType.None, int chance = -1, LocaDatabase.ObjectType objectType = LocaDatabase.ObjectType.None, 
        bool force = false, bool dead = false, bool forceFinish = false, CharacterAudioComponents components = null)
    {
        if (CurrentDialogue != DialogueTypes.None || LuckyTower.CharacterSystem.Player.CurrentPlayer == null)
            return false;
        if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.Dead && actionType != LocaDatabase.ActionType.Death && actionType != LocaDatabase.ActionType.DeadIdle)
            return false;

        // Example: chance -1 uses m_onelinerChance 30, and with TalkFrequency 0.5 the threshold is
        // 15. Random.Range(0, 101) yields 0 to 100, so rolls of 16 to 100 fail. With force the
        // roll is skipped.
        float foreignChance = (chance == -1 ? m_onelinerChance : chance) * GameManager.Instance.TalkFrequency;
        if (force == false && UnityEngine.Random.Range(0, 101) > foreignChance)
            return false;


        string[] localKeys = null;
        // With the rework, the action type decides the speaker: None looks up dialogue keys of the
        // form "<character>_<key>" in lower case; Encounter and Idle may hand the line to an
        // on-screen group member; other types use the given components' character unless it is
        // Wanst.
        if (DialogueRework)
        {
            switch (actionType)
            {
                case LocaDatabase.ActionType.None:
                    localKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{m_character.CharacterName}_{key}".ToLower());
                    break;
                case LocaDatabase.ActionType.Encounter:
                case LocaDatabase.ActionType.Idle:
                    // A coin flip, when someone is on screen, picks a random member of the
                    // on-screen group. If that character has no matching lines, the player's own
                    // character type is used.
                    if (UtilityFunctions.CoinFlip() && m_character.Stats.GetOnScreenPlayerGroup().Count > 0)
                    {
                        var character = m_character.Stats.GetOnScreenPlayerGroup().ElementAt(UnityEngine.Random.Range(0, m_character.Stats.GetOnScreenPlayerGroup().Count));
                        localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(character.CharacterName, key, actionType, objectType);
                        if (localKeys != null)
                        {
                            // The chosen member's audio components replace the argument, so
                            // PlayDialogue plays the line through that character.
                            components = character.Components.AudioComponents;
                            break;
                        }
                        localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(m_characterType, key, actionType, objectType);
                        break;
                    }
                    // Components that belong to a non-Wanst character make that character speak
                    // its own lines. With no components, or components of a Wanst character, the
                    // player's character type is used.
                    if (components != null && components.Animator.Character.CharacterName != LocaDatabase.Characters.Wanst)
                    {
                        localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(components.Animator.Character.CharacterName, key, actionType, objectType);
                    }
                    else
                    {
                        localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(m_characterType, key, actionType, objectType);
                    }
                    break;
                default:
                    if (components != null && components.Animator.Character.CharacterName != LocaDatabase.Characters.Wanst)
                    {
                        localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(components.Animator.Character.CharacterName, key, actionType, objectType);
                    }
                    else
                    {
                        localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(m_characterType, key, actionType, objectType);
                    }
                    break;
            }
        }
        else
        {
            // Without the rework, every action-typed line comes from the player's character type,
            // whatever components were passed.
            if (actionType != LocaDatabase.ActionType.None)
            {
                localKeys = GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(m_characterType, key, actionType, objectType);
            }
            else
                localKeys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{m_character.CharacterName}_{key}".ToLower());
        }

        // If no keys were found, localKeys stays null and PlayDialogue returns false.
        return PlayDialogue(targetAction, components, localKeys, dead, force, forceFinish);
    }
    /// <summary>
    /// Reads the key suffix and object type from the first AudioTrigger on obj or its children;
    /// without one, the suffix stays empty and the type stays None.
    /// </summary>
    public bool PlayActionOneliner(LocaDatabase.ActionType type, GameObject obj = null, int chance = -1, Action targetAction = null, 
        bool force = false, bool dead = false, bool forceFinish = false, CharacterAudioComponents components = null)
    {
        string suffix = string.Empty;
        AudioTrigger trigger = null;
        LocaDatabase.ObjectType objectType = LocaDatabase.ObjectType.None;
        if (obj != null)
            trigger = obj.GetComponentInChildren<AudioTrigger>();

        if (trigger != null)
        {
            suffix = trigger.Key;
            objectType = trigger.Type;
        }

        return PlayOneliner(suffix, targetAction, type, chance, objectType, force, dead, forceFinish, components);
    }
    public bool PlayActionOneliner(LocaDatabase.ActionType type, LocaDatabase.ObjectType obj, string suffix = "", int chance = -1, Action targetAction = null, bool force = false, bool dead = false, bool forceFinish = false)
    {
        return PlayOneliner(suffix, targetAction, type, chance, obj, force, dead, forceFinish);
    }
    public bool PlayActionOneliner(string suffix, int chance = -1, bool force = false, Action targetAction = null, bool dead = false, bool forceFinish = false)
    {
       return PlayOneliner(suffix, targetAction, LocaDatabase.ActionType.None, chance, LocaDatabase.ObjectType.None, force, dead, forceFinish);
    }
    /// <summary>
    /// Forces a line at 100% chance: a Decoration line about the first decoration-layer trigger the
    /// player's collider overlaps, or a plain Idle line when there is none.
    /// </summary>
    public void PlaySituationalOneliner()
    {
        List<Collider2D> overlaps = new List<Collider2D>();
        ContactFilter2D filter = new ContactFilter2D()
        {
            useLayerMask = true,
            useTriggers = true,
            layerMask = m_character.Components.DecorationLayer
        };

        if (m_character.Components.Collider.OverlapCollider(filter, overlaps) > 0)
        {
            m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Decoration, overlaps[0].gameObject, 100, null, true);
            return;
        }
        m_character.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Idle, null, 100, null, true);
    }



    /// <summary>
    /// Ends everything at once. It closes the interaction window, stops each unfinished talking
    /// coroutine and silences its speaker, and then runs EndDialogue before ResetCurrentDialogue.
    /// That order matters: EndDialogue needs DialoguePartner to unsubscribe its events, and
    /// ResetCurrentDialogue nulls it.
    /// </summary>
    public void StopAllAudio()
    {
        if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.InteractionWindow != null)
            LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
        foreach (var item in m_talkingCharacters)
        {
            // Entries flagged TalkOver, and destroyed components, are left alone.
            if (item && item.TalkOver == false)
            {
                if (item.TalkingRoutine != null)
                    StopCoroutine(item.TalkingRoutine);
                ResetAudioComponents(item);
            }
        }
        EndDialogue();
        ResetCurrentDialogue();
        OnStopAudio?.Invoke();
        OnStopAudio = null;
        m_talking = false;
        m_forceFinish = false;
    }
    /// <summary>
    /// A pause type already in the list is ignored. TalkRoutine keeps waiting while m_paused is
    /// set, so a paused clip does not count as finished.
    /// </summary>
    public void Pause(PauseTypes type)
    {
        if (!m_allowPause || m_pausedBy.Contains(type))
            return;
        m_pausedBy.Add(type);
        m_paused = true;
        if (CurrentlyTalking != null)
            CurrentlyTalking.AudioSource.Pause();
    }
    /// <summary>
    /// Resumes only when the last reason is removed. Example: paused by Jump and Menu;
    /// UnPause(Jump) leaves audio paused until UnPause(Menu).
    /// </summary>
    public void UnPause(PauseTypes type)
    {
        if (!m_allowPause || !m_pausedBy.Contains(type))
            return;
        m_pausedBy.Remove(type);
        if (m_pausedBy.Count > 0)
            return;
        m_paused = false;
        if (CurrentlyTalking != null)
            CurrentlyTalking.AudioSource.UnPause();
    }
    /// <summary>
    /// Also called from the partner's DistanceReached event. A Djinn dialogue is always stopped.
    /// With a partner, door, potion and non-following conversations, and following or small-talk
    /// ones, are stopped with a forced Interrupted line from the player. Without a partner, only
    /// the current trigger is cancelled.
    /// </summary>
    public void Interrupt(bool distance = false)
    {
        if (CurrentDialogue == DialogueTypes.Djinn)
            StopAllAudio();
        if (DialoguePartner != null)
        {
            DebugX.Log($"interrupting {DialoguePartner.Stats.CharacterName} in dialogue: {CurrentDialogue}", Color.blue, DebugX.Team.Braretra);
            if (CurrentDialogue == DialogueTypes.EnterDoor ||
                CurrentDialogue == DialogueTypes.DoorInitiative ||
                CurrentDialogue == DialogueTypes.GivePotion ||
                DialoguePartner.Stats.Following == false)
            {
                // Door-initiative talks leave the partner waiting and the player unable to move,
                // so both are released here before the audio stops.
                if (CurrentDialogue == DialogueTypes.DoorInitiative)
                {
                    if (DialoguePartner.Stats.WaitingForPlayer)
                    {
                        DialoguePartner.Stats.WaitingForPlayer = false;
                        DialoguePartner.Actions.Follow();
                    }
                    GameManager.Instance.Player.Stats.AllowMovement = true;
                }
                if (CurrentDialogueTrigger != null && CurrentDialogueTrigger.GetType() == typeof(CompanionDialogueTrigger))
                    (CurrentDialogueTrigger as CompanionDialogueTrigger).CancelShrug();
                StopAllAudio();
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Interrupted, null, -1, null, true);
            }
            else if (DialoguePartner.Stats.Following || CurrentDialogue == DialogueTypes.SmallTalk)
            {
                StopAllAudio();
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Interrupted, null, -1, null, true);
            }
            else
                return;
        }
        else if (CurrentDialogueTrigger != null)
        {
            DebugX.Log($"interrupting without a dialogue partner", Color.magenta, DebugX.Team.Braretra);
            CurrentDialogueTrigger.CancelThis(true);
        }
        else
        {
            DebugX.Log($"interrupting without a dialogue trigger or a dialogue partner", Color.red, DebugX.Team.Braretra);
        }

        // Queued external dialogues are dropped so none starts right after the interruption; the
        // early return above skips this.
        ExternalTriggers.Clear();
    }

    #region DialogueRoutines

    /// <summary>
    /// Marks the conversation active, hooks the partner's distance and death events, and stops idle
    /// chatter; EndIdleRoutine also sets m_idleAllowed to false.
    /// </summary>
    public void StartDialogue(LuckyTower.CharacterSystem.Character npc = null)
    {
        m_inDialogue = true;
        if (DialoguePartner)
        {
            DialoguePartner.Utilities.DistanceReached += InterruptionHandler;
            DialoguePartner.Utilities.StartDistanceRoutine();
            DialoguePartner.Stats.DeadEvent.AddListener(DialoguePartnerDeath);
        }
        EndIdleRoutine();
    }
    /// <summary>
    /// Mirror of StartDialogue. It also resets m_lastAudio, so m_audioDelay counts from the end of
    /// this conversation, and force-restarts idle chatter.
    /// </summary>
    public void EndDialogue()
    {
        m_inDialogue = false;
        if (DialoguePartner)
        {
            if (DialoguePartnerDeath != null)
                DialoguePartner.Stats.DeadEvent.RemoveListener(DialoguePartnerDeath);
            DialoguePartner.Utilities.DistanceReached -= InterruptionHandler;
            DialoguePartner.Utilities.StopDistanceRoutine();
        }
        m_lastAudio = Time.time;
        CurrentlyTalking = null;
        RestartIdleRoutine(true);
    }

    /// <summary>
    /// force overrides m_idleAllowed being false (as EndIdleRoutine leaves it); CheckRandomDialogue
    /// passes false and only restarts chatter that is still allowed. Outside the master scene this
    /// does nothing.
    /// </summary>
    public void RestartIdleRoutine(bool force = true)
    {
        if (GameManager.Instance.SceneName != GameData.SceneName.Master)
            return;
        if (!m_idleAllowed && !force)
            return;
        if (m_idleTalkRoutine != null)
            StopCoroutine(m_idleTalkRoutine);
        StartIdleRoutine();
    }
    /// <summary>
    /// Schedules one idle event m_idleDelay (15 s) from now. The event then calls
    /// RestartIdleRoutine, so chatter repeats until EndIdleRoutine stops it or a dialogue is
    /// running when it reschedules.
    /// </summary>
    void StartIdleRoutine()
    {
        if (m_character.Stats.Dead || CurrentDialogue != DialogueTypes.None)
            return;

        m_idleAllowed = true;
        // The idle type is fixed when the wait is scheduled, not when it fires; a poisoned player
        // gets IdlePoison lines.
        LocaDatabase.ActionType idleType = m_character.Stats.Dead ? LocaDatabase.ActionType.DeadIdle : (m_character.StatusEffects.CurrentStatus.Contains(Status.Poisoned) ? LocaDatabase.ActionType.IdlePoison : LocaDatabase.ActionType.Idle);
        int playerChance = 30;
        int companionChance = 50;
        m_idleTalkRoutine = StartCoroutine(UtilityFunctions.Wait(m_idleDelay, () =>
        {
            // Companion small talk needs the rework, a coin flip, someone on screen and a 50%
            // roll. Otherwise the player tries an idle line at 30% chance.
            if (DialogueRework && UtilityFunctions.CoinFlip() && idleType != LocaDatabase.ActionType.DeadIdle && 
            m_character.Stats.GetOnScreenPlayerGroup().Count > 0 && UtilityFunctions.RollChance(companionChance))
            {
                
                var companions = m_character.Stats.GetFollowingCompanions();
                if (companions.Count > 0)
                {
                    var character = companions[UnityEngine.Random.Range(0, companions.Count)];
                    (character.Components.DialogueTrigger as CompanionDialogueTrigger).DialogueOptions.Talking = true;
                    (character.Components.DialogueTrigger as CompanionDialogueTrigger).StartSmallTalk(character, CompanionDialogueTrigger.SmallTalkTypes.Regular);
                }
            }
            else
                PlayActionOneliner(idleType, null, playerChance);
            RestartIdleRoutine();
        }));
    }
    public GameObject DayLogueTarget { get; set; }
    /// <summary>
    /// Toggles a direct child named after the enum value; if no such child exists, the
    /// null-conditional makes it do nothing.
    /// </summary>
    public void SetChildObject(Dialogues dialogue, bool active) => transform.Find(dialogue.ToString())?.gameObject.SetActive(active);
    public void CheckRandomDialogue() => RestartIdleRoutine(false);
    public void EndIdleRoutine()
    {
        if (m_idleTalkRoutine != null)
            StopCoroutine(m_idleTalkRoutine);
        m_idleTalkRoutine = null;
        m_idleAllowed = false;
    }
    /// <summary>
    /// Duplicates are ignored. A trigger already talking is only queued if it does not talk over
    /// the current one. A non-talking TalkOverCurrent trigger starts at once without being queued.
    /// Any other trigger is queued and selection runs right away.
    /// </summary>
    public void AddDialogueTrigger(DialogueTrigger trigger)
    {
        if (OverlappingTriggers.Contains(trigger))
            return;

        if (trigger.DialogueOptions.Talking)
        {
            if (!trigger.DialogueOptions.TalkOverCurrent)
                OverlappingTriggers.Add(trigger);
            return;
        }
        if (trigger.DialogueOptions.TalkOverCurrent)
        {
            trigger.StartDialogue();
            return;
        }
        OverlappingTriggers.Add(trigger);
        CheckValidDialogueTrigger();
    }
    /// <summary>
    /// TalkOverCurrent triggers start at once; others wait in the queue that
    /// CheckValidDialogueTrigger serves before overlapping triggers.
    /// </summary>
    public void AddExternalTrigger(DialogueTrigger trigger)
    {
        if (ExternalTriggers.Contains(trigger))
            return;
        DebugX.Log($"{Time.frameCount}: adding external trigger", DebugX.Team.Braretra);
        if (trigger.DialogueOptions.TalkOverCurrent)
        {
            trigger.StartExternalDialogue();
            return;
        }

        ExternalTriggers.Add(trigger);
        CheckValidDialogueTrigger();
    }

    /// <summary>
    /// Called when the player leaves a trigger. Only a current trigger that has not started talking
    /// is cancelled; a running conversation goes on.
    /// </summary>
    public void RemoveDialogueTrigger(DialogueTrigger trigger)
    {
        OverlappingTriggers.Remove(trigger);
        if (CurrentDialogueTrigger == trigger && !trigger.DialogueOptions.Talking)
        {
            if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.InteractionWindow.IsVisible)
                KeepMenuOpen = true;

            trigger.CancelThis();
            if (trigger.DialogueIndicator != null)
            {
                if (trigger.DialogueIndicator.GetCurrentAnimatorStateInfo(0).IsName("indicate spark"))
                {
                    // Plays the reverse animation from the mirrored point so the indicator does
                    // not jump. Example: spark 30% done, so the back animation starts at 0.7.
                    trigger.DialogueIndicator.Play("indicate spark back", 0, 1 - trigger.DialogueIndicator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                }
            }

            CurrentDialogueTrigger = null;
            DialoguePartner = null;
        }
    }

    #endregion

    /// <summary>
    /// Early exits, in order: combat, a hidden player (which also cancels a pending trigger), an
    /// Evelius dialogue, and a player entering a door. After that, queued external triggers come
    /// before overlapping ones.
    /// </summary>
    void CheckValidDialogueTrigger()
    {
        if (CombatManager.InCombat)
            return;

        if (LuckyTower.CharacterSystem.Player.CurrentPlayer && LuckyTower.CharacterSystem.Player.CurrentPlayer.Stats.Hidden)
        {
            if (CurrentDialogueTrigger != null && !CurrentDialogueTrigger.DialogueOptions.Talking)
                CurrentDialogueTrigger.CancelThis(true);
            return;
        }
            
        if (CurrentDialogue == DialogueTypes.Evelius)
            return;
        
        if (LuckyTower.CharacterSystem.Player.CurrentPlayer && LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.Animator.GetAnimationBool(m_enterDoorParam))
            return;

        if (ExternalTriggers.Count > 0)
        {
            // An external trigger waits while the current trigger is talking and starts as soon as
            // it is not.
            if (CurrentDialogueTrigger == null || !CurrentDialogueTrigger.DialogueOptions.Talking)
            {
                ExternalTriggers[0].StartExternalDialogue();
                ExternalTriggers.RemoveAt(0);
            }
            return;
        }

        // The keep-open timer only advances on frames that reach this point, so it pauses while
        // external triggers are queued or an early exit applies.
        m_keepMenuOpenCounter += Time.deltaTime;
        if (m_keepMenuOpenCounter >= m_keepMenuOpenTimeLimit)
            KeepMenuOpen = false;

        OverlappingTriggers.RemoveAll(a => a == null);
        if (OverlappingTriggers.Count > 0)
        {
            // Candidates are sorted by DialogueOptions.Type, so the lowest type wins. Then
            // triggers the player must face but doesn't, triggers on cooldown, companions that
            // just entered a door or still have waypoints, and ignored triggers are removed.
            List<DialogueTrigger> triggers = OverlappingTriggers.OrderBy(a => a.DialogueOptions.Type).ToList();
            triggers.RemoveAll(a => LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.LooksAtTransform(a.transform) == false && a.DialogueOptions.MustLookAtTrigger);
            triggers.RemoveAll(a => a.Cooldown > 0);
            triggers.RemoveAll(a => a.GetType() == typeof(CompanionDialogueTrigger) && (a as CompanionDialogueTrigger).Character.Stats.JustEnteredDoor);
            triggers.RemoveAll(a => a.GetType() == typeof(CompanionDialogueTrigger) && (a as CompanionDialogueTrigger).Character.Stats.Waypoints.Count > 0);
            foreach (var item in IgnoreTriggers)
            {
                triggers.Remove(item);
            }

            // A pending current trigger is cancelled when the player turns away from a must-look
            // trigger. Either way selection stops here, so a pending trigger is never swapped for
            // another one.
            if (CurrentDialogueTrigger != null && !CurrentDialogueTrigger.DialogueOptions.Talking)
            {
                if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.LooksAtTransform(CurrentDialogueTrigger.transform) == false && CurrentDialogueTrigger.DialogueOptions.MustLookAtTrigger)
                {
                    if (LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.InteractionWindow.IsVisible)
                        KeepMenuOpen = true;
                    if (CurrentDialogueTrigger.DialogueIndicator != null)
                    {
                        if (CurrentDialogueTrigger.DialogueIndicator.GetCurrentAnimatorStateInfo(0).IsName("indicate spark"))
                        {
                            CurrentDialogueTrigger.DialogueIndicator.Play("indicate spark back", 0, 1 - CurrentDialogueTrigger.DialogueIndicator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                        }
                    }
                    CurrentDialogueTrigger.CancelThis(true);
                }
                return;
            }
            // A current trigger that is already talking blocks any new selection.
            if (CurrentDialogueTrigger != null)
                return;

            // At this point CurrentDialogueTrigger is null, so the single candidate starts. With
            // several candidates, the first after sorting starts.
            if (triggers.Count == 1)
            {
                if (CurrentDialogueTrigger == null || CurrentDialogueTrigger != triggers[0])
                {
                    triggers[0].StartDialogue();
                    KeepMenuOpen = false;
                    return;
                }
            }
            else if (triggers.Count > 0)
                triggers[0].StartDialogue();
            KeepMenuOpen = false;
        }
    }


    /// <summary>
    /// Silences the given components and also the partner's own components, so both speakers stop
    /// even if the partner was not in the talking list.
    /// </summary>
    void ResetAudioComponents(CharacterAudioComponents cac)
    {
        if (cac != null)
        {
            if (cac.AudioSource)
                cac.AudioSource.Stop();
            if (cac.TextBox)
                cac.TextBox.gameObject.SetActive(false);
            if (cac.Animator)
                cac.Animator.SetAnimatorParameter(m_talkingParam, false);
        }
        if (DialoguePartner != null)
        {
            var partnerAudio = DialoguePartner.Components.AudioComponents;
            if (partnerAudio != null)
            {
                if (partnerAudio.AudioSource)
                    partnerAudio.AudioSource.Stop();
                if (partnerAudio.TextBox)
                    partnerAudio.TextBox.gameObject.SetActive(false);
                if (partnerAudio.Animator)
                    partnerAudio.Animator.SetAnimatorParameter(m_talkingParam, false);
            }
        }
    }

    /// <summary>
    /// The global audio switch beats force. force then skips the busy checks, m_talking and the
    /// player's playing source.
    /// </summary>
    bool AudioAllowed(bool force = false)
    {
        if (!m_allowAudio)
            return false;
        if (force)
            return true;
        if (m_talking || m_audioSource.isPlaying)
            return false;
        return true;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void PlayLine()
    {
        if (!string.IsNullOrEmpty(m_overrideKey))
            StartCoroutine(GameManager.Instance.Player.Components.DialogueManager.PlayDialogueRoutine(null, null, new string[] { m_overrideKey }));
    }  

    /// <summary>
    /// On a first run, at most 5 keys are taken from the "&lt;character&gt;_TopOfTower" set;
    /// otherwise the count is unlimited.
    /// </summary>
    static string[] GetTopOfTowerKeys()
    {
        string character = m_characterType.ToString();
        int maxCount = int.MaxValue;
        if (DataManager.Instance.GameData.FirstRun)
            maxCount = 5;
        return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{character}_{LocaDatabase.ActionType.TopOfTower}", maxCount);
    }
    #region Playing Dialogue
    /// <summary>
    /// Returns true when the routine has started. The checks run in order: audio source present,
    /// delay passed unless noDelay or force, no line being forced to finish, keys present, audio
    /// allowed. A forced call first stops all audio if the player or the npc is already talking.
    /// </summary>
    public bool PlayDialogue(Action finished, CharacterAudioComponents npc, string[] keys, bool dead = false, bool force = false, bool forceFinish = false, bool noDelay = false)
    {
        if (!m_audioSource)
            return false;
        if (!noDelay && m_lastAudio + m_audioDelay > Time.time && !force)
            return false;
        if (m_forceFinish)
            return false;
        if (force)
        {
            if (m_talkingCharacters.Any(a => a == m_character.Components.AudioComponents) || m_talkingCharacters.Any(a => a == npc))
            {
                StopAllAudio();
            }
        }

        if (keys == null)
            return false;
        if (!AudioAllowed(force))
            return false;

        // The force-finish lock is only taken when the first key resolves to a text element,
        // because PlayDialogueRoutine ends at once otherwise.
        m_forceFinish = forceFinish && GameManager.Instance.LocaDatabase.GetTextElement(keys[0]).Key != null;
        // Appended to the caller's callback so the lock is released when the routine finishes
        // normally.
        finished += () => { m_forceFinish = false; };
        StartCoroutine(PlayDialogueRoutine(finished, npc, keys, dead, null, -1, -1, force));
        return true;
    }

    /// <summary>
    /// Plays keys through npc without touching m_talking, the talking list or the dialogue state.
    /// TalkRoutine's endless flag also leaves CurrentlyTalking unchanged. The caller has to start
    /// it as a coroutine.
    /// </summary>
    public IEnumerator PlayIndependentDialogue(Action finished, CharacterAudioComponents npc, string[] keys)
    {
        if (GameManager.Instance.LocaDatabase.GetTextElement(keys[0]).Key == null)
            yield break;

        for (int i = 0; i < keys.Length; i++)
        {
            LocaDatabase.TextElement element = GameManager.Instance.LocaDatabase.GetTextElement(keys[i]);

            yield return npc.TalkingRoutine = StartCoroutine(TalkRoutine(element, npc, false, true));
        }

        finished?.Invoke();
    }

    /// <summary>
    /// Main conversation loop. It sets m_talking, calls StartDialogue, plays each key through the
    /// player or the npc, then calls EndDialogue and invokes finished a frame later.
    /// </summary>
    public IEnumerator PlayDialogueRoutine(Action finished, CharacterAudioComponents npc, string[] keys, bool dead = false, 
        Action delayedAction = null, int delayIndex = -1, int delayTime = -1, bool force = false)
    {
        // An unknown first key ends the routine before any state changes.
        if (GameManager.Instance.LocaDatabase.GetTextElement(keys[0]).Key == null)
            yield break;

        m_talking = true;
        // The npc becomes the partner unless it is the player's own components.
        if (PartnerComponents != npc && npc != m_character.Components.AudioComponents)
            PartnerComponents = npc;


        // delayedAction can fire after delayTime seconds, before line delayIndex, or both; -1
        // turns each off.
        if (delayTime != -1)
            StartCoroutine(UtilityFunctions.Wait(delayTime, delayedAction));

        StartDialogue();

        for (int i = 0; i < keys.Length; i++)
        {
            if (m_breakAfterLine)
                break;

            if (i == delayIndex)
                delayedAction?.Invoke();
            LocaDatabase.TextElement element = GameManager.Instance.LocaDatabase.GetTextElement(keys[i]);

            // Each text element says whether the player speaks it, so one key list can alternate
            // between the player and the npc.
            if (element.Player)
            {
                m_talkingCharacters.Add(m_character.Components.AudioComponents);
                yield return m_character.Components.AudioComponents.TalkingRoutine = StartCoroutine(TalkRoutine(element, null, dead));
                m_character.Components.AudioComponents.TalkingRoutine = null;
                m_character.Components.AudioComponents.TalkOver = false;
                m_talkingCharacters.Remove(m_character.Components.AudioComponents);
            }
            else
            {
                // If the npc is already talking, its running coroutine is stopped so this line
                // replaces it instead of overlapping.
                if (m_talkingCharacters.Contains(npc))
                {
                    if (npc != null)
                        if (npc.TalkingRoutine != null)
                            StopCoroutine(npc.TalkingRoutine);
                }
                else
                {
                    m_talkingCharacters.Add(npc);
                }

                if (npc == null)
                {
                    // With no npc, TalkRoutine uses the player's components instead.
                    yield return StartCoroutine(TalkRoutine(element, npc, dead));
                }
                else
                {
                    yield return npc.TalkingRoutine = StartCoroutine(TalkRoutine(element, npc, dead));
                    npc.TalkingRoutine = null;
                    npc.TalkOver = false;
                }
                m_talkingCharacters.Remove(npc);
            }
        }
        m_talking = false;
        EndDialogue();
        PartnerComponents = null;
        // Waits one frame after EndDialogue before invoking finished.
        yield return null;
        if (!m_breakAfterLine)
            finished?.Invoke();
        m_breakAfterLine = false;
    }
    /// <summary>
    /// Plays one line and returns when the clip ends, or after a typing delay if no clip exists. It
    /// then fires the line's event and hides the subtitle.
    /// </summary>
    IEnumerator TalkRoutine(LocaDatabase.TextElement element, CharacterAudioComponents character = null, bool dead = false, bool endless = false)
    {
        if (element.Key == null)
        {
            yield break;
        }

        if (character == null)
        {
            character = m_character.Components.AudioComponents;
        }

        if (!endless)
            CurrentlyTalking = character;

        // Address is the key (or override key) plus the lower-case audio language, e.g. "abc" in
        // English gives "abc_english".
        string key = $"{(string.IsNullOrEmpty(element.OverrideKey) ? element.Key : element.OverrideKey)}_{DataManager.Instance.GlobalSettings.AudioLanguage.ToString().ToLower()}";
        // The fallback clip plays whenever the address is missing or loading fails.
        AudioClip audioClip = GameManager.Instance.LocaDatabase.GetFallbackAudio();


        character.TextBox.gameObject.SetActive(false);

        // test if file exists and check the number of files referenced
        bool isValid = false;
        // Looks up the resource locations to see if the address exists without loading it, then
        // releases that lookup handle.
        AsyncOperationHandle<IList<IResourceLocation>> validateAddress = Addressables.LoadResourceLocationsAsync(key);
        yield return new WaitUntil(() => validateAddress.Task.IsCompleted);
        if (validateAddress.Status == AsyncOperationStatus.Succeeded)
        {
            isValid = validateAddress.Result.Count > 0; // > 0 == key exists
        }
        Addressables.Release(validateAddress);

        // Valid address => load audio
        AsyncOperationHandle<AudioClip> audioHandle = new AsyncOperationHandle<AudioClip>();
        if (isValid)
        {
            audioHandle = Addressables.LoadAssetAsync<AudioClip>(key);
            yield return new WaitUntil(()=>audioHandle.Task.IsCompleted);
            if (audioHandle.Status == AsyncOperationStatus.Succeeded)
                audioClip = audioHandle.Result;
        }

        character.AudioSource.clip = audioClip;


        character.AudioSource.Play();
        if (!dead && character.Animator != null)
            character.Animator.SetAnimatorParameter(m_talkingParam, true);



        if (character.TextBox && GameManager.Instance.LocaDatabase.Subtitles)
        {
            character.TextBox.text = element.Text;
            character.TextBox.gameObject.SetActive(true);
        }

        // With m_useNew, cut points split the clip evenly, unless a part starts with a digit: then
        // its first 4 characters are read as the switch time and removed. Example: 6 s clip,
        // "A#B#C" gives [2, 4]; "A#1.50B#C" gives [1.5, 4] and the part "B".
        string[] split = element.Text.Split('#');
        float count = 0;
        int index = 0;
        float duration = audioClip.length;
        float[] cutPoints = new float[split.Length - 1];


        if (m_useNew)
        {
            for (int i = 0; i < cutPoints.Length; i++)
            {
                cutPoints[i] = duration / (cutPoints.Length + 1) * (i + 1);
                if (char.IsDigit(split[i + 1][0]))
                {
                    string substring = split[i + 1].Substring(0, 4);
                    split[i + 1] = split[i + 1].Remove(0, 4);
                    cutPoints[i] = float.Parse(substring, System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
                }
            }
        }

        if (isValid)
        {
            if (m_useNew)
                character.TextBox.text = split[index];

            // Also waits while paused, because a paused AudioSource reports that it is not
            // playing.
            while (character.AudioSource && (character.AudioSource.isPlaying || m_paused))
            {
                if (m_useNew)
                {
                    count += Time.deltaTime;
                    if (index < cutPoints.Length && count > cutPoints[index])
                    {
                        index++;
                        character.TextBox.text = split[index];
                    }
                }
                yield return null;
            }
        }
        else
        {
            if (m_useNew)
                character.TextBox.text = split[index];

            // With no clip, the line takes 0.05 s per text character, e.g. 40 characters take
            // about 2 s.
            for (int i = 0; i < element.Text.Length; i++)
            {
                if (m_useNew)
                {
                    count += Time.deltaTime;
                    if (index < cutPoints.Length && count > cutPoints[index])
                    {
                        index++;
                        character.TextBox.text = split[index];
                    }
                }

                yield return new WaitForSeconds(0.05f);
            }
        }

        // The line's UnityEvent fires after the line has finished.
        if (element.HasEvent)
        {
            UnityEvent e;
            GameManager.Instance.LocaDatabase.KeyEvents.TryGetValue(element.Key, out e);
            e?.Invoke();
        }

        if (character.TextBox)
            character.TextBox.gameObject.SetActive(false);
        if (character.Animator)
            character.Animator.SetAnimatorParameter(m_talkingParam, false);

        // clean memory
        if (isValid)
        {
            Addressables.Release(audioHandle);
            Addressables.ClearDependencyCacheAsync(audioHandle);
        }
    }
    #endregion
}
