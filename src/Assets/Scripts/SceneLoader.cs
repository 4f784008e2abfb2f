/*
 * Maps each game destination to a Unity scene name and starts asynchronous single-mode loads of
 * them. The helpers for the master, village and tavern intro scenes first tell GameManager to
 * destroy its objects when one exists; the others load directly. LoadSceneByName runs its routine
 * on DataManager's instance because a static method has no MonoBehaviour of its own to run a
 * coroutine on, and calls the optional callback once loading is done. LoadTest instead loads the
 * master scene additively, holds back activation until Unload sets the flag, then unloads the
 * bubble transition scene and initializes the camera.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using LuckyTower.Village;

namespace LuckyTower {
    public class SceneLoader : MonoBehaviour {

        const string c_masterScene = "MasterScene";

        const string c_mainMenuScene = "MainMenu";

        const string c_youDidItScene = "YouDidIt";

        const string c_tutorialScene = "Tutorial";

        const string c_tutorialEndScene = "TutorialEnd";

        const string c_loadingScene = "LoadingScene";

        const string c_villageScene = "VillageScene";

        const string c_finalTower = "FinalTower";

        const string c_bubbleTransition = "BubbleTransition";

        const string c_tavernIntro = "TavernIntro";

        /// <summary>
        /// Set by Unload and read every frame by LoadTest to release scene activation.
        /// </summary>
        private bool load;

        public static void LoadMasterScene() {
            // Clears GameManager's objects before the single-mode load replaces the scene; when no
            // GameManager exists the load proceeds anyway.
            if(GameManager.Instance != null) {
                GameManager.Instance.DestroyAll();
            }
                SceneManager.LoadSceneAsync(c_masterScene);
        }
        public static void LoadVillageRegular() {
            if(GameManager.Instance != null) {
                GameManager.Instance.DestroyAll();
            }

            SceneManager.LoadSceneAsync(c_villageScene);
            
        }

        public static void LoadTavernIntro() {
            if(GameManager.Instance != null) {
                GameManager.Instance.DestroyAll();
            }

            SceneManager.LoadSceneAsync(c_tavernIntro);
        }
        

        public void LoadMasterSceneInstant() {
            SceneManager.LoadSceneAsync(c_masterScene);
        }

        IEnumerator LoadTest() {
            yield return null;
            
            AsyncOperation async = SceneManager.LoadSceneAsync(c_masterScene, LoadSceneMode.Additive);
            // With activation off, Unity holds the operation short of completion, so progress
            // stops near 0.9 and isDone stays false until activation is allowed again.
            async.allowSceneActivation = false;

            while (async.isDone == false)
            {
                if (load)
                {
                    async.allowSceneActivation = true;
                }
                    yield return null;
            }
            // Runs only after the master scene is active, so the transition scene is removed once
            // its replacement exists.
            SceneManager.UnloadSceneAsync(c_bubbleTransition);
            CameraManager.Instance.Initialize(true);
        }

        public void Unload() {
            load = true;
        }

        public static void LoadTutorialScene() {
            SceneManager.LoadSceneAsync(c_tutorialScene);
        }

        public static void LoadMainMenuScene() {
            SceneManager.LoadSceneAsync(c_mainMenuScene);
        }

        public static void LoadYouDidiItScene() {
            SceneManager.LoadSceneAsync(c_youDidItScene);
        }

        public static void LoadSceneByName(VillageManager.LoadScene loadScene, System.Action OnSceneLoaded = null) {
            // The routine is hosted on DataManager's instance, so the load wait and the callback
            // stop if that object is destroyed or disabled before loading finishes.
            DataManager.Instance.StartCoroutine(LoadSceneByNameRoutine(loadScene, OnSceneLoaded));
        }

        public static IEnumerator LoadSceneByNameRoutine(VillageManager.LoadScene loadScene, System.Action OnSceneLoaded = null) {
            AsyncOperation asyncLoad = null;
            var currentScene = SceneManager.GetActiveScene();
            switch(loadScene) {
                case VillageManager.LoadScene.LoadingScene:
                asyncLoad = SceneManager.LoadSceneAsync(c_loadingScene);
                break;
                case VillageManager.LoadScene.VillageRegular:
                asyncLoad = SceneManager.LoadSceneAsync(c_villageScene);
                break;
                // VillageCave loads the same village scene as VillageRegular; the choice between
                // them is not passed to the loaded scene here.
                case VillageManager.LoadScene.VillageCave:
                asyncLoad = SceneManager.LoadSceneAsync(c_villageScene);
                break;
                case VillageManager.LoadScene.YouDidIt:
                asyncLoad = SceneManager.LoadSceneAsync(c_youDidItScene);
                break;
                case VillageManager.LoadScene.MasterScene:
                asyncLoad = SceneManager.LoadSceneAsync(c_masterScene);
                break;
                case VillageManager.LoadScene.Tutorial:
                asyncLoad = SceneManager.LoadSceneAsync(c_tutorialScene);
                break;
                case VillageManager.LoadScene.TutorialEnd:
                asyncLoad = SceneManager.LoadSceneAsync(c_tutorialEndScene);
                break;
                case VillageManager.LoadScene.MainMenu:
                asyncLoad = SceneManager.LoadSceneAsync(c_mainMenuScene);
                break;
				case VillageManager.LoadScene.FinalTower:
                asyncLoad = SceneManager.LoadSceneAsync(c_finalTower);
                break;
                case VillageManager.LoadScene.BubbleTransition:
                asyncLoad = SceneManager.LoadSceneAsync(c_bubbleTransition);
                break;
                case VillageManager.LoadScene.TavernIntro:
                asyncLoad = SceneManager.LoadSceneAsync(c_tavernIntro);
                break;
            }

            // Wait until the asynchronous scene fully loads
            while (!asyncLoad.isDone) {
                yield return null;
            }
            OnSceneLoaded?.Invoke();
        }
    }
}
