// The guards (VillageGuards): the throne guard before the throne room's door (Prefabs.Prophecy.cs), the castle guard
// inside the castle's door, who keeps the hall shut for any but a citizen, and the village guard on the street between
// the hut and the cave, who keeps a monster coming from the cave out of the village. Each speaks only to a player on
// his right. His talk area, his blocker's wall, his animator (Block, Unblock, Monster), his two lip-sync sides and
// voice pitches. Blank art.
using CrazyMinnow.SALSA;
using LuckyTower.CharacterSystem;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Audio;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>A guard of the type standing at a local position under inside, his blocker's wall at the offset from him.</summary>
        public static VillageGuards GuardIn(Transform inside, string name, VillageGuards.GuardTypes type, Vector3 localPosition, Vector3 blockerOffset)
        {
            // VillagerObject places the guard's object under inside at localPosition. Every
            // component and child built below hangs on this object, apart from the blocker wall.
            GameObject guardObject = VillagerObject(name, inside, localPosition);
            VillageGuards guard = guardObject.AddComponent<VillageGuards>();
            Kit.Set(guard, "m_guardType", type);
            // Each guard gets his own new DialoguePriorityOptions, so no two guards built here
            // share one options object.
            Kit.Set(guard, "m_dialogueOptions", new DialoguePriorityOptions());

            // The wall he keeps shut (before the throne room's door, the castle's hall, the village).
            GameObject wall = KitArt.Child("Blocker", inside, localPosition + blockerOffset).gameObject;
            wall.layer = Layers.Wall;
            var blocker = wall.AddComponent<BoxCollider2D>();
            // The box is not a trigger, so on the Wall layer it physically stops what runs into
            // it. It is half a unit wide and two units high, centred on the wall object.
            blocker.size = new Vector2(0.5f, 2f);
            Kit.Set(guard, "m_blocker", blocker);

            // The controller has a single looping idle clip and no transitions. Block, Unblock and
            // Monster are only declared here as parameters for whatever sets them.
            var clips = new RuntimeAnimatorController { name = "GuardController", defaultState = "idle" };
            clips.AddClip(new AnimationClip { name = "idle", isLooping = true });
            clips.AddParameter("Block", AnimatorControllerParameterType.Bool);
            clips.AddParameter("Unblock", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("Monster", AnimatorControllerParameterType.Trigger);
            Animator animator = guardObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = clips;
            Kit.Set(guard, "m_animator", animator);

            // His voice: the figure's animator carries the lip sync of the side he speaks from, at that side's pitch.
            CharacterAudioComponents voice = NpcVoice(guardObject.transform);
            // The CharacterAnimator is added to the voice's own object and handed to the voice,
            // not to the guard.
            Kit.Set(voice, "m_animator", voice.gameObject.AddComponent<CharacterAnimator>());
            Kit.Set(guard, "m_audioComponents", voice);
            // The Front and Back children each get their own Salsa, so each side the guard may
            // speak from has its own lip sync.
            Kit.Set(guard, "m_salsaFront", KitArt.Child("Front", guardObject.transform).gameObject.AddComponent<Salsa>());
            Kit.Set(guard, "m_salsaBack", KitArt.Child("Back", guardObject.transform).gameObject.AddComponent<Salsa>());
            // The two pitch groups are new mixer groups that carry only a name.
            Kit.Set(guard, "m_lowPitchGroup", new AudioMixerGroup { name = "LowPitch" });
            Kit.Set(guard, "m_highPitchGroup", new AudioMixerGroup { name = "HighPitch" });
            return guard;
        }
    }
}
