// Stands in for uGUI's controls: Selectable (selection and navigation), Navigation, SpriteState, Button, Toggle, ToggleGroup, Slider.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        [SerializeField] private Mode m_Mode;
        [SerializeField] private Selectable m_SelectOnUp, m_SelectOnDown, m_SelectOnLeft, m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }
        public static Navigation defaultNavigation { get { return new Navigation { m_Mode = Mode.Automatic }; } }
    }

    [Serializable]
    public struct SpriteState
    {
        [SerializeField] private Sprite m_HighlightedSprite, m_PressedSprite, m_SelectedSprite, m_DisabledSprite;
        public Sprite highlightedSprite { get { return m_HighlightedSprite; } set { m_HighlightedSprite = value; } }
        public Sprite pressedSprite { get { return m_PressedSprite; } set { m_PressedSprite = value; } }
        public Sprite selectedSprite { get { return m_SelectedSprite; } set { m_SelectedSprite = value; } }
        public Sprite disabledSprite { get { return m_DisabledSprite; } set { m_DisabledSprite = value; } }
    }

    /// <summary>A control that can be selected through the EventSystem and navigated to with move events.</summary>
    public partial class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> s_active = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] private SpriteState m_SpriteState;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
        /// <summary>True while this control is the EventSystem's selection.</summary>
        protected bool hasSelection { get; private set; }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                EventSystem es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        /// <summary>Interactable, and every CanvasGroup above it (up to one that ignores its parents) is too.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
            return true;
        }

        /// <summary>As a scene made in the editor: the graphic on the same object is the target.</summary>
        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }
        protected override void OnEnable() { if (!s_active.Contains(this)) s_active.Add(this); }
        protected override void OnDisable() { s_active.Remove(this); }

        /// <summary>Makes this the EventSystem's selected object.</summary>
        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: Navigate(eventData, FindSelectableOnRight()); break;
                case MoveDirection.Up: Navigate(eventData, FindSelectableOnUp()); break;
                case MoveDirection.Left: Navigate(eventData, FindSelectableOnLeft()); break;
                case MoveDirection.Down: Navigate(eventData, FindSelectableOnDown()); break;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive()) eventData.selectedObject = sel.gameObject;
        }

        public virtual Selectable FindSelectableOnLeft() { return FindFor(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, -1, 0); }
        public virtual Selectable FindSelectableOnRight() { return FindFor(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, 1, 0); }
        public virtual Selectable FindSelectableOnUp() { return FindFor(m_Navigation.selectOnUp, Navigation.Mode.Vertical, 0, 1); }
        public virtual Selectable FindSelectableOnDown() { return FindFor(m_Navigation.selectOnDown, Navigation.Mode.Vertical, 0, -1); }

        private Selectable FindFor(Selectable explicitTarget, Navigation.Mode axis, float dx, float dy)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            // The direction is taken along world axes here; Unity's Selectable first rotates it by
            // the control's transform.rotation, so a rotated control navigates along its own axes
            // there.
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(new Vector3(dx, dy, 0));
            return null;
        }

        /// <summary>The active, interactable control lying most nearly in the given world direction (Unity's scoring: dot / distance²).</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            float len = (float)Math.Sqrt(dir.x * dir.x + dir.y * dir.y + dir.z * dir.z);
            if (len == 0) return null;
            // Distances here run from pivot to pivot; Unity measures from the point where the
            // direction leaves this control's rect to the center of each candidate's rect, so
            // off-center pivots or large rects can lead it to pick a different control.
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable sel in s_active)
            {
                if (sel == this || sel == null || !sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
                Vector3 p = sel.transform.position;
                float vx = p.x - from.x, vy = p.y - from.y, vz = p.z - from.z;
                float dot = (dir.x * vx + dir.y * vy + dir.z * vz) / len;
                if (dot <= 0) continue;
                float score = dot / (vx * vx + vy * vy + vz * vz);
                if (score > bestScore) { bestScore = score; best = sel; }
            }
            return best;
        }
    }

    /// <summary>onClick runs on submit while active and interactable.</summary>
    public partial class Button : Selectable, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); } set { m_OnClick = value; } }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }

        /// <summary>
        /// Only onClick runs here; Unity's Button also plays its pressed state transition and
        /// starts a coroutine to fade back from it.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    /// <summary>An on/off control; setting isOn to a new value fires onValueChanged; a group keeps one on.</summary>
    public partial class Toggle : Selectable, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new ToggleEvent()); } set { m_OnValueChanged = value; } }
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); }
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    /// <summary>Keeps at most one of its toggles on.</summary>
    public partial class ToggleGroup : UIBehaviour
    {
        /// <summary>
        /// Nothing here turns a toggle on by itself: a group with allowSwitchOff false and no
        /// toggle on stays that way until one is set; Unity's ToggleGroup, in Start and OnEnable,
        /// turns on the first registered toggle in that case.
        /// </summary>
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // A toggle that was never registered with this group is accepted here; Unity's
            // ToggleGroup throws an ArgumentException for it before switching the others off.
            foreach (Toggle t in m_Toggles.ToArray())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() { return m_Toggles.Exists(t => t != null && t.isOn); }
    }

    /// <summary>A value between minValue and maxValue (rounded when wholeNumbers); a change fires onValueChanged.
    /// Left/right move events step it by 1 (wholeNumbers) or a tenth of the range, as in Unity.</summary>
    [RequireComponent(typeof(RectTransform))]
    public partial class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private Direction m_Direction = Direction.LeftToRight;
        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); } set { m_OnValueChanged = value; } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }
        public virtual float value { get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        private bool Horizontal { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft; } }
        private bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        private float StepSize { get { return m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f; } }

        private float ClampValue(float input)
        {
            // Reversed bounds are swapped here, unlike Unity's Mathf.Clamp(input, minValue,
            // maxValue): with minValue 1, maxValue 0 and input 0.5, this gives 0.5, where Unity
            // gives 1 because the input is below minValue.
            float lo = Math.Min(m_MinValue, m_MaxValue), hi = Math.Max(m_MinValue, m_MaxValue);
            float v = input < lo ? lo : input > hi ? hi : input;
            return m_WholeNumbers ? (float)Math.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) onValueChanged.Invoke(newValue);
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            switch (eventData.moveDir)
            {
                case MoveDirection.Left:
                    if (Horizontal && FindSelectableOnLeft() == null) Set(Reversed ? value + StepSize : value - StepSize, true); else base.OnMove(eventData);
                    break;
                case MoveDirection.Right:
                    if (Horizontal && FindSelectableOnRight() == null) Set(Reversed ? value - StepSize : value + StepSize, true); else base.OnMove(eventData);
                    break;
                case MoveDirection.Up:
                    if (!Horizontal && FindSelectableOnUp() == null) Set(Reversed ? value - StepSize : value + StepSize, true); else base.OnMove(eventData);
                    break;
                case MoveDirection.Down:
                    if (!Horizontal && FindSelectableOnDown() == null) Set(Reversed ? value + StepSize : value - StepSize, true); else base.OnMove(eventData);
                    break;
            }
        }

        // With automatic navigation the slider's own axis changes the value instead of leaving the slider.
        public override Selectable FindSelectableOnLeft() { return navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnLeft(); }
        public override Selectable FindSelectableOnRight() { return navigation.mode == Navigation.Mode.Automatic && Horizontal ? null : base.FindSelectableOnRight(); }
        public override Selectable FindSelectableOnUp() { return navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnUp(); }
        public override Selectable FindSelectableOnDown() { return navigation.mode == Navigation.Mode.Automatic && !Horizontal ? null : base.FindSelectableOnDown(); }
    }
}
