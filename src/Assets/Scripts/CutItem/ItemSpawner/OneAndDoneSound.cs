/*
 * Plays a single clip through its own audio source, routed to an optional mixer group. It then
 * destroys its own game object once playback stops, or immediately if there is nothing to play.
 */
using LuckyTower.Sound;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class OneAndDoneSound : MonoBehaviour
{
    [SerializeField] private AudioMixerGroup m_mixerGroup = null;
    [SerializeField] private AudioSource m_audioSource = null;

    // Start is called before the first frame update
    void Start()
    {
        if (m_mixerGroup != null && m_audioSource != null)
        {
            m_audioSource.outputAudioMixerGroup = m_mixerGroup;
        }
    }

    public void PlaySoundAndSelfDestruct(AdjustableAudioClip clip)
    {
        if (m_audioSource != null && clip.Clip != null)
        {
            m_audioSource.clip = clip.Clip;
            m_audioSource.volume = clip.Volume;
            m_audioSource.Play();
            StartCoroutine(DestroyObjectAfterBreakSound());
        }
        else // destroy this object if something goes wrong
        {
            Destroy(gameObject);
        }
    }

    private IEnumerator DestroyObjectAfterBreakSound()
    {
        // Polls every frame; the object is destroyed on the first frame after isPlaying turns
        // false.
        while (m_audioSource.isPlaying)
        {
            yield return null;
        }

        Destroy(gameObject);
    }
}
