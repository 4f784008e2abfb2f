/*
 * Lets the player, companions or Evelius start or comment on dialogue when their colliders enter
 * this 2D trigger. Which of them may do so is set by the m_canTalkToThis mask. Entering registers
 * the trigger with the player's DialogueManager, and leaving unregisters it. StartDialogue takes
 * over the manager's CurrentDialogueTrigger, cancelling the previous owner, and runs the
 * overridable DialogueLogic coroutine. ResetRoutine ends that coroutine and releases the manager.
 * The cached DialogueManager is refreshed whenever the player object changes or transforms.
 */
using System;
using System.Collections;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.UI;

public class DialogueTrigger : MonoBehaviour, ITransformReaction
{
    [System.Flags, System.Serializable]
    public enum TalkingToTypes
    {
        None = 0,
        Wanst = (1 << 0),
        Monster = (1 << 1),
        Hubert = (1 << 2),
        Sobu = (1 << 3),
        Alva = (1 << 4),
        Excito = (1 << 5),
        Traumato = (1 << 6),
        Grosso = (1 << 7),
        Evelius = (1 << 8)
    }

    /// <summary>
    /// The default mask lets the player react whether it is Wanst or Monster, since
    /// PlayerCanComment accepts either bit.
    /// </summary>
    [SerializeField]
    private TalkingToTypes m_canTalkToThis = TalkingToTypes.Wanst | TalkingToTypes.Monster;

    [SerializeField]
    private bool m_autoTrigger;
    [SerializeField]
    private float m_waitForIndicatorTime = .7f;
    [SerializeField]
    private Animator m_dialogueIndicator;
    [SerializeField]
    protected Vector2 m_offset; 

    [SerializeField]
    protected DialoguePriorityOptions m_dialogueOptions;
    [SerializeField]
    protected CharacterAudioComponents m_audioComponents;
    
    private DialogueManager m_dialogueManager;
    protected Coroutine m_talkRoutine;
    /// <summary>
    /// Cleared by ResetRoutine; while true, the player leaving the collider runs OnExitAction.
    /// </summary>
    protected bool m_active;
    [SerializeField, ReadOnly]
    protected float m_cooldown;
    /// <summary>
    /// Middle part of the localisation key built by GetKeys.
    /// </summary>
    protected string m_npcName = "";

    protected System.Action OnExitAction;

    const string m_playerLayer = "Player";
    const string m_playTrigger = "Play";
    const string m_companionLayer = "NPCs";
    const string m_enemiesLayer = "Enemies";

    protected bool AutoTrigger
    {
        get { return m_autoTrigger; }
        set { m_autoTrigger = value; }
    }
    public DialogueManager DialogueManager
    {
        get { return m_dialogueManager; }
    }
    public DialoguePriorityOptions DialogueOptions
    {
        get { return m_dialogueOptions; }
    }
    public float Cooldown
    {
        get { return m_cooldown; }
        set { m_cooldown = value; }
    }
    public Animator DialogueIndicator
    {
        get { return m_dialogueIndicator; }
    }
    public CharacterAudioComponents AudioComponents 
    {
        get { return m_audioComponents; }
    }

    /// <summary>
    /// Fetched again here because in Awake the player may not exist yet.
    /// </summary>
    public virtual void Start() 
    {
        m_dialogueManager = GameManager.Instance.Player.Components.DialogueManager;
    }

    public virtual void Awake() 
    {
        if (GameManager.Instance.Player)
        {
            m_dialogueManager = GameManager.Instance.Player.Components.DialogueManager;
        }

        // Keeps the cached manager pointing at the current player's DialogueManager when the
        // player instance changes.
        GameManager.Instance.PlayerUpdateAction += (player) =>
        {
            m_dialogueManager = player.Components.DialogueManager;
        };
    }

    /// <summary>
    /// Worked example with CooldownTime 1: while Talking, the cooldown stays at 1. After Talking
    /// ends, it loses Time.deltaTime each frame, so at 60 fps it reaches zero or slightly below
    /// after about 60 frames.
    /// </summary>
    protected void Update() 
    {
        if (m_cooldown > 0 && !m_dialogueOptions.Talking) 
        {
            m_cooldown -= Time.deltaTime;
        }
        else if (m_dialogueOptions.Talking && m_cooldown < m_dialogueOptions.CooldownTime)
        {
            m_cooldown = m_dialogueOptions.CooldownTime;
        }
    }

    void OnTriggerEnter2D(Collider2D collision) 
    {
        // Only untagged objects on the Player layer count, so other player-layer objects tagged
        // differently are ignored.
        if (PlayerCanComment() && collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer) && collision.gameObject.CompareTag("Untagged")) 
        {
            // Guards against adding the same trigger twice when several player colliders enter.
            if (!DialogueManager.OverlappingTriggers.Contains(this))
            {
                DialogueManager.AddDialogueTrigger(this);
            }
            return;
        }

        // The companion must be on the NPCs layer, carry a Character component and have its own
        // bit set in the mask; it then comments instead of registering with the manager.
        if (CompanionsCanComment() && collision.gameObject.layer == LayerMask.NameToLayer(m_companionLayer) && collision.TryGetComponent<Character>(out Character character) && CompanionIsInMask(character.CharacterName))
        {
            character.Actions.CommentOnDialogueTrigger(this);
            return;
        }

        if (EveliusCanComment() && collision.gameObject.layer == LayerMask.NameToLayer(m_enemiesLayer) && collision.gameObject.CompareTag("Evelius"))
        {
            return;
        }
    }

    void OnTriggerExit2D(Collider2D collision) 
    {
        // OnExitAction runs before the trigger is removed from the manager.
        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer) && m_active) 
        {
            OnExitAction?.Invoke();
        }

        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer))
        {
            DialogueManager.RemoveDialogueTrigger(this);
        }
    }

    public virtual void StartDialogue()
    {
        // No dialogue starts while a hint that freezes the game is shown.
        if (HintManager.Instance.CurrentHint != null && HintManager.Instance.CurrentHint.Triggered && HintManager.Instance.CurrentHint.FreezeGame)
        {
            DebugX.Log("the hint manager currently dispayls a hint", DebugX.Team.Braretra);
            return;
        }

        // When TalkOverCurrent is set, the current owner is neither cancelled nor replaced, so
        // both may play.
        if (!m_dialogueOptions.TalkOverCurrent) 
        {
            InterruptOther();

            DialogueManager.CurrentDialogueTrigger = this;

            if (m_dialogueIndicator != null) 
            {
                StartCoroutine(UtilityFunctions.Wait(m_waitForIndicatorTime, () =>
                {
                    // Re-checked after the delay so the indicator does not play if another trigger
                    // took over meanwhile.
                    if (DialogueManager.CurrentDialogueTrigger == this) 
                    {
                        m_dialogueIndicator.SetTrigger(m_playTrigger);
                    }
                }));
            }
        }

        // Because of short-circuiting, OpenMenu is called only when no talk routine is running.
        // DialogueLogic starts only if OpenMenu reports that no menu was opened.
        if (m_talkRoutine == null && !OpenMenu()) 
        {
            m_dialogueOptions.Talking = true;
            m_talkRoutine = StartCoroutine(DialogueLogic());
        }
    }

    public virtual void StartExternalDialogue() 
    {
        InterruptOther();

        DialogueManager.CurrentDialogueTrigger = this;
        ExternalDialogue();
    }

    /// <returns> where or not it actually opens a menu or not </returns>
    public virtual bool StartDialogueWithMenu() 
    {
        return OpenMenu();
    }
    
    /// <summary>
    /// If this trigger is already current, it cancels itself here before claiming ownership again.
    /// </summary>
    public virtual void InterruptOther() 
    {
        if (DialogueManager.CurrentDialogueTrigger != null) 
        {
            DialogueManager.CurrentDialogueTrigger.CancelThis();
        }
    }

    public virtual void CancelThis(bool cancelInManager = true) 
    {
        // The trigger owns the conversation if it is current or if the manager's partner audio is
        // its own. Only then is the interaction window closed and the manager reset.
        if (DialogueManager.CurrentDialogueTrigger == this || DialogueManager.PartnerComponents == m_audioComponents) 
        {
            GameManager.Instance.Player.Components.InteractionWindow.CloseWindow();
            ResetRoutine(cancelInManager);
        }
        else 
        {
            // A non-owner only stops its own routine and clears Talking, leaving the manager's
            // current dialogue untouched.
            ResetRoutine(false);
        }
    }

    public virtual bool IsTalkingOverMenuOpen() 
    {
        // True only when this trigger allows it and the player's interaction window is open in the
        // StayFollowOnly state.
        return m_dialogueOptions.CanTalkToDuringDialogue && GameManager.Instance.Player.Components.InteractionWindow.IsOpen && GameManager.Instance.Player.Components.InteractionWindow.State == TalkState.StayFollowOnly;
    }
    
    protected virtual void ExternalDialogue() { }
    protected virtual bool OpenMenu() 
    {
        return false;
    }

    protected virtual void ResetRoutine(bool resetDialogueManager = true) 
    {
        if (m_talkRoutine != null) 
        {
            StopCoroutine(m_talkRoutine);
        }

        m_talkRoutine = null;
        m_active = false;
        // Talking is cleared here only on the else branch; when the manager is reset, this method
        // leaves the flag unchanged.
        if (resetDialogueManager && DialogueManager)
        {
            DialogueManager.ResetCurrentDialogue();
        }
        else m_dialogueOptions.Talking = false;
    }

    protected virtual IEnumerator DialogueLogic() 
    {
        yield return null;
    }

    /// <summary>
    /// Returns a deferred action; keys are picked only when it is invoked. After playback, the
    /// given action runs first, and then ResetRoutine runs if reset is true.
    /// </summary>
    protected System.Action ActionDialogue(string suffix, System.Action action, bool reset = true) 
    {
        System.Action postAction = () => 
        {
            action?.Invoke();
            if (reset) 
            {
                ResetRoutine();
            }
        };

        return () => 
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(postAction, m_audioComponents, GetKeys(suffix)));
        };
    }

    protected virtual string[] GetKeys(string suffix)
    {
        // Example: player name Wanst, m_npcName Hubert and suffix Greeting give the key prefix
        // Wanst_Hubert_Greeting.
        string playerName = GameManager.Instance.Player.CharacterName.ToString();
        return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(playerName + "_" + m_npcName + "_" + suffix);
    }

    public virtual void TransformReaction(TransformTo character)
    {
        // A transformation can swap the player's components, so the manager is fetched again.
        m_dialogueManager = GameManager.Instance.Player.Components.DialogueManager;
    }

    #region Helper Functions

    bool PlayerCanComment()
    {
        // Either player form bit enables player interaction.
        return m_canTalkToThis.HasFlag(TalkingToTypes.Wanst) || m_canTalkToThis.HasFlag(TalkingToTypes.Monster);
    }

    bool CompanionsCanComment()
    {
        return m_canTalkToThis.HasFlag(TalkingToTypes.Hubert) || m_canTalkToThis.HasFlag(TalkingToTypes.Sobu) || m_canTalkToThis.HasFlag(TalkingToTypes.Alva) 
            || m_canTalkToThis.HasFlag(TalkingToTypes.Excito) || m_canTalkToThis.HasFlag(TalkingToTypes.Traumato) || m_canTalkToThis.HasFlag(TalkingToTypes.Grosso);
    }

    bool CompanionIsInMask(LocaDatabase.Characters character)
    {
        // Maps the character to its own mask bit; any character not listed returns false.
        switch (character)
        {
            case LocaDatabase.Characters.Hubert:
                return m_canTalkToThis.HasFlag(TalkingToTypes.Hubert);
            case LocaDatabase.Characters.Alva:
                return m_canTalkToThis.HasFlag(TalkingToTypes.Alva);
            case LocaDatabase.Characters.Sobu:
                return m_canTalkToThis.HasFlag(TalkingToTypes.Sobu);
            case LocaDatabase.Characters.Excito:
                return m_canTalkToThis.HasFlag(TalkingToTypes.Excito);
            case LocaDatabase.Characters.Traumato:
                return m_canTalkToThis.HasFlag(TalkingToTypes.Traumato);
            case LocaDatabase.Characters.Grosso:
                return m_canTalkToThis.HasFlag(TalkingToTypes.Grosso);
        }

        return false;
    }

    bool EveliusCanComment()
    {
        // Only the mask bit is checked here; the layer and tag checks are done in
        // OnTriggerEnter2D.
        return m_canTalkToThis.HasFlag(TalkingToTypes.Evelius);
    }

    #endregion
}
