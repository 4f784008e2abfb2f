/*
 * Switches which eye GameObject is visible on an enemy, showing at most one of six optional
 * serialized eye objects. SetEyes by type hides all of them and shows the requested one, falling
 * back to the normal eyes when that slot is empty. SetEyes by object shows any given object and
 * works out which type it matches. Both overloads record the eyes shown before the switch in
 * PreviousEyes, so callers can switch back. AnimationHelper separately pairs a name with a clip
 * and an active flag.
 */
using UnityEngine;

public class AnimationHelper
{
    public AnimationClip Clip { get; set; } = null;
    public bool Acitve { get; set; }
    public string Name { get; set; }

    public AnimationHelper(string name, AnimationClip clip)
    {
        Clip = clip;
        Name = name;
    }
}

[System.Serializable]
public class EnemyAnimator
{
    [SerializeField] private GameObject m_normalEyes;
    [SerializeField] private GameObject m_suspiciousEyes;
    [SerializeField] private GameObject m_scaredEyes;
    [SerializeField] private GameObject m_angryEyes;
    [SerializeField] private GameObject m_lookAwayEyes;
    [SerializeField] private GameObject m_bigEyes;

    private GameObject m_previousEyes;
    private GameObject m_currentEyes;
    /// <summary>
    /// Starts at None, the enum's default value, so the first request for any real type is not
    /// skipped as a repeat.
    /// </summary>
    private EyeTypes m_currentEyeType;
    public enum EyeTypes { None, Normal, Suspicious, Scared, Angry, LookAway, Big };
    
    public GameObject PreviousEyes { get => m_previousEyes; }
    public GameObject CurrentEyes { get => m_currentEyes; }
    public EyeTypes CurrentEyeType { get => m_currentEyeType; }

    public void SetEyes(EyeTypes eyeType)
    {
        // Normal eyes are the required fallback. Without them this overload does nothing at all.
        if (m_normalEyes == null)
            return;
        // Repeating the current type is a no-op, so PreviousEyes keeps the eyes from the last real
        // change.
        if (eyeType == m_currentEyeType)
            return;

        // Before any eyes have been set, the normal eyes are treated as current, so PreviousEyes
        // is never left null after a change.
        if (m_currentEyes == null)
            m_currentEyes = m_normalEyes;

        m_previousEyes = m_currentEyes;
        m_normalEyes.SetActive(false);
        if (m_suspiciousEyes != null)
            m_suspiciousEyes.SetActive(false);
        if (m_scaredEyes != null)
            m_scaredEyes.SetActive(false);
        if (m_angryEyes != null)
            m_angryEyes.SetActive(false);
        if (m_lookAwayEyes != null)
            m_lookAwayEyes.SetActive(false);
        if (m_bigEyes != null)
            m_bigEyes.SetActive(false);

        switch (eyeType)
        {
            case EyeTypes.Normal:
                m_normalEyes.SetActive(true);
                m_currentEyes = m_normalEyes;
                break;
            case EyeTypes.Suspicious:
                if (m_suspiciousEyes != null)
                {
                    m_suspiciousEyes.SetActive(true);
                    m_currentEyes = m_suspiciousEyes;
                }
                else
                {
                    m_normalEyes.SetActive(true);
                    m_currentEyes = m_normalEyes;
                }
                break;
            case EyeTypes.Scared:
                if (m_scaredEyes != null)
                {
                    m_scaredEyes.SetActive(true);
                    m_currentEyes = m_scaredEyes;
                }
                else
                {
                    m_normalEyes.SetActive(true);
                    m_currentEyes = m_normalEyes;
                }
                break;
            case EyeTypes.Angry:
                if (m_angryEyes != null)
                {
                    m_angryEyes.SetActive(true);
                    m_currentEyes = m_angryEyes;
                }
                else
                {
                    m_normalEyes.SetActive(true);
                    m_currentEyes = m_normalEyes;
                }
                break;
            case EyeTypes.LookAway:
                if (m_lookAwayEyes != null)
                {
                    m_lookAwayEyes.SetActive(true);
                    m_currentEyes = m_lookAwayEyes;
                }
                else
                {
                    m_normalEyes.SetActive(true);
                    m_currentEyes = m_normalEyes;
                }
                break;
            case EyeTypes.Big:
                if (m_bigEyes != null)
                {
                    m_bigEyes.SetActive(true);
                    m_currentEyes = m_bigEyes;
                }
                else
                {
                    m_normalEyes.SetActive(true);
                    m_currentEyes = m_normalEyes;
                }
                break;
            // Covers None: the normal eyes are shown, but the recorded type stays None.
            default:
                m_normalEyes.SetActive(true);
                m_currentEyes = m_normalEyes;
                break;
        }

        // Records the requested type even when a fallback showed the normal eyes. For example,
        // Scared with no scared eyes shows normal eyes but stores Scared. A later Normal request
        // is then not skipped, while a second Scared request is.
        m_currentEyeType = eyeType;
    }

    /// <summary>
    /// Unlike the type overload, this does not need normal eyes, does not skip repeats and accepts
    /// any object. It throws on a null argument at the final SetActive.
    /// </summary>
    public void SetEyes(GameObject eyes)
    {
        if (m_currentEyes != null)
        {
            m_previousEyes = m_currentEyes;
        }

        if (m_normalEyes != null)
            m_normalEyes.SetActive(false);
        if (m_suspiciousEyes != null)
            m_suspiciousEyes.SetActive(false);
        if (m_scaredEyes != null)
            m_scaredEyes.SetActive(false);
        if (m_angryEyes != null)
            m_angryEyes.SetActive(false);
        if (m_lookAwayEyes != null)
            m_lookAwayEyes.SetActive(false);
        if (m_bigEyes != null)
            m_bigEyes.SetActive(false);

        // The null checks stop an empty slot from matching, which would assign a type to an unset
        // eye object.
        if (m_normalEyes != null && eyes == m_normalEyes)
            m_currentEyeType = EyeTypes.Normal;
        else if (m_suspiciousEyes != null && eyes == m_suspiciousEyes)
            m_currentEyeType = EyeTypes.Suspicious;
        else if (m_scaredEyes != null && eyes == m_scaredEyes)
            m_currentEyeType = EyeTypes.Scared;
        else if (m_angryEyes != null && eyes == m_angryEyes)
            m_currentEyeType = EyeTypes.Angry;
        else if (m_lookAwayEyes != null && eyes == m_lookAwayEyes)
            m_currentEyeType = EyeTypes.LookAway;
        else if (m_bigEyes != null && eyes == m_bigEyes)
            m_currentEyeType = EyeTypes.Big;
        else
            m_currentEyeType = EyeTypes.None;

        eyes.SetActive(true);
        m_currentEyes = eyes;
    }
}
