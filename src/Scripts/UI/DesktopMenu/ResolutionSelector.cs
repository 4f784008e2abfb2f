/*
 * Picks a screen resolution from a serialized list through a slider whose value is the list index,
 * with a confirm-or-revert step. Moving the slider while it is selected records a candidate and
 * shows a confirm button. Deselecting starts a five-second timer that snaps back to the committed
 * index. Confirming applies the resolution at once and opens a confirmation panel; its confirm
 * callback commits the index and saves it to the DataManager camera settings, while its revert
 * callback reapplies the old one. Initialize must run before use and returns early on repeat
 * calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LuckyTower.UI {
	public class ResolutionSelector : MonoBehaviour {
		[SerializeField] private MainMenuHandler m_mainMenuHandler;
		[SerializeField] private TMP_Text m_text;
		[SerializeField] private Slider m_slider;
		[SerializeField] private ButtonHandler m_confirmButton;
		[SerializeField] private ConfirmResolutionPanel m_confirmPanel;
		[SerializeField] private List<Resolution> m_resolutions;
		public enum AspectRatios { Four_Three, Five_Four, Sixteen_Nine, Sixteen_Ten, TwentyOne_Nine };
		[System.Serializable] public struct Resolution {
			[SerializeField] private AspectRatios m_aspectRatio;
			[SerializeField] private int m_width, m_height;
			public AspectRatios AspectRatio => m_aspectRatio;
			public int Width => m_width;
			public int Height => m_height;
			public Resolution(AspectRatios aspectRatios, int width, int height) {
				m_aspectRatio = aspectRatios;
				m_width = width;
				m_height = height;
			}
		}
		/// <summary>
		/// m_currentResolution is the committed index, and m_newResolution is the candidate waiting
		/// for confirmation.
		/// </summary>
		private int m_currentResolution, m_newResolution;
		private bool m_initialized = false;
		public Resolution CurrentResolution { get { return m_resolutions[m_currentResolution]; } }
		public bool InResolutionSelection { get; private set; }
		/// <summary>
		/// Relies on Unity's overloaded null check, so this becomes false once the panel object is
		/// destroyed.
		/// </summary>
		public bool PanelOpen { get { return m_panel != null; } }
		public ButtonHandler ConfirmButton { get { return m_confirmButton; } }
		private void Awake() => Initialize();
		public void Initialize() {
			if (m_initialized) return;
			// On failure the selector stays uninitialized, and a later Initialize call will try
			// again.
			if (!m_mainMenuHandler && !UtilityFunctions.TryGetComponentInParent(gameObject, out m_mainMenuHandler)) {
				DebugX.LogError("resolution selector init failed. No MainMenuHandler found", DebugX.Team.All, null);
				return;
			}
			m_slider.wholeNumbers = true;
			m_slider.minValue = 0;
			// One slider step per list entry; with N entries the range is 0 to N-1.
			m_slider.maxValue = m_resolutions.Count - 1;
			m_slider.onValueChanged.AddListener(delegate (float x) {
				OnSlide((int)x);
			});
			m_slider.GetComponent<ButtonHandler>().OnSelectAction += delegate () {
				OnSelectSlider();
			};
			m_slider.GetComponent<ButtonHandler>().OnDeselectAction += delegate () {
				OnDeselectSlider();
			};
			m_confirmButton.OnClickAction += delegate () {
				OnSetResolution();
			};
			// The saved aspect ratio and height are read only after the main menu handler finishes
			// initializing. First throws if no entry matches both values, and width is not
			// compared.
			UtilityFunctions.WaitUntil(
				delegate () { return m_mainMenuHandler.Initialized; },
				delegate () {
					m_currentResolution = m_resolutions.IndexOf(m_resolutions.First(r => r.AspectRatio == DataManager.Instance.CameraSettings.AspectRatio && 
						r.Height == DataManager.Instance.CameraSettings.ScreenHeight));
					m_slider.value = m_currentResolution;
				}, this);
			m_initialized = true;
		}
		public bool CloseConfirmPanel(bool revertResolution) {
			if (!m_panel) return false;
			m_panel.ClosePanel(revertResolution);
			return true;
		}
		public void ConfirmSliderPosition() {
			OnSetResolution();
		}
		public void RevertSliderPosition() {
			if (m_resetRoutine != null) StopCoroutine(m_resetRoutine);
			m_slider.value = m_currentResolution;
			m_resetRoutine = null;
			InResolutionSelection = false;
			m_confirmButton.gameObject.SetActive(false);
		}
		/// <summary>
		/// Keeps the current full-screen mode and changes only the size.
		/// </summary>
		private void SetResolution(Resolution resolution) {
			Screen.SetResolution(resolution.Width, resolution.Height, Screen.fullScreenMode);
		}
		private string GetRatioString(AspectRatios ratio) {
			switch (ratio) {
				case AspectRatios.Four_Three:
					return "4:3";
				case AspectRatios.Five_Four:
					return "5:4";
				case AspectRatios.Sixteen_Nine:
					return "16:9";
				case AspectRatios.Sixteen_Ten:
					return "16:10";
				case AspectRatios.TwentyOne_Nine:
					return "21:9";
			}
			return "unkown aspect ratio";
		}
		private IEnumerator WaitForReset() {
			// Counts unscaled time, so the five seconds pass even when the time scale is zero.
			for (float t = 0; t < 5f; t += Time.unscaledDeltaTime) yield return null;
			m_slider.value = m_currentResolution;
			m_resetRoutine = null;
			InResolutionSelection = false;
			m_confirmButton.gameObject.SetActive(false);
		}
		#region Event Methods
		private bool m_sliderSelected = false;
		private Coroutine m_resetRoutine;
		private ConfirmResolutionPanel m_panel;
		private void OnSelectSlider() {
			m_sliderSelected = true;
			if (m_resetRoutine != null) {
				StopCoroutine(m_resetRoutine);
				m_resetRoutine = null;
			}
		}
		private void OnDeselectSlider() {
			m_sliderSelected = false;
			// The timer starts only when there is an unconfirmed choice (the confirm button is
			// showing) and no timer is already running.
			if (m_resetRoutine != null || !m_confirmButton.gameObject.activeSelf) return;
			m_resetRoutine = StartCoroutine(WaitForReset());
		}
		private void OnSlide(int value) {
			m_text.text = string.Format("{0}\n {1} x {2}", GetRatioString(m_resolutions[value].AspectRatio), m_resolutions[value].Width, m_resolutions[value].Height);
			// The label always follows the slider, but only user-driven moves while it is selected
			// become a candidate. Values set in code, as in Initialize or a revert, just refresh
			// the text.
			if (!m_sliderSelected) return;
			InResolutionSelection = true;
			m_newResolution = value;
			m_confirmButton.gameObject.SetActive(true);
		}
		private void OnSetResolution() {
			// The candidate is applied before the panel opens, so the player sees it while
			// deciding.
			SetResolution(m_resolutions[m_newResolution]);
			// In build index 1 the panel goes under the menu handler; in other scenes it goes
			// under the handler's parent.
			m_panel = Instantiate(m_confirmPanel, SceneManager.GetActiveScene().buildIndex == 1 ? m_mainMenuHandler.transform :
				m_mainMenuHandler.transform.parent);
			m_panel.OnConfirmAction += delegate (Animator x, string y) {
				OnConfirmResolution(x, y);
			};
			m_panel.OnRevertAction += delegate (Animator x, string y) {
				OnRevertResolution(x, y);
			};
			m_confirmButton.gameObject.SetActive(false);
			if (m_resetRoutine != null) {
				StopCoroutine(m_resetRoutine);
				m_resetRoutine = null;
			}
		}
		private void OnConfirmResolution(Animator a, string s) {
			InResolutionSelection = false;
			m_currentResolution = m_newResolution;
			// Focus returns to the slider once the panel's animator finishes state s. skipIfNull
			// is set when no animator is passed, since the condition reads a.
			UtilityFunctions.WaitUntil(delegate () {
				return a.GetCurrentAnimatorStateInfo(0).IsName(s) && a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
			}, delegate () {
				UIManager.Instance.SelectElement(m_slider.gameObject, false);
			}, this, skipIfNull:a == null);
			// Only a confirmed choice is written to the saved camera settings; a revert leaves
			// them untouched.
			DataManager.Instance.CameraSettings.AspectRatio = m_resolutions[m_currentResolution].AspectRatio;
			DataManager.Instance.CameraSettings.ScreenWidth = m_resolutions[m_currentResolution].Width;
			DataManager.Instance.CameraSettings.ScreenHeight = m_resolutions[m_currentResolution].Height;
		}
		private void OnRevertResolution(Animator a, string s) {
			InResolutionSelection = false;
			m_slider.value = m_currentResolution;
			SetResolution(m_resolutions[m_currentResolution]);
			UtilityFunctions.WaitUntil(delegate () {
				return a.GetCurrentAnimatorStateInfo(0).IsName(s) && a.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
			}, delegate () {
				UIManager.Instance.SelectElement(m_slider.gameObject, false);
			}, this, skipIfNull: a == null);
		}
		#endregion
	}
}
