/*
 * Holds the sound preferences as a MessagePack-serializable object and writes them to their own
 * binary file. SetValues replaces every value at once, marks the settings as initialized and saves
 * immediately.
 */
using UnityEngine;
using MessagePack;

[MessagePackObject(true)]
public class AudioSettings
{
    /// <summary>
    /// False on a new instance and set to true by SetValues, so a default object can be told apart
    /// from one that has been filled in.
    /// </summary>
    bool m_initialized = false;
    public bool Initialized { get => m_initialized; set => m_initialized = value; }

    bool m_muted = false;
    public bool SoundMuted { get => m_muted; set => m_muted = value; }
    float m_mainVolume = 8;
    public float MainVolume { get => m_mainVolume; set => m_mainVolume = value; }
    float m_musicVolume = 6;
    public float MusicVolume { get => m_musicVolume; set => m_musicVolume = value; }
    float m_sounddesignVolume = 8;
    public float SounddesignVolume { get => m_sounddesignVolume; set => m_sounddesignVolume = value; }
    float m_dialogueVolume = 8;
    public float DialogueVolume { get => m_dialogueVolume; set => m_dialogueVolume = value; }

    public void SetValues(bool soundMuted, float mainVolume, float musicVolume, float sounddesignVolume, float dialogueVolume)
    {
        m_muted = soundMuted;
        m_mainVolume = mainVolume;
        m_musicVolume = musicVolume;
        m_sounddesignVolume = sounddesignVolume;
        m_dialogueVolume = dialogueVolume;

        m_initialized = true;

        // Every call persists straight away, so each SetValues costs one file write.
        Save();
    }

    public void Save()
    {
        FileReadWrite.WriteBinaryFile(this, FilePaths.AudioSettings);
    }
}
