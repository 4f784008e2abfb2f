/*
 * Coordinates the active hint and saves progress. The names of unfinished hints are kept as JSON
 * at FilePaths.IngameClues, and every load passes them to the HintCollection to spawn the eligible
 * hints. ShowNextHint makes a hint CurrentHint and starts either a delayed fade-in or, for
 * FreezeGame hints, a time freeze and vignette whose end event fades the hint in. RemoveHint saves
 * the completion, stops the timer, reloads the collection and may fire a follow-up. ResetHint and
 * CancelCurrentHint drop the current hint, undoing any freeze first.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LuckyTower.UI
{
	public class HintManager : MonoBehaviour
	{
        private static HintManager m_instance;
        /// <summary>
        /// Resolves the instance lazily: the cached one, else one found in the scene, else a new
        /// GameObject with the component added, so the getter never returns null.
        /// </summary>
        public static HintManager Instance
        {
            get
            {
                if (m_instance) return m_instance;

                m_instance = FindObjectOfType<HintManager>(); 

                if (m_instance == null)
                {
                    m_instance = new GameObject("HintManager").AddComponent<HintManager>();
                }

                return m_instance;
            }
            private set { m_instance = value; }
        }

        /// <summary>
        /// Read only once, in Awake, where it is wrapped in a cached WaitForSeconds; later changes
        /// do not alter the delay.
        /// </summary>
        [SerializeField] private float m_timeUntilHint = 2.0f;
        [SerializeField] private float m_hintDisappearTime = 30.0f;
        public HintObject CurrentHint { get; set; }

        [SerializeField] private HintCollection m_hintCollection;

        [SerializeField] private bool m_reset;
        [SerializeField] private float m_fadeDuration;

        public float FadeDuration => m_fadeDuration;

        public System.Action OnActivateHint;
        public System.Action OnFinishHint;
        
        public float HintDisappearTime { get => m_hintDisappearTime; set => m_hintDisappearTime = value; }
        public HintCollection Collection => m_hintCollection;

        private HintHelperList m_unusedHints = new HintHelperList();
        
        private WaitForSeconds m_waitForHintTime;
        private Coroutine m_waitCoroutine;
        private Coroutine m_cancleCoroutine;
        
        private void Awake()
        {
            // Attract mode overrides the serialized disappear time with 15 seconds.
            if(GameManager.Instance.AttractMode) m_hintDisappearTime = 15.0f;
            
            m_waitForHintTime = new WaitForSeconds(m_timeUntilHint);
            // Clears the Initialized flags before Start spawns any hints, because they live on the
            // shared collection asset rather than on this component.
            m_hintCollection.ResetHints();
        }

        private void Start()
        {
            // This only works once the hints are only loaded at the start of the GameScene. 
            if(SceneManager.GetActiveScene().buildIndex != 2) return;
            InitializeHints();
            
            if (m_fadeDuration == 0.0f)
            {
                // A zero duration is replaced by 0.01 so FadeDuration never reports zero.
                m_fadeDuration = 0.01f;
            }

            // The lambda reads CurrentHint at the moment of death, not at subscription, and
            // ResetHint ignores a null hint.
            GameManager.Instance.Player.Actions.OnDeath += () => ResetHint(CurrentHint);
        }
        
        public bool IsUnusedHint(string hintName)
        {
            return m_unusedHints.UnusedHints.Contains(hintName);
        }

        public void InitializeHints() {
            if(!GameManager.Instance.TrailerSettings.ShowHints) return;

            m_unusedHints.Clear();
            
            // Reset or attract mode deletes the saved progress, so every hint counts as unfinished
            // again.
            if (m_reset || GameManager.Instance.AttractMode)
            {
                if (File.Exists(FilePaths.IngameClues)) {
                    File.Delete(FilePaths.IngameClues);
                }
            }

            if (File.Exists(FilePaths.IngameClues))
            {
                m_unusedHints = JsonUtility.FromJson<HintHelperList>(File.ReadAllText(FilePaths.IngameClues));
            }
            else
            {
                // With no file and an empty collection, nothing is written or spawned.
                if(m_hintCollection.Hints.Count <= 0) return;

                foreach (var hint in m_hintCollection.Hints.Select(a => a.HintObject.HintName))
                {
                    m_unusedHints.Add(hint);
                }
                
                File.WriteAllText(FilePaths.IngameClues, JsonUtility.ToJson(m_unusedHints));
            }
            
            m_hintCollection.InitializeHints(m_unusedHints.UnusedHints);
        }

        public void RemoveHint(HintObject hint, HintObject followUp) {

            // The name is removed and saved at once, so the hint stays finished across sessions.
            m_unusedHints.Remove(hint.HintName);
            File.WriteAllText(FilePaths.IngameClues, JsonUtility.ToJson(m_unusedHints));

            StopTimer(hint);

            // Reloading re-runs the collection's spawn pass, so hints that this one held back
            // through TriggerBefore can now be spawned.
            LoadHints();
            OnFinishHint?.Invoke();
            
            // StopTimer has already cleared CurrentHint if it was this hint, so this returns only
            // when a different hint is current.
            if(CurrentHint != null && hint.HintName != CurrentHint.HintName) return;

        
            // The follow-up becomes a normal hint and fires now if it would trigger and is not
            // already triggered.
            if (followUp != null) {
                followUp.IsFollowUp = false;
                if (followUp.WouldTrigger && !followUp.Triggered) {
                    followUp.ConditionMet();
                }
            }
        }

        public void ShowNextHint(HintObject hint)
        {
            if(!GameManager.Instance.TrailerSettings.ShowHints) return;
            if(Player.CurrentPlayer.Stats.Health == 0) return;

            // Only a different current hint whose priority is no higher than the new hint's is
            // cancelled; e.g. current 1 and new 3 cancels the old hint. Otherwise the new hint
            // still becomes CurrentHint, but the old one is not cancelled.
            if(CurrentHint != null && CurrentHint != hint && CurrentHint.Priority <= hint.Priority)
            {
                if(CurrentHint.FreezeGame)
                {
                    EndHintFreeze();
                }

                if(m_waitCoroutine != null) {
                    StopCoroutine(m_waitCoroutine);
                    m_waitCoroutine = null;
                }

                if (m_cancleCoroutine != null)
                {
                    StopCoroutine(m_cancleCoroutine);
                }
                m_cancleCoroutine = StartCoroutine(WaitForCancle(CurrentHint));
            }

            CurrentHint = hint;
            OnActivateHint?.Invoke();
            StartTimer();
        }

        public void ResetHint(HintObject hint)
        {
            // Unlike CancelCurrentHint, this clears the hint without calling its ConditionNot.
            if(CurrentHint == null || CurrentHint != hint) return;

            if(CurrentHint.FreezeGame)
            {
                EndHintFreeze();
            }

            if(m_waitCoroutine != null) {
                StopCoroutine(m_waitCoroutine);
                m_waitCoroutine = null;
            }

            CurrentHint = null;
        }

        public void CancelCurrentHint()
        {
            if(CurrentHint == null) return;

            if (CurrentHint.FreezeGame)
            {
                EndHintFreeze();
            }

            if (m_waitCoroutine != null)
            {
                StopCoroutine(m_waitCoroutine);
                m_waitCoroutine = null;
            }
            
            CurrentHint.ConditionNot();
            CurrentHint = null;
        }

        /// <summary>
        /// Same load as InitializeHints, but without the ShowHints check, the reset deletion or the
        /// empty-collection return.
        /// </summary>
        private void LoadHints()
        {
            m_unusedHints.Clear();
            
            if (File.Exists(FilePaths.IngameClues))
            {
                m_unusedHints = JsonUtility.FromJson<HintHelperList>(File.ReadAllText(FilePaths.IngameClues));
            }
            else
            {
                foreach (var hint in m_hintCollection.Hints.Select(a => a.HintObject.HintName))
                {
                    m_unusedHints.Add(hint);
                }
                
                File.WriteAllText(FilePaths.IngameClues, JsonUtility.ToJson(m_unusedHints));
            }
            
            m_hintCollection.InitializeHints(m_unusedHints.UnusedHints);
        }
        
        private void StartTimer()
        {
            // Both branches stop any pending wait first, so only one timer runs at a time.
            if (CurrentHint.FreezeGame)
            {
                if(m_waitCoroutine != null) StopCoroutine(m_waitCoroutine);
                m_waitCoroutine = StartCoroutine(WaitForVignetteToShow());
            }
            else
            {
                if(m_waitCoroutine != null) StopCoroutine(m_waitCoroutine);
                // Detaches OnVignetteEnd and hides the vignette, so a vignette started for an
                // earlier freeze hint cannot fade this one in.
                CameraManager.Instance.OnCircleFadeEnd -= OnVignetteEnd;
                CameraManager.Instance.EnableVignette(false, null);
                m_waitCoroutine = StartCoroutine(WaitForHintToShow());
            }
        }
        
        private void StopTimer(HintObject hint)
        {
            if (m_cancleCoroutine != null)
            {
                StopCoroutine(m_cancleCoroutine);
                m_cancleCoroutine = null;
            }
            
            if (hint.FreezeGame)
            {
                EndHintFreeze();
                hint.FadeOut(true);
            }
            else if (m_waitCoroutine != null && hint == CurrentHint)
            {
                // A non-freeze hint whose delay has not run out was never faded in, so it is
                // destroyed at once. WaitForHintToShow clears m_waitCoroutine when the fade-in
                // starts.
                StopCoroutine(m_waitCoroutine);
                m_waitCoroutine = null;
                Destroy(hint.gameObject);
            }
            else
            {
                hint.FadeOut(true);
            }
            

            if(hint == CurrentHint)
            {
                CurrentHint = null;
            }
        }


        private IEnumerator WaitForVignetteToShow()
        {
            // Delays the freeze and vignette by one frame after ShowNextHint.
            yield return null;

            StartHintFreeze();
            CameraManager.Instance.OnCircleFadeEnd += OnVignetteEnd;
            CameraManager.Instance.EnableVignette(true, GameManager.Instance.Player.transform);
        }

        private void OnVignetteEnd()
        {
            // Sets the player's animator, which runs on unscaled time during a freeze, to idle
            // instead of walking or jumping.
            Player.CurrentPlayer.Components.Animator.SetAnimatorParameter("Walking", false);
            Player.CurrentPlayer.Components.Animator.SetAnimatorParameter("Jumping", false);
            Player.CurrentPlayer.Components.Animator.SetAnimatorParameter("Idle", true);
            
            if (CurrentHint != null) {
                CurrentHint.FadeIn();
            }
            else {
                // With no hint to show, time is unfrozen so the game does not stay at timeScale 0.
                Debug.LogError("After Vignette faded in, the CurrentHint was null. Unfreezing again...");
                EndHintFreeze();
            }
        }

        private IEnumerator WaitForHintToShow()
        {
            // WaitForSeconds counts scaled time, so this delay pauses while timeScale is 0.
            yield return m_waitForHintTime;
            
            CurrentHint.FadeIn();
            // Clearing the handle marks the hint as shown, which StopTimer uses to choose fading
            // out over destroying.
            m_waitCoroutine = null;
        }

        private IEnumerator WaitForCancle(HintObject hint)
        {
            // After one frame, the old hint gets ConditionNot only if it is still Triggered.
            yield return null;
            
            if (hint.Triggered)
            {
                hint.ConditionNot();
            }
        }

        #region Time & Player Stopping
        private void StartHintFreeze()
        {
            if (CurrentHint != null) {
                DebugX.Log("Hint froze Time: " + CurrentHint.gameObject.name, DebugX.Team.Zalsavel);
            }
            else {
                DebugX.LogWarning("Hint froze Time: But CurrentHit was null", DebugX.Team.Zalsavel);
            }
            

            // The animator switches to unscaled time so it keeps animating at timeScale 0; the fog
            // system is likewise told to run while paused.
            Player.CurrentPlayer.Components.Animator.AnimatorComponent.updateMode = AnimatorUpdateMode.UnscaledTime;
            UberFogSystem.Instance.runInPausedGame = true;
            Time.timeScale = 0.0f;
        }

        private void EndHintFreeze()
        {
            DebugX.Log("Hint unfroze Time", DebugX.Team.Zalsavel);

            // Sets timeScale to 1, not to any earlier value, and also restores walking, input and
            // the vignette state. This is why every path here that ends or replaces a freeze hint
            // calls it.
            Time.timeScale = 1.0f;

            Player.CurrentPlayer.Stats.AllowWalk = true;
            Player.CurrentPlayer.Components.Animator.AnimatorComponent.updateMode = AnimatorUpdateMode.Normal;
            Player.CurrentPlayer.Stats.CommandPattern.ActivateInput();
            Player.CurrentPlayer.Utilities.UpdateInput();

            UberFogSystem.Instance.runInPausedGame = false;
            // Removing a handler that was never added is a no-op, so this also works when no
            // vignette was started.
            CameraManager.Instance.OnCircleFadeEnd -= OnVignetteEnd;
            CameraManager.Instance.EnableVignette(false, null);
        }
        #endregion
    }
}
