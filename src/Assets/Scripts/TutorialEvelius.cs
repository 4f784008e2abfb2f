/*
 * Plays a talking tutorial character's lines. Each line is a localized text key plus an audio
 * clip, shown in a textbox while the clip plays, and each sequence ends with its finished event.
 * Playback waits until ActivateSalsa marks the character as appeared, and m_talkRoutine tracks the
 * one talk coroutine in use. A request made while talking either triggers a random interruption
 * line or replaces the current sequence. Disappear blocks all further requests. A non-empty start
 * sequence also lays the player down, triggers the appear animation after a delay, and wakes the
 * player when it finishes.
 */
using CrazyMinnow.SALSA;
using LuckyTower;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class TutorialEvelius : MonoBehaviour
{
    [SerializeField] private bool m_allowInterrupt = true;
    [SerializeField] private float m_startDelay = 1f;
    [SerializeField] private float m_talkDelay = .5f;
    [SerializeField] private AudioTrigger[] m_interruptions;
    [SerializeField] private UnityEvent m_interruptionEvent;

    [SpaceAttribute]
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private TMP_Text m_textbox;
    [SerializeField] private List<AudioTrigger> m_eventList = new List<AudioTrigger>();

    [SerializeField] private AudioTrigger m_startEvent;

    public bool Appeared => m_appeared;
    private bool m_appeared;
    private bool m_disappeared;
    private bool m_interrupted;
    private UnityEvent m_successEvent;
    private Coroutine m_talkRoutine;

    const string m_appearParam = "Appear";
    const string m_monsterLyingParam = "monster_lying";
    const string m_monsterAwakenParam = "monster_awaken";

    private void Start()
    {
        // The start sequence runs only when it has at least one line.
        if (m_startEvent.AudioCompounds.Length > 0)
        {
            StartCoroutine(StartRoutine(m_startDelay));
        }
    }

    public void PlayOneshot(int index = 0)
    {
        // Requests are ignored after Disappear, and also while m_interrupted is set and a talk
        // routine is recorded.
        if (m_disappeared || (m_interrupted && m_talkRoutine != null)) return;
        if (m_talkRoutine != null)
        {
            StopCoroutine(m_talkRoutine);
            // With interruption allowed, the new request is not played and a random interruption
            // line plays instead; otherwise the new sequence takes over the talk slot.
            if (m_allowInterrupt)
            {
                Interrupt();
            }
            else
            {
                m_talkRoutine = StartCoroutine(OneShotRoutine(m_eventList[index]));
            }
        }
        else
        {
            m_talkRoutine = StartCoroutine(OneShotRoutine(m_eventList[index]));
        }
    }

    /// <summary>
    /// Same rules as the index overload, but takes the sequence directly; StartRoutine uses it for
    /// the start event.
    /// </summary>
    public void PlayOneshot(AudioTrigger trigger)
    {
        if (m_disappeared || (m_interrupted && m_talkRoutine != null)) return;
        if (m_talkRoutine != null)
        {
            StopCoroutine(m_talkRoutine);
            if (m_allowInterrupt)
            {
                Interrupt();
            }
            else
            {
                m_talkRoutine = StartCoroutine(OneShotRoutine(trigger));
            }
        }
        else
        {
            m_talkRoutine = StartCoroutine(OneShotRoutine(trigger));
        }
    }

    public void Interrupt()
    {
        if (m_disappeared || m_interrupted) return;
        m_interrupted = true;
        if (m_talkRoutine != null) StopCoroutine(m_talkRoutine);
        m_audioSource.Stop();
        m_textbox.gameObject.SetActive(false);
        // The int overload of Random.Range excludes the maximum, so any index from 0 to Length-1
        // can be picked.
        int i = Random.Range(0, m_interruptions.Length);
        AudioTrigger trigger = m_interruptions[i];
        // AudioTrigger is a struct, so this sets the event only on the local copy, and the array
        // entry keeps its own event. The interruption line plays without the talk delay.
        trigger.AudioFinishedEvent = m_interruptionEvent;
        m_talkRoutine = StartCoroutine(OneShotRoutine(trigger, false));
    }

    public void Appear()
    {
        StartCoroutine(AppearRoutine(m_startDelay));
    }

    /// <summary>
    /// Enabling Salsa and setting m_appeared releases any OneShotRoutine that is waiting for the
    /// character.
    /// </summary>
    public void ActivateSalsa()
    {
        GetComponent<Salsa>().enabled = true;
        m_appeared = true;
    }

    public void Disappear()
    {
        // Only blocks new requests; a sequence already playing continues.
        m_disappeared = true;
    }

    public void DestroyObject()
    {
        m_textbox.gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void AfterAppearAnimation()
    {

    }

    private IEnumerator OneShotRoutine(AudioTrigger audio, bool delay = true)
    {
        // The finished event is stored before waiting and invoked only if every line completes.
        // Stopping the routine skips both it and the reset of m_talkRoutine.
        m_successEvent = audio.AudioFinishedEvent;
        while (!m_appeared) yield return null;
        if(delay) yield return UtilityFunctions.Wait(m_talkDelay);
        foreach(var c in audio.AudioCompounds)
        {
            yield return StartCoroutine(PlayLine(c));
        }
        m_successEvent?.Invoke();
        m_talkRoutine = null;
        m_textbox.gameObject.SetActive(false);
    }

    private IEnumerator PlayLine(AudioCompound comp)
    {
        // Both the line's key and the shared name key must resolve, giving "Name: line" in the
        // current language; otherwise the raw key is shown and logged.
        if (GameManager.Instance.LocaDatabase.KeyValuePairs.TryGetValue(comp.Text, out LocaDatabase.TextElement text) &&
            DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue("evelius_name", out GlobalSettings.LocalizedTexts name))
        {
            m_textbox.text = name.GetText(DataManager.Instance.GlobalSettings.TextLanguage) + ": " + text.Text;
        }
        else
        {
            DebugX.Log("Can't find key " + comp.Text + "!");
            m_textbox.text = comp.Text;
        }

        m_audioSource.clip = comp.AudioClip;
        m_audioSource.Play();
        m_textbox.gameObject.SetActive(true);
        // Polls each frame, so the textbox stays visible for as long as the clip plays.
        while (m_audioSource.isPlaying)
        {
            yield return null;
        }
        m_textbox.gameObject.SetActive(false);
    }

    private IEnumerator AppearRoutine(float delay)
    {
        yield return UtilityFunctions.Wait(delay);
        GetComponent<Animator>().SetTrigger(m_appearParam); 
    }

    private IEnumerator StartRoutine(float delay)
    {
        // Plays the lying state on animator layer 2.
        GameManager.Instance.Player.Components.Animator.AnimatorComponent.Play(m_monsterLyingParam, 2);
        yield return StartCoroutine(AppearRoutine(delay));
        // The listener is added after the appear delay and wakes the player on the same layer when
        // the start sequence finishes.
        m_startEvent.AudioFinishedEvent.AddListener(() => GameManager.Instance.Player.Components.Animator.AnimatorComponent.Play(m_monsterAwakenParam, 2));
        PlayOneshot(m_startEvent);
    }

    [System.Serializable]
    public struct AudioTrigger
    {
        [SerializeField] private AudioCompound[] audioCompounds;
        [SerializeField] private UnityEvent audioFinishedEvent;

        public AudioCompound[] AudioCompounds => audioCompounds;
        public UnityEvent AudioFinishedEvent { get => audioFinishedEvent; set => audioFinishedEvent = value; }

    }

    [System.Serializable]
    public struct AudioCompound
    {
        [SerializeField] private string text;
        [SerializeField] private AudioClip audioClip;

        public string Text => text;
        public AudioClip AudioClip => audioClip;
    }
}
