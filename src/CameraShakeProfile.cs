/*
 * An asset holding one camera shake's settings, creatable from the editor's asset menu. It also
 * holds runtime bookkeeping: an index, a timer and the object the shake starts from. These three
 * fields have no SerializeField, so Unity does not save them with the asset and they exist only in
 * memory. SetNewParameters overwrites every setting in one call.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCameraShakeProfile", menuName = "Lucky Tower/CameraShake", order = 1)]
public class CameraShakeProfile : ScriptableObject
{
    [SerializeField] private AnimationCurve intensityProgression; // the progression under which the intensity of the shake increases/decreases
    [SerializeField] private float amplitude; // intensity
    [SerializeField] private float frequency; // movements in a second
    [SerializeField] private float duration; // in seconds
    [SerializeField] private bool is3DShake;

    /// <summary>
    /// Stays 99 until SetNewParameters or the ShakeIndex setter assigns another index.
    /// </summary>
    private int shakeIndex = 99;
    /// <summary>
    /// Never changed inside this class; it is read and written only through InternalTimer.
    /// </summary>
    private float internalTimer;
    private GameObject shakePosition;

    #region Getters / Setters

    public float Amplitude
    {
        get { return amplitude; }
        set { amplitude = value; }
    }

    public float Frequency
    {
        get { return frequency; }
        set { frequency = value; }
    }

    public float Duration
    {
        get { return duration; }
        set { duration = value; }
    }

    public bool Is3DShake
    {
        get { return is3DShake; }
        set { is3DShake = value; }
    }

    public int ShakeIndex
    {
        get { return shakeIndex; }
        set { shakeIndex = value; }
    }

    public float InternalTimer
    {
        get { return internalTimer; }
        set { internalTimer = value; }
    }

    public GameObject ShakePosition
    {
        get { return shakePosition; }
        set { shakePosition = value; }
    }

    public AnimationCurve IntensityProgression
    {
        get { return intensityProgression; }
        set { intensityProgression = value; }
    }

    #endregion

    /// <summary>
    /// Sets all shake paramters at once
    /// </summary>
    /// <param name="newIntensityProgression">The intensity progression over time of the shake</param>
    /// <param name="newAmplitude">how far the offset can vary in units</param>
    /// <param name="newFrequency">How many oscillations should happen per seconde</param>
    /// <param name="newDuration">Duration of Shake in seconds</param>
    /// <param name="newTransformPos">TransformPos from which the Shake should originate</param>
    /// <param name="newIs3DShake">Whether or not the shake should be for 3D or 2D cameras</param>
    /// <param name="newIndex">Unique Index for referencing and undoing the specific Shake</param>
    public void SetNewParameters(AnimationCurve newIntensityProgression, int newIndex,
        float newAmplitude = 0, float newFrequency = 0, float newDuration = 0, GameObject newTransformPos = null, bool newIs3DShake = false)
    {
        // Omitted optional arguments do not keep the old values: amplitude, frequency and duration
        // become 0, the origin becomes null and the 3D flag becomes false.
        intensityProgression = newIntensityProgression;
        amplitude = newAmplitude;
        frequency = newFrequency;
        duration = newDuration;
        shakePosition = newTransformPos;
        is3DShake = newIs3DShake;
        shakeIndex = newIndex;
    }
}
