// Stand-in for Rewired's InputMapper: listens (each frame, after the keys' edge) for an element of the context map's controller going down — keys, mouse buttons and joystick buttons held through UnityEngine.Input — and binds it to the action.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public sealed class InputMapper
    {
        static readonly List<InputMapper> s_listening = new List<InputMapper>();
        static readonly Action s_frameAction = PollAll;
        float m_timeLeft;
        bool m_awaitingConflictAnswer;

        public enum Status { Idle = 0, Listening = 1 }
        public enum ConflictResponse { Cancel = 0, Replace = 1, Add = 2, Ignore = 3 }

        public InputMapper() { }
        public Options options { get; set; } = new Options();
        public Status status { get; private set; }
        public Context mappingContext { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        /// <summary>Starts listening for the context; false if the context has no map.</summary>
        public bool Start(Context context)
        {
            if (status == Status.Listening) Stop();
            if (context == null || context.controllerMap == null) return false;
            mappingContext = context;
            status = Status.Listening;
            m_timeLeft = options.timeout;
            m_awaitingConflictAnswer = false;
            InputFrame.Ensure();
            if (!InputFrame.s_afterKeys.Contains(s_frameAction)) InputFrame.s_afterKeys.Add(s_frameAction);
            s_listening.Add(this);
            return true;
        }

        public void Stop()
        {
            if (status != Status.Listening) return;
            status = Status.Idle;
            m_awaitingConflictAnswer = false;
            s_listening.Remove(this);
            StoppedEvent?.Invoke(new StoppedEventData(this));
        }

        public void Cancel()
        {
            if (status != Status.Listening) return;
            Stop();
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null; StoppedEvent = null; ConflictFoundEvent = null;
        }

        static void PollAll() { foreach (InputMapper m in s_listening.ToList()) if (m.status == Status.Listening) m.Poll(); }

        void Poll()
        {
            if (m_awaitingConflictAnswer) return;
            if (options.timeout > 0f)
            {
                m_timeLeft -= Time.unscaledDeltaTime;
                if (m_timeLeft <= 0f) { Stop(); return; }
            }
            Controller controller = mappingContext.controllerMap.controller;
            if (controller == null) return;
            // Only keys and buttons that UnityEngine.Input reports through a KeyCode are polled,
            // and each is mapped as a Button element. Unlike Rewired, no axis (mouse movement, the
            // wheel or a joystick stick) can be bound here.
            foreach (KeyCode key in (KeyCode[])Enum.GetValues(typeof(KeyCode)))
            {
                if (key == KeyCode.None || !Input.GetKeyDown(key)) continue;
                if (!controller.TryElement(key, out int elementId, out string elementName)) continue;
                ModifierKeyFlags mods = ModifierKeyFlags.None;
                if (controller.type == ControllerType.Keyboard)
                {
                    bool isModifier = Modifier(key) != ModifierKeyFlags.None;
                    if (isModifier && !options.allowKeyboardModifierKeyAsPrimary) continue;
                    if (!isModifier && options.allowKeyboardKeysWithModifiers) mods = HeldModifiers();
                }
                ControllerPollingInfo info = new ControllerPollingInfo(controller, key);
                if (options.isElementAllowedCallback != null && !options.isElementAllowedCallback(info)) { if (status != Status.Listening) return; continue; }
                Map(new ElementAssignment(controller.type, ControllerElementType.Button, elementId, mappingContext.actionRange,
                    controller.type == ControllerType.Keyboard ? key : KeyCode.None, mods, mappingContext.actionId,
                    mappingContext.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive, false,
                    mappingContext.actionElementMapToReplace?.id ?? -1));
                return;
            }
        }

        void Map(ElementAssignment assignment)
        {
            ControllerMap map = mappingContext.controllerMap;
            List<ActionElementMap> conflicts = map.ElementAssignmentConflicts(assignment).ToList();
            if (conflicts.Count == 0 || ConflictFoundEvent == null) { Assign(assignment, conflicts, ConflictResponse.Replace); return; }
            m_awaitingConflictAnswer = true;
            bool answered = false;
            Action<ConflictResponse> respond = response =>
            {
                if (answered || status != Status.Listening) return;
                answered = true; m_awaitingConflictAnswer = false;
                if (response == ConflictResponse.Cancel) { Stop(); return; }
                Assign(assignment, conflicts, response);
            };
            // isProtected is always false in this stub. Rewired sets it when one of the
            // conflicting mappings is protected and cannot be replaced.
            ConflictFoundEvent(new ConflictFoundEventData(this, conflicts.Select(c => new ElementAssignmentConflictInfo(c)).ToList(), false, respond));
        }

        void Assign(ElementAssignment assignment, List<ActionElementMap> conflicts, ConflictResponse response)
        {
            ControllerMap map = mappingContext.controllerMap;
            if (response == ConflictResponse.Replace) foreach (ActionElementMap c in conflicts) map.DeleteElementMap(c.id);
            ActionElementMap aem = map.CreateElementMap(assignment);
            InputMappedEvent?.Invoke(new InputMappedEventData(this, aem));
            Stop();
        }

        static ModifierKeyFlags Modifier(KeyCode k)
        {
            switch (k)
            {
                case KeyCode.LeftShift: case KeyCode.RightShift: return ModifierKeyFlags.Shift;
                case KeyCode.LeftControl: case KeyCode.RightControl: return ModifierKeyFlags.Control;
                case KeyCode.LeftAlt: case KeyCode.RightAlt: case KeyCode.AltGr: return ModifierKeyFlags.Alt;
                case KeyCode.LeftCommand: case KeyCode.RightCommand: return ModifierKeyFlags.Command;
                default: return ModifierKeyFlags.None;
            }
        }
        static ModifierKeyFlags HeldModifiers()
        {
            ModifierKeyFlags f = ModifierKeyFlags.None;
            foreach (KeyCode k in new[] { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftCommand, KeyCode.RightCommand })
                if (Input.GetKey(k)) f |= Modifier(k);
            return f;
        }

        public sealed class Options
        {
            public float timeout { get; set; } = 5f;
            /// <summary>
            /// Never read in this stub, which polls no axes at all. In Rewired these two options
            /// keep mouse movement from being taken as the input to map.
            /// </summary>
            public bool ignoreMouseXAxis { get; set; } = true;
            public bool ignoreMouseYAxis { get; set; } = true;
            public bool allowKeyboardModifierKeyAsPrimary { get; set; }
            public bool allowKeyboardKeysWithModifiers { get; set; } = true;
            public Func<ControllerPollingInfo, bool> isElementAllowedCallback { get; set; }
        }

        public sealed class Context
        {
            public int actionId { get; set; }
            public ControllerMap controllerMap { get; set; }
            public AxisRange actionRange { get; set; } = AxisRange.Full;
            public ActionElementMap actionElementMapToReplace { get; set; }
        }

        public abstract class EventData
        {
            protected EventData(InputMapper inputMapper) { this.inputMapper = inputMapper; }
            public InputMapper inputMapper { get; }
        }
        public sealed class InputMappedEventData : EventData
        {
            internal InputMappedEventData(InputMapper m, ActionElementMap aem) : base(m) { actionElementMap = aem; }
            public ActionElementMap actionElementMap { get; }
        }
        public sealed class StoppedEventData : EventData { internal StoppedEventData(InputMapper m) : base(m) { } }
        public sealed class ConflictFoundEventData : EventData
        {
            internal ConflictFoundEventData(InputMapper m, IList<ElementAssignmentConflictInfo> conflicts, bool isProtected, Action<ConflictResponse> responseCallback)
                : base(m) { this.conflicts = conflicts; this.isProtected = isProtected; this.responseCallback = responseCallback; }
            public IList<ElementAssignmentConflictInfo> conflicts { get; }
            public bool isProtected { get; }
            public Action<ConflictResponse> responseCallback { get; }
        }
    }
}
