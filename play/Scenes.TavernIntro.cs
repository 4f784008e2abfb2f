// TavernIntro: the intro film before a new run. In Unity a video scene whose end calls its SceneLoader
// (LoadMasterSceneInstant, wired in the inspector/timeline). Here a VideoPlayer plays a blank placeholder clip.
using System;
using UnityEngine;
using UnityEngine.Video;

namespace LuckyTower.Play
{
    public static partial class Scenes
    {
        /// <summary>Length of the blank placeholder films, in seconds.</summary>
        public const double FilmSeconds = 2.0;

        static partial void BuildTavernIntro()
        {
            // When the film ends, the loader goes on to the tower through LoadMasterSceneInstant.
            Film("TavernIntro", loader => loader.LoadMasterSceneInstant());
        }

        /// <summary>A film scene: a camera, and a SceneLoader with a VideoPlayer whose clip's end calls the hand-on.</summary>
        static void Film(string name, Action<SceneLoader> atEnd)
        {
            GameObject camera = Kit.Object("Main Camera");
            // The camera is tagged MainCamera so Camera.main finds it, and the VideoPlayer below
            // renders to it.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.SetActive(true);

            GameObject root = Kit.Object(name);
            var loader = root.AddComponent<SceneLoader>();
            var video = root.AddComponent<VideoPlayer>();
            // The clip is FilmSeconds (2.0) long, so the end-of-clip event fires about two seconds
            // after playback starts.
            video.clip = new VideoClip { name = name + "Film", length = FilmSeconds };
            // Playback starts when the root is activated at the end of this method, not earlier.
            video.playOnAwake = true;
            video.targetCamera = camera.GetComponent<Camera>();
            // The handler ignores the VideoPlayer argument and hands the captured loader to atEnd.
            // It is attached before activation so the end cannot be missed.
            video.loopPointReached += _ => atEnd(loader);
            root.SetActive(true);
        }
    }
}
