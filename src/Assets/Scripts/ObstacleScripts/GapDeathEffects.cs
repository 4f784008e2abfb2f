/*
 * Plays the feedback for falling into a gap. When the player is LocaDatabase.Characters.Wanst, it
 * plays a random clip from the first clip collection on the assigned AudioSource and shakes the
 * camera once that clip has finished. For any other character it shakes the camera after a fixed
 * delay. Start routes the source into the configured mixer group, so sounds played after Start go
 * through that group. Both paths end in the same kill-damage shake from CameraManager, with this
 * object passed as its source.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class GapDeathEffects : MonoBehaviour
{
    // Config
    private float m_cameraShakeDefaultDelay = 3f;

    /// <summary>
    /// A named list of clip variants set in the inspector; PlayGapDeathEffects only reads the
    /// collection at index 0.
    /// </summary>
    [System.Serializable]
    private struct ClipCollection
    {
        public string Name;
        public LuckyTower.Sound.AdjustableAudioClip[] Clips;
    }

    [SerializeField] private ClipCollection[] m_clipCollection;

    // References
    [SerializeField] private AudioMixerGroup m_mixerGroup;
    [SerializeField] private AudioSource m_audioSource;

    private void Start()
    {
        // If either reference is unassigned, the routing is skipped and the source keeps its own
        // output.
        if (m_mixerGroup != null && m_audioSource != null)
        {
            m_audioSource.outputAudioMixerGroup = m_mixerGroup;
        }
    }

    public void PlayGapDeathEffects()
    {
        if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst && m_audioSource != null &&
            m_clipCollection.Length > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so with 3 clips the index
            // is 0, 1 or 2.
            var clip = m_clipCollection[0].Clips[Random.Range(0, m_clipCollection[0].Clips.Length)];
            // An empty clip slot ends the call with no sound and no camera shake.
            if (clip.Clip == null)
            {
                return;
            }

            m_audioSource.clip = clip.Clip;
            m_audioSource.volume = clip.Volume;
            m_audioSource.Play();
            // Here the shake timing follows the clip's length rather than
            // m_cameraShakeDefaultDelay.
            StartCoroutine(CameraShakeAfterDeathAudio());
        }
        else // Normal camera shake
        {
            StartCoroutine(CameraShakeAfterDelay(m_cameraShakeDefaultDelay));
        }
    }

    private IEnumerator CameraShakeAfterDeathAudio()
    {
        // Checks once per frame and stops waiting as soon as the source is no longer playing for
        // any reason.
        while (m_audioSource.isPlaying)
        {
            yield return null;
        }
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeKillDamage, 0f, 0f, 0f, gameObject);
    }

    private IEnumerator CameraShakeAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeKillDamage, 0f, 0f, 0f, gameObject);
    }
}
