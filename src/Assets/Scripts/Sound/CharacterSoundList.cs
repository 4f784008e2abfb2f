/*
 * Holds, as an editor-created asset, one list of audio clips per character action such as walking,
 * landing, eating, grabbing or dying, each clip paired with its own playback volume. Designers
 * fill the lists in the inspector, and game code reads them through the read-only properties.
 * Those properties hand back the stored lists themselves, so any Add or Remove a caller makes
 * changes the asset's data in memory. Several actions come in clothed and naked variants, kept as
 * separate lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Sound
{
    /// <summary>
    /// Pairs a clip with a volume so one asset can mix clips recorded at different loudness. Being
    /// a struct, each list entry is copied when read, and a default entry has volume 0 and no clip.
    /// </summary>
    [System.Serializable]
    public struct AdjustableAudioClip
    {
        /// <summary>
        /// The Range attribute only limits the inspector slider to 0..1; nothing in code clamps the
        /// value, so it is whatever was serialized.
        /// </summary>
        [SerializeField] [Range(0, 1)] private float m_volume;
        [SerializeField] private AudioClip m_clip;

        public float Volume { get { return m_volume; } }
        public AudioClip Clip { get { return m_clip; } }
    }

    /// <summary>
    /// Adds an entry under Lucky Tower/Sound/Sound List in the editor's Create menu, so each
    /// character can get its own asset instance.
    /// </summary>
    [CreateAssetMenu(fileName = "New Character Sound List", menuName = "Lucky Tower/Sound/Sound List", order = 1)]
    public class CharacterSoundList : ScriptableObject
    {
        /// <summary>
        /// Each list may hold any number of clips, including none when the inspector leaves it
        /// empty, so readers need to check Count before indexing.
        /// </summary>
        [SerializeField] private List<AdjustableAudioClip> m_swooshClip;
        [SerializeField] private List<AdjustableAudioClip> m_walkStoneSoundClothed;
        [SerializeField] private List<AdjustableAudioClip> m_walkStoneSoundNaked;
        [SerializeField] private List<AdjustableAudioClip> m_hitSomething;
        [SerializeField] private List<AdjustableAudioClip> m_openDoor;
        [SerializeField] private List<AdjustableAudioClip> m_bananaSlide;
        [SerializeField] private List<AdjustableAudioClip> m_falling;
        [SerializeField] private List<AdjustableAudioClip> m_landingClothed;
        [SerializeField] private List<AdjustableAudioClip> m_landingNaked;
        [SerializeField] private List<AdjustableAudioClip> m_jump;
        [SerializeField] private List<AdjustableAudioClip> m_addGold;
        [SerializeField] private List<AdjustableAudioClip> m_deathPendulum;
        [SerializeField] private List<AdjustableAudioClip> m_deathSpikes;
        [SerializeField] private List<AdjustableAudioClip> m_transformIntoMonster;
        [SerializeField] private List<AdjustableAudioClip> m_transformOutOfMonster;
        [SerializeField] private List<AdjustableAudioClip> m_drink;
        [SerializeField] private List<AdjustableAudioClip> m_putInTooth;
        [SerializeField] private List<AdjustableAudioClip> m_eatSoftItem;
        [SerializeField] private List<AdjustableAudioClip> m_eatHardItem;
        [SerializeField] private List<AdjustableAudioClip> m_eatSquishItem;
        [SerializeField] private List<AdjustableAudioClip> m_soundSpell;
        [SerializeField] private List<AdjustableAudioClip> m_soundHurt;
        [SerializeField] private List<AdjustableAudioClip> m_soundHit;
        
        /// <summary>
        /// Grab sounds are split by material (generic, wood, metal), alongside the equip and
        /// unequip pair.
        /// </summary>
        [SerializeField] private List<AdjustableAudioClip> m_grab;
        [SerializeField] private List<AdjustableAudioClip> m_grabWood;
        [SerializeField] private List<AdjustableAudioClip> m_grabMetal;
        [SerializeField] private List<AdjustableAudioClip> m_equip;
        [SerializeField] private List<AdjustableAudioClip> m_unequip;

        /// <summary>
        /// Getters return the serialized lists by reference rather than copies, while the struct
        /// entries inside are still copied each time one is indexed.
        /// </summary>
        public List<AdjustableAudioClip> SwooshClips { get { return m_swooshClip; } }
        public List<AdjustableAudioClip> WalkStoneClothedClips { get { return m_walkStoneSoundClothed; } }
        public List<AdjustableAudioClip> WalkStoneNakedClips { get { return m_walkStoneSoundNaked; } }
        public List<AdjustableAudioClip> HitSomethingClips { get { return m_hitSomething; } }
        public List<AdjustableAudioClip> OpenDoorClips { get { return m_openDoor; } }
        public List<AdjustableAudioClip> BananaSlideClips { get { return m_bananaSlide; } }
        public List<AdjustableAudioClip> FallingClips { get { return m_falling; } }
        public List<AdjustableAudioClip> LandingClothedClips { get { return m_landingClothed; } }
        public List<AdjustableAudioClip> LandingNakedClips { get { return m_landingNaked; } }
        public List<AdjustableAudioClip> JumpClips { get { return m_jump; } }
        public List<AdjustableAudioClip> AddGoldClips { get { return m_addGold; } }
        public List<AdjustableAudioClip> DeathPendulumClips { get { return m_deathPendulum; } }
        public List<AdjustableAudioClip> DeathSpikesClips { get { return m_deathSpikes; } }
        public List<AdjustableAudioClip> TransformIntoMonsterClips { get { return m_transformIntoMonster; } }
        public List<AdjustableAudioClip> TransformOutOfMonsterClips { get { return m_transformOutOfMonster; } }
        public List<AdjustableAudioClip> DrinkClips { get { return m_drink; } }
        public List<AdjustableAudioClip> PutInToothClips { get { return m_putInTooth; } }
        public List<AdjustableAudioClip> EatSoftItemClips { get { return m_eatSoftItem; } }
        public List<AdjustableAudioClip> EatHardItemClips { get { return m_eatHardItem; } }
        public List<AdjustableAudioClip> EatSquishItemClips { get { return m_eatSquishItem; } }
        public List<AdjustableAudioClip> SoundSpellClips { get { return m_soundSpell; } }
        public List<AdjustableAudioClip> SoundHurtClips { get { return m_soundHurt; } }
        public List<AdjustableAudioClip> SoundHitClips { get { return m_soundHit; } }
        
        public List<AdjustableAudioClip> GrabClips { get { return m_grab; } }
        public List<AdjustableAudioClip> GrabWoodClips { get { return m_grabWood; } }
        public List<AdjustableAudioClip> GrabMetalClips { get { return m_grabMetal; } }
        public List<AdjustableAudioClip> EquipClips { get { return m_equip; } }
        public List<AdjustableAudioClip> UnequipClips { get { return m_unequip; } }
    }
}
