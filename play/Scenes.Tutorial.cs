// Tutorial (build index 3): the GameManager with its managers (the shared builder) as in the tower, but with the
// scene name Tutorial, no tower generator, and the tutorial room placed in the scene as its start room: a floor,
// walls, and the exit door whose LoadSceneName (TutorialEnd) hands on to the film and then a new run. Evelius
// (TutorialEvelius) speaks the tutorial lines of the LocaDatabase once his appear animation has run.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>The tutorial's lines, in the order Evelius speaks them (keys of the shipped LocaDatabase).</summary>
        public static readonly string[] TutorialLines =
        {
            "tutorial_evelius_welcome", "tutorial_evelius_move", "tutorial_evelius_jump", "tutorial_evelius_door"
        };

        /// <summary>
        /// The steps run in order: room copy, spawn point, services, then the GameManager with no
        /// segment manager, and last the start-room override and the tutor.
        /// </summary>
        static partial void BuildTutorial()
        {
            Prefabs.Layers.Name();
            // Instantiate makes a scene copy of the asset that TutorialRoom builds. Setting the
            // name drops the "(Clone)" suffix Unity adds.
            Room room = Object.Instantiate(Prefabs.TutorialRoom());
            room.name = "TutorialRoom";

            Transform spawnPoint = Kit.Object("SpawnPoint").transform;
            // The player starts at x -6, on the far side of the room from the exit door at x 6.
            spawnPoint.position = new Vector3(-6f, 0f, 0f);
            spawnPoint.gameObject.SetActive(true);

            Prefabs.RunServices();
            // SegmentManager is null, so nothing generates a tower; the start room comes only from
            // the m_overrideStartRoom set below.
            GameManager manager = Prefabs.GameManager(new Prefabs.GameManagerSetup
            {
                SceneName = GameData.SceneName.Tutorial,
                PlayerPrefab = Prefabs.PlayerPrefab(),
                SpawnPoint = spawnPoint,
                SegmentManager = null,
            });
            // The scene wakes once it is built, so the start room can be set after the builder activated the manager.
            Kit.Set(manager, "m_overrideStartRoom", room);

            GameObject evelius = Kit.Object("TutorialEvelius");
            // Evelius stands 4 units above the floor at y 0.
            evelius.transform.position = new Vector3(0f, 4f, 0f);
            Prefabs.TutorialEveliusAnimator(evelius);   // his appear animation and lip-sync (Prefabs.Evelius.cs)
            var tutor = evelius.AddComponent<TutorialEvelius>();
            var textbox = KitArt.Child("Textbox", evelius.transform).gameObject.AddComponent<TextMeshPro>();
            // The textbox is hidden at first; TutorialEvelius is given it and shows it when he
            // speaks.
            textbox.gameObject.SetActive(false);
            Kit.Set(tutor, "m_audioSource", evelius.AddComponent<AudioSource>());
            Kit.Set(tutor, "m_textbox", textbox);
            // The start event speaks all four TutorialLines in array order.
            Kit.Set(tutor, "m_startEvent", Trigger(TutorialLines));
            // The only interruption repeats just the first line, tutorial_evelius_welcome.
            Kit.Set(tutor, "m_interruptions", new[] { Trigger(new[] { TutorialLines[0] }) });
            // An empty event and an empty list are set so these fields are never null when
            // TutorialEvelius reads them.
            Kit.Set(tutor, "m_interruptionEvent", new UnityEvent());
            Kit.Set(tutor, "m_eventList", new List<TutorialEvelius.AudioTrigger>());
            evelius.SetActive(true);
        }

        /// <summary>Evelius's spoken lines: one compound (text key, blank clip) per line.</summary>
        static TutorialEvelius.AudioTrigger Trigger(string[] keys)
        {
            // There is one compound per key, so an empty keys array gives a trigger with no lines.
            var compounds = new TutorialEvelius.AudioCompound[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                // The compound is held as object while Kit.Set fills it. If the type is a struct,
                // fields set on an unboxed local would land on a copy; here the cast below reads
                // back the filled box.
                object compound = new TutorialEvelius.AudioCompound();
                Kit.Set(compound, "text", keys[i]);
                // AudioClip.Create(name, 44100 samples, 1 channel, 44100 Hz, not streamed) gives a
                // one-second mono clip for each line.
                Kit.Set(compound, "audioClip", AudioClip.Create(keys[i], 44100, 1, 44100, false));
                compounds[i] = (TutorialEvelius.AudioCompound)compound;
            }
            // The trigger is filled through the same object-holding pattern as the compounds.
            object trigger = new TutorialEvelius.AudioTrigger();
            Kit.Set(trigger, "audioCompounds", compounds);
            Kit.Set(trigger, "audioFinishedEvent", new UnityEvent());
            return (TutorialEvelius.AudioTrigger)trigger;
        }
    }

    public static partial class Prefabs
    {
        /// <summary>The tutorial room: the room template with a floor 20 units wide at y 0, walls, and the exit door
        /// (its LoadSceneName TutorialEnd) at the right.</summary>
        public static Room TutorialRoom()
        {
            // The using scope is disposed even though the return happens inside it, so the asset
            // build scope closes once the room is returned.
            using (EngineLoop.BuildingAssets())
            {
                Room room = HubShell("TutorialRoom", out Transform elements);   // Prefabs.Tower.cs
                // The door is placed at x 6 under the elements transform, not the room root.
                Door exit = DoorObject("ExitDoor", elements, new Vector3(6f, 0f, 0f));
                exit.Type = Door.DoorType.Exit;
                exit.LoadSceneName = VillageManager.LoadScene.TutorialEnd;
                // The door keeps a back-reference to the room it belongs to.
                exit.Room = room;
                return room;
            }
        }
    }
}
