/*
 * Runs one tutorial hint and is the base class every hint type derives from. Subclasses watch game
 * state in Update or through events and call ConditionMet to ask HintManager to show the hint,
 * ConditionNot to withdraw it, and ConditionDone to finish it and hand over the follow-up hint.
 * Entering combat, the player's death or the skip button also withdraw a showing hint. Visibility
 * runs through the Animator bool "Appear", and EndOfAnimation then destroys the hint or re-anchors
 * it. While the hint shows, a timer ends it after HintManager.HintDisappearTime real seconds. Each
 * subclass extends RemoveEvents so that every exit path drops its own subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using UnityEngine;
namespace LuckyTower.UI
{
    /// <summary>
    /// The base class from which everything else will inherit
    /// </summary>
    public class HintObject : MonoBehaviour
    {
        /// <summary>
        /// Used as the key for HintManager's collection, but only when m_dontInitialize is set.
        /// </summary>
        [SerializeField, Header("Must be a distinctive name")] protected string m_hintName;
        /// <summary>
        /// ConditionMet rejects this hint unless its priority is strictly higher than the current
        /// hint's, e.g. a current hint of 3 blocks hints of 3 and below.
        /// </summary>
        [SerializeField, Header("High Number = More important")] protected int m_priority;
        /// <summary>
        /// Enables the skip check in Update and blocks ConditionMet while the interaction window is
        /// open; Update clears it after a skip, so a hint can be skipped only once.
        /// </summary>
        [SerializeField, Header("True if the game should freeze on condition met")] protected bool m_freezeGame;
        /// <summary>
        /// When set, Awake subscribes to combat start so a showing hint is withdrawn, and
        /// ConditionMet refuses to show while in combat.
        /// </summary>
        [SerializeField, Header("True if the hint should be delayed when entering combat")] protected bool m_disableInCombat;
        /// <summary>
        /// Only exposed through TriggerBefore; nothing in this class reads it.
        /// </summary>
        [SerializeField, Header("These hints have to be done before this even is loaded")] protected List<HintObject> m_triggerBefore;
        /// <summary>
        /// Hints that already sit in the scene register themselves with HintManager's collection
        /// once GameManager is initialized.
        /// </summary>
        [SerializeField, Header("True if this hint exists in the scene and should not be spawned")] protected bool m_dontInitialize;
        /// <summary>
        /// Awake replaces this reference with a live instance parented to the player; ConditionDone
        /// passes that instance to HintManager.RemoveHint.
        /// </summary>
        [SerializeField, Header("A hint that shows up right after this is done")] protected HintObject m_followUpHint;
        /// <summary>
        /// ConditionMet always rejects follow-up hints, so they only appear through HintManager.
        /// </summary>
        [SerializeField, Header("True if this is a follow up hint to some other hint")] protected bool m_isFollowUp;

        [Space, Header("Graphic stuff (it's quite brutal)")]
        [SerializeField] protected GameObject[] m_objectsToFlip;
        [SerializeField] protected Vector2 m_spriteOffset;
        /// <summary>
        /// When true, ConditionMet parents the hint to the player and Update skips the flip check.
        /// </summary>
        [SerializeField] protected bool m_moveWithPlayer;
        [SerializeField] protected bool m_dontFlip;
        /// <summary>
        /// When false, neither ConditionMet nor EndOfAnimation moves or reparents the hint.
        /// </summary>
        [SerializeField] protected bool m_reparent = true;
        /// <summary>
        /// Hidden after a skip.
        /// </summary>
        [SerializeField] protected GameObject m_skipText;

        /// <summary>
        /// True from an accepted ConditionMet until ConditionNot or ConditionDone; every condition
        /// method and most subclass checks gate on it.
        /// </summary>
        public bool Triggered { get; set; }
        protected bool m_wouldTrigger;
        public string HintName => m_hintName;
        public int Priority => m_priority;
        public bool FreezeGame => m_freezeGame;
        public List<HintObject> TriggerBefore => m_triggerBefore;
        public Vector2 HintOffset => m_spriteOffset;
        /// <summary>
        /// Follow-up hints also count as not spawned, since they are created by their parent hint.
        /// </summary>
        public bool DontInitialize => m_dontInitialize || m_isFollowUp;
        public bool WouldTrigger => m_wouldTrigger;
        public bool IsFollowUp { get => m_isFollowUp; set => m_isFollowUp = value; }

        /// <summary>
        /// Scales applied to flipped objects; only the sign of x differs.
        /// </summary>
        protected Vector3 c_flipLeft = new(-1f, 1f, 1f);
        protected Vector3 c_flipRight = new(1f, 1f, 1f);

        protected Animator m_animator;
        protected const string c_appearBool = "Appear";
        /// <summary>
        /// Written by FadeOut and read by EndOfAnimation once the fade-out has finished.
        /// </summary>
        protected bool m_destroyAfterAnimation;
        protected Vector3 m_positionVector;

        /// <summary>
        /// The delegates are kept in fields so the same instances can be unsubscribed later; a
        /// fresh lambda would not match and would stay subscribed.
        /// </summary>
        private System.Action enterCombatAction;
        private System.Action deathAction;
        private System.Action<Player> playerUpdate;

        private Coroutine m_hintTimer;
        /// <summary>
        /// The player whose OnDeath currently holds deathAction, so playerUpdate can move that
        /// subscription when GameManager swaps players.
        /// </summary>
        private Player m_currentPlayer;

        /// <summary>
        /// Awake needs GameManager.Instance.Player and Player.CurrentPlayer to exist already,
        /// because both are dereferenced without checks.
        /// </summary>
        private void Awake()
        {
            if (m_dontInitialize)
                StartCoroutine(WaitForGameManager());

            m_animator = GetComponent<Animator>();

            enterCombatAction = new(() => { ConditionNot(); });
            deathAction = new(() => { ConditionNot(); });
            // On a player swap, the death subscription moves from the old player to the new one.
            playerUpdate = new((Player x) => { m_currentPlayer.Actions.OnDeath -= deathAction; m_currentPlayer = x; m_currentPlayer.Actions.OnDeath += deathAction; });

            if (m_disableInCombat)
                CombatManager.OnCombatStart += enterCombatAction;

            m_currentPlayer = GameManager.Instance.Player;
            m_currentPlayer.Actions.OnDeath += deathAction;
            GameManager.Instance.PlayerUpdateAction += playerUpdate;

            //Sets the position of the followup hint to the player
            if (m_followUpHint != null)
            {
                Vector2 go;
                // The x offset is mirrored by the player's facing: a player at x 10 with scale x
                // -1 and an offset of 2 gives a spawn x of 8. The y offset is never mirrored.
                go.x = Player.CurrentPlayer.transform.position.x + m_followUpHint.HintOffset.x * Player.CurrentPlayer.transform.localScale.x;
                go.y = m_followUpHint.HintOffset.y + Player.CurrentPlayer.transform.position.y;
                // The instance is parented to the player, so it travels with them until the
                // follow-up is shown.
                m_followUpHint = Instantiate(m_followUpHint, go, Quaternion.identity, Player.CurrentPlayer.transform);
            }
        }
        protected virtual void Update()
        {
            // Button 3 skips only while a freezing hint is showing.
            if (Triggered && m_freezeGame) // once the freeze game is lifted the skip hint is deactivated
                if (Player.CurrentPlayer.PlayerInput.GetButtonDown(3))
                {
                    // Records the cancel, gives input back, withdraws the hint, and clears the
                    // freeze flag so this branch cannot run again.
                    Player.CurrentPlayer.Stats.CanceledHint = true;
                    AllowInput(true);
                    ConditionNot();
                    m_freezeGame = false;
                    m_skipText.SetActive(false);
                }

            if (m_dontFlip)
            { return; }

            //If this hint is not attached to the player, it will flip if the player does it
            if (!m_moveWithPlayer)
            {
                // A negative x scale on this object means it faces left.
                if (this.gameObject.transform.localScale.x < 0)
                {
                    FlipSprites(true);
                }
                else
                {
                    FlipSprites(false);
                }
            }
        }

        /// <summary>
        /// Called by HintManager, when two or more triggers would enable this hint
        /// </summary>
        public void FadeIn()
        {
            // Sets the bool only when it is false, so repeated calls do nothing.
            if (!m_animator.GetBool(c_appearBool))
                m_animator.SetBool(c_appearBool, true);
        }

        /// <summary>
        /// Called by the HintManager when the hint is not allowed to be active
        /// </summary>
        public void FadeOut(bool destroy)
        {
            // A hint that is already hidden ignores the call, including its destroy flag.
            if (m_animator.GetBool(c_appearBool))
            {
                m_destroyAfterAnimation = destroy;
                m_animator.SetBool(c_appearBool, false);
            }
        }

        /// <summary>
        /// Called once the animation is finished
        /// </summary>
        public void EndOfAnimation()
        {
            // Acts only at the end of a fade-out, not a fade-in.
            if (!m_animator.GetBool(c_appearBool))
            {
                if (m_destroyAfterAnimation)
                {
                    Destroy(gameObject);
                    return;
                }
                // A hint that faded out without being triggered is parked on the player again,
                // with its local x set to the offset times the player's x scale, e.g. 1.5 × -1 =
                // -1.5.
                if (m_reparent && !m_moveWithPlayer && !Triggered)
                {
                    this.gameObject.transform.SetParent(Player.CurrentPlayer.transform);
                    //Local position so that the offset will not be adjusted in x-direction
                    Vector2 lo = this.gameObject.transform.localPosition;
                    lo.x = m_spriteOffset.x * Player.CurrentPlayer.transform.localScale.x;
                    lo.y = m_spriteOffset.y;
                    this.gameObject.transform.localPosition = lo;
                }
            }
        }

        /// <summary>
        /// Called when the condition of enabling the hint is met (like triggered by an object, or is starting in a sequence of other hints)
        /// </summary>
        public virtual void ConditionMet()
        {
            //if the current hint has higher priority, do not even bother
            if (Triggered || (HintManager.Instance.CurrentHint != null && HintManager.Instance.CurrentHint.Priority >= Priority) || IsFollowUp || this == null || GameManager.Instance.Player.Stats.Dead)
                return;

            //Prevent from a hint spawning when the cursor is on an item
            if (GameManager.Instance.Player.Components.InteractionWindow.IsVisible && m_freezeGame)
            {
                DebugX.Log("Interaction window is visible and game shouldn't freeze", DebugX.Team.Braretra);
                return;
            }

            //Prevent hint from appearing in combat
            if (m_disableInCombat && CombatManager.InCombat)
                return;

            // Inactive objects cannot start the timer coroutine below.
            if (!gameObject.activeInHierarchy)
                return;

            // Restarts the display timer instead of running two.
            if (m_hintTimer != null)
                StopCoroutine(m_hintTimer);
            //duration of how long the hint will be visible can be set in HintManager
            m_hintTimer = StartCoroutine(WaitForHintEnd());

            //Parent the hint to the player, so it will follow him
            if (m_reparent)
            {
                if (!m_moveWithPlayer)
                {
                    //If hints should not follow the player, it will put itself in the world position
                    this.gameObject.transform.SetParent(null);
                    // World position from the player's facing: a player at (10, 0) with scale x -1
                    // and an offset of (2, 1) puts the hint at (8, 1), where it then stays.
                    Vector2 go = this.gameObject.transform.position;
                    go.x = m_spriteOffset.x * Player.CurrentPlayer.transform.localScale.x + Player.CurrentPlayer.transform.position.x;
                    go.y = m_spriteOffset.y + Player.CurrentPlayer.transform.position.y;
                    this.gameObject.transform.position = go;
                }
                else
                {
                    this.gameObject.transform.SetParent(Player.CurrentPlayer.transform);
                    // Same formula, but the hint stays parented to the player and follows them.
                    this.gameObject.transform.position = Player.CurrentPlayer.transform.position + (Vector3.right * Player.CurrentPlayer.transform.localScale.x * m_spriteOffset.x) + (Vector3.up * m_spriteOffset.y);
                }
            }

            //Triggered ensures that this method will only be called once
            Triggered = true;
            // Triggered must be set before this call, because HintManager receives the hint as
            // already shown.
            HintManager.Instance.ShowNextHint(this);
        }

        /// <summary>
        /// Called when the hint is not meant to be active (at the start of the game or in a sequence of hints)
        /// </summary>
        public virtual void ConditionNot()
        {
            // Does nothing unless the hint is showing; the null check catches event callbacks that
            // arrive after the object was destroyed.
            if (!Triggered || this == null)
                return;

            if (m_hintTimer != null)
            {
                StopCoroutine(m_hintTimer);
                m_hintTimer = null;
            }

            // Unlike ConditionDone, events stay subscribed and the object is only faded out, so
            // the hint can be met again later.
            HintManager.Instance.ResetHint(this);

            Triggered = false;
            FadeOut(false);
        }

        /// <summary>
        /// Called when the hint fulfilled its purpose (and can show the follow up if existent)
        /// </summary>
        protected virtual void ConditionDone()
        {
            if (!Triggered || this == null)
                return;

            // After this, combat and death no longer withdraw the hint, and subclass listeners are
            // gone.
            RemoveEvents();

            if (m_hintTimer != null)
            {
                StopCoroutine(m_hintTimer);
                m_hintTimer = null;
            }

            if (m_disableInCombat)
                CombatManager.OnCombatStart -= enterCombatAction;

            m_currentPlayer.Actions.OnDeath -= deathAction;

            Triggered = false;
            // HintManager receives the follow-up instance created in Awake, or null if there is
            // none.
            HintManager.Instance.RemoveHint(this, m_followUpHint);
        }

        /// <summary>
        /// Called from the timer, from ConditionDone and from OnDestroy; removing a delegate that
        /// is not subscribed does nothing, so repeated calls are harmless. Overrides must call
        /// base.
        /// </summary>
        protected virtual void RemoveEvents()
        {
            if (m_disableInCombat)
                CombatManager.OnCombatStart -= enterCombatAction;

            m_currentPlayer.Actions.OnDeath -= deathAction;
        }

        /// <summary>
        /// Called when the skip button is hit, to ensure the player can't attack, throw or drop items while the hint is still there (because it is removed otherwise)
        /// </summary>
        public virtual void AllowInput(bool allow) { }

        /// <summary>
        /// Flips the game objects on the x-axis
        /// </summary>
        protected void FlipSprites(bool flip)
        {
            // Returns early when the first object already has the requested sign, e.g. flip true
            // and scale x -1. The position negation below toggles, so running it twice would move
            // the objects back.
            if (m_objectsToFlip.Length != 0)
                if (Mathf.Sign(m_objectsToFlip[0].transform.localScale.x) == (flip ? -1 : 1))
                    return;

            foreach (GameObject g in m_objectsToFlip)
            {
                m_positionVector = g.transform.localPosition;
                // Mirrors each object's local position around its parent along with its scale.
                m_positionVector.x *= -1f;
                g.transform.localPosition = m_positionVector;
                g.transform.localScale = flip ? c_flipLeft : c_flipRight;
            }
        }

        /// <summary>
        /// Called to progress to the next hint
        /// </summary>
        private IEnumerator WaitForHintEnd()
        {
            // Uses real time, so the hint still expires while the game is frozen through the time
            // scale.
            yield return new WaitForSecondsRealtime(HintManager.Instance.HintDisappearTime);

            RemoveEvents();
            ConditionDone();
        }

        /// <summary>
        /// Called from the game manager when all spawns are called
        /// </summary>
        private IEnumerator WaitForGameManager()
        {
            // Waits until GameManager reports that it is initialized.
            yield return new WaitUntil(() => GameManager.Instance.Initialized);
            HintManager.Instance.Collection.SetHintInitialized(m_hintName);
        }

        /// <summary>
        /// Stops the timer and drops all subscriptions so no callback reaches a destroyed hint.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
            RemoveEvents();
        }
    }

}
