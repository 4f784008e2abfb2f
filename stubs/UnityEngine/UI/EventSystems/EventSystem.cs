// Stands in for UnityEngine.EventSystems: EventSystem (selection), event data, handler interfaces, ExecuteEvents, UIBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() { m_Used = false; }
        public virtual void Use() { m_Used = true; }
    }

    public class BaseEventData : AbstractEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            // Made with a null EventSystem, this data reads a null selection and ignores sets
            // here; Unity's BaseEventData goes straight to its EventSystem and would throw a
            // NullReferenceException.
            get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
            set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    /// <summary>Sends an event to the components of a GameObject that implement the handler interface.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, e) => h.OnMove((AxisEventData)e);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, e) => h.OnCancel(e);

        /// <summary>Calls the function on every enabled component of target that implements T; true if any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            foreach (T handler in target.GetComponents<T>())
            {
                if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
                // An exception thrown by a handler leaves this loop and reaches the caller, and
                // the remaining handlers are skipped; Unity's ExecuteEvents catches it, logs it
                // with Debug.LogException and goes on to the next handler.
                functor(handler, eventData);
                any = true;
            }
            return any;
        }
    }

    /// <summary>Keeps the selected UI object and tells the old and new selection (OnDeselect/OnSelect).
    /// Unity's input modules feed it from the devices; here play and tests call SendMove/SendSubmit/SendCancel.</summary>
    public partial class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();
        [SerializeField] private GameObject m_FirstSelected;
        [SerializeField] private bool m_sendNavigationEvents = true;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        /// <summary>The first enabled EventSystem (the latest one set as current).</summary>
        public static EventSystem current
        {
            get { return s_systems.Count > 0 ? s_systems[0] : null; }
            set { int i = s_systems.IndexOf(value); if (i > 0) { s_systems.RemoveAt(i); s_systems.Insert(0, value); } }
        }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected != null ? m_CurrentSelected : null; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable() { s_systems.Remove(this); s_systems.Add(this); }
        protected override void OnDisable() { s_systems.Remove(this); }
        protected override void Start() { if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                GameObject old = m_CurrentSelected;
                m_CurrentSelected = selected;
                if (old != null) ExecuteEvents.Execute(old, pointer, ExecuteEvents.deselectHandler);
                if (selected != null) ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        /// <summary>Stand-in entry point (Unity's input module does this): moves the selection in a direction.</summary>
        public bool SendMove(MoveDirection direction)
        {
            if (!m_sendNavigationEvents || currentSelectedGameObject == null) return false;
            var data = new AxisEventData(this) { moveDir = direction, moveVector = DirectionVector(direction) };
            return ExecuteEvents.Execute(currentSelectedGameObject, data, ExecuteEvents.moveHandler);
        }

        /// <summary>Stand-in entry point: submit on the selected object (clicks a Button, flips a Toggle).</summary>
        public bool SendSubmit()
        {
            if (!m_sendNavigationEvents || currentSelectedGameObject == null) return false;
            return ExecuteEvents.Execute(currentSelectedGameObject, new BaseEventData(this), ExecuteEvents.submitHandler);
        }

        /// <summary>Stand-in entry point: cancel on the selected object.</summary>
        public bool SendCancel()
        {
            if (!m_sendNavigationEvents || currentSelectedGameObject == null) return false;
            return ExecuteEvents.Execute(currentSelectedGameObject, new BaseEventData(this), ExecuteEvents.cancelHandler);
        }

        private static Vector2 DirectionVector(MoveDirection d)
        {
            switch (d)
            {
                case MoveDirection.Left: return new Vector2(-1, 0);
                case MoveDirection.Right: return new Vector2(1, 0);
                case MoveDirection.Up: return new Vector2(0, 1);
                case MoveDirection.Down: return new Vector2(0, -1);
                default: return new Vector2(0, 0);
            }
        }
    }
}
