/*
 * Groups the references a talking character needs (audio source, animator, text box, renderer and
 * eye target) plus two settable talk-state properties, with no logic of its own beyond the
 * remaining-time calculation.
 */
using LuckyTower;
using TMPro;
using UnityEngine;

public class CharacterAudioComponents : MonoBehaviour
{
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private CharacterAnimator m_animator;
    [SerializeField] private TMP_Text m_textBox;
    [SerializeField] private Renderer m_talkingToRenderer;
    [SerializeField] private GameObject m_eyeTarget;

    public AudioSource AudioSource => m_audioSource;
    public CharacterAnimator Animator => m_animator;
    public TMP_Text TextBox => m_textBox;
    public Renderer TalkingToRenderer => m_talkingToRenderer;
    public GameObject EyeTarget => m_eyeTarget;
    public Coroutine TalkingRoutine { get; set; }
    public bool TalkOver { get; set; }
    /// <summary>
    /// Seconds left in the current clip, computed as length minus playback time and floored at 0: a
    /// 3.0 s clip at 1.2 s gives 1.8. It is 0 when the source or the clip is missing.
    /// </summary>
    public float TimeToNextAudio => m_audioSource != null && m_audioSource.clip != null ? Mathf.Max(0f, m_audioSource.clip.length - m_audioSource.time) : 0f;
}
