// The villagers in their huts: Hubert's mother (HubertsMom) with her sick family in Hubert's hut, who speaks up when the
// player first comes in (how sick the family is, by the gold Hubert brought home) and then says her last word; her
// family's animator (Heal: how many are well), the lip sync of each state, Hubert's place and her prompt's spot. Alva
// (AlvaVillage) in her hut with her cauldron (a drop area that takes the ingredients of her recipe: an apple and a
// bone), where the ingredients brought on earlier visits fall back in; once the brew is done she hands over the Evelius
// potion. Her animator's Explode clip (her second meeting) frees the player when it ends. Blank art.
using System.Collections.Generic;
using CrazyMinnow.SALSA;
using LuckyTower.Evelius;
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
            GameObject momObject = VillagerObject("HubertsMom", inside, new Vector3(3f, 0f, 0f));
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

        /// <summary>Alva with her cauldron in her hut.</summary>
        public static AlvaVillage AlvaIn(Room hut, ItemLibrary library)
        {
            Transform inside = (Transform)Kit.Get(hut, "m_levelElementParent");
            GameObject alvaObject = VillagerObject("AlvaVillage", inside, new Vector3(3f, 0f, 0f));
            var clips = new RuntimeAnimatorController { name = "AlvaController", defaultState = "idle" };
            clips.AddClip(new AnimationClip { name = "idle", isLooping = true });
            var explode = new AnimationClip { name = "alva_explode", length = 1f };
            explode.AddEvent(new AnimationEvent { time = 0.9f, functionName = "UnfreezePlayer" });
            clips.AddClip(explode);
            clips.AddParameter("Explode", AnimatorControllerParameterType.Trigger);
            clips.AddTransition("Explode", "alva_explode");
            clips.AddExitTransition("alva_explode", "idle");
            alvaObject.AddComponent<Animator>().runtimeAnimatorController = clips;
            AlvaVillage alva = alvaObject.AddComponent<AlvaVillage>();
            Kit.Set(alva, "m_room", hut);
            Kit.Set(alva, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(alva, "m_audioComponents", NpcVoice(alvaObject.transform));
            Kit.Set(alva, "m_eveliusPotion", library.GetItem("EveliusPotion"));

            GameObject cauldron = KitArt.Child("Cauldron", inside, new Vector3(6f, 0f, 0f)).gameObject;
            var pot = cauldron.AddComponent<BoxCollider2D>();
            pot.isTrigger = true;
            pot.size = new Vector2(1.5f, 2f);
            pot.offset = new Vector2(0f, 1f);
            EveliusDropArea dropArea = cauldron.AddComponent<EveliusDropArea>();
            Kit.Set(dropArea, "m_dropLayerMask", (LayerMask)(1 << Layers.Items));
            Kit.Set(alva, "m_dropArea", dropArea);
            Kit.Set(alva, "m_spawnPoint", KitArt.Child("IngredientSpawn", cauldron.transform, new Vector3(-0.5f, 2.5f, 0f)));
            return alva;
        }

        /// <summary>The ingredients of Alva's recipe.</summary>
        public static List<PickupItem> AlvaIngredients(ItemLibrary library)
        {
            return new List<PickupItem> { library.GetItem("Apple"), library.GetItem("Bone") };
        }
    }
}
