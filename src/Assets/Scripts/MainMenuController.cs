/*
 * Drives the menu's exits: the start button and LoadMainMenu each run a coroutine that resets time
 * to normal speed, fades the screen out through SceneFadeManager and then asks SceneLoader for the
 * next scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace LuckyTower {
    public class MainMenuController : MonoBehaviour {

        [SerializeField]
        private Button m_startButton;

        [SerializeField]
        private Toggle m_seedToggle;

        [SerializeField]
        private TMP_InputField m_seedField;

        private GoogleForm m_googleForm;

        private void Awake() {
            m_startButton.onClick.AddListener(() => StartButton() );
        }

        private void Start() {
            m_googleForm = GetComponent<GoogleForm>();
        }

        private void StartButton() {
            StartCoroutine(StartGameFade());
        }

        public void LoadMainMenu() {
            StartCoroutine(LoadMainMenuFade());
        }

        IEnumerator LoadMainMenuFade()
        {
            // WaitForSeconds counts scaled time, so a game left paused at time scale zero would
            // never reach the load without this reset.
            Time.timeScale = 1;
            SceneFadeManager.Instance.FadeOut(0.5f);
            yield return new WaitForSeconds(0.5f);
            SceneLoader.LoadMainMenuScene();

        }
        IEnumerator StartGameFade() {
            Time.timeScale = 1;
            SceneFadeManager.Instance.FadeOut(0.5f);
            // Waits one second, twice the half-second fade, so the screen stays fully dark for a
            // moment before the master scene loads.
            yield return new WaitForSeconds(1);
            SceneLoader.LoadMasterScene();
        }
    }
}
