/*
 * Runs the scene's camera behaviour on top of Cinemachine. Awake collects the main camera, the
 * virtual cameras, brain, confiner, storyboard, noise and framing transposer, then applies the
 * saved zoom and shake intensity; Start snapshots the framing values. Each physics step,
 * FixedUpdate stiffens or relaxes horizontal damping and lookahead smoothing depending on how
 * close the view edge is to the confiner bounds. Fades, lights-out, vignette circles, size lerps,
 * the video transition and camera shakes all run as coroutines on this one component. FadeIn and
 * FadeOut stop every one of those coroutines and then restart only the shake loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using Cinemachine.PostFX;
using FogSystems;
using UnityEngine.Rendering;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using Random = UnityEngine.Random;
using UnityEngine.Rendering.Universal;

namespace LuckyTower
{
    /// <summary>
    /// Acts as a scene singleton: Awake stores itself in the static instance, and the Instance
    /// getter falls back to a scene search when that is unset.
    /// </summary>
    public class CameraManager : MonoBehaviour
    {
        #region Fields
        #region Inspector Fields
        /// <summary>
        /// When true, FadeIn and FadeOut toggle the circle vignette through CircleFade instead of
        /// fading the storyboard alpha.
        /// </summary>
        [SerializeField] private bool m_useCircle = false;
        
        /// <summary>
        /// Storyboard images. FadeInWhite and FadeOutWhite put the white one up for a fade and
        /// restore the black one when the storyboard fade ends.
        /// </summary>
        [SerializeField] private Texture m_blackSquare = null;
        [SerializeField] private Texture m_whiteSquare = null;
        /// <summary>
        /// Easing for LerpCamSizeRoutine, sampled with normalized elapsed time from 0 to 1.
        /// </summary>
        [SerializeField] private AnimationCurve m_lerpCurve = null;
        /// <summary>
        /// Maps the normalized view-edge-to-wall distance from FixedUpdate to a blend weight. A
        /// weight of 0 gives the maximum smoothing and damping; a weight of 1 gives the minimum.
        /// </summary>
        [SerializeField] private AnimationCurve m_wallLerpCurve = null;
        
        [Header("Hint - Vignette")]
        [SerializeField] private UberFogOccluder m_vignetteOccluder_BG = null;
        /// <summary>
        /// Circle occluder that CircleFade scales. While the vignette is active,
        /// FollowVignetteTargetRoutine keeps it on m_vignetteTarget.
        /// </summary>
        [SerializeField] private UberFogOccluder m_vignetteOccluder_Cirlce = null;
        /// <summary>
        /// Added to the vignette target's position on every frame the circle follows it.
        /// </summary>
        [SerializeField] private Vector2 m_vignetteOffset = Vector2.zero;
        
        [Header("Debugging")]
        [SerializeField] private bool m_showWallInteractionDebug = false;
        /// <summary>
        /// Written by SetZoomValue only so the current zoom shows in the inspector; nothing reads
        /// it back.
        /// </summary>
        [SerializeField] private float m_debugZoomLevel = 0;
        #endregion

        #region Public Fields
        /// <summary>
        /// Raised by Initialize after Follow is set and before the transposer values are copied. A
        /// handler that changes the transposer here therefore changes the stored snapshot.
        /// </summary>
        public event Action OnCinemachineValuesSet = null;
        /// <summary>
        /// Raised only when FadeStoryboard runs its loop to the end. A fade cut off by
        /// StopAllCoroutines never raises it.
        /// </summary>
        public event Action OnStoryBoardFadeEnd = null;
        /// <summary>
        /// Invoked by CircleFade. FadeIn clears it and FadeOut replaces it, so only one handler is
        /// meant to be attached at a time.
        /// </summary>
        public event Action OnCircleFadeEnd = null;
        /// <summary>
        /// Snapshot of the main framing transposer settings taken in Initialize, which callers can
        /// hand back to SetFramingComposerValues.
        /// </summary>
        public CinemachineValues cinemachineCameraValues;
        #endregion

        #region Private Fields
        /// <summary>
        /// Per-frame totals that ExecuteCameraShakes rebuilds from zero before writing them to the
        /// noise gains.
        /// </summary>
        private float frequencySummary = 0;
        private float amplitudeSummary = 0;
        private float distanceToPlayer = 0;
        private bool m_initialized = false;
        private bool m_playingVideo = false;
        /// <summary>
        /// Set at the start of CircleFade. EnableVignette's early return, the toggles and
        /// FollowVignetteTargetRoutine's loop all read it.
        /// </summary>
        private bool m_circleActive = false;

        /// <summary>
        /// Increments on every AddCameraShake and becomes both the dictionary key and the
        /// ShakeIndex, so keys stay unique for the lifetime of this component.
        /// </summary>
        private int m_cameraShakeCounter = 0;

        /// <summary>
        /// Multiplier applied to every standard camera size by SetZoomValue.
        /// </summary>
        private float m_zoomLevel = 0;
        /// <summary>
        /// Disables the wall-distance damping adjustment in FixedUpdate when false.
        /// </summary>
        [SerializeField] private bool m_wallInteraction = true;
        /// <summary>
        /// Base orthographic sizes at zoom 1. SetZoomValue scales each one into the matching
        /// m_*CamSize field below, replacing those fields' initial values in Awake.
        /// </summary>
        [SerializeField] private float m_standardRegularCamSize = 6.3f;
        [SerializeField] private float m_standardBalconyCamSize = 8f;
        [SerializeField] private float m_standardLabCamSize = 8f;
        [SerializeField] private float m_standardExitCamSize = 8f;
        [SerializeField] private float m_standardCutSceneCamSize = 4f;
        /// <summary>
        /// Final multiplier on the summed shake amplitude. Awake overwrites it from the saved
        /// camera settings.
        /// </summary>
        [SerializeField] private float m_cameraShakeIntensity = 1f;
        /// <summary>
        /// Scale the circle occluder reaches when the vignette fades in.
        /// </summary>
        [SerializeField] private float m_vignetteCircleSize = 5f;
        private float m_regularCamSize = 6.3f;
        private float m_balconyCamSize = 8f;
        private float m_labCamSize = 8f;
        private float m_exitCamSize = 8f;
        private float m_cutSceneCamSize = 4f;
        private bool m_isInTopOfTower = false;

        /// <summary>
        /// Distance FixedUpdate maps to weight 0. With m_lerpStart at 3, a view edge 0 or fewer
        /// units from the wall gives 0, and 3 or more units gives 1.
        /// </summary>
        private float m_lerpEnd = 0;
        private const float c_playerAtWallCameraDistance = 7.784f;

        /// <summary>
        /// Active shakes keyed by ShakeIndex. ExecuteCameraShakes enumerates this dictionary, so
        /// additions wait in m_shakesToAdd and removals in m_shakesToDelete until the enumeration
        /// is over.
        /// </summary>
        private Dictionary<int, CameraShakeProfile> m_activeCameraShakes = new();
        private List<CameraShakeProfile> m_shakesToAdd = new();
        private List<int> m_shakesToDelete = new();
        /// <summary>
        /// Falloff for 3D shakes: full strength within minDistance, dropping linearly to zero at
        /// minDistance + maxDistance, which is 15 units.
        /// </summary>
        private float maxDistance = 13f;
        private float minDistance = 2f;
        private float amplitudeMultiplier = 1f;
        private float m_lerpStart = 3f;
        private bool m_dampingRoutineRunning = false;
        private Coroutine m_dampingRoutine = null;

        //Lerping to smoother camera values when close to walls
        private float m_minSmoothing = 9.8f;
        /// <summary>
        /// Applied when the view edge sits on the wall (weight 0); the min values apply when the
        /// edge is at least m_lerpStart away.
        /// </summary>
        private float m_maxSmoothing = 20;
        private float m_minDamping = 1.4f;
        private float m_maxDamping = 30;

        private float m_roomLengthFactor = .75f;
        
        // References
        private Camera m_mainCamera = null;
        /// <summary>
        /// Every VideoPlayer under the main camera. MainVideoPlayer reads index 0 and
        /// BackupVideoPlayer reads index 1, so those properties need at least that many players.
        /// </summary>
        private VideoPlayer[] m_videoPlayer;
        private SpriteRenderer m_backgroundRenderer = null;
        private SpriteRenderer m_vignette = null;
        /// <summary>
        /// Transform the circle vignette follows; EnableVignette sets it.
        /// </summary>
        private Transform m_vignetteTarget = null;
        private SkyGradient m_skyGradient = null;
        private CinemachineConfiner m_cameraConfiner = null;
        private CinemachineVirtualCamera m_virtualCamera = null;
        private CinemachineVirtualCamera m_secondVCam = null;
        /// <summary>
        /// Camera last enabled through EnableNewCamera. ExecuteCameraShakes drives its noise
        /// whenever the main virtual camera is disabled. EnableStandardCamera leaves it set.
        /// </summary>
        private CinemachineVirtualCamera m_overrideCamera = null;
        private CinemachineFramingTransposer m_framingTransposer = null;
        private CinemachineVolumeSettings m_volumeSettings = null;
        private CinemachineStoryboard m_storyboard = null;
        private CinemachineBasicMultiChannelPerlin m_noise = null;
        private CinemachineBrain m_cameraBrain = null;
        /// <summary>
        /// The brain's default blend as it was in Awake.
        /// </summary>
        private CinemachineBlendDefinition m_defaultBlend;
        /// <summary>
        /// The brain's default blend as it was in Initialize. SetDefaultBlend writes it back after
        /// DisableSecondaryCamera or SetDefaultBlendDuration have changed the blend.
        /// </summary>
        private CinemachineBlendDefinition tempBlend;
        private Coroutine m_lightsOutRoutine = null;
        private Coroutine m_fadeOutRoutine = null;
        /// <summary>
        /// Non-null while a vignette CircleFade runs. The toggles refuse to start another fade
        /// while it is set, and FadeIn and FadeOut clear it after stopping all coroutines.
        /// </summary>
        private Coroutine m_circleRoutine = null;

        #endregion
        #endregion

        #region Properties

        public bool PlayingVideo
        {
            get => m_playingVideo;
            set => m_playingVideo = value;
        }

        public Camera MainCamera
        {
            get => m_mainCamera;
            set => m_mainCamera = value;
        }

        public VideoPlayer[] VideoPlayer
        {
            get => m_videoPlayer;
            set => m_videoPlayer = value;
        }

        /// <summary>
        /// Index 0 of the array; throws if the array is empty.
        /// </summary>
        public VideoPlayer MainVideoPlayer
        {
            get => m_videoPlayer[0];
            set => m_videoPlayer[0] = value;
        }

        /// <summary>
        /// Index 1 of the array; needs at least two players under the main camera.
        /// </summary>
        public VideoPlayer BackupVideoPlayer
        {
            get => m_videoPlayer[1];
            set => m_videoPlayer[1] = value;
        }

        public SpriteRenderer BackgroundRenderer
        {
            get => m_backgroundRenderer;
            set => m_backgroundRenderer = value;
        }

        /// <summary>
        /// Awake fills this from the main camera's second child.
        /// </summary>
        public SpriteRenderer Vignete
        {
            get => m_vignette;
            set => m_vignette = value;
        }

        public SkyGradient SkyGradient
        {
            get => m_skyGradient;
            set => m_skyGradient = value;
        }

        public CinemachineConfiner CameraConfiner
        {
            get => m_cameraConfiner;
            set => m_cameraConfiner = value;
        }

        public CinemachineVirtualCamera VirtualCamera
        {
            get => m_virtualCamera;
            set => m_virtualCamera = value;
        }

        public CinemachineVirtualCamera SecondVCamera
        {
            get => m_secondVCam;
            set => m_secondVCam = value;
        }

        public CinemachineFramingTransposer FramingTransposer
        {
            get => m_framingTransposer;
            set => m_framingTransposer = value;
        }

        public CinemachineStoryboard Storyboard
        {
            get => m_storyboard;
            set => m_storyboard = value;
        }

        public CinemachineBasicMultiChannelPerlin Noise
        {
            get => m_noise;
            set => m_noise = value;
        }

        public CinemachineBrain CameraBrain
        {
            get => m_cameraBrain;
            set => m_cameraBrain = value;
        }

        public CinemachineBlendDefinition DefaultBlend
        {
            get => m_defaultBlend;
            set => m_defaultBlend = value;
        }

        public float CameraShakeIntensity
        {
            get => m_cameraShakeIntensity;
            set => m_cameraShakeIntensity = value;
        }

        public float RegularCamSize
        {
            get => m_regularCamSize;
            set => m_regularCamSize = value;
        }

        public float BalconyCamSize
        {
            get => m_balconyCamSize;
            set => m_balconyCamSize = value;
        }

        public float LabCamSize
        {
            get => m_labCamSize;
            set => m_labCamSize = value;
        }

        public float ExitCamSize
        {
            get => m_exitCamSize;
            set => m_exitCamSize = value;
        }

        public float CutSceneCamSize
        {
            get => m_cutSceneCamSize;
            set => m_cutSceneCamSize = value;
        }
        #endregion
        #region Region
        private static CameraManager m_instance = null;
        /// <summary>
        /// Uses Unity's object truth test, so a destroyed cached instance counts as missing and
        /// triggers a new FindObjectOfType search. Returns null with a warning when none exists in
        /// the scene.
        /// </summary>
        public static CameraManager Instance
        {
            get
            {
                if (m_instance) return m_instance;
                m_instance = FindObjectOfType<CameraManager>();
                if (m_instance) return m_instance;
                
                Debug.LogWarning($"No {nameof(CameraManager)} available, but you're trying to access it... Look at your Disable/Destoy methods.");
                return null;

            }
            private set => m_instance = value;
        }
        #endregion

        #region Structs

        /// <summary>
        /// One orthographic size per room kind, passed from SetZoomValue to SetCameraSizes.
        /// </summary>
        public struct CamSettings
        {
            public float regular;
            public float balcony;
            public float lab;
            public float exit;
            public float cutScene;

            public CamSettings(float regular, float balcony, float lab, float exit, float cutScene)
            {
                this.regular = regular;
                this.balcony = balcony;
                this.lab = lab;
                this.exit = exit;
                this.cutScene = cutScene;
            }
        }

        /// <summary>
        /// Captured framing transposer settings together with the follow target they were taken
        /// with.
        /// </summary>
        public struct CinemachineValues
        {
            public float lookAheadTime;
            public float lookAheadSmoothing;
            public float damping_x;
            public float damping_y;
            public bool lookAheadIgnore;
            public float deadZoneWidth;
            public Transform FollowTarget;

            public CinemachineValues(Transform follow, float lookAhead, float smoothing, float dampingX, float dampingY, bool ignoreY, float deadzoneWidth)
            {
                FollowTarget = follow;
                lookAheadTime = lookAhead;
                lookAheadSmoothing = smoothing;
                damping_x = dampingX;
                damping_y = dampingY;
                lookAheadIgnore = ignoreY;
                deadZoneWidth = deadzoneWidth;
            }
        }
        #endregion
        /// <summary>
        /// Stores the sizes only. No lens changes until SetCamSizeRoom, SetRegularCamSize or
        /// SetCutSceneCamSize reads them.
        /// </summary>
        private void SetCameraSizes(CamSettings settings)
        {
            m_regularCamSize = settings.regular;
            m_balconyCamSize = settings.balcony;
            m_labCamSize = settings.lab;
            m_exitCamSize = settings.exit;
            m_cutSceneCamSize = settings.cutScene;
        }

        /// <summary>
        /// Scales every standard size by the zoom. For example, zoom 1.2 gives regular 6.3 × 1.2 =
        /// 7.56, balcony, lab and exit 9.6, and cut scene 4.8. Zoom 0 sets them all to 0.
        /// </summary>
        public void SetZoomValue(float value)
        {
            m_zoomLevel = value;
            // visualize in inspector
            m_debugZoomLevel = value;

            CamSettings settings = new CamSettings(
                m_standardRegularCamSize * m_zoomLevel,
                m_standardBalconyCamSize * m_zoomLevel,
                m_standardLabCamSize * m_zoomLevel,
                m_standardExitCamSize * m_zoomLevel,
                m_standardCutSceneCamSize * m_zoomLevel);

            SetCameraSizes(settings);
        }
        
        public float GetZoomValue() => m_zoomLevel;

        /// <summary>
        /// Runs the bubble video transition on this component; FadeIn or FadeOut during playback
        /// would stop it.
        /// </summary>
        public void TowerverseTransition(Action videoStart, Action videoEnd)
        {
            StartCoroutine(TowerverseTransitionRoutine(videoStart, videoEnd));
        }

        /// <summary>
        /// Freezes the player and hides the current room, prepares the clip, and polls until
        /// preparation is done. videoStart runs just before Play. The routine then waits while the
        /// player reports playing. It only stops the video, so undoing the freeze and the hidden
        /// room is left to videoEnd.
        /// </summary>
        IEnumerator TowerverseTransitionRoutine(Action videoStart, Action videoEnd)
        {
            GameManager.Instance.Player.Utilities.Freeze();
            GameManager.Instance.CurrentRoom.gameObject.SetActive(false);
            
            var videoPlayer = Instance.MainVideoPlayer;
            videoPlayer.clip = GameManager.Instance.VideoLibrary.BubbleTransition;
            videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
            
            videoPlayer.Prepare();
            while (!videoPlayer.isPrepared)
                yield return null;
            
            videoStart?.Invoke();
            
            videoPlayer.Play();
            PlayingVideo = true;

            while (videoPlayer.isPlaying)
                yield return null;
            
            videoPlayer.Stop();
            
            videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
            
            videoEnd?.Invoke();
            PlayingVideo = false;
        }

        #region Post Processing
        [Header("Post Processing")]
        [SerializeField]
        private VolumeProfile m_dungeonOneProfile;
        [SerializeField]
        private VolumeProfile m_dungeonTwoProfile;
        [SerializeField]
        private VolumeProfile m_dungeonThreeProfile;
        [SerializeField]
        private VolumeProfile m_dungeonFourProfile;
        [SerializeField]
        private VolumeProfile m_balconyProfile;
        [SerializeField]
        private VolumeProfile m_exitProfile;
        [SerializeField]
        private VolumeProfile m_caveProfile;
        [SerializeField]
        private VolumeProfile m_headroomProfile;
        [SerializeField]
        private VolumeProfile m_villageOutsideProfile;
        [SerializeField]
        private VolumeProfile m_villageInsideProfile;
        /// <summary>
        /// Starts as None, so the first SetPostProcessing call with a real preset always applies.
        /// </summary>
        private PostProcessingPreset m_currentProfile;

        public enum PostProcessingPreset
        {
            None,
            DungeonOne,
            DungeonTwo,
            DungeonThree,
            DungeonFour,
            Balcony,
            Exit,
            Cave,
            Headroom,
            VillageOutside,
            VillageInside
        }
        /// <summary>
        /// Does nothing when the preset is already current. Otherwise it writes the profile to the
        /// main virtual camera's volume settings and to the second camera's when that camera
        /// exists, so both stay in sync across blends.
        /// </summary>
        public void SetPostProcessing(PostProcessingPreset segment)
        {
            if (segment == m_currentProfile)
                return;
            
            var profile = GetVolumeProfile(segment);
            
            this.m_volumeSettings.m_Profile = profile;
            if (m_secondVCam != null)
                m_secondVCam.GetComponent<CinemachineVolumeSettings>().m_Profile = profile;
            
            m_currentProfile = segment;
        }

        /// <summary>
        /// None and any value without a case fall back to the dungeon one profile.
        /// </summary>
        private VolumeProfile GetVolumeProfile(PostProcessingPreset segment)
        {
            var profile = segment switch
            {
                PostProcessingPreset.DungeonOne => m_dungeonOneProfile,
                PostProcessingPreset.DungeonTwo => m_dungeonTwoProfile,
                PostProcessingPreset.DungeonThree => m_dungeonThreeProfile,
                PostProcessingPreset.DungeonFour => m_dungeonFourProfile,
                PostProcessingPreset.Balcony => m_balconyProfile,
                PostProcessingPreset.Exit => m_exitProfile,
                PostProcessingPreset.VillageInside => m_villageInsideProfile,
                PostProcessingPreset.VillageOutside => m_villageOutsideProfile,
                PostProcessingPreset.Cave => m_caveProfile,
                PostProcessingPreset.Headroom => m_headroomProfile,
                _ => m_dungeonOneProfile,
            };
            
            return profile;
        }
        #endregion
        /// <summary>
        /// Relies on child order. Under the main camera, child 0 is the background renderer and
        /// child 1 is the vignette. Under this object, child 1 is the second virtual camera. Needs
        /// DataManager to be available for the zoom and shake settings.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            MainCamera = Camera.main;
            VideoPlayer = MainCamera.GetComponentsInChildren<VideoPlayer>();
            if (MainCamera.transform.childCount > 0)
            {
                BackgroundRenderer = MainCamera.transform.GetChild(0).GetComponent<SpriteRenderer>();
                Vignete = MainCamera.transform.GetChild(1).GetComponent<SpriteRenderer>();
            }
            
            CameraConfiner = GetComponent<CinemachineConfiner>();
            VirtualCamera = GetComponent<CinemachineVirtualCamera>();
            
            // Reparenting under the GameManager means the second camera stops moving with this
            // object's transform.
            if (transform.childCount > 1)
            {
                SecondVCamera = transform.GetChild(1).GetComponent<CinemachineVirtualCamera>();
                SecondVCamera.gameObject.transform.SetParent(GameManager.Instance.transform);
            }
                
            Storyboard = GetComponent<CinemachineStoryboard>();
            CameraBrain = MainCamera.GetComponent<CinemachineBrain>();
            // Reads the brain field directly; it was assigned on the line above.
            DefaultBlend = m_cameraBrain.m_DefaultBlend;
            m_volumeSettings = GetComponent<CinemachineVolumeSettings>();
            
            if (VirtualCamera)
            {
                Noise = VirtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                FramingTransposer = VirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
            }
            
            // Applies the saved zoom into the stored sizes; the lenses are not touched here.
            SetZoomValue(DataManager.Instance.CameraSettings.ZoomLevel);
            
            m_cameraShakeIntensity = DataManager.Instance.CameraSettings.ScreenShakeIntensity;
        }

        /// <summary>
        /// Runs Initialize after every Awake has finished. Later calls skip it unless forced.
        /// </summary>
        public void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Scales horizontal responsiveness near the confiner edges. Away from both walls the
        /// minimum smoothing and damping apply. Near a wall the gap between the view edge and the
        /// wall is clamped to [0, 3], normalized and passed through the curve. For example, a
        /// 1.5-unit gap gives t = 0.5; with a linear curve, smoothing becomes lerp(20, 9.8, 0.5) =
        /// 14.9 and damping becomes lerp(30, 1.4, 0.5) = 15.7.
        /// </summary>
        private void FixedUpdate()
        {
            // Skips the step when the feature is off or no confiner shape or player exists. The
            // framing transposer is then left at whatever it was last set to.
            if (!m_wallInteraction || CameraConfiner == null || CameraConfiner.m_BoundingShape2D == null || GameManager.Instance.Player == null)
                return;
            
            Collider2D boundingShape2D = CameraConfiner.m_BoundingShape2D;
            Vector3 playerPosition = GameManager.Instance.Player.transform.position;
            float playerLocalScaleX = GameManager.Instance.Player.transform.localScale.x;

            // Get the orthographic camera height and calculate the width
            float orthoHeight = m_mainCamera.orthographicSize*2;; 
            float aspect = m_mainCamera.aspect;
            float orthoWidth = orthoHeight * aspect;
            
            // Get the world position of the camera's bounds
            float cameraPositionX = m_mainCamera.transform.position.x;
            float cameraLeftBoundX = cameraPositionX - (orthoWidth / 2);
            float cameraRightBoundX = cameraPositionX + (orthoWidth / 2);
            
            // Get the world position of the polygon bounds
            float polygonLeftX = boundingShape2D.bounds.min.x;
            float polygonRightX = boundingShape2D.bounds.max.x;
            
            // Distance between polygon and camera bounds
            float distanceLeft = Mathf.Abs(boundingShape2D.bounds.min.x - cameraLeftBoundX);
            float distanceRight = Mathf.Abs(boundingShape2D.bounds.max.x - cameraRightBoundX);
            
            // Distance between players X Axis and bound
            float playerXDistanceLeft = Math.Abs(playerPosition.x - polygonLeftX);
            float playerXDistanceRight = Math.Abs(playerPosition.x - polygonRightX);

            float minDistanceToWalls = Math.Min(playerXDistanceLeft, playerXDistanceRight);
            float maxDistanceToWalls = Math.Max(playerXDistanceLeft, playerXDistanceRight);

            bool IsNearLeft    =  minDistanceToWalls == playerXDistanceRight && playerLocalScaleX > 0;
            bool IsNearRight   = minDistanceToWalls == playerXDistanceLeft && playerLocalScaleX < 0;
            
            
            var velocity = GameManager.Instance.Player.Components.Rigidbody.velocity;
            // Whichever side's gap is smaller decides the blend.
            float minDistanceToCameraEnd = Mathf.Min(distanceLeft, distanceRight);
            
            // Draws markers at the nearer wall and view edge, plus a ray spanning the gap, when
            // debugging is on.
            if (m_showWallInteractionDebug)
            {
                float wallXLocation = minDistanceToCameraEnd == distanceRight
                    ? boundingShape2D.bounds.max.x
                    : boundingShape2D.bounds.min.x;
                float cameraWorldX = minDistanceToCameraEnd == distanceRight
                    ? cameraRightBoundX
                    : cameraLeftBoundX;
                DebugX.DrawCircle(new Vector3(wallXLocation, playerPosition.y + .5f, 1), 0.5f, DebugX.Team.All);
                DebugX.DrawCircle(new Vector3(cameraWorldX, playerPosition.y + .5f, 1), 0.5f, DebugX.Team.All);
                DebugX.DrawRay(new Vector3(cameraWorldX, playerPosition.y + .5f, 1), minDistanceToCameraEnd == distanceRight ? Vector2.right : Vector2.left, minDistanceToCameraEnd, duration:0);
            }
            // Treats the player as far from the walls when they are more than half a view width
            // from both bound edges. In that case the most responsive values apply and the blend
            // is skipped.
            if (Math.Abs(playerPosition.x - boundingShape2D.bounds.min.x) > orthoWidth / 2 && 
                Math.Abs(playerPosition.x - boundingShape2D.bounds.max.x) > orthoWidth / 2)
            {
                m_framingTransposer.m_LookaheadSmoothing = m_minSmoothing;
                m_framingTransposer.m_XDamping = m_minDamping;
                return;
            }
            
            //ClampDistToCameraEnd into lerptable range.
            minDistanceToCameraEnd = Mathf.Clamp(minDistanceToCameraEnd, m_lerpEnd,  m_lerpStart);
            //Convert the min dist to camera end to a 0 - 1 representation.
            float zeroToOneLerpDist = (minDistanceToCameraEnd - m_lerpEnd) / (m_lerpStart - m_lerpEnd);
            m_framingTransposer.m_LookaheadSmoothing = Mathf.Lerp(m_maxSmoothing, m_minSmoothing, m_wallLerpCurve.Evaluate(zeroToOneLerpDist));
            m_framingTransposer.m_XDamping = Mathf.Lerp(m_maxDamping, m_minDamping, m_wallLerpCurve.Evaluate(zeroToOneLerpDist));;
        }

        /// <summary>
        /// Requires Player.CurrentPlayer and the framing transposer to exist. Pass force to
        /// re-capture after the player or camera setup changes.
        /// </summary>
        public void Initialize(bool force = false)
        {
            if(m_initialized && !force)
                return;
            
            VirtualCamera.Follow = Player.CurrentPlayer.Components.CameraFocusPoint;
            OnCinemachineValuesSet?.Invoke();
            cinemachineCameraValues = new CinemachineValues(VirtualCamera.Follow, FramingTransposer.m_LookaheadTime,
                FramingTransposer.m_LookaheadSmoothing, FramingTransposer.m_XDamping, FramingTransposer.m_YDamping,
                FramingTransposer.m_LookaheadIgnoreY, FramingTransposer.m_DeadZoneWidth);

            // Blend snapshot taken after Awake; SetDefaultBlend restores it.
            tempBlend = m_cameraBrain.m_DefaultBlend;

            Debug.Log("CameraManager initialized!");
            m_initialized = true;
        }

        /// <summary>
        /// Spawns the wobble prefab at the world point under the screen centre, flattened to z 0,
        /// and starts it with the given direction and duration.
        /// </summary>
        private void InstantiateWobbleMask(bool fadeIn, float duration, float newEndWobbleValue = 0f)
        {
            GameObject obj = Instantiate(GameManager.Instance.DataLibrary.WobbleFXMask);
            Vector3 pos = MainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2));
            obj.transform.position = new Vector3(pos.x,pos.y,0);
            obj.GetComponent<WobbleFX>().StartWobble(fadeIn, duration, newEndWobbleValue);
        }

        /// <summary>
        /// LabHUB, TowerExit and Balcony use their own sizes; every other room type uses the
        /// regular size.
        /// </summary>
        public void SetCamSizeRoom(Room room)
        {
            float size = 0f;
            switch (room.RoomType)
            {
                case RoomType.LabHUB:
                    size = m_labCamSize;
                    break;
                case RoomType.TowerExit:
                    size = m_exitCamSize;
                    break;
                case RoomType.Balcony:
                    size = m_balconyCamSize;
                    break;
                default:
                    size = m_regularCamSize;
                    break;
            }
            SetCamSize(size);
        }

        /// <summary>
        /// Applies the size to both virtual cameras when they exist, so a blend between them does
        /// not pop.
        /// </summary>
        public void SetCamSize(float size)
        {
            if (VirtualCamera != null)
            {
                VirtualCamera.m_Lens.OrthographicSize = size;
            }
            
            if (SecondVCamera)
            {
                SecondVCamera.m_Lens.OrthographicSize = size;
            }
        }

        public void LerpCamSize(float targetSize, float duration)
        {
            StartCoroutine(LerpCamSizeRoutine(targetSize, duration));
        }

        /// <summary>
        /// Reads the start size from the main lens only but writes to both. With a duration of 0 or
        /// less the loop is skipped and the size snaps. The final call lands exactly on the target
        /// because the last sampled t stays below 1. For example, with duration 0.5 and 0.25
        /// elapsed, t = 0.5.
        /// </summary>
        System.Collections.IEnumerator LerpCamSizeRoutine(float targetSize, float duration)
        {
            float elapsed = 0f;
            float startSize = VirtualCamera.m_Lens.OrthographicSize;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                float lerped= Mathf.Lerp(startSize, targetSize, m_lerpCurve.Evaluate(t));
                SetCamSize(lerped);
                elapsed += Time.deltaTime;
                yield return null;
            }

            SetCamSize(targetSize);
        }

        /// <summary>
        /// Applies the zoom-scaled regular size to whichever virtual cameras exist.
        /// </summary>
        public void SetRegularCamSize()
        {
            if (VirtualCamera != null)
            {
                VirtualCamera.m_Lens.OrthographicSize = m_regularCamSize;
            }

            if (SecondVCamera)
            {
                SecondVCamera.m_Lens.OrthographicSize = m_regularCamSize;

            }
        }
        
        /// <summary>
        /// Applies the zoom-scaled cut scene size.
        /// </summary>
        public void SetCutSceneCamSize()
        {
            VirtualCamera.m_Lens.OrthographicSize = m_cutSceneCamSize;
            if (SecondVCamera)
            {
                SecondVCamera.m_Lens.OrthographicSize = m_cutSceneCamSize;
            }
        }

        /// <summary>
        /// Disabling the main camera lets the brain blend to the second one with the current
        /// default blend.
        /// </summary>
        public void EnableSecondaryCamera()
        {
            if(!SecondVCamera)
                return;

            SecondVCamera.enabled = true;
            VirtualCamera.enabled = false;
        }
        
        public void SetDefaultBlend()
        {
            m_cameraBrain.m_DefaultBlend = tempBlend;
        }

        /// <summary>
        /// Changes only the duration; the style stays as it is.
        /// </summary>
        public void SetDefaultBlendDuration(float seconds)
        {
            m_cameraBrain.m_DefaultBlend.m_Time = seconds;
        }
        
        /// <summary>
        /// Switches to a Cut blend so the return to the main camera is instant. The brain keeps Cut
        /// until SetDefaultBlend restores the snapshot.
        /// </summary>
        public void DisableSecondaryCamera()
        {
            if (!SecondVCamera)
                return;

            m_cameraBrain.m_DefaultBlend.m_Style = CinemachineBlendDefinition.Style.Cut;
            VirtualCamera.enabled = true;
            SecondVCamera.enabled = false;
        }

        /// <summary>
        /// Gives the new camera the current post-processing profile and makes it the target for
        /// shake noise while the main camera is off.
        /// </summary>
        public void EnableNewCamera(CinemachineVirtualCamera cam)
        {
            cam.enabled = true;
            VirtualCamera.enabled = false;
            cam.GetComponent<CinemachineVolumeSettings>().m_Profile = GetVolumeProfile(m_currentProfile);
            m_overrideCamera = cam;
        }
        
        public void EnableStandardCamera(CinemachineVirtualCamera cam)
        {
            VirtualCamera.enabled = true;
            cam.enabled = false;
        }
        
        /// <summary>
        /// Adds the transposer's tracked offset so the camera lands where it would when framing
        /// that point, without blending from the old position.
        /// </summary>
        public void ForcePosition(Vector3 position)
        {
            Vector3 offset = VirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>().m_TrackedObjectOffset;

            VirtualCamera.ForceCameraPosition(position + offset, Quaternion.identity);
        }

        /// <summary>
        /// Moves the Unity camera transform directly. The brain sets that transform from the active
        /// virtual camera on its next update.
        /// </summary>
        public void SetCameraPosition(Vector3 position)
        {
            Vector3 offset = VirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>().m_TrackedObjectOffset;
            
            Camera.main.transform.position = position + offset;

        }

        /// <summary>
        /// Writes the values into the given transposer but always sets Follow on the main virtual
        /// camera. Omitted arguments become zero, which removes lookahead and damping.
        /// </summary>
        public void SetFramingComposerValues(CinemachineFramingTransposer cinemachineFramingTransposer, Transform follow, float lookAhead = 0, float smoothing = 0, float dampingX = 0, float dampingY = 0, bool ignoreY = false, float deadzoneWidth = 0)
        {
            VirtualCamera.Follow = follow;
            cinemachineFramingTransposer.m_LookaheadTime = lookAhead;
            cinemachineFramingTransposer.m_LookaheadSmoothing = smoothing;
            cinemachineFramingTransposer.m_XDamping = dampingX;
            cinemachineFramingTransposer.m_YDamping = dampingY;
            cinemachineFramingTransposer.m_LookaheadIgnoreY = ignoreY;
            cinemachineFramingTransposer.m_DeadZoneWidth = deadzoneWidth;
        }

        public void SetConfinerCollider(CompositeCollider2D collider)
        {
            CameraConfiner.m_BoundingShape2D = collider;
        }

        /// <summary>
        /// Changes the main lens only, unlike SetCamSize.
        /// </summary>
        public void SetOrtographicSize(float size)
        {
            VirtualCamera.m_Lens.OrthographicSize = size;
        }

        /// <summary>
        /// Storyboard alpha goes from 1 to 0. StopAllCoroutines ends every running fade, lights,
        /// size-lerp, video and follow routine on this component. The shake loop is then restarted
        /// and exits at once when no shakes are active. In circle mode the storyboard is cleared
        /// immediately and the circle is toggled.
        /// </summary>
        public void FadeIn(float duration = 0f)
        {
            TurnOffVignetteOccluders();
            
            StopAllCoroutines();
            m_circleRoutine = null;
            StartCoroutine(ExecuteCameraShakes());
            if (m_useCircle)
            {
                Storyboard.m_Alpha = 0f;
                OnCircleFadeEnd = null;
                m_fadeOutRoutine = StartCoroutine(CircleFade(duration, !m_circleActive, 1));
                
            }
            else
            {
                m_fadeOutRoutine = StartCoroutine(FadeStoryboard(duration, true));
            }
        }

        /// <summary>
        /// Storyboard alpha goes from 0 to 1. In circle mode, alpha 1 is applied through
        /// OnCircleFadeEnd when CircleFade invokes it.
        /// </summary>
        public void FadeOut(float duration = 0f)
        {
            TurnOffVignetteOccluders();
            
            StopAllCoroutines();
            m_circleRoutine = null;
            StartCoroutine(ExecuteCameraShakes());
            if (m_useCircle)
            {
                OnCircleFadeEnd = () => Storyboard.m_Alpha = 1f;
                m_fadeOutRoutine = StartCoroutine(CircleFade(duration, !m_circleActive, 1));
                
            }
            else
            {
                m_fadeOutRoutine = StartCoroutine(FadeStoryboard(duration, false));
            }
        }

        /// <summary>
        /// The local handler removes itself on its first call, so the black image comes back once,
        /// when the next FadeStoryboard completes.
        /// </summary>
        public void FadeInWhite(float duration = 0f)
        {
            InstantiateWobbleMask(false, duration, 3f);
            Storyboard.m_Image = m_whiteSquare;
            
            void Handler()
            {
                Storyboard.m_Image = m_blackSquare;
                OnStoryBoardFadeEnd -= Handler;
            }
            OnStoryBoardFadeEnd += Handler;
            
            FadeIn(duration);
        }

        /// <summary>
        /// Same pattern as FadeInWhite but fades out. The wobble mask keeps its default end value.
        /// </summary>
        public void FadeOutWhite(float duration = 0f)
        {
            InstantiateWobbleMask(true, duration);
            Storyboard.m_Image = m_whiteSquare;
            
            void Handler()
            {
                Storyboard.m_Image = m_blackSquare;
                OnStoryBoardFadeEnd -= Handler;
            }
            
            OnStoryBoardFadeEnd += Handler;
            
            FadeOut(duration);
        }

        /// <summary>
        /// Resets the player's colour replacer first when there is one, then runs the background
        /// routine in fade-in mode.
        /// </summary>
        public void LightsOn(float duration = 0f, float target = 0)
        {
            if (Player.CurrentPlayer != null && Player.CurrentPlayer.Components.ColorReplacer != null)
            {
                Player.CurrentPlayer.Components.ColorReplacer.LightsOn();
            }
            
            m_lightsOutRoutine = StartCoroutine(FadeBackground(duration, true, target));
        }

        public void LightsOut(float duration = 0f, float target = 1)
        {
            m_lightsOutRoutine = StartCoroutine(FadeBackground(duration, false, target));
        }

        /// <summary>
        /// Returns when the circle is already in the requested state. StartCoroutine runs
        /// CircleFade up to its first yield, so m_circleActive changes before this call returns. A
        /// null target is logged, but the fade still runs with the previous target.
        /// </summary>
        public void EnableVignette(bool enable, Transform target = null)
        {
            if (enable && m_circleActive || !enable && !m_circleActive)
                return;

            if (m_circleRoutine != null)
                StopCoroutine(m_circleRoutine);
            
            m_circleRoutine = StartCoroutine(CircleFade(.3f, enable, .5f));
            
            if (enable)
            {
                if (target != null)
                {
                    m_vignetteTarget = target;
                }
                else DebugX.LogError("Camera Vignette Fog Fade (e.g for Hints) got a null as transform Target!");
            }
        }

        /// <summary>
        /// Ignored while a circle fade is still running or waiting out its stay time.
        /// </summary>
        public void ToggleVignette()
        {
            if(m_circleRoutine != null)
                return;
            
            m_circleRoutine = StartCoroutine(CircleFade(.3f, !m_circleActive, .5f));
        }

        public void ToggleVignette(Vector3 target)
        {
            if(m_circleRoutine != null)
                return;

            m_circleRoutine = StartCoroutine(CircleFade(.3f, !m_circleActive, .5f));
        }

        #region Camera Shake

        /// <summary>
        /// Adds a camera shake instance to the manager
        /// </summary>
        /// <param name="camShakeProfile"> Profile to be added. </param>
        /// <param name="newAmplitude"> Amplitude Change. </param>
        /// <param name="newFrequency"> Frequency Change. </param>
        /// <param name="newDuration"> Duration Change. </param>
        /// <param name="newPosition"> Shaking position Change. </param>
        public CameraShakeProfile AddCameraShake(CameraShakeProfile camShakeProfile, float newAmplitude = 0, float newFrequency = 0, float newDuration = 0, GameObject newPosition = null)
        {
            // Bumped before use, so the first shake gets index 1.
            m_cameraShakeCounter++;

            // Works on a fresh instance so the shared profile asset is never changed.
            // ExecuteCameraShakes destroys the instance once it expires.
            CameraShakeProfile shake = (CameraShakeProfile)ScriptableObject.CreateInstance("CameraShakeProfile");
            shake.name = camShakeProfile.name;
            
            // Zero means keep the profile's value, so an override cannot set any of these to zero.
            var Amplitude = newAmplitude == 0 ? camShakeProfile.Amplitude : newAmplitude;
            var Frequency = newFrequency == 0 ? camShakeProfile.Frequency : newFrequency;
            var Duration = newDuration == 0 ? camShakeProfile.Duration : newDuration;
            var Position = newPosition == null ? camShakeProfile.ShakePosition : newPosition;
            shake.SetNewParameters(camShakeProfile.IntensityProgression, m_cameraShakeCounter, Amplitude, Frequency, Duration, Position, camShakeProfile.Is3DShake);

            // An empty dictionary means no shake loop is running, so the shake goes in directly
            // and a loop starts. Otherwise it is queued and joins after the running loop's current
            // enumeration.
            if (m_activeCameraShakes.Count == 0)
            {
                m_activeCameraShakes.Add(m_cameraShakeCounter, shake);
                StartCoroutine(ExecuteCameraShakes());
            }
            else
            {
                m_shakesToAdd.Add(shake);
            }
            
            return shake;
        }

        /// <summary>
        /// Stops an active Camera Shake. Does not work with looping shakes.
        /// </summary>
        /// <param name="cameraShakeIndex"> Index to be stopped. </param>
        public void StopCameraShake(int cameraShakeIndex)
        {
            if (m_activeCameraShakes.TryGetValue(cameraShakeIndex, out var camShakeProfile))
            {
                camShakeProfile.InternalTimer = camShakeProfile.Duration;
                Noise.m_FrequencyGain = 0f;
                Noise.m_AmplitudeGain = 0f;
            }
        }

        #endregion

        #region Vignette Occlusion

        /// <summary>
        /// Activates both occluders and snaps them on instantly; missing ones are skipped.
        /// </summary>
        private void TurnOnVignetteOccluders()
        {
            if (m_vignetteOccluder_BG != null)
            {
                m_vignetteOccluder_BG.gameObject.SetActive(true);
                m_vignetteOccluder_BG.TurnOn(instant:true);
            }
                
            if (m_vignetteOccluder_Cirlce != null)
            {
                m_vignetteOccluder_Cirlce.gameObject.SetActive(true);
                m_vignetteOccluder_Cirlce.TurnOn(instant:true);
            }
        }

        private void TurnOffVignetteOccluders()
        {
            if(m_vignetteOccluder_BG != null)
            {
                m_vignetteOccluder_BG.gameObject.SetActive(false);
                m_vignetteOccluder_BG.TurnOff(instant:true);
            }
                
            if(m_vignetteOccluder_Cirlce != null)
            {
                m_vignetteOccluder_Cirlce.gameObject.SetActive(false);
                m_vignetteOccluder_Cirlce.TurnOff(instant:true);
            }
        }

        #endregion
        
        #region Coroutines

        /// <summary>
        /// Once per frame, sums the active shakes into noise gains until none remain. Each shake
        /// adds curve(timer / duration) × amplitude × falloff to the amplitude and its frequency to
        /// the frequency total. When the last shake expires and nothing is queued, that frame
        /// writes zero gains before the loop exits.
        /// </summary>
        private System.Collections.IEnumerator ExecuteCameraShakes()
        {
            while (m_activeCameraShakes.Count > 0)
            {
                frequencySummary = 0f;
                amplitudeSummary = 0f;
                amplitudeMultiplier = 1f;

                foreach (CameraShakeProfile kvp in m_activeCameraShakes.Values)
                {
                    if (kvp == null)
                    {
                        continue;
                    }

                    // An expired shake is queued for removal and destroyed immediately. Its
                    // dictionary entry still points at the destroyed object until the removal
                    // pass, and Unity's null check makes later passes skip it.
                    if (kvp.InternalTimer >= kvp.Duration)
                    {
                        m_shakesToDelete.Add(kvp.ShakeIndex);
                        Destroy(kvp);
                    }
                    else
                    {
                        // Example falloff: a source 8.5 units from the player gives (8.5 − 2) / 13
                        // = 0.5, so the shake plays at half strength.
                        if (kvp.Is3DShake && kvp.ShakePosition != null &&
                            GameManager.Instance.Player != null)
                        {
                            distanceToPlayer = UtilityFunctions.GetDistance(GameManager.Instance.Player.transform.position, kvp.ShakePosition.transform.position) - minDistance;
                            distanceToPlayer = distanceToPlayer < 0 ? 0 : distanceToPlayer;
                            amplitudeMultiplier = 1 - distanceToPlayer /maxDistance;
                            amplitudeMultiplier = amplitudeMultiplier <= 0 ? 0 : amplitudeMultiplier;
                        }

                        // Lerp clamps the progress to [0, 1]. For example, amplitude 2 with the
                        // curve at 0.5 and falloff 1 adds 1.
                        amplitudeSummary += kvp.IntensityProgression.Evaluate(Mathf.Lerp(0f, 1f, kvp.InternalTimer / kvp.Duration)) *
                                            kvp.Amplitude * amplitudeMultiplier;
                        frequencySummary += kvp.Frequency;
                        kvp.InternalTimer += Time.deltaTime;
                    }
                }

                // Removal and addition wait until enumeration ends, because changing the
                // dictionary mid-foreach would throw.
                foreach (int key in m_shakesToDelete)
                {
                    m_activeCameraShakes.Remove(key);
                }

                // Queued shakes become active here and contribute from the next frame.
                foreach (CameraShakeProfile cameraShakeProfile in m_shakesToAdd)
                {
                    m_activeCameraShakes.Add(cameraShakeProfile.ShakeIndex, cameraShakeProfile);
                }
                
                m_shakesToAdd.Clear();

                m_shakesToDelete.Clear();

                amplitudeSummary *= m_cameraShakeIntensity;
                
                // Drives the main camera's noise while it is enabled, otherwise the override
                // camera's. With neither available, the totals are computed but not applied.
                if (VirtualCamera.enabled)
                {
                    Noise.m_FrequencyGain = frequencySummary;
                    Noise.m_AmplitudeGain = amplitudeSummary;
                }
                else if (m_overrideCamera != null)
                {
                    m_overrideCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_FrequencyGain =
                        frequencySummary;
                    m_overrideCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain =
                        amplitudeSummary;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Linear alpha fade. For example, fading in over 1 s gives alpha 0.75 after 0.25 s. The
        /// end event only fires when the loop finishes.
        /// </summary>
        private System.Collections.IEnumerator FadeStoryboard(float duration, bool fadeIn)
        {
            int start = fadeIn ? 1 : 0;
            int target = fadeIn ? 0 : 1;
            float time = 0;

            while (time < duration)
            {
                time += Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                Storyboard.m_Alpha = Mathf.Lerp(start, target, t);
                yield return null;
            }
            
            OnStoryBoardFadeEnd?.Invoke();
        }

        /// <summary>
        /// Clears fog effectors other than the player's, flags the fog as lights-out, and drives it
        /// each frame with 1 − a. In lights-out mode a runs from the renderer's current alpha to
        /// the target. For example, from 0 to 1 the fog value goes from 1 to 0. Fade-in mode swaps
        /// the two ends.
        /// </summary>
        private System.Collections.IEnumerator FadeBackground(float duration, bool fadeIn, float target = 1)
        {
            float current = BackgroundRenderer.color.a;
            float start = fadeIn ? target : current;
            target = fadeIn ? current : target;
            float time = 0;

            if (FogSystem.Instance)
            {
                FogSystem.Instance.RemoveAllEffectorsExceptPlayer();
                FogSystem.Instance.LightsOut = true;
            }
            
            while (time < duration)
            {
                time += Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                float a = Mathf.Lerp(start, target, t);

                if (FogSystem.Instance)
                {
                    FogSystem.Instance.FogYeahLightsOut(1 - a);
                }

                yield return null;
            }
        }
        
        /// <summary>
        /// Two paths. In the village, a vignette sprite scales between 7 and 4.5. Elsewhere, fog
        /// occluders are used: the background is inverted when fading out, and the circle scales
        /// from 7 to m_vignetteCircleSize, or from that size to 110% of it. Both paths use unscaled
        /// time, so they run during a pause.
        /// </summary>
        private System.Collections.IEnumerator CircleFade(float duration, bool fadeIn, float alpha)
        {
            // Prepares vignette occluders.
            
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                // Legacy village code
                Vignete.color = new Color(Vignete.color.r, Vignete.color.g, Vignete.color.b, alpha);
                Vignete.transform.position = GameManager.Instance.Player.transform.position + Vector3.up;
                Vignete.transform.localScale = Vector3.one * 10;
                // Set before animating so toggles and EnableVignette see the new state
                // immediately.
                m_circleActive = fadeIn;
                
                if(fadeIn) Vignete.gameObject.SetActive(true);
                
                Vector3 originalScale = Vector3.one * 7;
                Vector3 targetScale = Vector3.one * 4.5f;
                

                float time = 0;
                var oS = fadeIn ? originalScale : targetScale;
                var tS = fadeIn ? targetScale : originalScale;
                while (time < duration)
                {
                    time += Time.unscaledDeltaTime;
                    float t = Mathf.Clamp01(time / duration);
                    Vignete.transform.localScale = Vector3.Slerp(oS, tS, t);
                    yield return null;
                }

                // Hidden only after the shrink-out animation has finished.
                if (!fadeIn) Vignete.gameObject.SetActive(false);

                OnCircleFadeEnd?.Invoke();
                m_circleRoutine = null;
            }
            else
            {
                // Activates Vignette Occluders
                Debug.Log(1);
                // Activates the occluders for both directions; fading out switches them off again
                // after the scaling.
                TurnOnVignetteOccluders();
                
                //Inverts UberFogOccluders
                m_vignetteOccluder_BG.overwrite = true;
                m_vignetteOccluder_BG.invert = !fadeIn;
                
                
                //Sets up sizes of UberFog Circles
                Vector3 originalFog = Vector3.one * 100;
                Vector3 targetFog = Vector3.one * 14;
                Vector3 originalFogCircle = Vector3.one * 7;
                Vector3 targetFogCircle = Vector3.one * m_vignetteCircleSize;

                // position the fog above the player before making it smaller
                m_vignetteOccluder_BG.transform.position =
                    GameManager.Instance.Player.transform.position + new Vector3(-.25f, 1f, 0);
                // Both occluders start at the size that matches the direction, so each fade begins
                // from a known scale.
                m_vignetteOccluder_BG.transform.localScale = fadeIn ? originalFog : targetFog;
                m_vignetteOccluder_Cirlce.transform.localScale = fadeIn ? originalFogCircle : targetFogCircle;

                m_circleActive = fadeIn;
                // Keeps the circle on the vignette target until m_circleActive turns false.
                StartCoroutine(FollowVignetteTargetRoutine());
                float time = 0;
                // Scaling lasts twice the given duration in either direction.
                float inDuration = fadeIn ? duration * 2 : duration * 2;
                float stayDuration = duration * 1.5f;
                
                // This path fires the end event before scaling, while the village path fires it
                // after.
                OnCircleFadeEnd?.Invoke();
                
                while (time < inDuration)
                {
                    time += Time.unscaledDeltaTime;
                    float t = Mathf.Clamp01(time / inDuration);
                    m_vignetteOccluder_Cirlce.transform.localScale = Vector3.Slerp(fadeIn ? originalFogCircle : targetFogCircle, fadeIn ? targetFogCircle : targetFogCircle * 1.1f, t);
                    yield return null;
                }

                if (!fadeIn)
                {
                    m_vignetteOccluder_BG.overwrite = false;
                    TurnOffVignetteOccluders();
                }

                // Holds the routine handle for another 1.5 × duration. For example,
                // EnableVignette's 0.3 gives 0.6 s of scaling plus 0.45 s of waiting before the
                // toggles unblock.
                yield return new WaitForSecondsRealtime(stayDuration);
                m_circleRoutine = null;
            }
        }

        /// <summary>
        /// Snaps the circle occluder to the target plus offset every frame. Frames with no target
        /// are skipped, and the routine ends once the circle is inactive.
        /// </summary>
        IEnumerator FollowVignetteTargetRoutine()
        {
            while (m_circleActive)
            {
                if (m_vignetteTarget != null)
                {
                    m_vignetteOccluder_Cirlce.transform.position = m_vignetteTarget.position + (Vector3)m_vignetteOffset;
                }
                yield return null;
            }
        }

        #endregion
    }
}
