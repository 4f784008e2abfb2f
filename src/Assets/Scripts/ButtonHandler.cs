/*
 * Adds shared behaviour to a UI Selectable: image highlighting, an optional scale-and-tilt
 * animation, click and toggle sounds, selection tracking with UIManager, and optional hooks on
 * click. Pointer events and navigation events both go through Highlight and UIManager, so mouse
 * hover and controller selection look the same. Awake finds out whether the Selectable is a
 * Button, Toggle or Slider and wires the matching callback. OnEnable can select the element one
 * frame later. Input-mapping buttons register with UIManager while enabled, so SetButton can
 * refresh their sprite and label.
 */
using Rewired.Integration.UnityUI;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.U2D.Animation;
using LuckyTower;
using System.Collections;
using LuckyTower.UI;
using System;

[RequireComponent(typeof(Selectable))]
public class ButtonHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IButtonUpdater
{
    [SerializeField] private Animator m_animator;
    public Animator Animator => m_animator;
    /// <summary>
    /// Element that receives selection when this button is clicked; Click decides how, depending on
    /// whether it is active.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Selectable m_selectOnClick;

    [Header("Input Set")]
    [SerializeField] private bool m_isInputMapButtonField;
    public bool IsInputMapButtonField => m_isInputMapButtonField;
    [SerializeField] private InputMapperButtonSettings m_settings;
    public bool HighlightButton { get => m_highlight; set => m_highlight = value; }

    [SerializeField] private bool m_highlight = true;
    /// <summary>
    /// Every non-null image here is recoloured on highlight; null entries are skipped.
    /// </summary>
    public Image[] m_imagesToHighlight = new Image[1];
    [SerializeField] private Color m_highlightColor = new Color(0.8f, 0.6784f, 0.6784f, 1f);
    /// <summary>
    /// Removing the highlight always sets white, not each image's earlier colour.
    /// </summary>
    private Color m_standardColor = Color.white;
    [SerializeField] private bool m_playClickSound = true;
    [SerializeField] private bool m_addTilt;
    [SerializeField] private bool m_selectedOnEnable = false;
    /// <summary>
    /// Another button's Click sets this when the button was inactive at the time;
    /// HandleSelectOnEnable clears it once it really selects.
    /// </summary>
    [ReadOnly][SerializeField] private bool m_selectOnceOnEnable = false;
    public bool SelectOnceOnEnable { get => m_selectOnceOnEnable; set => m_selectOnceOnEnable = value; }

    [Header("Online Link")]
    [SerializeField] private bool m_goToWebpage;
    [SerializeField] private string m_link;

    public InputMapperButtonSettings Settings => m_settings;
    private TMP_Text m_text;
    public RewiredInputHandler.ButtonMapperActions ButtonType
    {
        get => m_settings.InputId;
        set => throw new System.NotImplementedException("No Button Type to set");
    }
    public SpriteResolver ButtonSprite
    {
        get => throw new System.NotImplementedException("No Sprite Resolver to get");
        set => throw new System.NotImplementedException("No Sprite Resolver to set");
    }
    public TMP_Text ButtonText
    {
        get => m_text;
        set => m_text = value;
    }
    public Color HighlightColor => m_highlightColor;
    private Selectable m_selectable;
    private SelectableTypes m_type;
    public SelectableTypes SelectableType => m_type;
    public enum SelectableTypes
    {
        Undefined,
        Button,
        Slider,
        Toggle
    }

    /// <summary>
    /// First child, which the tilt animation scales and rotates; with no children the tilt is
    /// skipped.
    /// </summary>
    private Transform m_contentContainer;
    private System.Action m_menuOpenAction;
    public System.Action OnClickAction;
    public System.Action OnSelectAction;
    public System.Action OnDeselectAction;
    /// <summary>
    /// True from the start of PointerEnter until PointerExit or disable, so enter and exit
    /// animations alternate and never repeat.
    /// </summary>
    private bool m_pointerOn;
    private Coroutine m_pointerRoutine;
    private void Awake()
    {
        if (!m_animator)
        {
            m_animator = GetComponent<Animator>();
        }
        if (transform.childCount > 0)
        {
            m_contentContainer = transform.GetChild(0);
        }

        // The lambda is kept in a field so OnDestroy can unsubscribe the same delegate instance; a
        // new lambda would not match.
        m_menuOpenAction = () => HandleSelectOnEnable();
        UIManager.Instance.OnMenuOpen += m_menuOpenAction;

        m_selectable = GetComponent<Selectable>();

        // Exact type comparison: a subclass of Button, Toggle or Slider leaves m_type Undefined
        // and gets no callback.
        if (m_selectable.GetType() == typeof(Button))
        {
            (m_selectable as Button).onClick.AddListener(Click);
            m_type = SelectableTypes.Button;
        }
        else if (m_selectable.GetType() == typeof(Toggle))
        {
            (m_selectable as Toggle).onValueChanged.AddListener(Toggle);
            m_type = SelectableTypes.Toggle;
        }
        else if (m_selectable.GetType() == typeof(Slider))
        {
            m_type = SelectableTypes.Slider;
        }

        m_text = m_settings.ButtonName;
        m_settings.ButtonImage = GetComponent<Image>();
    }

    private void OnEnable()
    {
        if (m_selectable != null)
        {
            // Selection is deferred through SelectAfterFrame rather than done here.
            if (m_selectedOnEnable || m_selectOnceOnEnable)
            {
                StartCoroutine(SelectAfterFrame());
            }
        }
        // Input-mapping buttons listen for input changes only while enabled; OnDisable unregisters
        // them.
        if (m_isInputMapButtonField)
        {
            RegisterToUIManager();
        }
    }

    private void OnDisable()
    {
        // The pointer flag is cleared before Highlight(false), so no exit animation starts. The
        // container's rotation and scale are reset directly instead.
        m_pointerOn = false;
        Highlight(false);
        if (m_pointerRoutine != null) StopCoroutine(m_pointerRoutine);
        if (m_contentContainer != null)
        {
            m_contentContainer.rotation = Quaternion.identity;
            m_contentContainer.localScale = new Vector3(1f, 1f, 1f);
        }

        if (m_isInputMapButtonField)
        {
            RemoveFromUIManager();
        }
    }

    private void OnDestroy()
    {
        OnClickAction = null;
        OnSelectAction = null;
        OnDeselectAction = null;
        UIManager.Instance.OnMenuOpen -= m_menuOpenAction;
    }

    IEnumerator SelectAfterFrame()
    {
        // yield return 0 waits one frame.
        yield return 0;
        HandleSelectOnEnable();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover counts as selection: it sets the same animator flag, highlight and UIManager
        // selection as OnSelect.
        if (m_animator) m_animator.SetBool("Selected", true);
        Highlight(true);
        UIManager.Instance.SelectElement(gameObject, true);
        OnSelectAction?.Invoke();
    }

    /// <summary>
    /// Timing is in units of f = 1/48 s (about 0.021 s) of unscaled time, so it also runs while
    /// Time.timeScale is 0. Scale goes from 1 to 0.95 over 3f (about 0.063 s), then from 0.95 to
    /// 1.15 over the next f, and is set to 1.1 once the loop passes 4f (about 0.083 s). Over the
    /// first 2f, rotation turns to 2–3 degrees times CoinFlipInt.
    /// </summary>
    IEnumerator PointerEnter()
    {
        m_pointerOn = true;
        var elapsed = 0f;
        float f = 1f / 48f;
        float end = 4f * f;
        Vector3 start = Vector3.one;
        Vector3 scaleA = new Vector3(.95f, .95f, 1f);
        Vector3 scaleB = new Vector3(1.15f, 1.15f, 1f);
        Vector3 scaleEnd = new Vector3(1.1f, 1.1f, 1f);
        var startRot = m_contentContainer.rotation;
        var endRot = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(2f, 3f) * UtilityFunctions.CoinFlipInt());
        m_contentContainer.localScale = new Vector3(1f, 1f, 1f);
        while (elapsed <= end)
        {
            elapsed += Time.unscaledDeltaTime;
            if (elapsed < 3f * f)
            {
                var t = elapsed / (3f * f);
                m_contentContainer.localScale = Vector3.Lerp(start, scaleA, t);
            }
            else if (elapsed < 4f * f)
            {
                var t = (elapsed - 3f * f) / f;
                m_contentContainer.localScale = Vector3.Lerp(scaleA, scaleB, t);
            }

            if (elapsed <= 2f *f)
            {
                var t = elapsed / (2f * f);
                m_contentContainer.rotation = Quaternion.Lerp(startRot, endRot, t);
            }

            yield return null;
        }
        m_contentContainer.localScale = scaleEnd;
    }

    /// <summary>
    /// Snaps the scale to 0.9, then eases scale back to 1 and rotation to identity over 4f (about
    /// 0.083 s) of unscaled time; Lerp clamps t above 1.
    /// </summary>
    IEnumerator PointerExit()
    {
        m_pointerOn = false;
        var elapsed = 0f;
        float f = 1f / 48f;
        float end = 4f * f;
        Vector3 start = new Vector3(.9f, .9f, 1f);
        Vector3 scaleEnd = Vector3.one;
        var startRot = m_contentContainer.rotation;
        var endRot = Quaternion.identity;
        m_contentContainer.localScale = start;
        while (elapsed <= end)
        {
            elapsed += Time.unscaledDeltaTime;
            var t = elapsed / end;
            m_contentContainer.localScale = Vector3.Lerp(start, scaleEnd, t);
            m_contentContainer.rotation = Quaternion.Lerp(startRot, endRot, t);
            yield return null;
        }
        m_contentContainer.localScale = scaleEnd;
        m_contentContainer.rotation = endRot;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Pointer exit does nothing while UIManager.RayCastActive is false, so the element stays
        // highlighted and selected.
        if (!UIManager.Instance.RayCastActive) return;
        if (m_animator) m_animator.SetBool("Selected", false);
        Highlight(false);
        UIManager.Instance.SelectElement(null, true);
        OnDeselectAction?.Invoke();
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (m_animator) m_animator.SetBool("Selected", true);
        Highlight(true);
        // UIManager is updated only when its current selection differs, and OnDeselect clears it
        // only while it still points here. Deselecting an old element therefore never clears a
        // newer one.
        if (UIManager.Instance.CurrentSelected != gameObject)
            UIManager.Instance.UpdateSelectedElement(gameObject, false);
        OnSelectAction?.Invoke();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (m_animator) m_animator.SetBool("Selected", false);
        Highlight(false);
        if (UIManager.Instance.CurrentSelected == gameObject)
            UIManager.Instance.UpdateSelectedElement(null, false);

        OnDeselectAction?.Invoke();
    }

    /// <summary>
    /// Called after enable and on every menu open. When RayCastActive is false or UIManager already
    /// has a selection, the button is selected fully and the one-shot flag is cleared. Otherwise it
    /// is only recorded as the last selected element, so the one-shot flag stays set for a later
    /// call.
    /// </summary>
    private void HandleSelectOnEnable()
    {
        if (!gameObject.activeInHierarchy) return;
        if (!m_selectedOnEnable && !m_selectOnceOnEnable) return;
        if (!UIManager.Instance.RayCastActive || UIManager.Instance.CurrentSelected != null)
        {
            m_selectOnceOnEnable = false;
            if (m_animator) m_animator.SetBool("Selected", true);
            Highlight(true);
            UIManager.Instance.SelectElement(gameObject, false);
        }
        else
        {
            UIManager.Instance.SetlastSelectedElement(gameObject);
        }
    }

    private void Click()
    {
        // If the target is active, it is selected directly when RayCastActive is false; otherwise
        // it is stored as the last selected element and the selection is cleared. If the target is
        // inactive, the selection is cleared and the target's handler is told to select itself
        // once when it is enabled.
        if (m_selectOnClick)
        {
            // Activate ELement
            if (m_selectOnClick.IsActive())
            {
                if (!UIManager.Instance.RayCastActive)
                {
                    UIManager.Instance.SelectElement(m_selectOnClick.gameObject, false);
                }
                else
                {
                    UIManager.Instance.SetlastSelectedElement(m_selectOnClick.gameObject);
                    UIManager.Instance.SelectElement(null, false);
                }
            }
            // Don't activate Element
            else
            {
                UIManager.Instance.SelectElement(null, false);
                var handler = m_selectOnClick.gameObject.GetComponent<ButtonHandler>();
                if (handler)
                {
                    handler.SelectOnceOnEnable = true;
                }
            }
        }

        if (m_isInputMapButtonField)
        {
            // Passes the settings bundle to listeners, which can read InputId and the label from
            // it.
            m_settings.OnClick?.Invoke(m_settings);
        }

        if (m_goToWebpage)
        {
            Application.OpenURL(m_link);
        }

        if (m_playClickSound) UIManager.Instance.PlayClickSound();

        // Clears the animator's Selected flag after a click, but leaves the highlight and the
        // UIManager selection as they are.
        if (m_animator) m_animator.SetBool("Selected", false);
        OnClickAction?.Invoke();
    }

    private void Toggle(bool on)
    {
        if (m_playClickSound) UIManager.Instance.PlayToggleSound();
    }

    private void Highlight(bool highlight)
    {
        if (highlight)
        {
            // Starts the enter animation only if it is not already running, and only when the
            // object is active, since a coroutine cannot start on an inactive object.
            if (!m_pointerOn && m_addTilt && m_contentContainer != null)
            {
                if (m_pointerRoutine != null) StopCoroutine(m_pointerRoutine);
                if (gameObject.activeInHierarchy)
                    m_pointerRoutine = StartCoroutine(PointerEnter());
            }

            if (m_highlight)
            {
                foreach (Image i in m_imagesToHighlight)
                {
                    if (i)
                        i.color = m_highlightColor;
                }
            }
        }
        else
        {
            // The exit animation needs m_pointerOn, so it only follows an enter animation.
            if (m_pointerOn && m_addTilt && m_contentContainer != null)
            {
                if (m_pointerRoutine != null) StopCoroutine(m_pointerRoutine);
                if (gameObject.activeInHierarchy)
                    m_pointerRoutine = StartCoroutine(PointerExit());
            }
            if (m_highlight)
            {
                foreach (Image i in m_imagesToHighlight)
                {
                    if (i)
                        i.color = m_standardColor;
                }
            }
        }
    }
    public void RegisterToUIManager()
    {
        if (UIManager.Instance != null)
            UIManager.Instance.ListenToInputChange(this);
    }

    public void RemoveFromUIManager()
    {
        if (UIManager.Instance != null)
            UIManager.Instance.StopListenForInputChange(this);
    }

    /// <summary>
    /// A buttonName such as "Jump#FF0000" splits into "Jump" and "FF0000": the label shows "Jump"
    /// coloured by "#FF0000". An unparsable colour, or a name with no '#', gives black text.
    /// </summary>
    public void SetButton(string spriteCategory, string spriteName, string buttonName)
    {
        m_settings.ButtonSprite.SetCategoryAndLabel(spriteCategory, spriteName);
        if (buttonName.Contains("#"))
        {
            var splits = buttonName.Split("#");
            buttonName = splits[0];
            m_text.color = ColorUtility.TryParseHtmlString("#" + splits[1], out Color col) ? col : Color.black;
        }
        else
        {
            m_text.color = Color.black;
        }
        m_text.text = buttonName;
    }
}
