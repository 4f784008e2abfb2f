// The endgame (the limbo's door rebuilds the tower in EndgameMode; GameManager.DoTowerVerseShit): Evelius's heart in the
// limbo (EveliusHeartSpecialItem: taken up, it starts the endgame, the hunters come, and it crumbles after its minute into
// FinalTower; used, its bubble door leads into another part of the tower, rebuilt); the EndGameSpawn element that
// RoomGenerator lays in one room of the endgame tower (m_endgameSpawn), where the bubble (DataLibrary.Bubble) lets the
// player out; the GameManager's player holder that carries him through the towerverse film (its Animator's "Start").
// Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The EndGameSpawn element: a floor like the others, at whose origin the player comes out of the bubble.</summary>
        static List<WeightedElement<LevelElement>> EndgameSpawnElements()
        {
            // Weighted wraps the single EndgameSpawn element into the list form that
            // RoomGenerator's element fields take.
            return Weighted(Element("EndgameSpawn", false));
        }

        /// <summary>
        /// The limbo behind Evelius's lair's second door (BalconyGenerator.m_limboPrefab): Evelius's heart (the library's) lies
        /// on its floor halfway to its door, which leads into the endgame.
        /// </summary>
        static Room LimboRoom(ItemLibrary items)
        {
            // LairRoom from Prefabs.Balcony.cs, given the name and the value 1.
            Room limbo = LairRoom("Limbo", 1);   // Prefabs.Balcony.cs
            // Instantiate with a parent takes this position in world space, so the heart lands at
            // world (0, 0.1), just above the floor, while being parented under the level element
            // parent.
            Object.Instantiate(items.GetItem("EveliusHeart"), new Vector3(0f, 0.1f, 0f), Quaternion.identity, (Transform)Kit.Get(limbo, "m_levelElementParent"));
            return limbo;
        }

        /// <summary>Evelius's heart (EveliusHeartSpecialItem) with its bubble door: a door that the heart sets to load the tower anew.</summary>
        static PickupItem EveliusHeartPrefab()
        {
            PickupItem item = ItemPrefab("EveliusHeart", 1, SoundMaterials.ORGANIC_SQUISH_SMALL);   // Prefabs.Items.cs
            // A fresh BubbleDoor prefab is turned into a door by DoorOn, and that door is stored
            // on the heart's special item as its bubble prefab.
            Kit.Set(Special<EveliusHeartSpecialItem>(item), "m_bubblePrefab", DoorOn(Kit.Prefab("BubbleDoor").transform));
            return item;
        }

        /// <summary>The bubble the player comes out of (DataLibrary.Bubble): its Animator closes it on "Close".</summary>
        static GameObject BubblePrefab()
        {
            GameObject bubble = Kit.Prefab("Bubble");
            KitArt.SpriteChild("BubbleArt", bubble.transform, new Vector2(2f, 2f), new Vector3(0f, 1f, 0f));
            RuntimeAnimatorController controller = Controller("Bubble", "idle", "close");   // Prefabs.Traps.cs
            controller.defaultState = "idle";
            // Close is a Bool, not a Trigger, so once set it stays set, and the bubble stays
            // closed.
            controller.AddParameter("Close", AnimatorControllerParameterType.Bool);
            controller.AddTransition("Close", "close", 0);
            bubble.AddComponent<Animator>().runtimeAnimatorController = controller;
            return bubble;
        }

        /// <summary>The GameManager's player holder: its Animator's "Start" plays the flight through the towerverse, as long as the film.</summary>
        static void PlayerHolder(GameManager manager)
        {
            Transform holder = KitArt.Child("PlayerHolder", manager.transform);
            RuntimeAnimatorController controller = Controller("PlayerHolder", "idle", "Start");
            controller.defaultState = "idle";
            // The second clip's length is set to FilmSeconds, converted to float, so the flight
            // lasts as long as the film.
            controller.animationClips[1].length = (float)Scenes.FilmSeconds;
            controller.AddParameter("Start", AnimatorControllerParameterType.Trigger);
            // Start is a Trigger, which the Animator clears once the transition fires, so each
            // call to "Start" plays the flight once.
            controller.AddTransition("Start", "Start");
            // After Start finishes, the exit transition returns the holder to idle, ready for the
            // next film.
            controller.AddExitTransition("Start", "idle");
            holder.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            Kit.Set(manager, "m_playerHolder", holder);
        }
    }
}
