// The prophecy: the ProphecyLibrary asset (the helmets, armours and weapons a prophecy is drawn from; the DataManager
// draws one for a new village, the VillageManager when its debug settings reset it) and the throne guard in the castle,
// before the throne room's door: his Start (and every talk) asks VillageManager.ProphecyCheck whether the player wears
// the prophecy (helmet, armour and the weapons in his hands), which makes him king (TrackProphecy); he blocks the way
// to the throne for any other. His blocker's wall, his animator (Block, Unblock, Monster), his two lip-sync sides and
// voice pitches. Blank art.
using System.Collections.Generic;
using CrazyMinnow.SALSA;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Audio;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The prophecy library: its items taken from the item library (their IDs are the saved prophecy).</summary>
        public static ProphecyLibrary ProphecyLibraryAsset(ItemLibrary items)
        {
            ProphecyLibrary library = Kit.Asset<ProphecyLibrary>("Prophecy");
            Kit.Set(library, "m_helmets", new List<PickupItem> { items.GetItem("PeasantCap") });
            Kit.Set(library, "m_armors", new List<PickupItem> { items.GetItem("PeasantArmor") });
            Kit.Set(library, "m_weapons", new List<PickupItem> { items.GetItem("Stick"), items.GetItem("Bone") });
            return library;
        }

        /// <summary>The throne guard standing in the castle room, left of the throne room's door.</summary>
        public static VillageGuards ThroneGuardIn(Room castle, Vector3 localPosition)
        {
            Transform inside = (Transform)Kit.Get(castle, "m_levelElementParent");
            GameObject guardObject = KitArt.Child("ThroneGuard", inside, localPosition).gameObject;
            guardObject.layer = CharacterLayers.NPCs;
            var talkArea = guardObject.AddComponent<BoxCollider2D>();
            talkArea.isTrigger = true;
            talkArea.size = new Vector2(4f, 3f);
            talkArea.offset = new Vector2(0f, 1.5f);
            VillageGuards guard = guardObject.AddComponent<VillageGuards>();
            Kit.Set(guard, "m_guardType", VillageGuards.GuardTypes.ThroneGuard);
            Kit.Set(guard, "m_dialogueOptions", new DialoguePriorityOptions());

            // The wall he keeps shut before the throne room's door.
            GameObject wall = KitArt.Child("Blocker", inside, localPosition + new Vector3(1f, 1f, 0f)).gameObject;
            wall.layer = Layers.Wall;
            var blocker = wall.AddComponent<BoxCollider2D>();
            blocker.size = new Vector2(0.5f, 2f);
            Kit.Set(guard, "m_blocker", blocker);

            var clips = new RuntimeAnimatorController { name = "ThroneGuardController", defaultState = "idle" };
            clips.AddClip(new AnimationClip { name = "idle", isLooping = true });
            clips.AddParameter("Block", AnimatorControllerParameterType.Bool);
            clips.AddParameter("Unblock", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("Monster", AnimatorControllerParameterType.Trigger);
            Animator animator = guardObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = clips;
            Kit.Set(guard, "m_animator", animator);

            // His voice: the figure's animator carries the lip sync of the side he speaks from, at that side's pitch.
            CharacterAudioComponents voice = NpcVoice(guardObject.transform);
            Kit.Set(voice, "m_animator", voice.gameObject.AddComponent<CharacterAnimator>());
            Kit.Set(guard, "m_audioComponents", voice);
            Kit.Set(guard, "m_salsaFront", KitArt.Child("Front", guardObject.transform).gameObject.AddComponent<Salsa>());
            Kit.Set(guard, "m_salsaBack", KitArt.Child("Back", guardObject.transform).gameObject.AddComponent<Salsa>());
            Kit.Set(guard, "m_lowPitchGroup", new AudioMixerGroup { name = "LowPitch" });
            Kit.Set(guard, "m_highPitchGroup", new AudioMixerGroup { name = "HighPitch" });
            return guard;
        }
    }
}
