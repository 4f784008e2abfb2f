/*
 * Drives 2D lights for lights-out events. The base component turns its Light2D and any
 * SpriteRenderer on or off, and carries alpha-mask settings as public fields. The torch subclass
 * replaces that with coroutines. Flickering repeatedly eases mask radii, light radii, intensity,
 * texture size and extra sprite opacities toward targets that alternate between values captured in
 * Start and configured maxima, while lights-out eases everything to zero. Only one coroutine runs
 * at a time, because each entry point stops all coroutines before starting its own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlphaMaskContributor : MonoBehaviour, ILightsOutHandler
{
    public GameObject LightsOutMask { get; set; }
    [Header("Alpha mask radius")]
    [HideInInspector]
    public float InnerRadius;
    [HideInInspector]
    public float OuterRadius;
    public bool useTexture = true;
    [HideInInspector]
    public Sprite MaskSprite;
    [HideInInspector]
    public Vector2 Offset;
    [HideInInspector]
    public float TextureSize = 1;
    [HideInInspector]
    public Vector2 Tiling = Vector2.one;

    private UnityEngine.Rendering.Universal.Light2D lightSource;

    public virtual void OnEnable()
    {
        // Caches the Light2D that the base lights-out handlers switch. The torch subclass
        // overrides this method and never fills the cache.
        lightSource = GetComponent<UnityEngine.Rendering.Universal.Light2D>();
        lightSource.enabled = true;
        if (TryGetComponent(out SpriteRenderer renderer))
            renderer.enabled = true;
    }      

    public virtual void Start()
    {
        lightSource.enabled = true;
        if (TryGetComponent(out SpriteRenderer renderer))
            renderer.enabled = true;
    }

    public virtual void LightsOut()
    {
        // Lights-out hides the light and its sprite together, and LightsOn reverses both exactly.
        lightSource.enabled = false;
        if (TryGetComponent(out SpriteRenderer renderer))
            renderer.enabled = false;
    }
    public virtual void LightsOn()
    {
        lightSource.enabled = true;
        if (TryGetComponent(out SpriteRenderer renderer))
            renderer.enabled = true;
    }
}

/// <summary>
/// Flickering torch light used as a lightsource component in prefabs.
/// </summary>
[RequireComponent(typeof(UnityEngine.Rendering.Universal.Light2D))]
public class TorchLightHandler : AlphaMaskContributor
{
    // Private variables used for lerping
    float m_InnerMaskRadiusStart;
    float m_OuterMaskRadiusStart;
    float m_InnerLightRadiusStart;
    float m_OuterLightRadiusStart;
    float m_LightIntensityStart;
    float m_TextureSizeStart;

    [Header("Additional Lightmask values")]
    [Space(5)]
    [Tooltip("This list has to be set and populated in the corresponding prefab, the references and starting values have to be set there")]
    public List<LightMaskOpacity> LightMasks;

    [System.Serializable]
    public class LightMaskOpacity
    {
        public SpriteRenderer m_spriteRenderer;
        /// <summary>
        /// Filled in Start from the sprite's current alpha, so any inspector value here is
        /// overwritten.
        /// </summary>
        [ReadOnly]
        public float m_LightMaskOpacityStart;
        public float LightMaskOpacity_Max;
        /// <summary>
        /// Flips between the start opacity and LightMaskOpacity_Max on each target switch.
        /// </summary>
        [ReadOnly]
        public float currentOpacityTarget;
    }

    [Header("Masking values")]
    [Space(5)]
    // Max radius before falling back down to base values
    [HideInInspector]
    public float InnerRadius_Max;
    [HideInInspector]
    public float OuterRadius_Max;

    [Header("LightSource values")]
    [Space(5)]
    // Max radius values of the light source before falling back down to base values
    [HideInInspector]
    public float InnerLightRadius_Max;
    [HideInInspector]
    public float OuterLightRadius_Max;
    [HideInInspector]
    public float LightIntesity_Max;
    [HideInInspector]
    public float TextureScale_Max;

    [Header("Random interpolation")]
    [Space(5)]
    // Random time to lerp over
    [HideInInspector]
    public float interpolationTime_Min = 2f;
    [HideInInspector]
    public float interpolationTime_Max = 2f;
    [HideInInspector]
    public float interpolationTime;

    [Header("Animation interpolation")]
    [Space(5)]
    [Tooltip("Animation curve for lights on routine")]
    // Light (timed state) curve 
    public AnimationCurve m_lightsOnCurve;
    [Tooltip("Animation curve for the lights out routine")]
    // Dark (timedstate) curve
    public AnimationCurve m_lightsOutCurve;

    /// <summary>
    /// When set, Start overwrites the mask radii and their maxima from the light's radii, so those
    /// inspector values are ignored.
    /// </summary>
    [Tooltip("Are the light inner and outer radius synced with the mask radius values")]
    [HideInInspector]
    public bool syncFalloff;

    private UnityEngine.Rendering.Universal.Light2D m_LightSourceComponent;
    private float currentInnerMaskTarget;
    private float currentOuterMaskTarget;
    private float currentInnerLightTarget;
    private float currentOuterLightTarget;
    private float currentLightIntensityTarget;
    private float currentTextureSizeTarget;
    private float currentTime;

    public override void OnEnable()
    {
        // Stops any running coroutine first, so re-enabling never leaves two flicker loops
        // fighting over the same values.
        interpolationTime = Random.Range(interpolationTime_Min, interpolationTime_Max);
        StopAllCoroutines();
        StartCoroutine(ExecuteFlickering());
    }

    public override void Start()
    {
        m_LightSourceComponent = GetComponent<UnityEngine.Rendering.Universal.Light2D>();
        interpolationTime = Random.Range(interpolationTime_Min, interpolationTime_Max);

        // With syncFalloff the mask radii follow the light at half size. A light with inner 4 and
        // outer 8 gives mask radii 2 and 4, and a light maximum of 6 gives a mask maximum of 3.
        if (syncFalloff)
        {
            InnerRadius = m_LightSourceComponent.pointLightInnerRadius / 2;
            OuterRadius = m_LightSourceComponent.pointLightOuterRadius / 2;
            InnerRadius_Max = InnerLightRadius_Max / 2;
            OuterRadius_Max = OuterLightRadius_Max / 2;
        }

        // Captured after the sync, so the flicker returns to the synced values.
        m_InnerMaskRadiusStart = InnerRadius;
        m_OuterMaskRadiusStart = OuterRadius;
        m_TextureSizeStart = TextureSize;

        // Foreach lightmask in the optional list set their initial opacityvalue
        if (LightMasks.Count > 0)
        {
            foreach (var lightmask in LightMasks)
            {
                lightmask.m_LightMaskOpacityStart = lightmask.m_spriteRenderer.color.a;
            }
        }

        m_InnerLightRadiusStart = m_LightSourceComponent.pointLightInnerRadius;
        m_OuterLightRadiusStart = m_LightSourceComponent.pointLightOuterRadius;
        m_LightIntensityStart = m_LightSourceComponent.intensity;
    }

    /// <summary>
    /// Handles the random time flickering of the lights
    /// </summary>
    /// <returns></returns>
    IEnumerator ExecuteFlickering()
    {
        // Picks the first targets before the loop. Since the targets start at zero, the first
        // switch heads for the maxima unless a maximum is itself zero.
        TargetSwitch();

        while (enabled)
        {
            yield return null;
            // Skipping when interpolationTime is not positive avoids dividing by zero when both
            // bounds are 0. The loop then idles for good, since a new time is drawn only after a
            // finished phase.
            if (interpolationTime > 0)
            {
                // Each frame lerps from the current value rather than a fixed start, so progress
                // compounds. With radius 1, target 3 and a curve value of 0.5, the radius becomes
                // 2, and the next frame starts from 2. Mathf.Lerp clamps the factor to 0..1, and a
                // curve reaching 1 at the end of the phase lands exactly on the target.
                InnerRadius = Mathf.Lerp(InnerRadius, currentInnerMaskTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
                OuterRadius = Mathf.Lerp(OuterRadius, currentOuterMaskTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));

                // If list contains items
                if (LightMasks.Count > 0)
                {
                    // Loop through the list
                    foreach (var lightmask in LightMasks)
                    {
                        Color col = lightmask.m_spriteRenderer.color;
                        // Lerp each opacity value randomly over the given start and max values with the given curve
                        lightmask.m_spriteRenderer.color = new Color(col.r, col.g, col.b, Mathf.Lerp(lightmask.m_spriteRenderer.color.a, lightmask.currentOpacityTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime)));
                    }
                }

                // Light radii and intensity use the same factor as the masks, so all values reach
                // their targets together at the end of a phase.
                m_LightSourceComponent.pointLightInnerRadius = Mathf.Lerp(m_LightSourceComponent.pointLightInnerRadius, currentInnerLightTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
                m_LightSourceComponent.pointLightOuterRadius = Mathf.Lerp(m_LightSourceComponent.pointLightOuterRadius, currentOuterLightTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));

                // If we have a sprite mask, lerp the texture size
                if (MaskSprite)
                {
                    TextureSize = Mathf.Lerp(TextureSize, currentTextureSizeTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
                }

                m_LightSourceComponent.intensity = Mathf.Lerp(m_LightSourceComponent.intensity, currentLightIntensityTarget, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));

                // Once the elapsed time reaches the phase length, TargetSwitch draws a new length,
                // resets the clock and flips every target.
                currentTime += Time.deltaTime;

                if (currentTime >= interpolationTime)
                    TargetSwitch();
            }
        }
    }

    /// <summary>
    /// Handles the deactivation of the lights by lerping their values down
    /// </summary>
    /// <returns></returns>
    IEnumerator ExecuteLightsOut()
    {
        // Has no end of its own. It stops only when another entry point stops all coroutines or
        // the component is no longer enabled.
        while (enabled)
        {
            yield return null;
            // Uses the same lerp-from-current scheme toward zero. The clock is not reset, so it
            // continues from where flickering stopped.
            InnerRadius = Mathf.Lerp(InnerRadius, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
            OuterRadius = Mathf.Lerp(OuterRadius, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));

            if (LightMasks.Count > 0)
            {
                foreach (var lightmask in LightMasks)
                {
                    Color col = lightmask.m_spriteRenderer.color;
                    // Lerp each opacity value down to zero with the given curve
                    lightmask.m_spriteRenderer.color = new Color(col.r, col.g, col.b, Mathf.Lerp(lightmask.m_spriteRenderer.color.a, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime)));
                }
            }

            // If we have a sprite mask, lerp the texture size
            if (MaskSprite)
            {
                TextureSize = Mathf.Lerp(TextureSize, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
            }

            m_LightSourceComponent.pointLightInnerRadius = Mathf.Lerp(m_LightSourceComponent.pointLightInnerRadius, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
            m_LightSourceComponent.pointLightOuterRadius = Mathf.Lerp(m_LightSourceComponent.pointLightOuterRadius, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));
            m_LightSourceComponent.intensity = Mathf.Lerp(m_LightSourceComponent.intensity, 0f, m_lightsOnCurve.Evaluate(currentTime / interpolationTime));

            currentTime += Time.deltaTime;
        }
        yield break;
    }

    /// <summary>
    /// Calculates new random interpolation time and sets the new maximum target values
    /// For all lights we define if we lerp to the vaue or back to the initial value
    /// </summary>
    void TargetSwitch()
    {
        interpolationTime = Random.Range(interpolationTime_Min, interpolationTime_Max);
        currentTime = 0f;
        // Each target flips by exact float comparison. With InnerRadius_Max 2 and a start of 1,
        // the target goes 2, 1, 2, 1 on successive switches.
        currentInnerMaskTarget = currentInnerMaskTarget == InnerRadius_Max ? m_InnerMaskRadiusStart : InnerRadius_Max;
        currentOuterMaskTarget = currentOuterMaskTarget == OuterRadius_Max ? m_OuterMaskRadiusStart : OuterRadius_Max;

        if (LightMasks.Count > 0)
        {
            foreach (var lightmask in LightMasks)
            {
                lightmask.currentOpacityTarget = lightmask.currentOpacityTarget == lightmask.LightMaskOpacity_Max ? lightmask.m_LightMaskOpacityStart : lightmask.LightMaskOpacity_Max;
            }
        }

        currentInnerLightTarget = currentInnerLightTarget == InnerLightRadius_Max ? m_InnerLightRadiusStart : InnerLightRadius_Max;
        currentOuterLightTarget = currentOuterLightTarget == OuterLightRadius_Max ? m_OuterLightRadiusStart : OuterLightRadius_Max;
        currentLightIntensityTarget = currentLightIntensityTarget == LightIntesity_Max ? m_LightIntensityStart : LightIntesity_Max;
        currentTextureSizeTarget = currentTextureSizeTarget == TextureScale_Max ? m_TextureSizeStart : TextureScale_Max;
    }

    public override void LightsOut()
    {
        // Replacing the flicker coroutine is what keeps the torch from brightening again during
        // lights-out.
        StopAllCoroutines();
        StartCoroutine(ExecuteLightsOut());
    }
    public override void LightsOn()
    {
        StopAllCoroutines();
        // StartCoroutine cannot run on an inactive object, so lights-on for a hidden torch leaves
        // it idle until OnEnable starts flickering again.
        if (gameObject.activeInHierarchy)
            StartCoroutine(ExecuteFlickering());
    }
}
