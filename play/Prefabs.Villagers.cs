// The villagers in their huts: Hubert's mother (HubertsMom) with her sick family in Hubert's hut, who speaks up when the
// player first comes in (how sick the family is, by the gold Hubert brought home) and then says her last word; her
// family's animator (Heal: how many are well), the lip sync of each state, Hubert's place and her prompt's spot. Blank art.
using CrazyMinnow.SALSA;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>Hubert's mother with her family in Hubert's hut.</summary>
        public static HubertsMom HubertsMomIn(Room hut)
        {
            Transform inside = (Transform)Kit.Get(hut, "m_levelElementParent");
            GameObject momObject = KitArt.Child("HubertsMom", inside, new Vector3(3f, 0f, 0f)).gameObject;
            momObject.layer = CharacterLayers.NPCs;
            var talkArea = momObject.AddComponent<BoxCollider2D>();
            talkArea.isTrigger = true;
            talkArea.size = new Vector2(4f, 3f);
            talkArea.offset = new Vector2(0f, 1.5f);
            var clips = new RuntimeAnimatorController { name = "HubertsFamilyController", defaultState = "sick" };
            clips.AddClip(new AnimationClip { name = "sick", isLooping = true });
            clips.AddParameter("Heal", AnimatorControllerParameterType.Int);
            momObject.AddComponent<Animator>().runtimeAnimatorController = clips;
            HubertsMom mom = momObject.AddComponent<HubertsMom>();
            Kit.Set(mom, "m_room", hut);
            Kit.Set(mom, "m_dialogueOptions", new DialoguePriorityOptions());
            CharacterAudioComponents voice = NpcVoice(momObject.transform);
            Kit.Set(voice, "m_animator", voice.gameObject.AddComponent<CharacterAnimator>());
            Kit.Set(mom, "m_audioComponents", voice);
            Kit.Set(mom, "m_hubertPosition", KitArt.Child("HubertPosition", inside, new Vector3(5f, 0f, 0f)));
            Kit.Set(mom, "m_textPosition", KitArt.Child("TextPosition", momObject.transform, new Vector3(0f, 1.66f, 0f)));
            foreach (string state in new[] { "sick", "medium", "good", "healed" })
            {
                Salsa salsa = KitArt.Child("Salsa_" + state, momObject.transform).gameObject.AddComponent<Salsa>();
                salsa.enabled = false;
                Kit.Set(mom, "m_" + state + "Salsa", salsa);
            }
            return mom;
        }
    }
}
