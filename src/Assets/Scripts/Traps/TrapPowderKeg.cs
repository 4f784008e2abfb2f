/*
 * Runs a lit powder keg that either gets defused or blows up the tower. Start subscribes to room
 * enter and exit events and to the player's death event, and collects every keg in the room. It
 * then scales the fuse animation to last m_baseDuration seconds and arms the keg after a short
 * delay. Once armed, the fuse starts the first time the keg's renderer is visible. Three things
 * lead to StopFuse, which plays the defuse effects and destroys this component: touching the keg
 * at its own height, losing its PickupItem child, or the player dying without respawn. If the fuse
 * animation finishes instead, PlayFinalFuse leads to DestroyTower, which plays the explosion video
 * and kills the player.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.Video;

namespace LuckyTower.Traps
{
    public class TrapPowderKeg : Trap, IObstacleHandler
    {
        // ----- [  Serialized Private Variables  ] -----

        [Header("Powder Keg")]
        [SerializeField]
        private LayerMask m_targetMask;
        [SerializeField] private GameObject m_sparkRenderer;
        [SerializeField] private SpriteRenderer m_visibilityRenderer;
        [SerializeField] private AudioSource m_audioSource;

        [SerializeField] private AdjustableAudioClip[] m_defuseClips;
        [SerializeField] private AudioTrigger m_kegTrigger;
        [SerializeField] private AudioTrigger m_fuseTrigger;
        public GameObject powderKeg_Smoke;
        [SerializeField]
        private float m_delay = 0.1f;
        [SerializeField]
        private float m_baseDuration = 5f;
        [SerializeField]
        private float m_obstacleDuration = 10f;
        [SerializeField] private GameObject BurntEnd;

        [SerializeField] private GameObject[] m_randomObjects;
        [SerializeField] private bool m_changeDistance;
        private bool m_initialized = false;
        private bool m_fuseStarted = false;

        //Animation variables
        private const float m_animationDuration = 10.583f;
        private Animator m_animator;
        private const string m_animationParam = "startFuse";

        /// <summary>
        /// Stored in fields so that the same delegate instance can later be unsubscribed from the
        /// room event.
        /// </summary>
        private Action OnPlayerExitsHandler;
        private Action OnPlayerEntersHandler;
        private TrapPowderKeg[] m_kegArray;
        private UnityAction m_deadHandler;

        // --------------------------------------------------------

        // ----- [  Unity Functions  ] -----
        // --------------------------------------------------------

        private void Start()
        {
            OnPlayerExitsHandler += () => OnPlayerExits();
            GameManager.Instance.CurrentRoom.OnPlayerExits += OnPlayerExitsHandler;

            OnPlayerEntersHandler += () => OnPlayerEnters();
            GameManager.Instance.CurrentRoom.OnPlayerEnters += OnPlayerEntersHandler;

            m_deadHandler = () =>
            {
                if (!GameManager.Instance.RespawnSettings.Respawn)
                {
                    StopFuse();
                }
            };
            GameManager.Instance.Player.Stats.DeadEvent.AddListener(m_deadHandler);

            // Taken once at Start and includes this keg. StopFuse later counts the entries that
            // have not been destroyed.
            m_kegArray = GameManager.Instance.CurrentRoom.LevelElementParent.GetComponentsInChildren<TrapPowderKeg>();

            // Animation checks
            m_animator = GetComponent<Animator>();
            // Without an Animator, Start ends here: no random offsets are applied and Initialize
            // never runs, so m_initialized stays false and visibility never lights the fuse.
            if (m_animator == null)
                return;

            // With the default 5 s, speed is 10.583 / 5 ≈ 2.12, so the clip ends after 5 seconds.
            // Speed is set only here, so AfterObstacle changes the burn time only if it runs
            // before Start.
            m_animator.speed = m_animationDuration / m_baseDuration;
            m_animator.SetBool(m_animationParam, false);

            // Each listed object moves right by a random 0 to 0.5 units. Nothing moves it along y
            // or z.
            if (m_changeDistance)
            {
                var length = m_randomObjects.Length;

                float rMin = 0;
                float rMax = 0.5f;

                for (int i = 0; i < length; i++)
                {
                    float randomNumber = UnityEngine.Random.Range(rMin, rMax);
                    m_randomObjects[i].transform.position = m_randomObjects[i].transform.position + new Vector3(randomNumber, 0, 0);
                }

            }


            StartCoroutine(Initialize(m_delay));
        }

        // --------------------------------------------------------
        private IEnumerator Initialize(float delay)
        {
            float elapsed = 0;

            // Counts scaled frame time. The loop exits only once elapsed exceeds the delay, so
            // even a delay of 0 waits at least one frame.
            while (elapsed <= delay)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }

            m_initialized = true;
        }

        // --------------------------------------------------------
        // --------------------------------------------------------
        private void OnDestroy()
        {
            // Each link can be gone during teardown, so every link is checked before the listener
            // is removed.
            if (m_deadHandler != null && GameManager.Instance != null && GameManager.Instance.Player != null)
            {
                GameManager.Instance.Player.Stats.DeadEvent.RemoveListener(m_deadHandler);
            }
        }

        public void AfterObstacle()
        {
            // Fuse time update
            m_baseDuration = m_obstacleDuration;
        }
        private void Update()
        {
            VisibilityCheck();
            // Checked every frame. StopFuse destroys this component, so this fires at most once
            // after the last PickupItem under the keg is gone.
            if (GetComponentInChildren<PickupItem>() == null)
			{
                StopFuse();
            }

        }

        // --------------------------------------------------------
        private void VisibilityCheck()
        {
            // m_fuseStarted makes this a one-shot: the fuse starts on the first frame after arming
            // when the renderer counts as visible to some camera.
            if (m_initialized && !m_fuseStarted && m_visibilityRenderer.isVisible)
            {
                m_fuseStarted = true;
                StartFuse();
            }
        }

        // --------------------------------------------------------
        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Tests the collider's layer bit against the target mask.
            if ((m_targetMask & (1 << collision.gameObject.layer)) != 0) //Build in check for player layer
            {
                // For a keg at y = 2, a collider at y = 1.6 counts (2.1 > 2) but one at y = 1.4
                // does not (1.9 > 2 is false).
                if ((collision.transform.position.y + 0.5f) > transform.position.y) //Check if character is on the sam height as powderkeg (because you could walk onto the keg too, and it should not explode then)
                {
                    // Only the layer is compared, so any object on the player's layer triggers the
                    // player's line.
                    if (collision.gameObject.layer == Player.CurrentPlayer.gameObject.layer)
                    {
                        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("powderkeg_beat", -1, false, null);
                    }

                    StopFuse();
                }
            }
        }
        // --------------------------------------------------------
        private void StartFuse()
        {
            m_animator.SetBool(m_animationParam, true);
            AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.Powderkeg);
        }

        // --------------------------------------------------------
        public void StopFuse()
        {
            // Freezing the animator keeps the fuse clip from reaching its end, so PlayFinalFuse is
            // not triggered afterwards.
            m_animator.enabled = false;

            m_sparkRenderer.SetActive(false);

            // Puts the keg back under the current room, undoing the unparenting that OnPlayerExits
            // does for a lit keg.
            transform.parent = GameManager.Instance.CurrentRoom.gameObject.transform;

            // remove audiotrigger component and set kegTrigger to active.
            Destroy(m_fuseTrigger); // fuseTrigger (component)
            m_kegTrigger.gameObject.SetActive(true);

            m_audioSource.Stop();
            m_audioSource.loop = false;
            m_audioSource.playOnAwake = false;
            // The int overload excludes the upper bound, so any clip index is possible. The array
            // needs at least one entry.
            int randomValue = UnityEngine.Random.Range(0, m_defuseClips.Length);
            m_audioSource.PlayOneShot(m_defuseClips[randomValue].Clip);

            GameObject defuseSmoke = Instantiate(powderKeg_Smoke);
            defuseSmoke.transform.position = BurntEnd.transform.position;
            // Unparented so that the smoke stays in the scene independently of the keg.
            defuseSmoke.transform.SetParent(null);

            // Only the exit handler is removed here. The death listener is removed in OnDestroy,
            // which runs when Destroy(this) takes effect.
            GameManager.Instance.CurrentRoom.OnPlayerExits -= OnPlayerExitsHandler;

            var keg_Count = 0;
            // This keg still counts, because Destroy(this) below takes effect only at the end of
            // the frame. So a count of 1 means no other keg in the room remains, and the main
            // track comes back.
            for (int i = 0; i < m_kegArray.Length; i++)
            {
                if (m_kegArray[i] != null)
                {
                    keg_Count++;
                }
            }
            if (keg_Count == 1)
            {
                AudioManager.Instance.ReactivateMainTrack();
            }
            Destroy(this);
        }

        // --------------------------------------------------------
        private void OnPlayerEnters()
        {

        }

        // --------------------------------------------------------
        private void OnPlayerExits()
        {
            // Only a lit keg is unparented and kept across scene loads, so it can still go off
            // after the player leaves the room.
            if (m_fuseStarted)
            {
                transform.parent = null;
                DontDestroyOnLoad(gameObject);
                GameManager.Instance.DontDestroyObjects.Add(gameObject);
            }
        }

        public override void Dismantle()
        {
            base.Dismantle();
            // An unlit keg is switched off and restores the main track. A lit one detonates at
            // once.
            if (!m_fuseStarted) // Deactivate trap
            {
                m_animator = GetComponent<Animator>();
                m_animator.enabled = false;
                m_audioSource.Stop();
                m_audioSource.loop = false;
                m_audioSource.playOnAwake = false;
                AudioManager.Instance.ReactivateMainTrack();
                Destroy(this);
            }
            else
            {
                DestroyTower();
            }
        }
        #region Voiceover Methods

        /// <summary>
        /// The whole sequence is skipped while a video is already playing, so a second call during
        /// the video does nothing.
        /// </summary>
        private IEnumerator DestroyTowerRoutine()
        {
            // Animation control
            if (!CameraManager.Instance.PlayingVideo)
            {
                GameManager.Instance.Player.Stats.AllowMovement = false;
                GameManager.Instance.Player.Utilities.AllowFalling = false;
                GameManager.Instance.Player.Utilities.AllowDeathLine = false;
                // Removing the dialogue manager keeps voice lines from playing over the video.
                Destroy(GameManager.Instance.Player.Components.DialogueManager);

                CameraManager.Instance.PlayingVideo = true;

                VideoPlayer videoPlayer = CameraManager.Instance.MainVideoPlayer;
                videoPlayer.clip = GameManager.Instance.VideoLibrary.ExplodingTower;
                videoPlayer.renderMode = UnityEngine.Video.VideoRenderMode.CameraNearPlane;
                videoPlayer.Prepare();

                // Prepare runs asynchronously, so the routine polls once per frame until the clip
                // is ready.
                while (!videoPlayer.isPrepared)
                {
                    yield return null;
                }

                videoPlayer.Play();
                CameraManager.Instance.PlayingVideo = true; // Needed because change CameraManager in other scenes.

                while (videoPlayer.isPlaying)
                {
                    yield return null;
                }

                // The respawn bottle's listeners are removed before it is destroyed. The respawn
                // settings are then reset so that the death below cannot be respawned from.
                if (GameManager.Instance.RespawnSettings.RespawnBottle)
                {
                    GameManager.Instance.RespawnSettings.RespawnBottle.gameObject.GetComponentInChildren<RespawnBottleSpecialItem>().RemoveAllListeners();
                    Destroy(GameManager.Instance.RespawnSettings.RespawnBottle.gameObject);
                }
                GameManager.Instance.RespawnSettings = new RespawnSettings();

                // kill Character after video
                GameManager.Instance.Player.Actions.GetDamaged(1, 0, DamageOnTouch.DamageTypes.Instakill, DamageOnTouch.DamageAnimationTypes.Destruction, GameManager.Instance.gameObject);

                // Destroys the keg object once the player has been killed.
                Destroy(this.gameObject);
            }
        }

        // Called by Animation Ends
        private void PlayFinalFuse()
        {
            Destroy(GetComponent<Collider2D>());
            m_audioSource.Stop();

            m_animator.speed = 1;

            if (Player.CurrentPlayer)
            {
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("powderkeg_certaindeath", -1, true, () => DestroyTower(), false, true);
            }
        }

        public void DestroyTower()
        {
            AchievementManager.Instance.TrackTowerExplosion();

            GameManager.Instance.Player.Components.DialogueManager.AllowAudio = false;
            // The current sound design level is saved under soundDesignVolume before the group is
            // muted at -80 dB.
            GameManager.Instance.MasterMixer.GetFloat("SounddesignVolume", out float previousValue);
            PlayerPrefs.SetFloat("soundDesignVolume", previousValue);
            AudioManager.Instance.StopMusic();
            GameManager.Instance.MasterMixer.SetFloat("SounddesignVolume", -80f);
            StartCoroutine(DestroyTowerRoutine());
        }
        #endregion
    }
}
