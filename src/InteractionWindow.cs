/*
 * Shows a three-slot key prompt (A, S and D) above the player or pinned to a target transform,
 * animates it in, and runs the chosen callback with a short pulse and a cloud effect. OpenWindow
 * stores the state and any animation overrides, and arms SetActions after the input delay. It also
 * starts MoveIcons, which slides the icons out from the centre and calls SetGraphics to pick and
 * play each slot's animation. Invoking FirstAction, SecondAction or ThirdAction runs the wrapper
 * built by SetActions, which starts PickOption to hide the other slots, pulse the chosen one, hide
 * the window and run the callback. CloseWindow is the cancel path that restores input, parent and
 * positions.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class InteractionWindow : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float m_animationDuration = 0.5f;
    /// <summary>
    /// Length in seconds of the pick pulse in PickOption: the first quarter grows, the next quarter
    /// holds and the last half shrinks, so 0.2 gives 0.05, 0.05 and 0.1 s.
    /// </summary>
    private float m_delay = 0.2f;

    [Header("Renderer")]
    [SerializeField] private Animator m_firstActionAnimator;
    [SerializeField] private Animator m_secondActionAnimator;
    [SerializeField] private Animator m_thirdActionAnimator;
    [Space]
    [SerializeField] private SpriteRenderer m_firstKeyRenderer;
    [SerializeField] private SpriteRenderer m_secondKeyRenderer;
    [SerializeField] private SpriteRenderer m_thirdKeyRenderer;
    [Space]
    [SerializeField] private SpriteRenderer m_talkFirstKeyRenderer;
    [SerializeField] private SpriteRenderer m_talkThirdKeyRenderer;
    [SerializeField] private TextboxPositionHandler m_playerTextBox;

    [Header("Keys")]
    [SerializeField] private Sprite m_singleA;
    [SerializeField] private Sprite m_singleS;
    [SerializeField] private Sprite m_singleD;
    [Space]
    [SerializeField] private Sprite m_allA;
    [SerializeField] private Sprite m_allS;
    [SerializeField] private Sprite m_allD;

    [Header("FX")]
    [SerializeField] private ParticleSystem m_cloudFX;
    [SerializeField] private AdjustableAudioClip[] m_clickClips;
    [SerializeField] private AdjustableAudioClip[] m_closeClips;
    [SerializeField] private AdjustableAudioClip[] m_openClips;

    //Animations
    private string m_staySingle = "stay_single";
    private string m_followSingle = "follow_single";
    private string m_door = "door";
    private string m_talkSingle = "smalltalk";
    private string m_correctDoor = "correct_door";
    private string m_potion = "potion";
    private string m_anti = "potion_anti";

    private string m_stayAll = "stay_all";
    private string m_followAll = "follow_all";

    private string m_shrug = "shrug";
    private string m_persuade = "persuade";

    private string m_order = "order";
    private string m_yes = "yes";
    private string m_no = "no";


    private string m_cup = "gambler_cup";
    private string m_firstCard = "first_card";
    private string m_secondCard = "second_card";
    private string m_thirdCard = "third_card";

    private string m_djinnRespawn = "djinn_respawn";
    private string m_djinnWish = "djinn_wish";
    private string m_djinnItem = "djinn_item";

    private string m_mayorGold = "mayor_gold";
    private string m_mayorSmalltalk = "mayor_smalltalk";
    private string m_mayorMonster = "mayor_monster";

    private string m_monsterEnd = "monster_endscreen";
    private string m_bankerHouse = "banker_house";
    private string m_banker15 = "banker_15";
    private string m_banker30 = "banker_30";
    private string m_banker60 = "banker_60";
    private string m_banker150 = "banker_150";

    /// <summary>
    /// Per-open animation names from OpenWindow; when non-empty they replace the slot's name chosen
    /// in SetGraphics, so an override can show a slot but never hide one.
    /// </summary>
    private string m_aStringOverride;
    private string m_sStringOverride;
    private string m_dStringOverride;

    /// <summary>
    /// Resting local position and parent captured in Awake; OpenWindow and CloseWindow put the
    /// window back here after it was pinned to a target.
    /// </summary>
    private Vector2 m_overPlayerPos;
    private Transform m_originalParent;

    /// <summary>
    /// Current prompt layout, reset to None by CloseWindow.
    /// </summary>
    private TalkState m_state = TalkState.None;

    private System.Action IgnoreNPCHandler;

    /// <summary>
    /// Set once Initialize has cached the icon positions and hooked the death event.
    /// </summary>
    private bool m_inizialized = false;
    private bool m_canBeClosed;
    /// <summary>
    /// Set when the tracked player dies; after that OpenWindow returns at once.
    /// </summary>
    private bool m_dontOpen;

    private Coroutine m_hideGraphics;
    /// <summary>
    /// Handle of the running MoveIcons slide-in; non-null means the icons may still be hidden or
    /// mid-slide, which CloseWindow and PickOption check before snapping them home.
    /// </summary>
    private Coroutine m_showGraphics;

    /// <summary>
    /// Rest positions of the eight icon transforms in a fixed order: first animator, first key,
    /// second animator, second key, third animator, third key, talk-first key, talk-third key.
    /// MoveIcons finds them by list index and CloseWindow and PickOption by literal index, so all
    /// of them must keep this order.
    /// </summary>
    private List<Vector3> m_originalPosition;

    /// <summary>
    /// SetActions fills these with wrappers that start PickOption; a slot given null stays null.
    /// </summary>
    private System.Action m_firstAction;
    private System.Action m_secondAction;
    private System.Action m_thirdAction;
    private System.Action m_playerDeathHandler;

    public System.Action FirstAction { get => m_firstAction; set => m_firstAction = value; }
    public System.Action SecondAction { get => m_secondAction; set => m_secondAction = value; }
    public System.Action ThirdAction { get => m_thirdAction; set => m_thirdAction = value; }
    public bool CanBeClosed { get => m_canBeClosed; set => m_canBeClosed = value; }
    public TalkState State => m_state;

    private DontFlipWithParent m_dontFlip;
    private Player m_player;
    private GameObject m_currentAnimatorObject;

    //make this bool public, because it was used at other places
    public bool IsOpen { get; private set; }

    /// <summary>
    /// True while any of the three action animators is shown; the key sprites are not considered.
    /// </summary>
    public bool IsVisible => m_firstActionAnimator.gameObject.activeInHierarchy || m_secondActionAnimator.gameObject.activeInHierarchy || m_thirdActionAnimator.gameObject.activeInHierarchy;

    private void Awake()
    {
        // The player's command state starts with no menu open, and the window hides itself until
        // the first OpenWindow.
        Player.CurrentPlayer.Stats.CommandPattern.OpenMenu = false;

        m_overPlayerPos = transform.localPosition;
        m_originalParent = transform.parent;
        m_dontFlip = GetComponentInChildren<DontFlipWithParent>();
        gameObject.SetActive(false);
    }

    private void Initialize()
    {
        // Runs on the first OpenWindow; later calls return here, so the cached positions are taken
        // only once.
        if (m_inizialized)
            return;
        m_originalPosition = new List<Vector3>();
        m_originalPosition.Add(m_firstActionAnimator.gameObject.transform.localPosition);
        m_originalPosition.Add(m_firstKeyRenderer.gameObject.transform.localPosition);
        m_originalPosition.Add(m_secondActionAnimator.gameObject.transform.localPosition);
        m_originalPosition.Add(m_secondKeyRenderer.gameObject.transform.localPosition);
        m_originalPosition.Add(m_thirdActionAnimator.gameObject.transform.localPosition);
        m_originalPosition.Add(m_thirdKeyRenderer.gameObject.transform.localPosition);
        m_originalPosition.Add(m_talkFirstKeyRenderer.gameObject.transform.localPosition);
        m_originalPosition.Add(m_talkThirdKeyRenderer.gameObject.transform.localPosition);

        m_dontOpen = false;
        m_player = GameManager.Instance.Player;
        // The death handler is kept in a field so the same delegate can be removed from the old
        // player and added to the replacement when GameManager reports a new player.
        m_playerDeathHandler = () => { m_dontOpen = true; };
        m_player.Actions.OnDeath += m_playerDeathHandler;
        GameManager.Instance.PlayerUpdateAction += x =>
        {
            m_player.Actions.OnDeath -= m_playerDeathHandler;
            m_player = x;
            m_player.Actions.OnDeath += m_playerDeathHandler;
        };

        // Does nothing without a dialogue partner; otherwise it plays the interrupted one-liner,
        // resets the dialogue and closes the window.
        IgnoreNPCHandler = () =>
        {
            if (m_player.Components.DialogueManager.DialoguePartner == null)
                return;

            m_player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Interrupted);
            m_player.Components.DialogueManager.ResetCurrentDialogue();

            CloseWindow();
        };

        m_inizialized = true;
    }

    //moves the interaction window close to the character
    private IEnumerator MoveIcons(List<Transform> renderers, float delay, TalkState state, bool follow, bool movePlayerTextbox)
    {
        // Every transform starts hidden and collapsed at the window's centre, waits out the delay,
        // and only then does SetGraphics reveal the slots the state uses, so hidden slots never
        // take part in the slide.
        float time = 0;

        foreach (var r in renderers)
        {
            r.localPosition = Vector2.zero;
            r.gameObject.SetActive(false);
        }

        while (time < delay)
        {
            time += Time.deltaTime;
            yield return null;
        }

        time = 0;

        // The open sound plays only for a delayed open; with delay 0 the wait loop above is
        // skipped as well.
        if (delay > 0)
        {
            AudioManager.Instance.PlayOneShot(m_openClips);
        }

        SetGraphics(state, follow);

        // OpenWindow passes true only when no target was given, so the player's textbox is shifted
        // only when the window sits over the player.
        if (movePlayerTextbox)
        {
            m_playerTextBox.SetTextBox(true, m_animationDuration);
        }

        // Each frame lerps from the current position toward the rest spot with a growing t, an
        // ease-out that lands exactly at t = 1. With a 0.5 s duration at 60 fps, t rises by about
        // 0.033 per frame, so the first frame covers 3.3% of the gap and later frames cover a
        // growing share.
        while (time < 1)
        {
            time += Time.deltaTime / m_animationDuration;

            foreach (var r in renderers)
            {
                // IndexOf maps each transform to its cached rest position, so the list passed in
                // must follow m_originalPosition's order.
                r.localPosition = Vector2.Lerp(r.localPosition, m_originalPosition.ElementAt(renderers.IndexOf(r)), time);
            }

            yield return null;
        }

        // Clearing the handle tells CloseWindow and PickOption that the icons are already in
        // place.
        m_showGraphics = null;
    }

    public void OpenWindow(System.Action a, System.Action s, System.Action d, TalkState state, float delay = 0, bool delayInput = true, bool follow = false, bool canBeClosed = true, Transform target = null, Vector2 targetOffset = default, string animation1Override = null, string animation2Override = null, string animation3Override = null)
    {
        // A dead player, or a death seen by Initialize's handler, keeps the window shut.
        if (m_dontOpen) return;

        if (Player.CurrentPlayer.Stats.Dead)
            return;
        if (!m_inizialized)
            Initialize();

        m_canBeClosed = canBeClosed;

        m_state = state;

        //Set animator stuff
        m_aStringOverride = animation1Override;
        m_sStringOverride = animation2Override;
        m_dStringOverride = animation3Override;

        // Reopening while already open starts over: the window returns to its resting parent and
        // every coroutine on this component is stopped, including a pending input wait, slide-in
        // or PickOption.
        if (IsOpen)
        {
            DebugX.Log("trying to open an already opened dialogue window", Color.green, DebugX.Team.Braretra);

            transform.SetParent(m_originalParent);
            transform.localPosition = m_overPlayerPos;
            StopAllCoroutines();
        }

        IsOpen = true;

        // With a target, the window is pinned to it at targetOffset in the target's local space;
        // without one it stays at the resting spot over the player.
        if (target != null)
        {
            transform.SetParent(target);
            DebugX.Log($"setting local position to {targetOffset}", DebugX.Team.Braretra);
            transform.localPosition = targetOffset;
        }

        // The object is activated before the coroutines below start, since Unity does not start
        // coroutines on an inactive object.
        Player.CurrentPlayer.Components.InteractionWindow.gameObject.SetActive(true);

        // With delayInput true, the callbacks are armed only after the delay, so no option can be
        // picked before the icons appear; with false the wait is 0. delayInput also becomes
        // SetActions' delay flag, which decides whether the callback runs before or after the pick
        // pulse.
        StartCoroutine(UtilityFunctions.Wait(delayInput ? delay : 0f, () =>
        {
            Player.CurrentPlayer.Stats.CommandPattern.OpenMenu = true;
            Player.CurrentPlayer.Components.InteractionWindow.SetActions(a, s, d, state, follow, delayInput);
            Player.CurrentPlayer.Utilities.UpdateInput();
        }));

        // This list must follow the same order as the positions cached in Initialize.
        m_showGraphics = StartCoroutine(MoveIcons(new List<Transform>()
        { m_firstActionAnimator.gameObject.transform,
            m_firstKeyRenderer.gameObject.transform,
            m_secondActionAnimator.gameObject.transform,
            m_secondKeyRenderer.gameObject.transform,
            m_thirdActionAnimator.gameObject.transform,
            m_thirdKeyRenderer.gameObject.transform,
            m_talkFirstKeyRenderer.gameObject.transform,
            m_talkThirdKeyRenderer.gameObject.transform },
            delay, state, follow, target == null));
    }

    public void CloseWindow()
    {
        // Cancel path: clears the state, restores player input, hides the textbox, drops the
        // callbacks and returns the window to its resting parent.
        IsOpen = false;
        m_state = TalkState.None;

        Player.CurrentPlayer.Utilities.StopLookAtRoutine();
        Player.CurrentPlayer.Stats.CommandPattern.OpenMenu = false;
        Player.CurrentPlayer.Utilities.UpdateInput();
        m_playerTextBox.SetTextBox(false, m_animationDuration);

        SetActions(null, null, null);
        gameObject.SetActive(false);
        transform.SetParent(m_originalParent);
        transform.localPosition = m_overPlayerPos;

        // A slide-in that is still running is stopped, and every icon is snapped to the rest spot
        // recorded in Initialize.
        if (m_showGraphics != null)
        {
            StopCoroutine(m_showGraphics);
            m_firstActionAnimator.gameObject.transform.localPosition = m_originalPosition[0];
            m_firstKeyRenderer.gameObject.transform.localPosition = m_originalPosition[1];
            m_secondActionAnimator.gameObject.transform.localPosition = m_originalPosition[2];
            m_secondKeyRenderer.gameObject.transform.localPosition = m_originalPosition[3];
            m_thirdActionAnimator.gameObject.transform.localPosition = m_originalPosition[4];
            m_thirdKeyRenderer.gameObject.transform.localPosition = m_originalPosition[5];
            m_talkFirstKeyRenderer.gameObject.transform.localPosition = m_originalPosition[6];
            m_talkThirdKeyRenderer.gameObject.transform.localPosition = m_originalPosition[7];
            m_showGraphics = null;
        }

        // If the dialogue partner is one of the following companions, its follow behaviour is
        // reset after the talk.
        if (Player.CurrentPlayer.Stats.GetFollowingCompanions().Contains(Player.CurrentPlayer.Components.DialogueManager.DialoguePartner))
            Player.CurrentPlayer.Stats.ResetFollowAfterDialouge();
    }

    public void SetActions(System.Action a, System.Action s, System.Action d, TalkState state = TalkState.None, bool follow = false, bool delay = true)
    {
        // Slots are cleared first so a null argument leaves its slot empty instead of keeping an
        // older callback; each non-null callback is wrapped so invoking the slot starts PickOption
        // with index 0, 1 or 2.
        FirstAction = null;
        SecondAction = null;
        ThirdAction = null;

        if (a != null)
            FirstAction += () => StartCoroutine(PickOption(0, a, delay, state, follow));
        if (s != null)
            SecondAction += () => StartCoroutine(PickOption(1, s, delay, state, follow));
        if (d != null)
            ThirdAction += () => StartCoroutine(PickOption(2, d, delay, state, follow));
    }

    private IEnumerator PickOption(int choice, System.Action action, bool delay, TalkState state, bool follow)
    {
        //Check if the textbox is moved already if the key is pressed while texboxpositionhandler is still moving
        m_playerTextBox.SetTextBox(false, 0);

        // noDelay ends up true only when an option is picked while MoveIcons is still in its
        // hidden waiting phase; then no pulse, cloud or close sound is played.
        bool noDelay = false;

        AudioManager.Instance.PlayOneShot(m_clickClips);

        if (m_showGraphics != null)
        {
            // All three animators inactive means MoveIcons has not reached SetGraphics yet.
            noDelay = !m_firstActionAnimator.gameObject.activeSelf && !m_secondActionAnimator.gameObject.activeSelf && !m_thirdActionAnimator.gameObject.activeSelf;

            StopCoroutine(m_showGraphics);
            // If icons were already showing, SetGraphics is applied again so the slots match the
            // state before they are snapped home.
            if (!noDelay)
                SetGraphics(state, follow);
            m_firstActionAnimator.gameObject.transform.localPosition = m_originalPosition[0];
            m_firstKeyRenderer.gameObject.transform.localPosition = m_originalPosition[1];
            m_secondActionAnimator.gameObject.transform.localPosition = m_originalPosition[2];
            m_secondKeyRenderer.gameObject.transform.localPosition = m_originalPosition[3];
            m_thirdActionAnimator.gameObject.transform.localPosition = m_originalPosition[4];
            m_thirdKeyRenderer.gameObject.transform.localPosition = m_originalPosition[5];
            m_talkFirstKeyRenderer.gameObject.transform.localPosition = m_originalPosition[6];
            m_talkThirdKeyRenderer.gameObject.transform.localPosition = m_originalPosition[7];
        }

        // Keeps the picked slot and hides the others. The talk key beside the first or third slot
        // stays when that slot is picked, while picking the middle slot hides both talk keys.
        switch (choice)
        {
            case 0:
                m_currentAnimatorObject = m_firstActionAnimator.gameObject;
                m_secondActionAnimator.gameObject.SetActive(false);
                m_secondKeyRenderer.gameObject.SetActive(false);
                m_thirdActionAnimator.gameObject.SetActive(false);
                m_thirdKeyRenderer.gameObject.SetActive(false);
                m_talkThirdKeyRenderer.gameObject.SetActive(false);
                break;
            case 1:
                m_currentAnimatorObject = m_secondActionAnimator.gameObject;
                m_firstActionAnimator.gameObject.SetActive(false);
                m_firstKeyRenderer.gameObject.SetActive(false);
                m_thirdActionAnimator.gameObject.SetActive(false);
                m_thirdKeyRenderer.gameObject.SetActive(false);
                m_talkFirstKeyRenderer.gameObject.SetActive(false);
                m_talkThirdKeyRenderer.gameObject.SetActive(false);
                break;
            case 2:
                m_currentAnimatorObject = m_thirdActionAnimator.gameObject;
                m_firstActionAnimator.gameObject.SetActive(false);
                m_firstKeyRenderer.gameObject.SetActive(false);
                m_secondActionAnimator.gameObject.SetActive(false);
                m_secondKeyRenderer.gameObject.SetActive(false);
                m_talkFirstKeyRenderer.gameObject.SetActive(false);
                break;
        }

        // These prompts show only the middle icon, so the pulse and the cloud always use it,
        // whichever key was pressed.
        if (state == TalkState.TalkPrompt || state == TalkState.MayorMonster)
            m_currentAnimatorObject = m_secondActionAnimator.gameObject;

        // With delay false, the callback runs before the pulse, while the window is still
        // animating out.
        if (!delay)
            action?.Invoke();

        float elapsed = 0f;
        float targetUp = 1.3f;
        float targetDown = .8f;

        // With m_delay at 0.2, the scale goes from 1 to 1.3 over 0 to 0.05 s, holds at 1.3 until
        // 0.1 s, then falls from 1.3 to 0.8 until 0.2 s.
        float first = m_delay / 4;
        float second = m_delay / 4;
        float third = m_delay / 2;

        // With noDelay the bound is 0, so the body runs once and the routine waits a single frame
        // without scaling.
        while (elapsed <= m_delay - (noDelay ? m_delay : 0f))
        {
            elapsed += Time.deltaTime;

            if (!noDelay)
            {
                var scale = 0f;
                if (elapsed <= first)
                {
                    float t = elapsed / first;
                    scale = Mathf.Lerp(1f, targetUp, t);
                }
                else if (elapsed <= first + second)
                {
                    scale = targetUp;
                }
                else
                {
                    // elapsed can pass m_delay by up to one frame, making t exceed 1; Mathf.Lerp
                    // clamps it, so the scale stops at 0.8.
                    float t = (elapsed - first - second) / third;
                    scale = Mathf.Lerp(targetUp, targetDown, t);
                }
                m_currentAnimatorObject.transform.localScale = new Vector3(scale, scale, scale);
            }

            yield return null;
        }

        if (!noDelay)
        {
            //Cloud FX
            var fx = Instantiate(m_cloudFX, transform.position, Quaternion.identity);
            // The cloud is parented to the current room rather than to this window, so it keeps
            // playing after the window is deactivated below; it is placed on the picked icon.
            fx.transform.parent = GameManager.Instance.CurrentRoom.transform;
            fx.transform.position = m_currentAnimatorObject.gameObject.transform.position;
            fx.Play();

            //Sound FX
            AudioManager.Instance.PlayOneShot(m_closeClips);
        }

        // Hiding the window and clearing the slots stops a second key press from picking again.
        gameObject.SetActive(false);
        IsOpen = false;

        FirstAction = null;
        SecondAction = null;
        ThirdAction = null;

        // All icons are reactivated and the scale reset, so the next open starts from the full
        // set.
        m_firstActionAnimator.gameObject.SetActive(true);
        m_firstKeyRenderer.gameObject.SetActive(true);
        m_secondActionAnimator.gameObject.SetActive(true);
        m_secondKeyRenderer.gameObject.SetActive(true);
        m_thirdActionAnimator.gameObject.SetActive(true);
        m_thirdKeyRenderer.gameObject.SetActive(true);
        m_talkFirstKeyRenderer.gameObject.SetActive(true);
        m_talkThirdKeyRenderer.gameObject.SetActive(true);

        m_currentAnimatorObject.transform.localScale = Vector3.one;
        // With delay true, the callback runs last, after the window is already hidden.
        if (delay)
            action?.Invoke();
    }

    public void SetGraphics(TalkState state, bool follow = false)
    {
        // With ShowUiBlobs off, nothing is activated here, so the slots stay in whatever active
        // state they were left in; the switch below can still hide slots.
        if (GameManager.Instance.TrailerSettings.ShowUiBlobs)
        {
            m_firstActionAnimator.gameObject.SetActive(true);
            m_secondActionAnimator.gameObject.SetActive(true);
            m_thirdActionAnimator.gameObject.SetActive(true);
            
            m_firstKeyRenderer.gameObject.SetActive(true);
            m_secondKeyRenderer.gameObject.SetActive(true);
            m_thirdKeyRenderer.gameObject.SetActive(true);

            // The extra talk keys appear only for the prompts that show a single middle icon.
            if (state == TalkState.TalkPrompt || state == TalkState.MayorMonster)
            {
                m_talkFirstKeyRenderer.gameObject.SetActive(true);
                m_talkThirdKeyRenderer.gameObject.SetActive(true);
            }
            else
            {
                m_talkFirstKeyRenderer.gameObject.SetActive(false);
                m_talkThirdKeyRenderer.gameObject.SetActive(false);
            }
        }

        // Each state names the Animator states for the A, S and D slots, and a null slot is hidden
        // by CheckEmptyKeys. When follow is true, the first slot offers stay instead of follow.
        // For example, SingleRegular with follow false plays follow_single and smalltalk and hides
        // the middle slot.
        switch (state)
        {
            case TalkState.SingleHub:
                SetAnimations(follow ? m_staySingle : m_followSingle, m_door, m_talkSingle);
                break;
            case TalkState.SingleRegular:
                SetAnimations(follow ? m_staySingle : m_followSingle, null, m_talkSingle);
                break;
            case TalkState.StayFollowOnly:
                SetAnimations(follow ? m_staySingle : m_followSingle, null, null);
                break;
            case TalkState.All:
                SetAnimations(m_stayAll, m_followAll, null);
                break;
            case TalkState.EnterDoor:
                SetAnimations(m_door, m_door, m_door);
                break;
            case TalkState.Dialogue:
                SetAnimations(m_order, m_shrug, m_persuade);
                break;
            case TalkState.AddParty:
                SetAnimations(m_followSingle, null, m_talkSingle);
                break;
            case TalkState.CupGambler:
                SetAnimations(m_cup, m_cup, m_cup);
                break;
            case TalkState.CardGambler:
                SetAnimations(m_firstCard, m_secondCard, m_thirdCard);
                break;
            case TalkState.YesNoShrug:
                SetAnimations(m_no, m_shrug, m_yes);
                break;
            case TalkState.YesNo:
                SetAnimations(m_no, null, m_yes);
                break;
            case TalkState.Djinn:
                SetAnimations(m_djinnRespawn, m_djinnWish, m_djinnItem);
                break;
            case TalkState.TalkPrompt:
                SetAnimations(null, m_talkSingle, null);
                break;
            case TalkState.MayorMonster:
                SetAnimations(null, m_mayorMonster, null);
                break;
            case TalkState.MayorBase:
                SetAnimations(m_mayorGold, null, m_mayorMonster);
                break;
            case TalkState.MayorCitizen:
                SetAnimations(m_mayorGold, null, m_mayorMonster);
                break;
            case TalkState.Balcony:
                SetAnimations(m_followSingle, null, null);
                break;
            case TalkState.CorrectDoor:
                SetAnimations(follow ? m_staySingle : m_followSingle, m_correctDoor, m_talkSingle);
                break;
            case TalkState.Potion:
                SetAnimations(follow ? m_staySingle : m_followSingle, m_potion, m_talkSingle);
                break;
            case TalkState.SelectPotion:
                SetAnimations(m_anti, null, null);
                break;
            case TalkState.MonsterEndscreen:
                SetAnimations(null, m_monsterEnd, null);
                break;
            case TalkState.House:
                SetAnimations(null, m_bankerHouse, null);
                break;
            case TalkState.Banker15:
                SetAnimations(m_no, null, m_banker15);
                break;
            case TalkState.Banker30:
                SetAnimations(m_no, null, m_banker30);
                break;
            case TalkState.Banker60:
                SetAnimations(m_no, null, m_banker60);
                break;
            case TalkState.Banker150:
                SetAnimations(m_no, null, m_banker150);
                break;
            case TalkState.ThumbsUp:
                SetAnimations(null, m_yes, null);
                break;
            // AlvaIngredients, like any state not listed, plays nothing and hides nothing, leaving
            // the slots as they are.
            case TalkState.AlvaIngredients:
                break;
        }
    }

    private void SetAnimations(string aString, string sString, string dString)
    {
        // An override is used only when non-empty, so a slot that the state leaves null can still
        // be shown by giving it a name.
        if (!string.IsNullOrEmpty(m_aStringOverride))
            aString = m_aStringOverride;
        if (!string.IsNullOrEmpty(m_sStringOverride))
            sString = m_sStringOverride;
        if (!string.IsNullOrEmpty(m_dStringOverride))
            dString = m_dStringOverride;

        CheckEmptyKeys(aString, m_firstActionAnimator, m_firstKeyRenderer.gameObject);
        CheckEmptyKeys(sString, m_secondActionAnimator, m_secondKeyRenderer.gameObject);
        CheckEmptyKeys(dString, m_thirdActionAnimator, m_thirdKeyRenderer.gameObject);
    }

    private void CheckEmptyKeys(string aString, Animator animator, GameObject keyObject)
    {
        // A null name hides both the slot's animator and its key sprite; any other name is played
        // as an Animator state.
        if (aString != null)
        {
            animator.Play(aString);
        }
        else
        {
            animator.gameObject.SetActive(false);
            keyObject.SetActive(false);
        }
    }
}
