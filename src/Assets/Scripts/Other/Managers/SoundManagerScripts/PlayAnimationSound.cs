/*
 * Plays sounds from animation events. The inspector holds named groups of clips, and an event
 * passes a group index from which one clip is picked at random and played as a one-shot on a
 * single AudioSource. The component can also loop a group, play an extra clip whenever a child
 * DamageOnTouch hits, forward item-action sounds to a parent IPlayableAudio, and pause with the
 * game menu. DisableAudioSource lets the last clip finish before switching the source off, after
 * which PlayAnimationAudio plays nothing. Menu subscriptions are added in OnEnable and removed in
 * OnDisable.
 */
using LuckyTower;
using LuckyTower.Sound;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Plays animation sounds defined by the given index in the inspector
/// </summary>
public class PlayAnimationSound : MonoBehaviour
{
    /// <summary>
    /// Serialized, so it can be preset in the inspector. Once it is true, PlayAnimationAudioLoop
    /// ignores every later call.
    /// </summary>
    [SerializeField]
    private bool m_played;

    [Serializable]
    private struct ClipCollection
    {
        public string Name;
        public AdjustableAudioClip[] Clips;
    }
    //can play multiple different audio collections, index is defined ingame
    [SerializeField]
    private ClipCollection[] m_clipCollection;

    [Header("clips for stomper")]
    [SerializeField]
    private bool m_playModifierOnHit;
    [SerializeField]
    private ClipCollection m_modifierClips;

    //Prefab Fields
    [SerializeField]
    private AudioMixerGroup m_mixerGroup;
    [SerializeField]
    private AudioSource m_audioSource;
    /// <summary>
    /// Once true, PlayAnimationAudio returns at once. Nothing in this component sets it back to
    /// false.
    /// </summary>
    private bool m_audioSourceDestroyed;
    /// <summary>
    /// Length of the most recently played clip, used as the delay before the source is switched
    /// off. It is 0 until a clip plays.
    /// </summary>
    private float m_lastClipLength = 0;
    private Coroutine m_waitingForDisable;

    //events for ui
    private Action m_openMenuAction;
    private Action m_closeMenuAction;

    void Awake()
    {
        // Uses the assigned source first, then one already on this object, and otherwise adds a
        // new one.
        if (m_audioSource == null)
        {
            if (base.TryGetComponent(out AudioSource ausource))
            {
                m_audioSource = ausource;
            }
            else
            {
                m_audioSource = gameObject.AddComponent< AudioSource>();
            }
        }
        if (m_mixerGroup != null)
        {
            m_audioSource.outputAudioMixerGroup = m_mixerGroup;
        }

        //take a look at StomperBehaviour for example
        if (m_playModifierOnHit && UtilityFunctions.TryGetComponentInChildren(gameObject, out DamageOnTouch dOT))
        {
            dOT.OnEnemyHitEvent += () =>
            {
                DebugX.Log("playing additional clips");
                // Entries whose clip is null are skipped silently.
                var clip = m_modifierClips.Clips[UnityEngine.Random.Range(0, m_modifierClips.Clips.Length)];
                if (clip.Clip == null)
                {
                    return;
                }
                m_audioSource.PlayOneShot(clip.Clip, clip.Volume);
            };
        }

        // The actions are stored in fields so that OnDisable removes the same delegate instances
        // that OnEnable added.
        m_openMenuAction = () =>
        {
            m_audioSource.Pause();
        };
        m_closeMenuAction = () =>
        {
            m_audioSource.UnPause();
        };
    }

    /// <summary>
    /// gets called in last frame of animation clip for voices, so they don't get cut off
    /// </summary>
    public void DisableAudioSource()
    {
        //should only be called once if currently audio is playing
        if (m_waitingForDisable == null && m_audioSource.isPlaying)
        {
            // The wait uses the full length of the last clip rather than its remaining time. A 2 s
            // clip that is 1.5 s in keeps the source on for 2 more seconds.
            m_waitingForDisable = StartCoroutine(UtilityFunctions.Wait(m_lastClipLength, () =>
            {
                DisableAudioSource(true);
            }));
        }

        //if we are waiting to be disabled, we return
        if (m_waitingForDisable != null)
        {
            return;
        }

        //audiosource is no longer active
        m_audioSource.enabled = false;
        m_audioSourceDestroyed = true;
    }

    /// <summary>
    /// The wait callback passes true to get past the early return and actually switch the source
    /// off.
    /// </summary>
    public void DisableAudioSource(bool force)
    {
        //should only be called once if currently audio is playing
        if (m_waitingForDisable == null && m_audioSource.isPlaying)
        {
            m_waitingForDisable = StartCoroutine(UtilityFunctions.Wait(m_lastClipLength, () =>
            {
                DisableAudioSource(true);
            }));
        }

        //if we are waiting to be disabled, we return
        if (m_waitingForDisable != null && force == false)
        {
            return;
        }

        //audiosource is no longer active
        m_audioSource.enabled = false;
        m_audioSourceDestroyed = true;
    }

    /// <summary>
    /// plays sound oneshot from the animation event see GamePlayPrefab for example
    /// </summary>
    public void PlayAnimationAudio(int index)
    {
        //if we destroyed the audiosource or we don't have any clips we return
        if (m_audioSourceDestroyed || m_clipCollection.Length == 0)
        {
            return;
        }
        // Reacquires the source when the serialized reference has become null.
        if (m_audioSource == null)//this can happen after scene reload
        {
            m_audioSource = GetComponent<AudioSource>();
        }
        //check for same reoccuring enemy, some fucked up sound is played
        if (m_audioSource == null || !m_audioSource.gameObject.activeInHierarchy || !m_audioSource.enabled)
        {
            DebugX.Log("audio source could not play sound, because it is " + (m_audioSource == null ? "non-existant" : "not active"),
                obj: m_audioSource != null ? m_audioSource.gameObject : gameObject);
            return;
        }
        // Assumes index is within m_clipCollection and that the group has at least one clip.
        var clip = m_clipCollection[index].Clips[UnityEngine.Random.Range(0, m_clipCollection[index].Clips.Length)];
        if (clip.Clip == null)
        {
            return;
        }
        // Recorded so DisableAudioSource knows how long to wait.
        m_lastClipLength = clip.Clip.length;
        m_audioSource.PlayOneShot(clip.Clip, clip.Volume);
    }

    /// <summary>
    /// plays animation sound on item, called by animation event for item use
    /// </summary>
    /// <param name="itemAction"></param>
    public void PlayAnimationSoundOnItem(LuckyTower.ItemActionTypes itemAction)
    {
        if (UtilityFunctions.TryGetComponentInParent(gameObject, out IPlayableAudio playableAudio))
        {
            playableAudio.PlaySound(itemAction);
        }
    }

    /// <summary>
    /// only in GTB animation Elly was climbing the wall and we neded a sound we could loop
    /// if animation gets triggered multiple times, it will always play the sound once
    /// </summary>
    /// <param name="index"></param>
    public void PlayAnimationAudioLoop(int index)
    {
        if (m_played)
        {
            return;
        }
        m_played = true;
        StartCoroutine(LoopSound(m_audioSource, index));
    }

    /// <summary>
    /// Each pass picks a fresh random clip and waits until the source is silent, including other
    /// one-shots on the same source, before starting again. The loop ends when the source is
    /// destroyed or when OnDisable stops all coroutines.
    /// </summary>
    IEnumerator LoopSound(AudioSource audioSource, int index)
    {
        var clips = m_clipCollection[index].Clips;
        var clip = clips[UnityEngine.Random.Range(0, clips.Length)];
        m_lastClipLength = clip.Clip.length;

        audioSource.PlayOneShot(clip.Clip, clip.Volume);
        while (audioSource != null && audioSource.isPlaying)
        {
            yield return null;
        }
        if (audioSource != null)//did not get destroyed oder deactivated(coroutine stops)
        {
            StartCoroutine(LoopSound(audioSource, index));
        }
    }

    private void OnDisable()
    {
        //stops some ongoing stuff
        StopAllCoroutines();
        
        //unsubscribe
        if (UIManager.Instance)
        {
            UIManager.Instance.OnMenuOpen -= m_openMenuAction;
            UIManager.Instance.OnMenuClose -= m_closeMenuAction;
        }
    }

    //gets called the object get enabled after being active
    private void OnEnable()
    {
        // Subscribes only if a UIManager exists at enable time. Otherwise this enable gets no menu
        // pausing.
        if (UIManager.Instance)
        {
            UIManager.Instance.OnMenuOpen += m_openMenuAction;
            UIManager.Instance.OnMenuClose += m_closeMenuAction;
        }
    }
}
