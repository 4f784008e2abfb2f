/*
 * Tracks which potion statuses a character has, how long each lasts, and what starts and stops
 * when a status is gained or lost. Statuses come in through SetStatus or the two AddStatusEffect
 * overloads. These record the status in the current-status list, store its timing in a shared
 * ActiveStatus record, and start a PotionDuration coroutine on the owning Character. When that
 * countdown ends, the status is removed, or the character dies if it was poison.
 * ChangeStatusEffect sends every add or remove to a per-status handler that drives animator,
 * color, camera, music and companion dialogue, then raises OnAddStatus or OnRemoveStatus.
 * DisableStatusRoutines and ReenableStatusRoutines pause and resume the timers, and Character must
 * be assigned before any of this runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using FogSystems;
using MessagePack;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// A plain serializable class with no update loop of its own: every coroutine it needs is
    /// started and stopped through Character, so timers live and die with that object.
    /// </summary>
    [Serializable]
    public class CharacterStatusEffects
    {
        /// <summary>
        /// Per-character potion flags; this class only stores them and exposes them through
        /// PotionEffects.
        /// </summary>
        [Header("Which potions affect this character?")]
        [SerializeField] private PotionEffectBools potionEffects;
        
        
        [Header("How do the status effects affect this character?")]
        private int strengthBoost = 999;
        /// <summary>
        /// Multiplies the base movement multiplier while Fast is active; e.g. a base of 1.2 becomes
        /// 1.2 * 1.75 = 2.1.
        /// </summary>
        [SerializeField]private float speedBoost = 1.75f;
        /// <summary>
        /// Added to the Sobu companion's loyalty when it gets drunk, to give the value restored
        /// once Drunk ends.
        /// </summary>
        [SerializeField] private int m_alcoholLoyalityBoost = 1;
        /// <summary>
        /// TransformEvents waits until Transform or Evelius has no more than this many seconds left
        /// before showing the monster hair; e.g. a 30 s Transform shows hair after about 20 s.
        /// </summary>
        [SerializeField] private float transformHairTime = 10f;
        [SerializeField] private float transformColorChangeTime = 15f;
        /// <summary>
        /// One ActiveStatus per supported status, created once and changed in place by every
        /// method. Indexing a status not listed here, such as Kill, Anti or Damage, throws
        /// KeyNotFoundException, and the duration overload of AddStatusEffect returns early for
        /// those three before indexing.
        /// </summary>
        private Dictionary<Status, ActiveStatus> statusDict = new Dictionary<Status, ActiveStatus>()
        {
            {Status.Drunk, new ActiveStatus()},        
            {Status.Fast, new ActiveStatus()},        
            {Status.InLove, new ActiveStatus()},        
            {Status.Poisoned, new ActiveStatus()},       
            {Status.Silent, new ActiveStatus()},        
            {Status.Strong, new ActiveStatus()},        
            {Status.Weird, new ActiveStatus()},          
            {Status.Transform, new ActiveStatus()}, 
            {Status.Gold, new ActiveStatus()}, 
            {Status.Water, new ActiveStatus()},
            {Status.Evelius, new ActiveStatus()},
        };
        /// <summary>
        /// Membership in this list, not remaining time, is what every method checks to decide
        /// whether a status is active; Contains checks before each Add keep entries unique.
        /// </summary>
        private List<Status> m_currentStatuses = new List<Status>();

        /// <summary>
        /// Raised by ChangeStatusEffect after the per-status handler has run, once per add or
        /// remove; SetStatus never raises either event.
        /// </summary>
        public Action<Status> OnAddStatus;
        public Action<Status> OnRemoveStatus;

        /// <summary>
        /// HealPoison(float) cures poison once remaining time goes above full duration plus this
        /// margin; e.g. a player's 120 s poison is cured above 130 s. The same sum is the
        /// denominator of the poison tint ratio.
        /// </summary>
        [SerializeField] private float poisonHealThreshhold = 10f;
        /// <summary>
        /// Index 0 is the healthy tint and index 1 the fully poisoned tint; both color lerps read
        /// both entries, so the array needs at least two.
        /// </summary>
        [SerializeField] private Color[] m_poisonColors = new Color[2] {Color.white, Color.green};
        /// <summary>
        /// The target color, object list, transform-back character and its randomizer data are only
        /// exposed through the properties below; no method in this class reads them.
        /// </summary>
        [SerializeField] private Color transformTargettransformToColor;
        [SerializeField] List<GameObject> transformToObjects;
        [SerializeField] private GameObject m_transformBackCharacter;
        private CompanionRandomizer.RandoData m_transformBackRandoData;

        public PotionEffectBools PotionEffects
        {
            get => potionEffects;
            set => potionEffects = value;
        }
        
        #region PROPERTIES
        
        public Color TransformTargetTransformToColor => transformTargettransformToColor;
        public List<GameObject> TransformToObjects => transformToObjects;
        public GameObject TransformBackCharacter
        {
            get => m_transformBackCharacter;
            set => m_transformBackCharacter = value;
        }
        public CompanionRandomizer.RandoData TransformBackRandoData
        {
            get => m_transformBackRandoData;
            set => m_transformBackRandoData = value;
        }
        /// <summary>
        /// These hand out the same records the timers count down, so a caller that changes one
        /// changes live timing.
        /// </summary>
        public ActiveStatus DrunkStatus => statusDict[Status.Drunk];
        public ActiveStatus FastStatus => statusDict[Status.Fast];
        public ActiveStatus InLoveStatus => statusDict[Status.InLove];
        public ActiveStatus PoisonStatus => statusDict[Status.Poisoned];
        public ActiveStatus SilentStatus => statusDict[Status.Silent];
        public ActiveStatus StrongStatus => statusDict[Status.Strong];
        public ActiveStatus WeirdStatus => statusDict[Status.Weird];
        public ActiveStatus TransformStatus => statusDict[Status.Transform];
        public ActiveStatus GoldStatus => statusDict[Status.Gold];
        public ActiveStatus WaterStatus => statusDict[Status.Water];
        public ActiveStatus EveliusStatus => statusDict[Status.Evelius];

        /// <summary>
        /// Replacing the list leaves statusDict and running coroutines alone; a finished non-poison
        /// timer only removes its status if the new list contains it, because SetStatusDuration and
        /// RemoveStatusEffect both check membership.
        /// </summary>
        public List<Status> CurrentStatus
        {
            get => m_currentStatuses;
            set => m_currentStatuses = value;
        }
        /// <summary>
        /// Owner that hosts every coroutine and supplies stats, components and actions; nearly
        /// every method dereferences it.
        /// </summary>
        public Character Character { get; set; }
        public float SpeedBoost
        {
            get => speedBoost;
        }
        #endregion
        
        #region SETTERS
        /// <summary>
        /// Registers a status and its timer without calling ChangeStatusEffect, so no handler side
        /// effects or events fire, and without clearing cancelled statuses. A status already
        /// present is left untouched. A non-positive duration adds it as permanent with zero
        /// timing. Poisoned ignores the given duration and uses 60 s for enemies and 120 s
        /// otherwise.
        /// </summary>
        public void SetStatus(Status status, float duration)
        {
            if(m_currentStatuses.Contains(status)) return;
            
            var currentStatus = statusDict[status];

            m_currentStatuses.Add(status);
            
            if (duration <= 0)
            {
                currentStatus.remainingTime = 0f;
                currentStatus.duration = 0;
                return;
            }
            
            if (status == Status.Poisoned)
            {
                duration = Character.Stats.CharacterType == CharacterTypes.Enemy? 60 : 120;
    
            }
            
            currentStatus.remainingTime = duration;
            currentStatus.duration = duration;
            currentStatus.coroutine = Character.StartCoroutine(PotionDuration(duration, status));
            
            // Transform and Evelius also start the hair watcher; the single shared
            // m_transformEventsRoutine field keeps only the most recent handle.
            if (status == Status.Transform || status == Status.Evelius)
            {
                m_transformEventsRoutine = Character.StartCoroutine(TransformEvents());
            }
        }
        #endregion

        #region STATUSLOGIC

        /// <summary>
        /// Adds a status as permanent: zero duration and no timer. Re-adding an active status does
        /// nothing except for Transform. If it still has time left, the hair is hidden (only while
        /// alive), the color fade reset and the hair watcher stopped; if it was already permanent,
        /// Transform(TransformTo.Object) runs instead.
        /// </summary>
        public void AddStatusEffect(Status status)
        {
            if (m_currentStatuses.Contains(status))
            {
                if (status == Status.Transform)
                {
                    if (statusDict[Status.Transform].remainingTime > 0)
                    {
                        if (Character.Stats.Health > 0)
                        {
                        Character.Components.Animator.DeactivateHairOnMonster();
                        }
                        Character.Components.Animator.ResetColorFade();
                        if (m_transformEventsRoutine != null)
                        {
                            Character.StopCoroutine(m_transformEventsRoutine);
                        }
                    }
                    else
                    {
                        Character.Actions.Transform(TransformTo.Object);
                    }
                    
                }
                return;
            }
            
            // Removes whatever active statuses the potion settings say this one cancels; if that
            // removes anything from a companion, the anti-potion line plays (see the list
            // overload).
            ClearStatusEffects(GameManager.Instance.PotionSettings.CharacterCancelLogic.GetCancelStatuses(status));
            
            m_currentStatuses.Add(status);
            ChangeStatusEffect(status, true);

            // Timing is zeroed after the handler ran, so a handler that reads remainingTime here
            // sees the record's previous value.
            var currentStatus = statusDict[status];
            currentStatus.remainingTime = 0;
            currentStatus.duration = 0;
            
        }
        /// <summary>
        /// Main entry for timed potions. An active status is refreshed rather than stacked, and a
        /// non-positive duration falls back to the permanent overload. Otherwise cancelled statuses
        /// are cleared, timing is set, the PotionDuration timer starts, the status is listed and
        /// its handler runs.
        /// </summary>
        public void AddStatusEffect(Status status, float duration)
        {
            if (status == Status.Kill || status == Status.Anti ||  status == Status.Damage) return;
            
            var currentStatus = statusDict[status];

            // Refresh path: the old timer is stopped and the status becomes permanent, with
            // remaining time and duration set to 0 and no new timer. The exception is Poisoned,
            // whose timer keeps running while the new dose's duration is taken off its remaining
            // time.
            if (m_currentStatuses.Contains(status))
            {
                // A second Transform while the first is still timed plays the forever-potion
                // effect and a heavy shake, hides the hair (only while alive) and stops the hair
                // watcher; on an already permanent Transform it calls
                // Transform(TransformTo.Object).
                if (status == Status.Transform)
                {
                    if (statusDict[Status.Transform].remainingTime > 0)
                    {
                        Character.Components.Animator.foreverPotionFX();
                        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0,0,0, Character.gameObject);
                        if (Character.Stats.Health > 0)
                        {
                            Character.Components.Animator.DeactivateHairOnMonster();
                        }
                        Character.Components.Animator.ResetColorFade();
                        if (m_transformEventsRoutine != null)
                        {
                            Character.StopCoroutine(m_transformEventsRoutine);
                        }
                    }
                    else
                    {
                        Character.Actions.Transform(TransformTo.Object);
                    }

                }

                if (status != Status.Poisoned)
                {
                    StopStatusCoroutine(status);
                }
                
                // The colour progress coroutine that followed the old timer is stopped, because
                // this status is about to lose its timer; Strong and Drunk below do the same with
                // their own routines.
                if (status == Status.Fast)
                {
                    if (Character.StatusEffects.CurrentStatus.Contains(Status.Fast))
                    {
                        Character.Components.Animator.foreverPotionFX();
                    }

                    if (Character.Components.ColorReplacer.SpeedProgress != null)
                    {
                        Character.StopCoroutine(Character.Components.ColorReplacer.SpeedProgress);
                    }
                }
                
                if (status == Status.Strong)
                {
                    if (Character.StatusEffects.CurrentStatus.Contains(Status.Strong))
                    {
                        Character.Components.Animator.foreverPotionFX();
                    }
    
                    if (Character.Components.ColorReplacer.StrengthProgress != null)
                    {
                        Character.StopCoroutine(Character.Components.ColorReplacer.StrengthProgress);
                    }
                }
                
                if (status == Status.Drunk)
                {
                    if (Character.StatusEffects.CurrentStatus.Contains(Status.Drunk))
                    {
                        Character.Components.Animator.foreverPotionFX();
                    }

                    if (Character.Components.ColorReplacer.DrunkProgress != null)
                    {
                        Character.StopCoroutine(Character.Components.ColorReplacer.DrunkProgress);
                    }
                }
                
                
                // Each extra poison dose shortens the remaining time; e.g. a player at 80 s who
                // drinks a 30 s poison drops to 50 s and the colour routine restarts. One at 20 s
                // drops to -10 s, has invulnerability cleared and takes a 999 instakill at once.
                if (status == Status.Poisoned)
                {
                    var currentStatus1 = statusDict[Status.Poisoned];

                    currentStatus1.remainingTime -= duration;

                    if (currentStatus1.remainingTime > 0)
                    {
                        // POISON IS ON; RESTART COLOR ROUTINE
                        Character.Components.ColorReplacer.UpdatePoisonRoutine(currentStatus1.remainingTime);
                    }
                    else
                    {
                        Character.StopCoroutine(Character.Components.ColorReplacer.PoisonRoutine);
                        Character.Components.ColorReplacer.UpdatePoison(1);
                        
                        Character.Stats.IsInvulnerable = false;
                        Character.Actions.GetDamaged(999, 0, DamageOnTouch.DamageTypes.Instakill, DamageOnTouch.DamageAnimationTypes.Normal);
                    }
                }
                else
                {
                    currentStatus.remainingTime = 0;
                    currentStatus.duration = 0;
                }
                return;
            }

            // A new status with no positive duration goes to the permanent overload, which does
            // its own cancel clearing and handler call.
            if (duration <= 0)
            {
               AddStatusEffect(status);
                return;
            }


            ClearStatusEffects(GameManager.Instance.PotionSettings.CharacterCancelLogic.GetCancelStatuses(status));
            // As in SetStatus, poison length depends only on character type: 60 s for enemies, 120
            // s for everyone else.
            if (status == Status.Poisoned)
            {
                duration = Character.Stats.CharacterType == CharacterTypes.Enemy? 60 : 120;
            }
            
            currentStatus.remainingTime = duration;
            currentStatus.duration = duration;
            // The coroutine runs up to its first yield inside StartCoroutine, before the status is
            // listed, so its opening SetStatusDuration call does nothing; remainingTime was
            // already set just above.
            currentStatus.coroutine = Character.StartCoroutine(PotionDuration(duration, status));
            m_currentStatuses.Add(status);
            
            // The handler runs after timing is set, so Fast, Strong and Poisoned size their
            // visuals from the new remaining time.
            ChangeStatusEffect(status, true);
        }

        /// <summary>
        /// No-op when the status is inactive. Otherwise it leaves the list first, then its timer is
        /// stopped and the handler runs with addStatus false; the ActiveStatus timing is left as it
        /// was.
        /// </summary>
        public void RemoveStatusEffect(Status status)
        {
            if (m_currentStatuses.Contains(status))
            {
                m_currentStatuses.Remove(status);
                StopStatusCoroutine(status);
                ChangeStatusEffect(status, false);
            }
        }

        /// <summary>
        /// Ends every status, Transform last. Handlers are called directly instead of
        /// RemoveStatusEffect, and the list is only emptied at the end, so the foreach stays valid
        /// as long as no removal handler edits the list. A companion plays an anti-potion line
        /// whenever allowOneliner is true, even if it had no statuses.
        /// </summary>
        public void ClearStatusEffects(bool allowOneliner = true)
        {

            // Test if companion had had Anti Potion; if yes lets catch the oneliner before the character status gets removed
            if (!m_currentStatuses.Contains(Status.Transform))
            {
                Character.StartCoroutine(WaitForDrinkAnimation("anti"));
            }
            
            foreach (var status in m_currentStatuses)
            {
                if (status != Status.Transform)
                {
                    StopStatusCoroutine(status);

                    ChangeStatusEffect(status, false);
                }
            }
            
            // Call this last; sometimes Audio gets cut or something. No clue why
            if (m_currentStatuses.Contains(Status.Transform))
            {
                // Here the handler runs before the timer is stopped, the reverse of the loop
                // above.
                ChangeStatusEffect(Status.Transform, false);
                StopStatusCoroutine(Status.Transform);
            }

            m_currentStatuses.Clear();
            
             if (Character.Stats.CharacterType == CharacterTypes.Companion && allowOneliner)
             {
                CharacterStats.LoyalityLevel loyalityLevel = Character.Stats.GetLoyalityLevel();
                // Looks up dialogue keys for the current loyalty level, then decrements the enum
                // value and tries again until keys exist or the value equals Perfect. The alcohol,
                // poison and weird lines use the same fallback.
                string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                    $"{Character.CharacterName}_anti_{loyalityLevel}");
                while (result.Length == 0 && loyalityLevel != CharacterStats.LoyalityLevel.Perfect)
                {
                    loyalityLevel--;
                    result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_anti_{loyalityLevel}");
                }

                // With no keys found at any tried level, the companion stays silent.
                if (result.Length != 0)
                {
                    Character.Components.AudioComponents.TalkOver = true;
                    Character.StartCoroutine(
                        Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                            .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                }
            }
        }

        /// <summary>
        /// Removes only the active statuses found in statusesToClear, stopping poison visuals first
        /// if Poisoned is both requested and active. The loop runs backwards because
        /// RemoveStatusEffect shrinks the list, and a forward index would skip the entry after each
        /// removal.
        /// </summary>
        public void ClearStatusEffects(List<Status> statusesToClear)
        {
            int countBefore = m_currentStatuses.Count;
            
            if (statusesToClear.Contains(Status.Poisoned) && m_currentStatuses.Contains(Status.Poisoned))
                StopPoison(false);
            
            for (int i = m_currentStatuses.Count-1; i >= 0; i--)
            {
                if (statusesToClear.Contains(m_currentStatuses[i]))
                {
                    RemoveStatusEffect(m_currentStatuses[i]);
                }
            }
            
            // The anti-potion line plays only if the count actually dropped; e.g. clearing [Fast]
            // from a companion that has only Strong removes nothing and says nothing.
            if (Character.Stats.CharacterType == CharacterTypes.Companion && m_currentStatuses.Count < countBefore)
            {
                CharacterStats.LoyalityLevel loyalityLevel = Character.Stats.GetLoyalityLevel();
                string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                    $"{Character.CharacterName}_anti_{loyalityLevel}");
                while (result.Length == 0 && loyalityLevel != CharacterStats.LoyalityLevel.Perfect)
                {
                    loyalityLevel--;
                    result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_anti_{loyalityLevel}");
                }

                if (result.Length != 0)
                {
                    Character.Components.AudioComponents.TalkOver = true;
                    Character.StartCoroutine(
                        Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                            .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                }
            }
        }

        /// <summary>
        /// Same backward removal, but keeps Transform and Evelius and never plays a dialogue line.
        /// </summary>
        public void ClearAllButTransform()
        {
            if (m_currentStatuses.Contains(Status.Poisoned))
                StopPoison(false);
            
            for (int i = m_currentStatuses.Count-1; i >= 0; i--)
            {
                if (m_currentStatuses[i] != Status.Transform && m_currentStatuses[i] != Status.Evelius)
                {
                    RemoveStatusEffect(m_currentStatuses[i]);
                }
            }
        }
        
        /// <summary>
        /// Stops the stored timer handle without nulling it and without touching the list or
        /// timing, so the record keeps its remaining time for a later resume. Transform and Evelius
        /// also stop the shared hair watcher and null its handle.
        /// </summary>
        public void StopStatusCoroutine(Status status)
        {
            var currentStatus = statusDict[status];

            if (currentStatus.coroutine != null)
            {
                Character.StopCoroutine(currentStatus.coroutine);
            }
            
            if ((status == Status.Transform || status == Status.Evelius) && m_transformEventsRoutine != null)
            {
                Character.StopCoroutine(m_transformEventsRoutine);
                m_transformEventsRoutine = null;
            }
        }

        /// <summary>
        /// Pauses every timer while statuses and remaining times stay in place;
        /// ReenableStatusRoutines is the counterpart. It loops over a snapshot copy of the list.
        /// </summary>
        public void DisableStatusRoutines()
        {
            foreach (var status in m_currentStatuses.ToList())
            {
                StopStatusCoroutine(status);
            }
        }
        
        /// <summary>
        /// Restarts timers after a pause, taking Time.time minus leaveTime off every status's
        /// remaining time, so callers pass the Time.time at which the pause began. With the default
        /// 0, the whole time since startup is subtracted.
        /// </summary>
        public void ReenableStatusRoutines(float leaveTime = 0)
        {
            foreach (var status in m_currentStatuses.ToList())
            {
                var currentStatus = statusDict[status];
                // E.g. paused at 100 s with 40 s left and resumed at 115 s: 40 - 15 leaves 25 s.
                currentStatus.remainingTime -= Time.time - leaveTime;

                // Only timed statuses get a new timer, started with what is left; an expired
                // poison is handled below instead. A non-poison status whose time is already used
                // up gets a timer that skips its loop and removes it at once.
                if (currentStatus.duration > 0 && !(status == Status.Poisoned && currentStatus.remainingTime <= 0))
                {
                    currentStatus.coroutine = Character.StartCoroutine(PotionDuration(currentStatus.remainingTime, status));
                }
                
                // Poison that is still running resumes its colour routine with the remaining time
                // against the full 60 or 120 s scale. Poison whose time is up resets its colour,
                // drops invulnerability and takes the 999 instakill.
                if (status == Status.Poisoned)
                {
                    if (currentStatus.remainingTime > 0)
                    {
                        Character.Components.ColorReplacer.RestartPoison(currentStatus.remainingTime, Character.Stats.CharacterType == CharacterTypes.Enemy? 60 : 120);
                    }
                    else
                    {
                        Character.StopCoroutine(Character.Components.ColorReplacer.PoisonRoutine);
                        Character.Components.ColorReplacer.UpdatePoison(1);
                        
                        Character.Stats.IsInvulnerable = false;
                        Character.Actions.GetDamaged(999, 0, DamageOnTouch.DamageTypes.Instakill, DamageOnTouch.DamageAnimationTypes.Normal);
                    }
                }

                // Transform restarts the hair watcher, so hair still appears once time left drops
                // below transformHairTime.
                if (status == Status.Transform)
                {
                    if (Character.Stats.CharacterType == CharacterTypes.Enemy && Character.Stats.EnemyType == CharacterStats.EnemyTypes.Boss)
                    {
                        // dont restart if enemy was final boss
                    }
                    else m_transformEventsRoutine = Character.StartCoroutine(TransformEvents());
                }
            }
        }

        /// <summary>
        /// Writes remaining time only for listed statuses, which is why PotionDuration's first call
        /// does nothing when AddStatusEffect starts the timer before listing the status.
        /// </summary>
        private void SetStatusDuration(float duration, Status status)
        {
            if (!m_currentStatuses.Contains(status))
                return;
            
            var currentStatus = statusDict[status];
            currentStatus.remainingTime = duration;
        }

        /// <summary>
        /// Single dispatch point for side effects; the handler runs before the event, so listeners
        /// see the effects already applied.
        /// </summary>
        private void ChangeStatusEffect(Status status, bool addStatus)
        {
            switch (status)
            {
                case Status.Drunk:
                    StatusDrunk(addStatus);
                    break;
                case Status.Fast:
                    StatusFast(addStatus);
                    break;
                case Status.InLove:
                    StatusLove(addStatus);
                    break;
                case Status.Poisoned:
                    StatusPoisoned(addStatus);
                    break;
                case Status.Silent:
                    StatusSilent(addStatus);
                    break;
                case Status.Strong:
                    StatusStrong(addStatus);
                    break;
                case Status.Weird:
                    StatusWeird(addStatus);
                    break;
                case Status.Transform:
                    StatusTransformed(addStatus);
                    break;
                case Status.Gold:
                    StatusGold(addStatus);
                    break;
                case Status.Water:
                    StatusWater(addStatus);
                    break;
                case Status.Evelius:
                    StatusEvelius(addStatus);
                    break;
            }

            if (addStatus)
            {
                OnAddStatus?.Invoke(status);
            }
            else
            {
                OnRemoveStatus?.Invoke(status);
            }
        }
        #endregion

        #region STATUSFUNCTIONS
        
        /// <summary>
        /// Water has no lasting effect: adding it only queues the drink oneliner, and removal does
        /// nothing.
        /// </summary>
        private void StatusWater(bool addStatus)
        {
            if (addStatus)
            {
                Character.StartCoroutine(WaitForDrinkAnimation("water"));
            }
        }

        private float camShakeIntensity;
        /// <summary>
        /// Holds the drunk player's camera shake so that its ShakeIndex can be passed to
        /// StopCameraShake on removal.
        /// </summary>
        private CameraShakeProfile cs_drunk;
        /// <summary>
        /// Drunk screen mask, created under the player on add and destroyed on removal.
        /// </summary>
        private GameObject currentDrunkFXMask;
        /// <summary>
        /// Runs on both add and remove. The drink oneliner coroutine and the SwitchInputDirection
        /// flag at the end are set either way, so input stays reversed exactly while Drunk is
        /// active.
        /// </summary>
        private void StatusDrunk(bool addStatus)
        {
            Character.StartCoroutine(WaitForDrinkAnimation("alcohol"));
            
            if (addStatus)
            {
                if (CameraManager.Instance.MainCamera != null)
                {
                    // Camera shake and the screen mask apply only to the player, and only while a
                    // main camera exists.
                    if (Character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        // Shake length comes from the current player's DrunkStatus.duration; on
                        // the timed path, AddStatusEffect has already written the new duration
                        // before this handler runs.
                        cs_drunk = CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeDrunk, camShakeIntensity, camShakeIntensity, Player.CurrentPlayer.StatusEffects.DrunkStatus.duration);
                        currentDrunkFXMask = UnityEngine.Object.Instantiate(GameManager.Instance.DataLibrary.DrunkFXMask);
                        currentDrunkFXMask.transform.parent = GameManager.Instance.Player.transform;
                        currentDrunkFXMask.transform.localPosition = new Vector3(0, 0, 0);
                    }
                }

                if (Character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    CharacterStats.LoyalityLevel loyalityLevel = Character.Stats.GetLoyalityLevel();
                    string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_alcohol_{loyalityLevel}");
                    while (result.Length == 0 && loyalityLevel != CharacterStats.LoyalityLevel.Perfect)
                    {
                        loyalityLevel--;
                        result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                            $"{Character.CharacterName}_alcohol_{loyalityLevel}");
                    }

                    if (result.Length != 0)
                    {
                        Character.Components.AudioComponents.TalkOver = true;
                        Character.StartCoroutine(
                            Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                                .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                    }

                    // For this one companion, current loyalty plus m_alcoholLoyalityBoost is saved
                    // for later and loyalty is set to 11 while drunk; e.g. loyalty 4 with the
                    // default boost of 1 saves 5.
                    if (Character.CharacterName == LocaDatabase.Characters.Sobu)
                    {
                        m_sobuPostAlcoholLoyality = Character.Stats.Loyality + m_alcoholLoyalityBoost;
                        Character.Stats.Loyality = 11;
                    }
                }

            }
            else
            {
                
                if (CameraManager.Instance.MainCamera != null)
                {
                    if (Character.Stats.CharacterType == CharacterTypes.Player)
                    {
                        CameraManager.Instance.StopCameraShake(cs_drunk.ShakeIndex);
                    }
                }

                if (Character.Components.ColorReplacer) {
                    Character.Components.ColorReplacer.RemoveDrunkFace();
                    UnityEngine.Object.Destroy(currentDrunkFXMask);
                }

                // On sobering up, ResetToStartLoyality is told whether the start loyalty equals
                // the saved value, and loyalty is then set to that saved value.
                if (Character.Stats.CharacterType == CharacterTypes.Companion && Character.CharacterName == LocaDatabase.Characters.Sobu)
                {
                    Character.Stats.ResetToStartLoyality(Character.Stats.StartLoyality == m_sobuPostAlcoholLoyality);
                    Character.Stats.Loyality = m_sobuPostAlcoholLoyality;
                }
            }
            
            Character.Stats.SwitchInputDirection = addStatus;
        }
        /// <summary>
        /// Fast recomputes speed from CalculateMovementMultiplier(false) in both directions instead
        /// of dividing the boost back out, so removal always returns to the freshly calculated
        /// base. It also switches WalkType between 1 and 0, and for the player the fog system's
        /// fast flag.
        /// </summary>
        private void StatusFast(bool addStatus)
        {
            if (addStatus)
            {
                if (Character.Stats.CharacterType == CharacterTypes.Player)
                {
                    if (FogSystem.Instance) FogSystem.Instance.isFast = true;
                }
                
                if (Character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_speed");
                    
                    if (result.Length != 0)
                    {
                        Character.Components.AudioComponents.TalkOver = true;
                        Character.StartCoroutine(
                            Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                                .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                    }
                }
                
                Character.StartCoroutine(WaitForDrinkAnimation("speed"));
                
                Character.Components.Animator.addSpeedFX();
                
                var currentStatus = statusDict[Status.Fast];

                // The colour speed effect is sized from the Fast record's remaining time, which
                // the timed path has already set.
                Character.Components.ColorReplacer.AddSpeedFX(currentStatus.remainingTime);

                Character.Components.Animator.SetAnimatorParameter("WalkType", 1);
                
                Character.Stats.MovementSpeedMultiplier = Character.Stats.CalculateMovementMultiplier(false) * speedBoost;
                
            }
            else
            {
               if (Character.Stats.CharacterType == CharacterTypes.Player)
               {
                   if (FogSystem.Instance) FogSystem.Instance.isFast = false;
               }
               
                Character.Components.Animator.RemoveSpeedFX();
                Character.Components.ColorReplacer.RemoveSpeedFX();

                Character.Components.Animator.SetAnimatorParameter("WalkType", 0);
                
                Character.Stats.MovementSpeedMultiplier = Character.Stats.CalculateMovementMultiplier(false);
            }
        }
        
        /// <summary>
        /// Love only queues the drink oneliner; it has no removal effect.
        /// </summary>
        private void StatusLove(bool addStatus)
        {
            if (addStatus)
            {
                Character.StartCoroutine(WaitForDrinkAnimation("love"));
            }
            
        }
        
        /// <summary>
        /// On add, companions speak, and the starting tint is interpolated from the poisoned colour
        /// toward the healthy one by remainingTime / (duration + poisonHealThreshhold). That tint,
        /// the poisoned colour and the remaining time go to FadeBetweenColors. Removal decolours
        /// and restores the original colour through StopPoison.
        /// </summary>
        private void StatusPoisoned(bool addStatus)
        {
            if (addStatus)
            {
                if (Character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    CharacterStats.LoyalityLevel loyalityLevel = Character.Stats.GetLoyalityLevel();
                    string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_poison_{loyalityLevel}");
                    while (result.Length == 0 && loyalityLevel != CharacterStats.LoyalityLevel.Perfect)
                    {
                        loyalityLevel--;
                        result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                            $"{Character.CharacterName}_poison_{loyalityLevel}");
                    }

                    if (result.Length != 0)
                    {
                        Character.Components.AudioComponents.TalkOver = true;
                        Character.StartCoroutine(
                            Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                                .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                    }
                }
                
                var currentStatus = statusDict[Status.Poisoned];
                // E.g. a fresh 120 s poison with the default 10 s margin gives 120 / 130 ≈ 0.92,
                // close to the healthy colour.
                Color targetColor = Color.Lerp(m_poisonColors[1], m_poisonColors[0], currentStatus.remainingTime / (currentStatus.duration + poisonHealThreshhold));
                Character.Components.Animator.FadeBetweenColors(currentStatus.remainingTime, targetColor, m_poisonColors[1]);
                
                Character.Components.ColorReplacer.AddPoison(currentStatus.remainingTime);

                Character.StartCoroutine(WaitForDrinkAnimation("poison"));

            }
            else
            {
                Character.Components.ColorReplacer.DeColor();
                StopPoison(false);
            }
            
            
        }

        /// <summary>
        /// Silent is listed and timed like any status but has no side effects.
        /// </summary>
        private void StatusSilent(bool addStatus)
        {
            
        }
        /// <summary>
        /// Strong raises AttackBoost by strengthBoost on add and lowers it by the same amount on
        /// remove; e.g. 0 becomes 999 and then 0 again. The refresh path in AddStatusEffect never
        /// calls this handler, so refreshing does not stack.
        /// </summary>
        private void StatusStrong(bool addStatus)
        {
            if (addStatus)
            { 
                if (Character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    Character.Components.AudioComponents.TalkOver = true;
                    string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_strong");
                    Character.StartCoroutine(
                        Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                            .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                }
                
                Character.Stats.AttackBoost += strengthBoost;
                
                DebugX.Log($"Current Attack points: {Character.Stats.AttackBoost} ", DebugX.Team.Laura, null);
                
                Character.StartCoroutine(WaitForDrinkAnimation("strong"));
                
                
                var currentStatus = statusDict[Status.Strong];

                Character.Components.ColorReplacer.AddStrengthFX(currentStatus.remainingTime);
            }
            else
            {
                Character.Stats.AttackBoost -= strengthBoost;

                Character.Components.ColorReplacer.RemoveStrengthFX();
            }
        }
        /// <summary>
        /// Weird recolours the character while active and decolours on removal, both only when a
        /// ColorReplacer exists; companions first speak a loyalty-based line.
        /// </summary>
        private void StatusWeird(bool addStatus)
        {
            if (addStatus)
            {
                if (Character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    CharacterStats.LoyalityLevel loyalityLevel = Character.Stats.GetLoyalityLevel();
                    string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                        $"{Character.CharacterName}_weird_{loyalityLevel}");
                    while (result.Length == 0 && loyalityLevel != CharacterStats.LoyalityLevel.Perfect)
                    {
                        loyalityLevel--;
                        result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                            $"{Character.CharacterName}_weird_{loyalityLevel}");
                    }

                    if (result.Length != 0)
                    {
                        Character.Components.AudioComponents.TalkOver = true;
                        Character.StartCoroutine(
                            Character.GetComponentInChildren<CompanionDialogueTrigger>().DialogueManager
                                .PlayDialogueRoutine(null, Character.Components.AudioComponents, result));
                    }
                }
                
                Character.StartCoroutine(WaitForDrinkAnimation("weird"));

                if (Character.Components.ColorReplacer)
                {
                    Character.Components.ColorReplacer.ReColor();
                }

                
            }
            
            if (addStatus == false && Character.Components.ColorReplacer)
            {
                Character.Components.ColorReplacer.DeColor();
            }
        }

        /// <summary>
        /// Gold switches the golden look on and off with no timing of its own.
        /// </summary>
        private void StatusGold(bool addStatus)
        {
            if (addStatus)
            {
                Character.Components.ColorReplacer.Golden();
            }
            else
            {
                Character.Components.ColorReplacer.DeGolden();
            }
        }

        /// <summary>
        /// Only the player changes form. Adding plays monster music and turns into Evelius;
        /// removing plays dungeon music and returns to VonWanst, but only while the player is
        /// currently Evelius.
        /// </summary>
        private void StatusEvelius(bool addStatus)
        {
            if (addStatus)
            {
                if (Character.Stats.CharacterType == CharacterTypes.Player)
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.MonsterMusic);
                    Character.Actions.Transform(TransformTo.Evelius);
                }
            }
            else
            {
                if (Character.Stats.CharacterType == CharacterTypes.Player && Character.CharacterName == LocaDatabase.Characters.Evelius)
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.DungeonMusic);
                    Character.Actions.Transform(TransformTo.VonWanst);
                }
            }
        }
        /// <summary>
        /// Drunk is removed first, then the form is chosen by type: player to Monster with monster
        /// music, enemy to Object, companion to Monster. Removal reverts a player only while named
        /// Monster and turns an enemy into Companion; a companion is not changed back here.
        /// </summary>
        private void StatusTransformed(bool addStatus)
        {
            if (addStatus)
            {
                RemoveStatusEffect(Status.Drunk);
                
                if (Character.Stats.CharacterType == CharacterTypes.Player)
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.MonsterMusic);
                    Character.Actions.Transform(TransformTo.Monster);
                }
                else if (Character.Stats.CharacterType == CharacterTypes.Enemy)
                {
                    Character.Actions.Transform(TransformTo.Object);
                }
                else if (Character.Stats.CharacterType == CharacterTypes.Companion)
                {
                    Character.Actions.Transform(TransformTo.Monster);
                }
            }
            else
            {
                if (Character.Stats.CharacterType == CharacterTypes.Player && Character.CharacterName == LocaDatabase.Characters.Monster)
                {
                    AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.DungeonMusic);
                    Character.Actions.Transform(TransformTo.VonWanst);
                }
                else if (Character.Stats.CharacterType == CharacterTypes.Enemy)
                {
                    Character.Actions.Transform(TransformTo.Companion);
                }
            }

        }

        /// <summary>
        /// Waits half a second, then asks the player's dialogue manager for a transform-back
        /// oneliner, passing an action that picks a random on-screen group member and plays its
        /// loyalty line. Integer Random.Range excludes the upper bound, so the index always fits
        /// the list, and an empty group returns early. Unlike the other lines, no lower-loyalty
        /// fallback is tried.
        /// </summary>
        public IEnumerator PlayTransformBackVoiceline()
        {
            yield return new WaitForSeconds(0.5f);

            Action dialogueAction = (() =>
            {
                if(Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup().Count <= 0) return;
                
                Character transformedChara = Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup()[UnityEngine.Random.Range(0, Player.CurrentPlayer.Stats.GetOnScreenPlayerGroup().Count)];
                    
                CharacterStats.LoyalityLevel loyalityLevel = transformedChara.Stats.GetLoyalityLevel();
                string[] result = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(
                    $"{transformedChara.CharacterName}_wanst_transform_wanst_{loyalityLevel}");

                Player.CurrentPlayer.Components.DialogueManager.PlayDialogue(null, transformedChara.Components.AudioComponents, result, noDelay: true);
            });
                
            GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.TransformBack, null, 100,   dialogueAction, true);
        }
        #endregion

        #region REGION_STATUS_COROUTINES

        /// <summary>
        /// Loyalty that StatusDrunk saves when Drunk starts and restores when it ends.
        /// </summary>
        private int m_sobuPostAlcoholLoyality;

        /// <summary>
        /// Speaks a drink oneliner naming potionName only if this character is Wanst and is in the
        /// drinkPotion animation state when called; it waits for that state to end before speaking.
        /// Otherwise it yields one frame and ends silently.
        /// </summary>
        private IEnumerator WaitForDrinkAnimation(string potionName)
        {
            if (Character.CharacterName != LocaDatabase.Characters.Wanst ||
                !Character.Components.Animator.IsAnimationState("drinkPotion", 2))
            {
                yield return null;
            }
            else
            {
                yield return new WaitUntil(() => 
                    !Character.Components.Animator.IsAnimationState("drinkPotion", 2));
                GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Drink, LocaDatabase.ObjectType.Potion,
                    potionName);
            }
        }
        /// <summary>
        /// Counts the record's remaining time down by Time.deltaTime each frame, so it stalls when
        /// time scale is zero and picks up outside changes to remainingTime, such as a poison dose
        /// or heal, on the next frame. At zero, a normal status is removed; poison instead kills.
        /// </summary>
        private IEnumerator PotionDuration(float duration, Status status)
        {
            SetStatusDuration(duration, status);
            ActiveStatus state = statusDict[status];

            double lastLog = Math.Ceiling((double) state.remainingTime);

            // The drunk face is sized from the remaining time at start; a resume restarts this
            // coroutine, so the face is applied again with the shorter remainder.
            if (status == Status.Drunk)
            {
                if (Character.Components.ColorReplacer)
                {
                    Character.Components.ColorReplacer.AddDrunkFace(state.remainingTime);
                }
            }

            while (state.remainingTime > 0)
            {

                yield return null;
                state.remainingTime -= Time.deltaTime;

                if (Math.Ceiling((double) state.remainingTime) != lastLog)
                {
                    lastLog = Math.Ceiling((double) state.remainingTime);
                }
                
                
                
            }
            // Zeroes the record, but only if the status is still listed, before removing it or
            // killing the character.
            SetStatusDuration(0, status);
            
            // Poison waits until the character is no longer invulnerable, then one more frame,
            // before calling Die; e.g. a timer that ends during invulnerability frames kills right
            // after they end.
            if (status == Status.Poisoned)
            {
                if (Character.Stats.IsInvulnerable == true)
                {
                    while (Character.Stats.IsInvulnerable == true)
                    {
                        yield return null;
                    }

                    yield return null;
                }

               Character.Actions.Die();
            }
            else
            {
                DebugX.Log(String.Format("removing status {0} as the duration is over", status), DebugX.Team.All,
                    null);
                RemoveStatusEffect(status);
            }

            
        }

        private Coroutine m_transformEventsRoutine;
        /// <summary>
        /// Waits until both Transform and Evelius have at most transformHairTime seconds left, then
        /// shows the monster hair and clears its own handle. A permanent form with zero remaining
        /// time shows the hair on the first check.
        /// </summary>
        private IEnumerator TransformEvents()
        {
            while (statusDict[Status.Transform].remainingTime - transformHairTime > 0 ||
                   statusDict[Status.Evelius].remainingTime - transformHairTime > 0)
            {
                yield return null;
            }

            Character.Components.Animator.ActivateHairOnMonster();
            m_transformEventsRoutine = null;
        }
        
        /// <summary>
        /// Stops the colour replacer's poison routine and marks it inactive, then stops the
        /// animator fade. Unless onDeath is true, it recolours to the original colour; onDeath
        /// keeps the current tint. It leaves the status list and timer alone.
        /// </summary>
        public void StopPoison(bool onDeath)
        {
            if (Character.Components.ColorReplacer.PoisonRoutine != null)
            {
                Character.StopCoroutine(Character.Components.ColorReplacer.PoisonRoutine);
                Character.Components.ColorReplacer.m_poisonActive = false;
            }
            
            Character.Components.Animator.StopColorFade();

            if (!onDeath)
            {
                Character.Components.Animator.ColorPlayer(Character.Components.Animator.OriginalColor);
            }
        }

        /// <summary>
        /// Full cure: visuals are stopped, then the status is removed, which stops its timer and
        /// runs the poison removal handler. That handler calls StopPoison again, and the final
        /// check repeats the routine stop.
        /// </summary>
        public void HealPoison()
        {
            if (!m_currentStatuses.Contains(Status.Poisoned))
                return;
            
            StopPoison(false);
            RemoveStatusEffect(Status.Poisoned);

            if (Character.Components.ColorReplacer.PoisonRoutine != null)
            {
                Character.StopCoroutine(Character.Components.ColorReplacer.PoisonRoutine);
                Character.Components.ColorReplacer.m_poisonActive = false;
            }
        }

        /// <summary>
        /// Adds time to the poison's remaining time, which the running timer sees on its next
        /// frame. Going past duration plus poisonHealThreshhold cures it; otherwise the tint and
        /// the poison routine are updated.
        /// </summary>
        public void HealPoison(float time)
        {
            if (!m_currentStatuses.Contains(Status.Poisoned))
                return;
            
            var currentStatus = statusDict[Status.Poisoned];

            currentStatus.remainingTime += time;
            
            // E.g. a player at 100 s of a 120 s poison healed by 35 reaches 135 > 130 and is
            // cured; healed by 20, they reach 120 and the tint ratio becomes 120 / 130.
            if (currentStatus.remainingTime > currentStatus.duration + poisonHealThreshhold)
            {
                StopPoison(false);
                RemoveStatusEffect(Status.Poisoned);
                
                if (Character.Components.ColorReplacer.PoisonRoutine != null)
                {
                    Character.StopCoroutine(Character.Components.ColorReplacer.PoisonRoutine);
                    Character.Components.ColorReplacer.m_poisonActive = false;
                }
            }
            else
            {
                Color targetColor = Color.Lerp(m_poisonColors[1], m_poisonColors[0], currentStatus.remainingTime / (currentStatus.duration + poisonHealThreshhold));
                Character.Components.Animator.FadeBetweenColors(currentStatus.remainingTime, targetColor, m_poisonColors[1]);
                
                if (Character.Components.ColorReplacer.PoisonRoutine != null)
                {
                    Character.Components.ColorReplacer.UpdatePoisonRoutine(currentStatus.remainingTime, true);
                }
            }
        }


        #endregion

        #region DIRTYHACK

        /// <summary>
        /// Ramps the virtual camera's Perlin amplitude and frequency together, from 0 to 0.7 when
        /// easing in and from 0.7 to 0 when easing out.
        /// </summary>
        private void EaseInCamera()
        {
            Character.StartCoroutine(EaseCamRoutine(true));
        }

        public void EaseOutCamera()
        {
            Character.StartCoroutine(EaseCamRoutine(false));
        }

        private IEnumerator EaseCamRoutine(bool easeIn)
        {
            float start = easeIn ? 0f : 0.7f;
            float target = easeIn ? 0.7f : 0f;
            // elapsed is used directly as the lerp fraction, which matches seconds only because
            // duration is 1; e.g. 0.5 s into easing out gives 0.35.
            float elapsed = 0f;
            float duration = 1f;
            
            CinemachineBasicMultiChannelPerlin perlin = CameraManager.Instance.VirtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
            
            while (elapsed < duration)
            {
                perlin.m_AmplitudeGain = Mathf.Lerp(start, target, elapsed);
                perlin.m_FrequencyGain = Mathf.Lerp(start, target, elapsed);
                
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
        
        #endregion
    }
}
