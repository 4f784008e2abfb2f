/*
 * Holds the music for dungeon, monster and other scenes as one inspector-filled asset and exposes
 * each entry through a read-only property. Some entries are plain AudioClips and others are
 * AdjustableAudioClips.
 */
using LuckyTower.Sound;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AudioLibrary", menuName = "Lucky Tower/Libraries/Audio Library")]
public class AudioLibrary : ScriptableObject
{
    [SerializeField]
    private List<AudioClip> m_dungeonMusic;
    [SerializeField]
    private List<AudioClip> m_monsterMusic;
    [SerializeField]
    private AudioClip m_headroomMusic;
    [SerializeField]
    private AudioClip m_powderkegMusic;
    [SerializeField]
    private AdjustableAudioClip m_hunterMusic;
    [SerializeField]
    private AdjustableAudioClip m_villageOutside;
    [SerializeField]
    private AdjustableAudioClip m_villageInside;
    [SerializeField]
    private AdjustableAudioClip m_monsterCave;
    [SerializeField]
    private AdjustableAudioClip m_tavernMusic;

    /// <summary>
    /// These getters return the serialized lists themselves, so adding or removing items through
    /// them changes the asset's list for every reader.
    /// </summary>
    public List<AudioClip> DungeonMusic => m_dungeonMusic;
    public List<AudioClip> MonsterMusic => m_monsterMusic;
    public AudioClip HeadroomMusic => m_headroomMusic;
    public AudioClip PowderkegMusic => m_powderkegMusic;
    public AdjustableAudioClip HunterMusic => m_hunterMusic;
    public AdjustableAudioClip VillageOutside => m_villageOutside;
    public AdjustableAudioClip VillageInside => m_villageInside;
    public AdjustableAudioClip MonsterCave => m_monsterCave;
    public AdjustableAudioClip TavernMusic => m_tavernMusic;
}
