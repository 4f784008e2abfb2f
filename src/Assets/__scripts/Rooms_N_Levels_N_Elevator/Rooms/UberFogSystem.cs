/*
 * Keeps a fog texture over the current room, and registered occluders draw visibility into it.
 * InitializeFog sizes three float render textures from the room bounds and pixelsPerUnit, places
 * the fog plane and the transition plane, and marks the command buffer for a rebuild. Each Update
 * calls the onFogUpdate subscribers and, once initialized, rebuilds the buffer whenever the
 * occluder list has changed, then runs it with time-scaled grow and degrade speeds. The occluder
 * list and its dirty flag are static, so registration works without an instance. The remaining
 * methods drive the transition plane and the player occluder for room changes, lights out and
 * respawns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;
using System.Threading;
using System;
using LuckyTower;

public class UberFogSystem : MonoBehaviour
{
    /// <summary>
    /// Subscribers receive the step that UpdateFog passes on: the unscaled step when
    /// runInPausedGame is set, otherwise that step multiplied by Time.timeScale.
    /// </summary>
    public delegate void OnFogUpdate (float deltaTime);
    public delegate void OnEnterNewRoom ();
    /// <summary>
    /// Both speeds are multiplied by the frame's time step before they reach growMaterial, so they
    /// act as per-second rates; 0.5 at a 0.016 s step sends 0.008.
    /// </summary>
    public float degradeSpeed = 0.5f;
    public float growSpeed = 0.5f;

    /// <summary>
    /// A fade through the transition occluder moves at 1 / roomTransitionTime per second.
    /// </summary>
    public float roomTransitionTime = 1.5f;

    [Space]
    [Range (4, 33)]
    [HideInInspector]
    public int updateTimeInMS = 16;

    public string fogPlaneSpriteLayer = "ShaderFX";

    #region Statics
    /// <summary>
    /// The first enabled instance sets this in OnEnable and OnDisable clears it; any later instance
    /// destroys its own component.
    /// </summary>
    public static UberFogSystem Instance;
    /// <summary>
    /// Each FogUpdateTask increments this on start and uses the old value as its log id.
    /// </summary>
    public static int currTaskCount = 0;
    public static Task updateTask;
    /// <summary>
    /// OnDisable cancels this, and FogUpdateTask checks it between ticks.
    /// </summary>
    public static CancellationTokenSource updateTaskCancel = null;


    public static OnFogUpdate onFogUpdate;

    [Header ("Settings")]
    public float pixelsPerUnit;

    /// <summary>
    /// Within a layer, occluders are drawn in registration order.
    /// </summary>
    private static List<UberFogOccluder> fogOccluders = new List<UberFogOccluder> ();
    #endregion

    #region initial room transition

    /// <summary>
    /// OnEnable overwrites this with roomTransitionTime.
    /// </summary>
    public static float m_initialRoomTransitionTime = 0.5f;
    private float timeStarted;

    #endregion


    #region references
    [Header ("References")]
    public Material growMaterial;

    public Material fogMaterial;

    public Transform fogPlane;

    public Transform fogTransitionPlane;
    public MeshRenderer fogPlanerRenderer;

    

    #endregion

    #region fog settings
    #endregion


    #region Debug Vars
    [Header ("Debugging")]
    public RenderTexture renderTexture;

    /// <summary>
    /// This room rectangle drives the texture size, the fog plane placement and the orthographic
    /// projection of the occluder buffer.
    /// </summary>
    public Bounds currentBounds;

    /// <summary>
    /// When this is false at OnEnable, the fog plane is hidden until InitializeFog sets the flag.
    /// </summary>
    public bool renderingFog;

    public RenderTexture blitTexture;
    public RenderTexture renderBufferTexture;

    /// <summary>
    /// Recorded once per change of the occluder list and replayed by UpdateFogTexture every frame.
    /// </summary>
    private CommandBuffer occluderBuffer;

    /// <summary>
    /// This flag is static so the static register methods can set it. UpdateFog only consumes it
    /// while the fog is initialized and rendering.
    /// </summary>
    private static bool updateOccluderBuffer = false;

    private bool initialized = false;
    #endregion
    #region Public Variables

    [HideInInspector]
    public GameObject currentWanstCorpse;

    [HideInInspector]
    public float deltaTime;

    public bool runInPausedGame = false;

    #endregion
    #region Private Variables


    /// <summary>
    /// The cache is filled by a scene search on first access; RespawnBottleOccurs clears it so the
    /// next access finds the new player occluder.
    /// </summary>
    private UberFogPlayerOccluder _playerOccluder;
    public UberFogPlayerOccluder playerOccluder
    {
        get
        {
            if (_playerOccluder == null)
            {
                _playerOccluder = FindAnyObjectByType<UberFogPlayerOccluder> ();
            }
            return _playerOccluder;
        }
    }
    private UberFogOccluder m_transitionOccluder;
    /// <summary>
    /// This requires fogTransitionPlane to carry an UberFogOccluder component.
    /// </summary>
    public UberFogOccluder transitionOccluder
    {
        get
        {
            if(m_transitionOccluder == null)
            {
                m_transitionOccluder = fogTransitionPlane.GetComponent<UberFogOccluder> ();
            }
            return m_transitionOccluder;
        }
    }
    #endregion

    public OnEnterNewRoom onEnterNewRoom;


    #region Events => OnEnable, etc
    /// <summary>
    /// Registering OnDisable with GameManager's destroy action tears the fog down even when this
    /// component is never disabled directly.
    /// </summary>
    void OnEnable ()
    {
        if (Instance == null)
        {
            Instance = this;
            GameManager.Instance.OnDestroyAction += OnDisable;

            if (!renderingFog)
            {
                fogPlane.gameObject.SetActive (false);
            }
        }
        else
        {
            DebugX.LogError ("UberFogSystem was present twice. Meant as Singleton, deleting this Instance...", DebugX.Team.Zalsavel);
            Destroy (this);
            return;
        }

        // When currentBounds set in the inspector has a positive half width, the fog starts
        // without waiting for an InitializeFog call from elsewhere.
        if (!initialized && currentBounds.extents.x > float.Epsilon)
        {
            InitializeFog (currentBounds);
        }

        m_initialRoomTransitionTime = roomTransitionTime;
    }

    /// <summary>
    /// This loop drives UpdateFog on a millisecond delay instead of the frame loop. It runs until
    /// Instance is cleared or cancellation is requested; any exception is logged and ends the loop.
    /// </summary>
    async Task FogUpdateTask (CancellationTokenSource cancellationToken)
    {
        try
        {
            int id = currTaskCount++;

            DebugX.Log ($"Started Fog Update Task #{id}", DebugX.Team.Zalsavel);

            float lastTickTime = Time.realtimeSinceStartup;
            while (Instance != null && !cancellationToken.IsCancellationRequested)
            {
                float tickTime = Time.realtimeSinceStartup;
                // The step is measured from real time rather than taken from updateTimeInMS,
                // because each tick also spends the time UpdateFog takes.
                deltaTime = tickTime - lastTickTime;
                UpdateFog (deltaTime);
                lastTickTime = tickTime;

                await Task.Delay (updateTimeInMS);
            }

            if (cancellationToken.IsCancellationRequested == false)
                DebugX.Log ($"Finishing Fog Update Task #{id}: UberFogSystem disabled!", DebugX.Team.Zalsavel);
            else
                DebugX.Log ($"Finishing Fog Update Task #{id}: Cancelation Requested! (Asynchrounsly, may happen a hint later!)", DebugX.Team.Zalsavel);
        }
        catch (Exception e)
        {
            DebugX.LogError (e.Message + "\n" + e.StackTrace, DebugX.Team.All);
        }
    }

    void Update ()
    {
        // The unscaled step lets the fog keep moving at a time scale of zero when runInPausedGame
        // is set; otherwise UpdateFog applies timeScale itself.
        UpdateFog(Time.unscaledDeltaTime);
    }
    void FixedUpdate ()
    {
    }

    void UpdateFog (float deltaTime)
    {
        try
        {
            // Exceptions from subscribers are caught so that one failing occluder does not block
            // the texture update below.
            onFogUpdate?.Invoke (runInPausedGame ? deltaTime : deltaTime * Time.timeScale);
        }
        catch (Exception e)
        {
            DebugX.LogWarning ("An Occluder caused: " + e.Message + "\n" + e.StackTrace, DebugX.Team.All);
        }

        // The check uses the raw step. With the game paused and runInPausedGame off, the buffer
        // still runs, only with zero grow and degrade speeds.
        if (initialized && renderingFog && deltaTime > 0)
        {
            if (updateOccluderBuffer)
            {
                DebugX.Log ("UberFog triggered an OccluderBuffer update, Creating...", DebugX.Team.Zalsavel);
                CreateOccluderBuffer ();
                updateOccluderBuffer = false;
            }
            UpdateFogTexture (runInPausedGame ? deltaTime : deltaTime * Time.timeScale);
        }
    }


    /// <summary>
    /// GameManager's destroy action can also call this. The Instance guard makes a second call, or
    /// a call on a non-singleton copy, do nothing.
    /// </summary>
    public void OnDisable ()
    {
        if (Instance != this)
            return;

        if (initialized)
        {
            DeInitializeFog ();
        }

        updateTaskCancel?.Cancel ();

        // Clearing Instance also ends FogUpdateTask at its next loop check.
        Instance = null;

        if(GameManager.Instance)
            GameManager.Instance.OnDestroyAction -= OnDisable;
    }
    #endregion

    #region fog logic
    public void InitializeFog (Bounds levelBounds)
    {
        DebugX.Log ($"Uber Fog: Initializing @ f{Time.frameCount}", DebugX.Team.Zalsavel);

        currentBounds = levelBounds;

        float newWidth = Mathf.Abs (levelBounds.size.x);
        float newHeight = Mathf.Abs (levelBounds.size.y);

        // Sizes are rounded to whole pixels; a width of 10.3 at 32 pixels per unit gives 329.6,
        // which rounds to 330.
        int renderTextureWidth = Mathf.RoundToInt (newWidth * pixelsPerUnit);
        int renderTextureHeight = Mathf.RoundToInt (newHeight * pixelsPerUnit);

        renderTexture = new RenderTexture (renderTextureWidth, renderTextureHeight, 0, RenderTextureFormat.ARGBFloat);
        blitTexture = new RenderTexture (renderTextureWidth, renderTextureHeight, 0, RenderTextureFormat.ARGBFloat);
        renderBufferTexture = new RenderTexture (renderTextureWidth, renderTextureHeight, 0, RenderTextureFormat.ARGBFloat);

        fogPlane.gameObject.SetActive (true);
        fogPlane.position = levelBounds.center;
        // The plane's local z axis carries the room height; with bounds of 20 by 10 this gives a
        // scale of (2, 1, 1).
        fogPlane.localScale = new Vector3 (levelBounds.size.x/10, 1, levelBounds.size.y/10);

        fogPlanerRenderer.sortingLayerID = SortingLayer.NameToID (fogPlaneSpriteLayer);

        fogTransitionPlane.transform.position = fogPlane.position;
        // The transition plane takes the fog plane's x and z scale on its own x and y axes.
        fogTransitionPlane.transform.localScale = new Vector3 (fogPlane.localScale.x, fogPlane.localScale.z, 0);

        fogMaterial.SetTexture ("_MainTex", renderTexture);

        renderingFog = true;
        initialized = true;

        DebugX.Log ($"Uber Fog: Created {renderTextureWidth} * {renderTextureHeight} Render Texture", DebugX.Team.Zalsavel);

        // New textures mean the recorded buffer points at old targets, so it is rebuilt on the
        // next update.
        updateOccluderBuffer = true;

        onEnterNewRoom?.Invoke();
    }

    public void DeInitializeFog ()
    {
        if (renderingFog)
        {
            fogPlane.gameObject.SetActive (false);
            fogMaterial.SetTexture ("_MainTex", null);
            DebugX.Log ($"Uber Fog: De initialising Fog. Releasing Buffers & Releasing Textures @ f{Time.frameCount}", DebugX.Team.Zalsavel);

            if (occluderBuffer != null)
            {
                DebugX.Log ("Uber Fog: Realasing Occluder Buffer!", DebugX.Team.Zalsavel);
                occluderBuffer.Release ();
                occluderBuffer = null;
            }

            if (renderTexture != null)
            {
                DebugX.Log ("Uber Fog: Realasing Render Texture!", DebugX.Team.Zalsavel);
                renderTexture.Release ();
            }
            if (blitTexture != null)
            {
                DebugX.Log ("Uber Fog: Realasing Blit Texture!", DebugX.Team.Zalsavel);
                blitTexture.Release ();
            }
            if (renderBufferTexture != null)
            {
                DebugX.Log ("Uber Fog: Realasing Render Buffer Texture!", DebugX.Team.Zalsavel);
                renderBufferTexture.Release ();
            }

            renderingFog = false;
            initialized = false;
        }
    }

    /// <summary>
    /// Only records commands; UpdateFogTexture executes them every frame until the occluder list
    /// changes.
    /// </summary>
    public void CreateOccluderBuffer ()
    {
        if (occluderBuffer != null)
        {
            DebugX.Log ($"Uber Fog: Releasing Occluder Buffer as it wasn't null during Creation @ f{Time.frameCount}", DebugX.Team.Zalsavel);
            occluderBuffer.Release ();
        }

        DebugX.Log ("Uber Fog: Creating new Occluder Buffer!", DebugX.Team.Zalsavel);
        occluderBuffer = new CommandBuffer ();
        occluderBuffer.name = "Fog Splat";

        occluderBuffer.BeginSample ("Fog Splat");

        // Both scratch targets are cleared so the first occluder starts from an empty texture.
        occluderBuffer.SetRenderTarget (blitTexture);
        occluderBuffer.ClearRenderTarget (true, true, Color.clear);

        occluderBuffer.SetRenderTarget (renderBufferTexture);
        occluderBuffer.ClearRenderTarget (true, true, Color.clear);

        // This maps the room bounds onto the whole target, so an occluder's world position lands
        // on the matching texel, with depth kept between -100 and 100.
        Matrix4x4 ortho = Matrix4x4.Ortho (currentBounds.min.x, currentBounds.max.x, currentBounds.min.y, currentBounds.max.y, -100f, 100f);
        occluderBuffer.SetProjectionMatrix (ortho);


        // Enum.GetValues returns the values in ascending numeric order, so higher-valued layers
        // draw over lower ones.
        foreach (FogRenderLayer belowLayer in Enum.GetValues (typeof (FogRenderLayer)))
        {   // get all occluders in this layer
            fogOccluders.FindAll (occl => occl.renderLayer == belowLayer).ForEach (renderOccluder =>
            {   // move renderbuffer to blitbuffer
                // Copying before every draw lets the occluder's shader read, via
                // _RenderTarget_global, everything drawn so far while it writes into
                // renderBufferTexture.
                occluderBuffer.CopyTexture (renderBufferTexture, blitTexture);

                //make it available to the shader
                occluderBuffer.SetGlobalTexture ("_RenderTarget_global", blitTexture);
                occluderBuffer.SetGlobalVector ("_FogPlanePosition", fogPlane.transform.position);
                occluderBuffer.SetGlobalVector ("_FogPlaneScale", fogPlanerRenderer.bounds.size);
                // ADD OCCLUDER
                occluderBuffer.DrawRenderer (renderOccluder.spriteRenderer, renderOccluder.spriteRenderer.sharedMaterial);
            });
        }

        // move render buffer to final target
        occluderBuffer.SetRenderTarget (renderTexture);
        // The previous fog result is copied into blitTexture and exposed globally, so growMaterial
        // can combine it with this frame's occluders as it blits into renderTexture.
        occluderBuffer.CopyTexture (renderTexture, blitTexture);
        occluderBuffer.SetGlobalTexture ("_RenderTarget_global", blitTexture);
        occluderBuffer.Blit (renderBufferTexture, renderTexture, growMaterial);

        occluderBuffer.EndSample ("Fog Splat");
    }

    /// <summary>
    /// The speeds are set on the material just before each run, so the recorded buffer picks up the
    /// current step without being rebuilt.
    /// </summary>
    public void UpdateFogTexture (float deltaTime)
    {
        if (occluderBuffer != null)
        {
            growMaterial.SetFloat ("_DegradeSpeed", degradeSpeed * deltaTime);
            growMaterial.SetFloat ("_GrowSpeed", growSpeed * deltaTime);

            Graphics.ExecuteCommandBuffer (occluderBuffer);
        }
    }

    /// <summary>
    /// A duplicate registration is ignored and does not trigger a rebuild.
    /// </summary>
    public static void RegisterOccluder (UberFogOccluder occluder)
    {
        if (!fogOccluders.Contains (occluder))
        {
            fogOccluders.Add (occluder);
            updateOccluderBuffer = true;
            DebugX.Log ($"Registering Occluder: {occluder.name} @ f{Time.frameCount}", DebugX.Team.Zalsavel);
        }
    }

    /// <summary>
    /// Removal always marks the buffer for a rebuild, even when the occluder was not in the list.
    /// </summary>
    public static void UnRegisterOccluder (UberFogOccluder occluder)
    {
        fogOccluders.Remove (occluder);
        updateOccluderBuffer = true;
        DebugX.Log ($"Removing Occluder: {occluder.name} @ f{Time.frameCount}", DebugX.Team.Zalsavel);
    }


    /// <summary>
    /// Both fades do nothing when the player occluder has no body occluder assigned.
    /// </summary>
    public void FadeFogIntoPlayer ()
    {
        if (playerOccluder.playerBodyFogOccluder)
        {
            FadeFogIntoObject (playerOccluder.playerBodyFogOccluder.transform);
        }
    }
    public void FadeFogOutOfPlayer ()
    {
        if (playerOccluder.playerBodyFogOccluder)
        {
            FadeFogOutOfObject (playerOccluder.playerBodyFogOccluder.transform);
        }
    }


    public void HideTransitionFog ()
    {
        transitionOccluder.gameObject.SetActive (false);
    }
    public void ShowTransitionFog ()
    {
        transitionOccluder.gameObject.SetActive (true);
    }


    /// <summary>
    /// Because this is float division, a roomTransitionTime of zero gives an infinite speed rather
    /// than an exception; a time of 1.5 gives about 0.667.
    /// </summary>
    public void FadeFogIntoObject (Transform objectTransform)
    {
        transitionOccluder.visibilityCenterPoint = objectTransform;
        transitionOccluder.lerpSpeedVisibility = 1 / roomTransitionTime;
        transitionOccluder.TurnOff (false);
    }

    public void FadeFogOutOfObject (Transform objectTransform)
    {
        transitionOccluder.visibilityCenterPoint = objectTransform;
        transitionOccluder.lerpSpeedVisibility = 1 / roomTransitionTime;
        transitionOccluder.TurnOn (false);
    }

    public void LightsOutPlayerOccluders ()
    {
        playerOccluder.LightsOut ();
    }
    public void LightsOnPlayerOccluders ()
    {
        playerOccluder.LightsOn ();
    }


    /// <summary>
    /// Destroy takes effect at the end of the frame, so playerOccluder accessed later in the same
    /// frame can still find the old object.
    /// </summary>
    public void RespawnBottleOccurs ()
    {
        Destroy (playerOccluder.gameObject);
        _playerOccluder = null;
    }


    /// <summary>
    /// The fog is unlocked first, then made visible and told about the new room;
    /// DeActivatePlayerFog reverses the first two steps.
    /// </summary>
    public void ActivatePlayerFog ()
    {
        playerOccluder.UnLockPlayerFog ();
        playerOccluder.SetVisible (true, true);
        playerOccluder.EnterNewRoom ();
    }
    public void DeActivatePlayerFog ()
    {
        playerOccluder.LockPlayerFog ();
        playerOccluder.SetVisible (false, true);
    }
    #endregion

    #region Visualisation
    /// <summary>
    /// Draws the twelve edges of the box as colored debug lines, shown in the Scene view for delay
    /// seconds.
    /// </summary>
    void DrawBounds (Bounds b, float delay = 0)
    {
        // bottom
        var p1 = new Vector3 (b.min.x, b.min.y, b.min.z);
        var p2 = new Vector3 (b.max.x, b.min.y, b.min.z);
        var p3 = new Vector3 (b.max.x, b.min.y, b.max.z);
        var p4 = new Vector3 (b.min.x, b.min.y, b.max.z);

        Debug.DrawLine (p1, p2, Color.blue, delay);
        Debug.DrawLine (p2, p3, Color.red, delay);
        Debug.DrawLine (p3, p4, Color.yellow, delay);
        Debug.DrawLine (p4, p1, Color.magenta, delay);

        // top
        var p5 = new Vector3 (b.min.x, b.max.y, b.min.z);
        var p6 = new Vector3 (b.max.x, b.max.y, b.min.z);
        var p7 = new Vector3 (b.max.x, b.max.y, b.max.z);
        var p8 = new Vector3 (b.min.x, b.max.y, b.max.z);

        Debug.DrawLine (p5, p6, Color.blue, delay);
        Debug.DrawLine (p6, p7, Color.red, delay);
        Debug.DrawLine (p7, p8, Color.yellow, delay);
        Debug.DrawLine (p8, p5, Color.magenta, delay);

        // sides
        Debug.DrawLine (p1, p5, Color.white, delay);
        Debug.DrawLine (p2, p6, Color.gray, delay);
        Debug.DrawLine (p3, p7, Color.green, delay);
        Debug.DrawLine (p4, p8, Color.cyan, delay);
    }
    #endregion
}
