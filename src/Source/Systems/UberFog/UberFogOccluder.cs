/*
 * Drives one fog-occluding sprite whose material carries the fog parameters. While enabled, the
 * occluder is registered with UberFogSystem, and its OccluderUpdate runs on every onFogUpdate
 * tick. Each tick pushes the settings to the shader and eases the material's _Strength toward 1 or
 * 0. TurnOn and TurnOff only set the turningOn, turningOff and on flags that this tick consumes,
 * while the Instant variants write _Strength at once. A lights-out flag blocks every turn call
 * until LightsOn clears it, and PlaceBetweenPoints lets subclasses stretch the sprite between two
 * points.
 */
using UnityEngine;
using LuckyTower;

[RequireComponent(typeof(SpriteRenderer))]
public class UberFogOccluder : MonoBehaviour, ILightsOutHandler
{
    [Header("Occluder Settings")]
    [SerializeField] protected bool autoActivate = true;
    [SerializeField] protected bool autoActivationStatus = true;

    [SerializeField] protected bool useRotation;
    /// <summary>
    /// Padding around the covered span: PlaceBetweenPoints adds safeSpace.x at both ends of the
    /// width and uses safeSpace.y as the base height.
    /// </summary>
    [SerializeField] protected Vector2 safeSpace;
    /// <summary>
    /// Width of the shader's fade band; it is sent as _FadeDistance and added twice to both the
    /// width and the height of the placed sprite.
    /// </summary>
    [SerializeField, Range(0, 5)] protected float viewDistanceFalloff;

    [ReadOnly]
    public SpriteRenderer _spriteRenderer;
    /// <summary>
    /// Caches the SpriteRenderer on first use; RequireComponent ensures one exists on this object.
    /// </summary>
    public SpriteRenderer spriteRenderer
    {
        get
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }

            return _spriteRenderer;
        }
    }

    [Header("Visibility")]
    [SerializeField] public FogRenderLayer renderLayer;
    [SerializeField, Tooltip("If the Fog rendered by this, should overwrite anything from underneath")] public bool overwrite;
    [SerializeField] public bool invert;
    [SerializeField] public float lerpSpeedVisibility;
    [SerializeField] public bool useVisiblityAnimation;
    [SerializeField] public Transform visibilityCenterPoint;

    private Material _fogOccluderMat;

    /// <summary>
    /// Reading Renderer.material gives this renderer its own material instance, so the values
    /// written through it affect only this occluder; the reference is cached after the first read.
    /// </summary>
    protected Material fogOccluderMat
    {
        get
        {
            if (_fogOccluderMat == null)
            {
                _fogOccluderMat = spriteRenderer.material;
            }

            return _fogOccluderMat;
        }
    }

    /// <summary>
    /// The fade level lives on the material itself, so it persists between ticks without a separate
    /// field.
    /// </summary>
    protected float strength
    {
        get
        {
            return fogOccluderMat.GetFloat("_Strength");
        }
        set
        {
            fogOccluderMat.SetFloat("_Strength", value);
        }
    }

    /// <summary>
    /// turningOn and turningOff request a fade that OccluderUpdate consumes; on tells whether that
    /// fade has finished, and TurnOn sets it false (TurnOff sets it true) so the matching branch
    /// runs.
    /// </summary>
    protected bool turningOn;
    protected bool turningOff;
    public bool on;

    /// <summary>
    /// While true, every TurnOn and TurnOff variant returns at once; OnEnable and OnDisable reset
    /// it.
    /// </summary>
    [ReadOnly] public bool isInLightsOffTrap = false;

    protected virtual void OnEnable()
    {
        // Registration and the tick subscription are undone in OnDisable, so a disabled occluder
        // receives no OccluderUpdate calls.
        UberFogSystem.RegisterOccluder(this);
        UberFogSystem.onFogUpdate += OccluderUpdate;

        isInLightsOffTrap = false;

        if (autoActivate)
        {
            if (autoActivationStatus)
            {
                TurnOnInstant();
            }
            else
            {
                TurnOffInstant();
            }
        }
    }

    protected virtual void OnDisable()
    {
        UberFogSystem.UnRegisterOccluder(this);
        UberFogSystem.onFogUpdate -= OccluderUpdate;

        isInLightsOffTrap = false;
    }

    protected virtual void Start()
    {
    }

    protected virtual void OccluderUpdate(float deltaTime)
    {
        // Inspector settings are pushed to the shader every tick, so changes made at runtime take
        // effect on the next fog update.
        fogOccluderMat.SetFloat("_FadeDistance", viewDistanceFalloff);
        fogOccluderMat.SetInt("_UseVisbilityAnimation", useVisiblityAnimation ? 1 : 0);
        fogOccluderMat.SetInt("_Overwrite", overwrite ? 1 : 0);
        fogOccluderMat.SetInt("_Invert", invert ? 1 : 0);

        if (turningOn && !on)
        {
            // Mathf.Lerp clamps its factor to 0..1, so a large lerpSpeedVisibility * deltaTime
            // snaps straight to 1. Example: strength 0.5, speed 2 and deltaTime 0.1 give factor
            // 0.2 and a new strength of 0.6.
            strength = Mathf.Clamp01(strength);
            strength = Mathf.Lerp(strength, 1f, lerpSpeedVisibility * deltaTime);

            // Lerping only approaches 1 asymptotically, so the fade counts as done above 0.995,
            // which also ends turningOn.
            on = strength > 0.995f;
            turningOn = !on;

            if (useVisiblityAnimation)
            {
                SetVisibilityAnimationValues();
            }
        }

        if (turningOff && on)
        {
            strength = Mathf.Clamp01(strength);
            strength = Mathf.Lerp(strength, 0f, lerpSpeedVisibility * deltaTime);

            // Mirror of the fade-in threshold: below 0.005 the fog counts as off and turningOff
            // ends.
            on = strength > 0.005f;
            turningOff = on;

            if (useVisiblityAnimation)
            {
                SetVisibilityAnimationValues();
            }
        }
    }

    protected virtual void SetVisibilityAnimationValues()
    {
        if (visibilityCenterPoint != null)
        {
            fogOccluderMat.SetVector("_CircleMaskPosition", visibilityCenterPoint.position);
        }
        else
        {
            DebugX.LogWarning("Fog Occluder " + name + " has not VisibilityCenterPoint set, allthough it uses a Visibility Animation. Has taht Transform been destoryed?", DebugX.Team.Justus);
        }

        // orthographicSize is half the view height, so these are half extents and the diagonal is
        // doubled to span the full screen. Example: size 5 at 16:9 gives 8.89 by 5, a diagonal of
        // about 20.4.
        float cameraWidth = Camera.main.orthographicSize * ((float)Screen.width / (float)Screen.height);
        float cameraHeight = Camera.main.orthographicSize;
        float cameraDiagonal = Mathf.Sqrt(cameraWidth * cameraWidth + cameraHeight * cameraHeight) * 2;

        // The mask uses the sprite's larger side but never grows beyond what the camera can show.
        float targetSize = Mathf.Min(Mathf.Max(spriteRenderer.bounds.size.x, spriteRenderer.bounds.size.y), cameraDiagonal);

        // InOutSine maps strength 0, 0.5 and 1 to 0, 0.5 and 1, easing slowly at both ends.
        fogOccluderMat.SetFloat("_CircleMaskSize", targetSize * InOutSine(strength));

        float InOutSine(float t)
        {
            return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
        }
    }

    /// <summary>
    /// 4x(1-x) rises from 0 at x=0 to 1 at x=0.5 and falls back to 0 at x=1; a k above 1 sharpens
    /// the peak and below 1 flattens it.
    /// </summary>
    internal static float ParabolaCurve(float x, float k)
    {
        return Mathf.Pow(4.0f * x * (1.0f - x), k);
    }

    /// <summary>
    /// Joins two mirrored halves of ExpoIn, giving 0.5 at t=0.5. Example: t=0.25 gives
    /// ExpoIn(0.5)/2 = 2^-5/2, about 0.016.
    /// </summary>
    internal static float ExpoInOut(float t)
    {
        if ((double)t < 0.5)
        {
            return ExpoIn(t * 2f) / 2f;
        }
        else
        {
            return 1f - ExpoIn((1f - t) * 2f) / 2f;
        }
    }
    internal static float ExpoIn(float t)
    {
        // Gives 1 at t=1 and 2^-10, not exactly 0, at t=0.
        return Mathf.Pow(2f, 10f * (t - 1f));
    }

    public virtual void PlayerEntered()
    {
        // keepSetting false leaves autoActivationStatus as it was.
        TurnOn(false, false);
    }
    public virtual void PlayerExited()
    {
        // With a GameManager present, leaving while InEnterDoor is set keeps the fog on; without
        // one, the fog always fades out.
        if (LuckyTower.GameManager.Instance)
        {
            if (!LuckyTower.GameManager.Instance.InEnterDoor)
            {
                TurnOff(false, false);
            }
        }
        else
        {
            TurnOff(false, false);
        }
    }

    /// <summary>
    /// Instant requests write _Strength at once; otherwise only flags are set and the fade happens
    /// over later ticks. keepSetting true forces autoActivationStatus to true, and false leaves it
    /// unchanged, so this never clears it. One-argument calls such as SetVisible's take the default
    /// keepSetting of true.
    /// </summary>
    public void TurnOn(bool instant = false, bool keepSetting = true)
    {
        if (isInLightsOffTrap)
        {
            return;
        }

        DebugX.Log("Turning on " + name + "'s Fog", DebugX.Team.Justus);

        if (instant)
        {
            TurnOnInstant();
            return;
        }

        turningOn = true;
        turningOff = false;
        on = false;

        autoActivationStatus = keepSetting || autoActivationStatus;
    }

    public void TurnOff(bool instant = false, bool keepSetting = true)
    {
        if (isInLightsOffTrap)
        {
            return;
        }

        DebugX.Log("Turning off " + name + "'s Fog", DebugX.Team.Justus);

        if (instant)
        {
            TurnOffInstant();
            return;
        }

        turningOn = false;
        turningOff = true;
        on = true;

        autoActivationStatus = keepSetting || autoActivationStatus;
    }

    /// <summary>
    /// A call with no arguments picks this overload, which starts the same fade but leaves
    /// autoActivationStatus untouched.
    /// </summary>
    public void TurnOn()
    {
        if (isInLightsOffTrap)
        {
            return;
        }

        DebugX.Log("Turning on " + name + "'s Fog", DebugX.Team.Justus);

        turningOn = true;
        turningOff = false;
        on = false;
    }

    public void TurnOff()
    {
        if (isInLightsOffTrap)
        {
            return;
        }

        DebugX.Log("Turning off " + name + "'s Fog", DebugX.Team.Justus);

        turningOn = false;
        turningOff = true;
        on = true;
    }
     
    public void TurnOnInstant()
    {
        if (isInLightsOffTrap)
        {
            return;
        }

        fogOccluderMat.SetFloat("_Strength", 1f);

        on = true;
        autoActivate = true;

        // The mask is refreshed even when useVisiblityAnimation is off, so without a
        // visibilityCenterPoint each instant switch logs the warning.
        SetVisibilityAnimationValues();
    }

    public void TurnOffInstant()
    {
        if (isInLightsOffTrap)
        {
            return;
        }

        fogOccluderMat.SetFloat("_Strength", 0f);

        on = false;
        autoActivate = false;

        SetVisibilityAnimationValues();
    }

    public void PlaceBetweenPoints(Vector3 pointA, Vector3 pointB)
    {
        Vector3 difference = pointB - pointA;
        // Centres the sprite on the midpoint and scales it to cover the span plus padding.
        // Example: points at x 0 and 6 with safeSpace (1, 2) and falloff 0.5 give width 6+2+1 = 9
        // and height 2+1 = 3; the z scale is kept.
        this.transform.position = pointA + (pointB - pointA) / 2;
      
        float width = Mathf.Abs(pointA.x - pointB.x) + safeSpace.x * 2 + viewDistanceFalloff * 2;
        float height = safeSpace.y + viewDistanceFalloff * 2;

        transform.localScale = new Vector3(width, height, transform.localScale.z);

        if (useRotation)
        {
            // This vector is perpendicular to A-B. Used as LookAt's up with forward along +z, it
            // turns the sprite about z so its local x, and thus its width, lies along the line.
            Vector3 right = new Vector3(difference.y, -difference.x, 0).normalized;
            this.transform.LookAt(this.transform.position + Vector3.forward, right);

            bool wayDown = pointA.y > pointB.y;

            if (m_debugStairs)
            {
                if (wayDown)
                {
                    Debug.Log(transform.parent.parent.name + " stairs lead down left");
                }
                else
                {
                    Debug.Log(transform.parent.parent.name + " stairs lead down right");
                }
            }
        }

        fogOccluderMat.SetFloat("_FadeDistance", viewDistanceFalloff);
        // The shader receives the transform's resulting z angle in degrees.
        fogOccluderMat.SetFloat("_Rotation_Z", transform.rotation.eulerAngles.z);
    }

    public virtual void LightsOut()
    {
        // The fade-out starts before the flag is raised, because the flag would block TurnOff; the
        // fade still finishes, since OccluderUpdate does not check the flag.
        TurnOff();
        isInLightsOffTrap = true;
    }

    public virtual void LightsOn()
    {
        // Only lifts the block; the fog stays off until something turns it on again.
        isInLightsOffTrap = false;
    }

    /// <summary>
    /// Always yields null and ignores assignments.
    /// </summary>
    public GameObject LightsOutMask { get => null; set { } }
    private bool m_debugStairs = false;
}
