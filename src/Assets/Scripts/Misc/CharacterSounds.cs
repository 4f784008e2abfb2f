/*
 * Routes one character's sounds to Unity AudioSources and audio mixer groups.
 * PlaySound(SoundEffects) dispatches to a method for each effect, and most of those pick a random
 * clip from m_characterSounds and play it one-shot on the effects source. Footsteps, landings and
 * hurt sounds use their own sources instead. ChangePitch, TransitionToMuffle and
 * TransitionToStandard share m_muffled and m_currentPitch, so a companion keeps its pitch when
 * muffling is switched on or off; a Player is instead crossfaded through exposed mixer parameters.
 * Character must be assigned before any call, because nearly every method reads its stats or
 * components.
 */
using LuckyTower.Sound;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace LuckyTower.CharacterSystem
{
    [System.Serializable]
    public class CharacterSounds
    {
        /// <summary>
        /// Receives every clip played through PlaySound(AdjustableAudioClip), which is the path
        /// PlayFromList uses for most effects.
        /// </summary>
        [Header("Sound")]
        [SerializeField] private AudioSource m_soundEffectsOneShotSource;
        /// <summary>
        /// Shared by footsteps and landings; PlayFootstep overwrites this source's volume on every
        /// step.
        /// </summary>
        [SerializeField] private AudioSource m_walkSoundSource;
        [SerializeField] private AudioSource m_equipmentSoundSource;
        /// <summary>
        /// Plays hurt clips, and is rerouted together with the character's AudioSource and the
        /// animation source whenever pitch or muffling changes.
        /// </summary>
        [SerializeField] private AudioSource m_hurtSoundSource;
        [SerializeField] private AudioSource m_animationSource;
        /// <summary>
        /// Only Player characters touch this mixer, by setting the exposed parameters named by the
        /// constants below.
        /// </summary>
        [SerializeField] private AudioMixer m_audioMixer;
        /// <summary>
        /// Enemies are routed back to this group by TransitionToStandard.
        /// </summary>
        [SerializeField] private AudioMixerGroup m_standardGroup;

        [Header("Special Sounds")]
        [SerializeField] private AdjustableAudioClip[] m_shootSpellSounds;

        [Header("Player")]
        [SerializeField] private AudioMixerGroup m_muffleGroup;
        [SerializeField] private AudioMixerGroup m_esserGroup;

        [Header("Companions")]
        [SerializeField] private AudioMixerGroup m_lowPitchGroup;
        [SerializeField] private AudioMixerGroup m_lowPitchMuffleGroup;

        [SerializeField] private AudioMixerGroup m_mediumPitchGroup;
        [SerializeField] private AudioMixerGroup m_mediumPitchMuffleGroup;

        [SerializeField] private AudioMixerGroup m_highPitchGroup;
        [SerializeField] private AudioMixerGroup m_highPitchMuffleGroup;

        /// <summary>
        /// Every play method returns early when this list is null, so a character without one stays
        /// silent instead of throwing.
        /// </summary>
        [SerializeField] private CharacterSoundList m_characterSounds;

        /// <summary>
        /// Scratch index that each play method overwrites; it only means something during the call
        /// that set it.
        /// </summary>
        private int m_randomNumber;

        private AudioSource m_secondSource;

        /// <summary>
        /// Last pitch passed to ChangePitch; TransitionToStandard replays it and
        /// GetCompanionMuffleGroup reads it.
        /// </summary>
        private Pitches m_currentPitch;

        /// <summary>
        /// Set by TransitionToMuffle and cleared by TransitionToStandard; ChangePitch reads it, so
        /// a pitch change while muffled stays muffled.
        /// </summary>
        private bool m_muffled;
        /// <summary>
        /// True for 0.3 seconds after a hurt sound starts, which throttles repeated Hurt requests.
        /// </summary>
        private bool m_hurtPlaying;

        /// <summary>
        /// Read by almost every method for stats, components, name and coroutine hosting.
        /// </summary>
        public Character Character { get; set; }

        public AudioSource EquipmentSoundSource { get => m_equipmentSoundSource; set => m_equipmentSoundSource = value; }
        public AudioSource AnimationAudioSource { get => m_animationSource; set => m_animationSource = value; }
        public AudioSource SoundEffectsOneShotSource { get => m_soundEffectsOneShotSource; set => m_soundEffectsOneShotSource = value; }

        /// <summary>
        /// Setting these changes what ChangePitch chooses only while unmuffled; the muffled
        /// variants have no setter.
        /// </summary>
        public AudioMixerGroup HighPitchGroup { get => m_highPitchGroup; set => m_highPitchGroup = value; }
        public AudioMixerGroup MediumPitchGroup { get => m_mediumPitchGroup; set => m_mediumPitchGroup = value; }
        public AudioMixerGroup LowPitchGroup { get => m_lowPitchGroup; set => m_lowPitchGroup = value; }
        public AdjustableAudioClip[] ShootSpellSounds { get => m_shootSpellSounds; }

        /// <summary>
        /// These strings must match the exposed parameter names in the mixer asset. SetFloat's bool
        /// result is ignored, so a mismatched name fails silently.
        /// </summary>
        private const string TO_MUFFLE_VOLUME = "MufflePlayerVolume";
        private const string TO_DE_ESSER_VOLUME = "DeEsserPlayerVolume";
        private const string PLAYER_VOLUME = "PlayerVolume";

        /// <summary>
        /// Reroutes the character's AudioSource, the animation source and the hurt source to the
        /// chosen pitch group, or to its muffled variant when m_muffled is set. A value matching no
        /// case leaves the routing as it was but is still stored as the current pitch.
        /// </summary>
        public void ChangePitch(Pitches p)
        {
            switch (p)
            {
                case Pitches.High:
                    Character.Components.AudioSource.outputAudioMixerGroup = m_muffled ? m_highPitchMuffleGroup : m_highPitchGroup;
                    m_animationSource.outputAudioMixerGroup = m_muffled ? m_highPitchMuffleGroup : m_highPitchGroup;
                    m_hurtSoundSource.outputAudioMixerGroup = m_muffled ? m_highPitchMuffleGroup : m_highPitchGroup;
                    break;
                case Pitches.Medium:
                    Character.Components.AudioSource.outputAudioMixerGroup = m_muffled ? m_mediumPitchMuffleGroup : m_mediumPitchGroup;
                    m_animationSource.outputAudioMixerGroup = m_muffled ? m_mediumPitchMuffleGroup : m_mediumPitchGroup;
                    m_hurtSoundSource.outputAudioMixerGroup = m_muffled ? m_mediumPitchMuffleGroup : m_mediumPitchGroup;
                    break;
                case Pitches.Low:
                    Character.Components.AudioSource.outputAudioMixerGroup = m_muffled ? m_lowPitchMuffleGroup : m_lowPitchGroup;
                    m_animationSource.outputAudioMixerGroup = m_muffled ? m_lowPitchMuffleGroup : m_lowPitchGroup;
                    m_hurtSoundSource.outputAudioMixerGroup = m_muffled ? m_lowPitchMuffleGroup : m_lowPitchGroup;
                    break;
            }

            m_currentPitch = p;
        }

        /// <summary>
        /// For a Player, sets PlayerVolume to -80 dB and MufflePlayerVolume to 0 dB, a crossfade
        /// from the dry path to the muffled one, and then refreshes the de-esser level. Enemies
        /// move all three sources to m_muffleGroup. Companions move to the muffled group for their
        /// stored pitch. Any other type only gets the flag set.
        /// </summary>
        public void TransitionToMuffle()
        {
            switch (Character.Stats.CharacterType)
            {
                case CharacterTypes.Player:
                    m_audioMixer.SetFloat(PLAYER_VOLUME, -80);
                    m_audioMixer.SetFloat(TO_MUFFLE_VOLUME, 0);
                    SetDeEsserValue();
                    break;
                case CharacterTypes.Enemy:
                    Character.Components.AudioSource.outputAudioMixerGroup = m_muffleGroup;
                    m_animationSource.outputAudioMixerGroup = m_muffleGroup;
                    m_hurtSoundSource.outputAudioMixerGroup = m_muffleGroup;
                    break;
                case CharacterTypes.Companion:
                    Character.Components.AudioSource.outputAudioMixerGroup = GetCompanionMuffleGroup();
                    m_animationSource.outputAudioMixerGroup = GetCompanionMuffleGroup();
                    m_hurtSoundSource.outputAudioMixerGroup = GetCompanionMuffleGroup();
                    break;
                default:
                    break;
            }

            m_muffled = true;
        }

        /// <summary>
        /// Maps the stored pitch to its muffled group, falling back to the medium group for a value
        /// no case matches.
        /// </summary>
        private AudioMixerGroup GetCompanionMuffleGroup()
        {
            switch (m_currentPitch)
            {
                case Pitches.High:
                    return m_highPitchMuffleGroup;
                case Pitches.Medium:
                    return m_mediumPitchMuffleGroup;
                case Pitches.Low:
                    return m_lowPitchMuffleGroup;
            }

            return m_mediumPitchMuffleGroup;
        }

        /// <summary>
        /// Clears the flag before the switch because the companion case calls ChangePitch, which
        /// reads m_muffled; in the other order the companion would be routed back to a muffled
        /// group.
        /// </summary>
        public void TransitionToStandard()
        {
            m_muffled = false;

            switch (Character.Stats.CharacterType)
            {
                case CharacterTypes.Player:
                    // Mirror of the muffle crossfade: the dry player path goes back to 0 dB and
                    // the muffled send drops to -80 dB.
                    m_audioMixer.SetFloat(PLAYER_VOLUME, 0);
                    m_audioMixer.SetFloat(TO_MUFFLE_VOLUME, -80);
                    SetDeEsserValue();
                    break;
                case CharacterTypes.Enemy:
                    Character.Components.AudioSource.outputAudioMixerGroup = m_standardGroup;
                    m_animationSource.outputAudioMixerGroup = m_standardGroup;
                    m_hurtSoundSource.outputAudioMixerGroup = m_standardGroup;
                    break;
                case CharacterTypes.Companion:
                    ChangePitch(m_currentPitch);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps TeethCount to the de-esser send level: 2 gives -80 dB, 1 gives -3 dB, and any other
        /// count, including 0 or negatives, gives 0 dB. Both transitions call it for the Player, so
        /// the level is refreshed on every switch.
        /// </summary>
        public void SetDeEsserValue()
        {
            if (Character.Stats.TeethCount == 2)
            {
                m_audioMixer.SetFloat(TO_DE_ESSER_VOLUME, -80);
            }
            else if (Character.Stats.TeethCount == 1)
            {
                m_audioMixer.SetFloat(TO_DE_ESSER_VOLUME, -3);
            }
            else
            {
                m_audioMixer.SetFloat(TO_DE_ESSER_VOLUME, 0);
            }
        }

        /// <summary>
        /// The clip's Volume is passed as PlayOneShot's volume scale, so the source's own volume
        /// setting is left unchanged.
        /// </summary>
        public void PlaySound(AdjustableAudioClip clip)
        {
            m_soundEffectsOneShotSource.PlayOneShot(clip.Clip, clip.Volume);
        }

        /// <summary>
        /// Central dispatcher for effect requests; an effect with no case is ignored.
        /// </summary>
        public void PlaySound(SoundEffects soundEffect)
        {
            switch (soundEffect)
            {
                case SoundEffects.Footstep:
                    PlayFootstep();
                    break;
                case SoundEffects.Swoosh:
                    PlaySwoosh();
                    break;
                case SoundEffects.HitSomething:
                    PlayHitSomething();
                    break;
                case SoundEffects.OpenDoor:
                    PlayOpenDoor();
                    break;
                case SoundEffects.BananaSlide:
                    PlayBananaSlide();
                    break;
                case SoundEffects.Falling:
                    PlayFalling();
                    break;
                case SoundEffects.Landing:
                    PlayLanding();
                    break;
                case SoundEffects.AddGold:
                    PlayAddGold();
                    break;
                case SoundEffects.DeathPendulum:
                    PlayDeathPendulum();
                    break;
                case SoundEffects.DeathSpikes:
                    PlayDeathSpikes();
                    break;
                case SoundEffects.TransformIntoMonster:
                    PlayTransformIntoMonster();
                    break;
                case SoundEffects.TransformOutOfMonster:
                    PlayTransformOutOfMonster();
                    break;
                case SoundEffects.Drink:
                    PlayDrink();
                    break;
                case SoundEffects.PutInTooth:
                    PlayPutInTooth();
                    break;
                case SoundEffects.EatItem:
                    // Eating takes its material from the weapon in hand; with no weapon the
                    // request is logged as an error and nothing plays.
                    if (!Character.Stats.HasWeapon)
                    {
                        DebugX.LogError("tried to eat, while nothing in hand", DebugX.Team.All, null);
                    }
                    else
                    {
                        EatItem(Character.Stats.CurrentWeapon.Item);
                    }
                    break;
                case SoundEffects.SoundSpell:
                    SoundSpell();
                    break;
                case SoundEffects.GotHit:
                    SoundHit();
                    break;
                case SoundEffects.Hurt:
                    {
                        // Drops a Hurt request while an earlier one is within its 0.3 second
                        // window. For example, a request at 0 s plays, one at 0.2 s is dropped,
                        // and one at 0.35 s plays. The reset runs as a coroutine hosted on
                        // Character.
                        if (m_hurtPlaying)
                        {
                            break;
                        }

                        SoundHurt();
                        m_hurtPlaying = true;
                        Character.StartCoroutine(UtilityFunctions.Wait(0.3f, () => { m_hurtPlaying = false; }));
                    }
                    break;
                case SoundEffects.Grab:
                    SoundPickup();
                    break;
                case SoundEffects.Equip:
                    SoundEquip();
                    break;
                case SoundEffects.Unequip:
                    SoundUnequip();
                    break;
                case SoundEffects.Jump:
                    PlayJumping();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the naked clip list when there is no armor, when the armor has no trousers, or when
        /// the character is the Monster; otherwise it uses the clothed list. The early return fires
        /// only when both lists are empty.
        /// </summary>
        public void PlayFootstep()
        {
            if (m_characterSounds == null ||
                (m_characterSounds.WalkStoneClothedClips.Count <= 0 &&
                m_characterSounds.WalkStoneNakedClips.Count <= 0))
            {
                return;
            }

            if (Character.Stats.CurrentArmor == null || !Character.Stats.CurrentArmor.WearTrousers || Character.CharacterName == LocaDatabase.Characters.Monster)
            {
                // Random.Range with int arguments excludes the upper bound, so with 3 clips the
                // index is 0, 1 or 2.
                m_randomNumber = Random.Range(0, m_characterSounds.WalkStoneNakedClips.Count);

                // Unlike the other effects, the clip volume is written to the source itself. A
                // landing played afterwards on this source has its volume scale multiplied by that
                // value.
                m_walkSoundSource.volume = m_characterSounds.WalkStoneNakedClips[m_randomNumber].Volume;
                m_walkSoundSource.PlayOneShot(m_characterSounds.WalkStoneNakedClips[m_randomNumber].Clip);
            }
            else
            {
                m_randomNumber = Random.Range(0, m_characterSounds.WalkStoneClothedClips.Count);

                m_walkSoundSource.volume = m_characterSounds.WalkStoneClothedClips[m_randomNumber].Volume;
                m_walkSoundSource.PlayOneShot(m_characterSounds.WalkStoneClothedClips[m_randomNumber].Clip);
            }
        }

        /// <summary>
        /// Shared picker for most effects: chooses a uniformly random index and plays the clip on
        /// the one-shot source. It returns without playing when the sound list is null or the list
        /// passed in is empty.
        /// </summary>
        public void PlayFromList(List<AdjustableAudioClip> soundList)
        {
            if (m_characterSounds == null || soundList.Count <= 0)
            {
                return;
            }

            m_randomNumber = Random.Range(0, soundList.Count);
            PlaySound(soundList[m_randomNumber]);
        }

        /// <summary>
        /// Like the wrappers below, checks the same conditions as PlayFromList before delegating,
        /// so an empty list plays nothing.
        /// </summary>
        public void PlaySwoosh()
        {
            if (m_characterSounds == null || m_characterSounds.SwooshClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.SwooshClips);
        }

        public void PlayHitSomething()
        {
            if (m_characterSounds == null || m_characterSounds.HitSomethingClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.HitSomethingClips);
        }

        public void PlayOpenDoor()
        {
            if (m_characterSounds == null || m_characterSounds.OpenDoorClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.OpenDoorClips);
        }

        public void PlayBananaSlide()
        {
            if (m_characterSounds == null || m_characterSounds.BananaSlideClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.BananaSlideClips);
        }

        public void PlayFalling()
        {
            if (m_characterSounds == null || m_characterSounds.FallingClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.FallingClips);
        }

        /// <summary>
        /// Never plays for a dead character. The naked or clothed choice follows the same rule as
        /// footsteps, but the volume goes in as a volume scale on the walk source rather than onto
        /// the source.
        /// </summary>
        public void PlayLanding()
        {
            if (Character.Stats.Dead ||
                m_characterSounds == null ||
                (m_characterSounds.LandingClothedClips.Count <= 0 &&
                m_characterSounds.LandingNakedClips.Count <= 0))
            {
                return;
            }

            if (Character.Stats.CurrentArmor == null || !Character.Stats.CurrentArmor.WearTrousers || Character.CharacterName == LocaDatabase.Characters.Monster)
            {
                m_randomNumber = Random.Range(0, m_characterSounds.LandingNakedClips.Count);
                m_walkSoundSource.PlayOneShot(m_characterSounds.LandingNakedClips[m_randomNumber].Clip, m_characterSounds.LandingNakedClips[m_randomNumber].Volume);
            }
            else
            {
                m_randomNumber = Random.Range(0, m_characterSounds.LandingClothedClips.Count);
                m_walkSoundSource.PlayOneShot(m_characterSounds.LandingClothedClips[m_randomNumber].Clip, m_characterSounds.LandingClothedClips[m_randomNumber].Volume);
            }
        }

        /// <summary>
        /// Jump sounds go through the one-shot source, not the walk source that footsteps and
        /// landings use.
        /// </summary>
        public void PlayJumping()
        {
            if (m_characterSounds == null || m_characterSounds.JumpClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.JumpClips);
        }

        public void PlayAddGold()
        {
            if (m_characterSounds == null || m_characterSounds.AddGoldClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.AddGoldClips);
        }

        public void PlayDeathPendulum()
        {
            if (m_characterSounds == null || m_characterSounds.DeathPendulumClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.DeathPendulumClips);
        }

        public void PlayDeathSpikes()
        {
            if (m_characterSounds == null || m_characterSounds.DeathSpikesClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.DeathSpikesClips);
        }

        public void PlayTransformIntoMonster()
        {
            if (m_characterSounds == null || m_characterSounds.TransformIntoMonsterClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.TransformIntoMonsterClips);
        }

        public void PlayTransformOutOfMonster()
        {
            if (m_characterSounds == null || m_characterSounds.TransformOutOfMonsterClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.TransformOutOfMonsterClips);
        }

        public void PlayDrink()
        {
            if (m_characterSounds == null || m_characterSounds.DrinkClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.DrinkClips);
        }

        public void PlayPutInTooth()
        {
            if (m_characterSounds == null || m_characterSounds.PutInToothClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.PutInToothClips);
        }

        /// <summary>
        /// Checks material flags in a fixed order: either squish flag wins, then VEG_SOLID, and
        /// anything else counts as soft. For example, a material with ORGANIC_SQUISH_SMALL and
        /// VEG_SOLID both set plays a squish clip. A chosen list that is empty plays nothing, with
        /// no fallback to another list.
        /// </summary>
        public void EatItem(PickupItem item)
        {
            if (m_characterSounds == null)
            {
                return;
            }

            if (item.SoundMaterial.HasFlag(SoundMaterials.ORGANIC_SQUISH_BIG) || item.SoundMaterial.HasFlag(SoundMaterials.ORGANIC_SQUISH_SMALL))
            {
                if (m_characterSounds.EatSquishItemClips.Count <= 0)
                {
                    return;
                }

                PlayFromList(m_characterSounds.EatSquishItemClips);
            }
            else if (item.SoundMaterial.HasFlag(SoundMaterials.VEG_SOLID))
            {
                if (m_characterSounds.EatHardItemClips.Count <= 0)
                {
                    return;
                }

                PlayFromList(m_characterSounds.EatHardItemClips);
            }
            else
            {
                if (m_characterSounds.EatSoftItemClips.Count <= 0)
                {
                    return;
                }

                PlayFromList(m_characterSounds.EatSoftItemClips);
            }
        }

        public void SoundSpell()
        {
            if (m_characterSounds == null || m_characterSounds.SoundSpellClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.SoundSpellClips);
        }

        public void SoundHit()
        {
            if (m_characterSounds == null || m_characterSounds.SoundHitClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.SoundHitClips);
        }

        /// <summary>
        /// Plays on the hurt source, so pitch and muffle routing apply. If this character is the
        /// one currently talking in the player's dialogue manager, dialogue is paused with the Hurt
        /// pause type for the clip's length; a 0.8 s clip resumes it 0.8 s later. The clip length
        /// is read when the coroutine starts, so later changes to m_randomNumber don't affect it.
        /// </summary>
        public void SoundHurt()
        {
            if (m_characterSounds == null || m_characterSounds.SoundHurtClips.Count <= 0)
            {
                return;
            }

            m_randomNumber = Random.Range(0, m_characterSounds.SoundHurtClips.Count);
            m_hurtSoundSource.PlayOneShot(m_characterSounds.SoundHurtClips[m_randomNumber].Clip, m_characterSounds.SoundHurtClips[m_randomNumber].Volume);

            if (Player.CurrentPlayer.Components.DialogueManager.CurrentlyTalking == Character.Components.AudioComponents)
            {
                Player.CurrentPlayer.Components.DialogueManager.Pause(DialogueManager.PauseTypes.Hurt);
                Character.StartCoroutine(UtilityFunctions.Wait(m_characterSounds.SoundHurtClips[m_randomNumber].Clip.length, () =>
                {
                    Player.CurrentPlayer.Components.DialogueManager.UnPause(DialogueManager.PauseTypes.Hurt);
                }));
            }
        }

        /// <summary>
        /// Chooses a list from the last item used: any wood flag is checked first, then any metal
        /// flag, and everything else uses the generic grab list. There is no list-count guard here,
        /// so an empty list relies on PlayFromList returning early.
        /// </summary>
        public void SoundPickup()
        {
            if (Character.Actions.LastItemUsed == null || m_characterSounds == null)
            {
                return;
            }

            if (Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.WOOD_HOLLOW)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.WOOD_SOLID_BIG)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.WOOD_SOLID_MEDIUM)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.WOOD_SOLID_SMALL))
            {
                PlayFromList(m_characterSounds.GrabWoodClips);
            }
            else if (Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_CHAINS)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_HOLLOW_BIG)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_HOLLOW_SMALL)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_SHARP)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_SOLID_BIG)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_SOLID_MEDIUM)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_SOLID_SMALL)
                || Character.Actions.LastItemUsed.SoundMaterial.HasFlag(SoundMaterials.METAL_TONAL))
            {
                PlayFromList(m_characterSounds.GrabMetalClips);
            }
            else
            {
                PlayFromList(m_characterSounds.GrabClips);
            }
        }

        /// <summary>
        /// Same guard-and-delegate pattern as the other wrappers; an empty equip list plays
        /// nothing.
        /// </summary>
        public void SoundEquip()
        {
            if (m_characterSounds == null || m_characterSounds.EquipClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.EquipClips);
        }

        /// <summary>
        /// Counterpart of SoundEquip, drawing from the unequip list through the same random pick on
        /// the one-shot source.
        /// </summary>
        public void SoundUnequip()
        {
            if (m_characterSounds == null ||
                m_characterSounds.UnequipClips.Count <= 0)
            {
                return;
            }

            PlayFromList(m_characterSounds.UnequipClips);

        }
    }
}
