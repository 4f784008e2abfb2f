/*
 * Central singleton for music and sound effects. On Awake it registers as Instance and reads a
 * binary metadata file, creating an empty one if it is missing; the file lists the valid sound
 * keys and per-material drop, hit and break settings that replace built-in defaults. Music goes
 * from PlayMusic through ChangeMusic to FadeMusic on one AudioSource, and side tracks block
 * main-track changes until ReactivateMainTrack. Item sounds use two phases: LoadKeysForMaterial
 * and ReleaseKeysForMaterial load and unload Addressables clips for registered sources, and
 * PlaySound picks a random variation key per material and plays it only if that clip is already
 * loaded.
 */
using LuckyTower.Sound;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;

namespace LuckyTower
{
    /// <summary>
    /// Contents of the sound material library file. FileNames is the pool of keys that may be
    /// loaded, and the three dictionaries replace AudioManager's per-material defaults; Initialize
    /// skips null dictionaries and only logs a null FileNames.
    /// </summary>
    [Serializable, MessagePack.MessagePackObject(true)]
    public class SoundShit
    {
        List<string> m_fileNames;
        Dictionary<SoundMaterials, List<SoundMaterialSettings>> m_dropSoundCombinations;
        Dictionary<SoundMaterials, List<SoundMaterialSettings>> m_hitSoundCombinations;
        Dictionary<SoundMaterials, List<SoundMaterialSettings>> m_breakSoundCombinations;

        public List<string> FileNames { get => m_fileNames; set => m_fileNames = value; }
        public Dictionary<SoundMaterials, List<SoundMaterialSettings>> DropSoundCombinations { get => m_dropSoundCombinations; set => m_dropSoundCombinations = value; }
        public Dictionary<SoundMaterials, List<SoundMaterialSettings>> HitSoundCombinations { get => m_hitSoundCombinations; set => m_hitSoundCombinations = value; }
        public Dictionary<SoundMaterials, List<SoundMaterialSettings>> BreakSoundCombinations { get => m_breakSoundCombinations; set => m_breakSoundCombinations = value; }

    }

    /// <summary>
    /// One material's part in a sound: TimeDiscrepancy is a delay in seconds that PlaySound counts
    /// down before playing, and Volume multiplies the clip volume. The parameterless constructor is
    /// the one MessagePack uses.
    /// </summary>
    [Serializable, MessagePack.MessagePackObject(true)]
    public class SoundMaterialSettings
    {
        [MessagePack.SerializationConstructor]
        public SoundMaterialSettings() { }

        public SoundMaterialSettings(SoundMaterials material, float timeDiscrepancy, float volume)
        {
            m_soundMaterial = material;
            m_timeDiscrepancy = timeDiscrepancy;
            m_volume = volume;
        }

        SoundMaterials m_soundMaterial;
        float m_timeDiscrepancy;
        float m_volume;

        public SoundMaterials SoundMaterial { get => m_soundMaterial; set => m_soundMaterial = value; }
        public float TimeDiscrepancy { get => m_timeDiscrepancy; set => m_timeDiscrepancy = value; }
        public float Volume { get => m_volume; set => m_volume = value; }
    }

    /// <summary>
    /// Pairs a resolved clip key, such as a lowercase "material_action_n" string, with the settings
    /// used to play it; the default value has both members null, and PlaySound skips it.
    /// </summary>
    public struct SoundKey
    {
        public SoundKey(string key, SoundMaterialSettings material)
        {
            m_key = key;
            m_settings = material;
        }

        private string m_key;
        private SoundMaterialSettings m_settings;

        public string Key { get => m_key; }
        public SoundMaterialSettings Settings { get => m_settings; }
    }

    public class AudioManager : MonoBehaviour
    {
        #region Enums

        /// <summary>
        /// None makes PlayMusic return without changes; EveliusFight and Powderkeg are played as
        /// side tracks, the rest as main tracks.
        /// </summary>
        public enum MusicTypes
        {
            None,
            DungeonMusic,
            MonsterMusic,
            HeadroomMusic,
            VillageOutside,
            VillageInside,
            Cave,
            Tavern,
            EveliusFight,
            Powderkeg
        }
        #endregion

        [SerializeField] AudioMixerGroup m_audioMixer;
        [SerializeField] AudioSource m_musicTrack;
        [SerializeField] AudioLibrary m_audioLibrary;
        [SerializeField, Header("for global sound fx")] AudioMixerGroup m_sounddesignGroup;
        [SerializeField] AudioSource m_sfxSource;
        /// <summary>
        /// Fade-in time in seconds that ChangeMusic uses for every track it starts.
        /// </summary>
        [SerializeField] float defaultFadeInTime = 2;

        /// <summary>
        /// Filled from the metadata file; every variation lookup checks membership here, so a key
        /// missing from this list is never loaded or played.
        /// </summary>
        List<string> m_soundFileKeys = new List<string>();

        /// <summary>
        /// Initialize gives every enum value a default entry here and then overwrites entries from
        /// the file; GetItemSoundsKeys adds entries for materials it has to build on demand.
        /// </summary>
        Dictionary<SoundMaterials, List<SoundMaterialSettings>> m_dropMaterialSounds = new Dictionary<SoundMaterials, List<SoundMaterialSettings>>();
        Dictionary<SoundMaterials, List<SoundMaterialSettings>> m_hitMaterialSounds = new Dictionary<SoundMaterials, List<SoundMaterialSettings>>();
        Dictionary<SoundMaterials, List<SoundMaterialSettings>> m_breakMaterialSounds = new Dictionary<SoundMaterials, List<SoundMaterialSettings>>();

        /// <summary>
        /// Keeps Initialize from running its setup twice.
        /// </summary>
        bool m_inizialized;

        #region MusicChange
        public AudioSource MusicTrack { get => m_musicTrack; set => m_musicTrack = value; }
        public AudioSource AtmoTrack { get => m_atmoTrack; set => m_atmoTrack = value; }
        public AudioLibrary AudioLibrary { get => m_audioLibrary; set => m_audioLibrary = value; }
        public MusicTypes CurrentMusic { get; private set; }

        /// <summary>
        /// ChangeAtmos only swaps this source's clip; nothing in this class starts or stops it.
        /// </summary>
        AudioSource m_atmoTrack;

        /// <summary>
        /// Remembered even while a side track plays, so ReactivateMainTrack can resume the right
        /// music.
        /// </summary>
        MusicTypes m_currentMainTrackType;
        /// <summary>
        /// While true, ChangeMusic ignores every change that is not forced and only records a new
        /// main type.
        /// </summary>
        bool m_isSideTrackPlaying;

        /// <summary>
        /// Fade values are kept in fields rather than coroutine locals, and FadeMusicCoroutine
        /// resets them at the start of each run.
        /// </summary>
        float m_desiredEndVolume;
        float m_startVolume;
        float m_endVolume;

        float m_time;

        #endregion

        #region Coroutine
        /// <summary>
        /// m_waitAfterenable is non-null while a load batch is scheduled, m_fadeMusic while a fade
        /// runs, and m_powderKegFallback while the Powderkeg end watcher waits.
        /// </summary>
        Coroutine m_waitAfterenable;
        Coroutine m_fadeMusic;
        Coroutine m_powderKegFallback;
        #endregion

        #region Singleton
        #region Fields
        static AudioManager m_instance;
        #endregion
        #region Properties
        /// <summary>
        /// Falls back to a scene search when no instance is registered; if none exists it logs a
        /// warning and returns null, so callers during teardown must handle null.
        /// </summary>
        public static AudioManager Instance
        {
            get
            {
                if (m_instance)
                    return m_instance;

                m_instance = FindObjectOfType<AudioManager>();

                if (m_instance)
                    return m_instance;
                else
                {
                    Debug.LogWarning("No AudioManager available, but you're trying to access it... Look at your Disable/Destoy methods.");
                    return null;
                }
            }
            private set
            {
                m_instance = value;
            }
        }
        #endregion
        #endregion

        #region Themes
        AudioClip m_dungeonClip;
        AudioClip m_monsterClip;
        #endregion

        private void Awake()
        {
            // Registered before Initialize, so a later AudioManager's Awake replaces the stored
            // instance.
            Instance = this;

            Initialize();
        }

        private void Initialize()
        {
            if (!m_inizialized)
            {
                #region Mixer Settings

                m_sfxSource.outputAudioMixerGroup = m_sounddesignGroup;

                #endregion

                #region Load SoundMetadata

                // Writing an empty object first guarantees that the read below always has a file
                // to open.
                if (!File.Exists(FilePaths.SoundMaterialLibrary))
                {
                    FileReadWrite.WriteBinaryFile<SoundShit>(new SoundShit(), FilePaths.SoundMaterialLibrary);
                }

                var soundShit = FileReadWrite.ReadBinaryFile<SoundShit>(FilePaths.SoundMaterialLibrary);

                m_soundFileKeys = soundShit.FileNames;

                if (m_soundFileKeys == null)
                {
                    DebugX.LogError("no sound file names loaded!");
                }

                // Default for every material: one entry with the material itself, no delay and
                // volume 1.
                foreach (SoundMaterials material in Enum.GetValues(typeof(SoundMaterials)))
                {
                    m_dropMaterialSounds.Add(material, new List<SoundMaterialSettings>()
                    {
                         new SoundMaterialSettings(material, 0, 1)
                    });

                    m_hitMaterialSounds.Add(material, new List<SoundMaterialSettings>()
                    {
                         new SoundMaterialSettings(material, 0, 1)
                    });

                    m_breakMaterialSounds.Add(material, new List<SoundMaterialSettings>()
                    {
                         new SoundMaterialSettings(material, 0, 1)
                    });
                }

                // File entries replace the defaults as a whole, even with an empty list, which
                // GetItemSoundsKeys then treats as missing and rebuilds.
                if (soundShit.DropSoundCombinations != null)
                {
                    foreach (var item in soundShit.DropSoundCombinations)
                    {
                        m_dropMaterialSounds[item.Key] = item.Value;
                    }
                }

                if (soundShit.HitSoundCombinations != null)
                {
                    foreach (var item in soundShit.HitSoundCombinations)
                    {
                        m_hitMaterialSounds[item.Key] = item.Value;
                    }
                }

                if (soundShit.BreakSoundCombinations != null)
                {
                    foreach (var item in soundShit.BreakSoundCombinations)
                    {
                        m_breakMaterialSounds[item.Key] = item.Value;
                    }
                }

                #endregion
                #region Init Themes

                // The dungeon clip is picked once during initialization, so DungeonMusic replays
                // that same clip each time.
                m_dungeonClip = UtilityFunctions.GetRandomElement(AudioLibrary.DungeonMusic);

                #endregion

                Debug.Log("AudioManager initialized!");
                m_inizialized = true;
            }
        }

        #region Private Methods

        #region Musik Transitions
        /// <summary>
        /// Set if the Audio should start directly, should it loop and the volume of 0 to 1
        /// </summary>
        void SetAudio(bool playOnAwake, bool loop, float volume = 1)
        {
            // Also sets the mixer group again on every call, including every frame of a fade.
            MusicTrack.loop = loop;
            MusicTrack.volume = volume;
            MusicTrack.playOnAwake = playOnAwake;
            MusicTrack.outputAudioMixerGroup = m_audioMixer;
        }

        IEnumerator FadeMusicCoroutine(AudioClip musicTrack, bool fadeIn, float duration, float endValue = 0f)
        {
            // An endValue of 0 means the current volume becomes the target; for example, at volume
            // 0.5 a fade-in runs from 0 to 0.5, and a fade-out runs from 0.5 to 0.
            m_desiredEndVolume = endValue == 0 ? MusicTrack.volume : endValue;
            m_startVolume = fadeIn ? 0 : MusicTrack.volume;
            m_endVolume = fadeIn ? m_desiredEndVolume : 0f;

            m_time = 0f;

            // The clip is switched and restarted only when it differs, so fading the track that is
            // already playing keeps its playback position.
            if (MusicTrack.clip != musicTrack)
            {
                MusicTrack.clip = musicTrack;
                MusicTrack.Play();
            }

            SetAudio(false, true, m_startVolume);

            // Mathf.Lerp clamps its factor, so the last step, where m_time may pass duration,
            // still gives exactly m_endVolume.
            while (m_time <= duration)
            {
                SetAudio(false, true, Mathf.Lerp(m_startVolume, m_endVolume, m_time / duration));

                m_time += Time.deltaTime;

                yield return null;
            }

            // Cleared only when the fade finishes on its own; ReactivateMainTrack clears it when
            // it stops a fade early.
            m_fadeMusic = null;
        }

        void ChangeMusic(MusicTypes type, AudioClip musicTrack, bool isMainTrack, float volume = 0.5f, bool forceChange=false)
        {
            // A change goes through when no side track is playing or when it is forced; otherwise
            // only a new main type is recorded for later.
            if (m_isSideTrackPlaying == false | forceChange)
            {
                if (isMainTrack == true)
                    m_currentMainTrackType = type;
                else
                    m_isSideTrackPlaying = true;

                MusicTrack.clip = musicTrack;
                SetAudio(false, true, volume);
                MusicTrack.Play();
                // SetAudio has just set the target volume, and the fade reads it as its end value;
                // for example, a volume of 0.5 fades in from 0 to 0.5 over defaultFadeInTime.
                FadeMusic(musicTrack, true, defaultFadeInTime);

                CurrentMusic = type;
            }
            else
            {
                if (isMainTrack == true) m_currentMainTrackType = type;
            }
        }
        #endregion
        #endregion

        #region Musik Methoden
        public void PlayMusic(MusicTypes type)
        {
            switch (type)
            {
                case MusicTypes.None: return;
                case MusicTypes.DungeonMusic:
                    ChangeMusic(type, m_dungeonClip, true);
                    break;
                case MusicTypes.MonsterMusic:
                    ChangeMusic(type, UtilityFunctions.GetRandomElement(AudioLibrary.MonsterMusic), true);
                    break;
                case MusicTypes.HeadroomMusic:
                    ChangeMusic(type, AudioLibrary.HeadroomMusic, true);
                    break;
                case MusicTypes.VillageOutside:
                     ChangeMusic(type, AudioLibrary.VillageOutside.Clip,true, AudioLibrary.VillageOutside.Volume);
                     break;
                case MusicTypes.VillageInside :
                    ChangeMusic(type, AudioLibrary.VillageInside.Clip, true, AudioLibrary.VillageInside.Volume);
                    break;
                case MusicTypes.Cave:
                    // Cave music plays only when the player character is Monster; for any other
                    // character the current music keeps playing.
                    if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Monster)
                        ChangeMusic(type, AudioLibrary.MonsterCave.Clip, true, AudioLibrary.MonsterCave.Volume);
                    break;
                case MusicTypes.Tavern:
                    ChangeMusic(type, AudioLibrary.TavernMusic.Clip, true, AudioLibrary.TavernMusic.Volume);
                    break;
                case MusicTypes.EveliusFight:
                    // Asking again for the fight music while it plays is ignored instead of
                    // restarting it, and the forced change lets it replace another side track.
                    if (CurrentMusic== type) return;
                    ChangeMusic(type, AudioLibrary.HunterMusic.Clip, false, AudioLibrary.HunterMusic.Volume, true);
                    break;
                case MusicTypes.Powderkeg:
                    ChangeMusic(type, AudioLibrary.PowderkegMusic, false, 1f);

                    // Waits until MusicTrack is no longer playing, then clears its own handle and
                    // resumes the remembered main track.
                    m_powderKegFallback = UtilityFunctions.WaitUntil(() => !MusicTrack.isPlaying,
                        () =>
                        {
                            m_powderKegFallback = null;
                            ReactivateMainTrack();
                        }, this);
                    break;
            }
        }

        /// <summary>
        /// Ends any side-track state, stops the Powderkeg watcher and a running fade, then plays
        /// the remembered main type again; if that type is None, nothing starts.
        /// </summary>
        public void ReactivateMainTrack()
        {
            m_isSideTrackPlaying = false;

            if (m_powderKegFallback != null)
            {
                StopCoroutine(m_powderKegFallback);
                m_powderKegFallback = null;
            }

            if (m_fadeMusic != null)
            {
                StopCoroutine(m_fadeMusic);
                m_fadeMusic = null;
            }

            PlayMusic(m_currentMainTrackType);
        }

        public void FadeMusic(AudioClip musicTrack, bool fadeIn, float duration, float endValue = 0f)
        {
            // The stored handle lets ReactivateMainTrack stop this fade.
            m_fadeMusic = StartCoroutine(FadeMusicCoroutine(musicTrack, fadeIn, duration, endValue));
        }

        public void ChangeAtmos(AudioClip atmoTrack)
        {
            AtmoTrack.clip = atmoTrack;
        }

        public void StopMusic()
        {
            MusicTrack.Stop();
        }
        #endregion

        #region General SFX methods

        public void PlayOneShot(LuckyTower.Sound.AdjustableAudioClip[] clips)
        {
            // Random.Range with ints excludes the upper bound, so any index of the array can be
            // picked; an empty array makes the indexing throw.
            var clip = clips[UnityEngine.Random.Range(0, clips.Length)];
            m_sfxSource.PlayOneShot(clip.Clip, clip.Volume);
        }

        public void PlayOneShotDeleteAfter(LuckyTower.Sound.AdjustableAudioClip[] clips, AudioSource source)
        {
            // Reparenting to the manager keeps the source from being destroyed along with its
            // former parent while the clip plays.
            source.transform.SetParent(transform);
            var clip = clips[UnityEngine.Random.Range(0, clips.Length)];
            source.PlayOneShot(clip.Clip, clip.Volume);

            // After five frames it waits until the source has stopped playing, then destroys the
            // source's GameObject.
            StartCoroutine(UtilityFunctions.WaitFrames(5, () =>
            {
                UtilityFunctions.WaitUntil(()=>!source.isPlaying, ()=>
                {
                    Destroy(source.gameObject);
                });
            }));
        }

        #endregion

        #region Item Sound Methods

        /// <summary>
        /// Plays the corresponding sound
        /// </summary>
        /// <param name="volumeModifier">Overrides global volume for sounds. If negative number is set here global value gets used.</param>
        public void PlaySound(SoundMaterials material, ItemActionTypes action, AudioSource source, float volumeModifier = -1)
        {
            // The global foley switch turns off all item sounds at once.
            if (!GameManager.Instance.EnableFoleySounds)
                return;

            SoundKey[] keys = GetItemSoundsKeys(material, action);

            if (keys == null)
            {         
                return;
            }

            foreach (var key in keys)
            {
                if(key.Key != null && key.Settings != null)
                {
                    // Clips must have been loaded through LoadKeysForMaterial first; keys that are
                    // not loaded are logged and skipped, not loaded here.
                    if (m_loadedClips.ContainsKey(key.Key) == false)
                    {
                        DebugX.LogError(key.Key + " is not loaded");
                        continue;
                    }

                    // A negative modifier counts as 1; for example, a setting volume of 0.7 with a
                    // modifier of 0.5 plays at 0.35, and with -1 at 0.7.
                    StartCoroutine(PlaySound(key.Key, key.Settings.TimeDiscrepancy, key.Settings.Volume * (volumeModifier >= 0 ? volumeModifier : 1), source));
                }
            }
        }


        /// <summary>
        /// can be null
        /// </summary>
        public SoundKey[] GetItemSoundsKeys(SoundMaterials material, ItemActionTypes action)
        {
            // None is logged and returns null, which PlaySound treats as nothing to play.
            if (material == SoundMaterials.None)
            {
                DebugX.LogError(string.Format("no material set in item playing {0}", action));
                return null;
            }

            List<SoundMaterialSettings> settings = new List<SoundMaterialSettings>();

            switch (action)
            {
                case ItemActionTypes.Drop:
                    // TryGetValue sets settings to null when the material has no entry, which the
                    // check below handles.
                    m_dropMaterialSounds.TryGetValue(material, out settings);
                    break;
                case ItemActionTypes.Hit:
                    m_hitMaterialSounds.TryGetValue(material, out settings);
                    break;
                case ItemActionTypes.Break:
                    m_breakMaterialSounds.TryGetValue(material, out settings);
                    break;
            }

            // The fallback adds one entry per flag contained in material, with no delay and volume
            // 0.7, and stores the list in the action's dictionary so later calls reuse it; a
            // material that combines several flags but is not a declared value gets its list this
            // way.
            if (settings == null || settings.Count == 0)
            {
                settings = new List<SoundMaterialSettings>();

                foreach (SoundMaterials m in Enum.GetValues(typeof(SoundMaterials)))
                {
                    if (m != SoundMaterials.None && ((SoundMaterials)material).HasFlag(m))
                    {
                        settings.Add(new SoundMaterialSettings(m, 0f, 0.7f ));
                    }
                }

                switch (action)
                {
                    case ItemActionTypes.Drop:
                        m_dropMaterialSounds[material] = settings;
                        break;
                    case ItemActionTypes.Hit:
                        m_hitMaterialSounds[material] = settings;
                        break;
                    case ItemActionTypes.Break:
                        m_breakMaterialSounds[material] = settings;
                        break;
                }
            }

            SoundKey[] keys = new SoundKey[settings.Count];

            for (int i = 0; i < keys.Length; i++)
            {
                List<int> possibleVariations = new List<int>();

                // The key is the material name with hyphens, then "_" and the action, all
                // lowercased.
                var materialString = GetMaterialName(settings[i].SoundMaterial.ToString()) + "_" + action.ToString();
                materialString = materialString.ToLower();

                // Variations are numbered from 1 and the scan stops at the first gap; with keys
                // _1, _2 and _4 in the list, only 1 and 2 are candidates.
                for (int j = 1; j < int.MaxValue; j++)
                {
                    var fullString = materialString + "_" + j.ToString();

                    if (!m_soundFileKeys.Contains(fullString))
                        break;

                    possibleVariations.Add(j);
                }

                if (possibleVariations.Count == 0)
                {
                    DebugX.LogError("no sound keys found for " + materialString);
                    // A default key with null members fills the slot, and PlaySound skips it.
                    keys[i] = new SoundKey();
                    continue;
                }

                // A new random variation is picked on every call, so repeated hits can sound
                // different.
                materialString = materialString + "_" + possibleVariations[UnityEngine.Random.Range(0, possibleVariations.Count)];

                keys[i] = new SoundKey(materialString, settings[i]);
            }

            return keys;
        }

        IEnumerator PlaySound(string key, float time, float volume, AudioSource audioSource)
        {
            // The clip is looked up before the delay, so the clip it holds still plays even if its
            // key is removed from m_loadedClips during the wait.
            if (m_loadedClips.TryGetValue(key, out AudioClip clip))
            {
                // The delay counts down by frame time, so it lasts at least TimeDiscrepancy
                // seconds, rounded up to whole frames.
                while (time > 0)
                {
                    time -= Time.deltaTime;
                    yield return null;
                }


                // The source is checked after the delay because it may have been destroyed while
                // waiting.
                if (audioSource != null && clip != null)
                {
                    audioSource.PlayOneShot(clip, volume);
                }
            }
        }
        #endregion

        #region Library

        /// <summary>
        /// m_clipsToLoad collects keys requested within the same frame, m_activatedSources lists
        /// the registered sources, and m_loadedClips maps keys to clips loaded by LoadAudioClip.
        /// </summary>
        List<string> m_clipsToLoad = new List<string>();
        List<IPlayableAudio> m_activatedSources = new List<IPlayableAudio>();

        Dictionary<string, AudioClip> m_loadedClips = new Dictionary<string, AudioClip>();

        /// <summary>
        /// enables audio
        /// </summary>
        public void LoadKeysForMaterial(IPlayableAudio source)
        {
            // Registering the same source twice does nothing.
            if (m_activatedSources.Contains(source))
                return;

            m_clipsToLoad.AddRange(GetAllMaterialSoundKeys(source));
            m_activatedSources.Add(source);

            // Only the first request in a frame schedules the batch; later ones just add keys. One
            // frame later duplicates are removed, loads start for keys not yet loaded, and the
            // queue and handle are reset.
            if (m_waitAfterenable == null)
                m_waitAfterenable = StartCoroutine(UtilityFunctions.WaitFrames(1, () =>
                   {
                       m_clipsToLoad = m_clipsToLoad.Distinct().ToList();

                       foreach (var key in m_clipsToLoad)
                       {
                           if (!m_loadedClips.ContainsKey(key))
                               StartCoroutine(LoadAudioClip(key));
                       }

                       m_clipsToLoad.Clear();
                       m_waitAfterenable = null;
                   }));
        }

        /// <summary>
        /// disables audio
        /// </summary>
        public void ReleaseKeysForMaterial(IPlayableAudio source)
        {
            // After the source is unregistered, its clips stay loaded if any remaining source
            // shares a material with it according to HasFlagForEnum; otherwise its loaded clips
            // are removed, except keys still queued for loading.
            List<string> keysOfItem = GetAllMaterialSoundKeys(source);

            m_activatedSources.Remove(source);

            if (keysOfItem == null || m_activatedSources.Any(s => s.SoundMaterial.HasFlagForEnum(source.SoundMaterial)))
                return;

            foreach (var key in keysOfItem)
            {
                if (!m_clipsToLoad.Contains(key))
                    m_loadedClips.Remove(key);
                else
                {
                    if (m_activatedSources.Contains(source))
                        m_clipsToLoad.Remove(key);
                }
            }
        }

        private List<string> GetAllMaterialSoundKeys(IPlayableAudio source)
        {
            // None is logged against the source's GameObject and returns null.
            if (source.SoundMaterial == SoundMaterials.None)
            {
                DebugX.LogError("there is an item that has no material set", DebugX.Team.All, source.GameObject);
                return null;
            }

            List<string> keys = new List<string>();

            // The loop index is cast back to ItemActionTypes, so this relies on the action values
            // running from 0 to count minus 1.
            for (int n = 0; n < Enum.GetValues(typeof(ItemActionTypes)).Length; n++)
            {
                foreach (SoundMaterials m in Enum.GetValues(typeof(SoundMaterials)))
                {
                    if (m != SoundMaterials.None && source.SoundMaterial.HasFlag(m))
                    {
                        List<string> possibleVariations = new List<string>();

                        var materialString = GetMaterialName(m.ToString()) + "_" + (ItemActionTypes)n;
                        materialString = materialString.ToLower();

                        for (int i = 1; i < int.MaxValue; i++)
                        {
                            // As in GetItemSoundsKeys, variations count up from 1 and stop at the
                            // first missing number, but here every found variation is collected.
                            if (!m_soundFileKeys.Contains(materialString + "_" + i))
                                break;

                            possibleVariations.Add(materialString + "_" + i);
                        }

                        // Hit sounds for these four materials may have no files and are skipped
                        // without a log; any other missing combination is logged.
                        if (possibleVariations.Count == 0)
                        {
                            switch (m)
                            {
                                case SoundMaterials.BODIES:
                                case SoundMaterials.GOLDSACK:
                                case SoundMaterials.METAL_TONAL:
                                case SoundMaterials.METAL_SHARP:
                                    if (n == (int)ItemActionTypes.Hit)
                                        continue;
                                    break;
                            }

                            DebugX.LogError("no sound keys found for " + materialString, DebugX.Team.Braretra, source.GameObject);
                            continue;
                        }

                        keys.AddRange(possibleVariations);
                    }
                }
            }

            return keys;
        }

        IEnumerator LoadAudioClip(string key)
        {
            if (string.IsNullOrEmpty(key))
                yield break;

            bool isValid = false;

            // Fetched as a starting value, but only a successful load below puts a clip into
            // m_loadedClips.
            AudioClip audioClip = GameManager.Instance.LocaDatabase.GetFallbackAudio();

            //Key Checking
            var validateAddress = Addressables.LoadResourceLocationsAsync(key);
            // Polls once per frame until the location lookup has completed.
            yield return new WaitUntil(() => validateAddress.Task.IsCompleted);

            // Only a successful lookup with at least one location counts as a valid key; the
            // lookup handle is released right after its result is read.
            if (validateAddress.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                isValid = validateAddress.Result.Count > 0;

            Addressables.Release(validateAddress);

            UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<AudioClip> audioHandle = default;

            if (isValid)
            {
                audioHandle = Addressables.LoadAssetAsync<AudioClip>(key);
                yield return new WaitUntil(() => audioHandle.Task.IsCompleted);

                if (audioHandle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                {
                    audioClip = audioHandle.Result;

                    // Guards against a second load of the same key that finished first, for
                    // example from two overlapping batches.
                    if (!m_loadedClips.ContainsKey(key))
                        m_loadedClips.Add(key, audioClip);
                }
                else
                {
                    DebugX.Log("audio handle couldn't load key: " + key);
                }
            }
            else
            {
                // A failed or unknown key adds no entry, so PlaySound later logs it as not loaded.
                DebugX.Log("couldn't find AudioClip for key: " + key);
            }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Turns underscores into hyphens; for example, METAL_SHARP becomes METAL-SHARP, which
        /// callers lowercase to "metal-sharp".
        /// </summary>
        string GetMaterialName(string m) => m.Replace("_", "-");
        #endregion
    }
}
