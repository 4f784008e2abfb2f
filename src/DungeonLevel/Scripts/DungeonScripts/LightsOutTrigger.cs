/*
 * Drives an Animator's "LightsOut" bool and an optional AudioSource for the lights-on and
 * lights-out calls of ILightsOutHandler. Start caches both components, so calls that arrive before
 * Start find null fields and do nothing. When m_hasDirection is set, each call also writes the
 * object's world x scale into the "Direction" float, so a mirrored object with a negative x scale
 * sends a negative value.
 */
using LuckyTower.LevelLayers;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class LightsOutTrigger : MonoBehaviour, ILightsOutHandler
{
    #region FIELDS
    public GameObject lom;
    public GameObject LightsOutMask
    {
        get => lom;
        set => lom = value;
    }
    [SerializeField] private bool m_hasDirection;

    private Animator m_animator;
    private AudioSource m_audio;
    private const string m_lightsOutParam = "LightsOut";
    private const string m_directionParam = "Direction";
    #endregion
    #region UNITY METHODS
    private void Start()
    {
        m_animator = GetComponent<Animator>();
        // No AudioSource is required on the object, so this can be null; both interface methods
        // check for that before playing or stopping.
        m_audio = GetComponent<AudioSource>();
    }

    #endregion

    #region INTERFACE

    public void LightsOn()
    {
        if (m_animator)
        {
            m_animator.SetBool(m_lightsOutParam, false);
            if (m_hasDirection)
            {
                m_animator.SetFloat(m_directionParam, transform.lossyScale.x);
            }
        }
        if (m_audio != null)
        {
            m_audio.Play();
        }
    }
    public void LightsOut()
    {
        if (m_animator)
        {
            m_animator.SetBool(m_lightsOutParam, true);
            if (m_hasDirection)
            {
                m_animator.SetFloat(m_directionParam, transform.lossyScale.x);
            }
        }
        if (m_audio != null)
        {
            m_audio.Stop();
        }
    }

    #endregion
}
