// Stand-in for Rewired's data objects (controller maps, element maps, actions, categories, layouts, behaviors, save data, layout manager); maps and behaviors round-trip through JSON (System.Text.Json).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Rewired
{
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum Pole { Positive = 0, Negative = 1 }
    [Flags] public enum ModifierKeyFlags { None = 0, Control = 1, Alt = 2, Shift = 4, Command = 8 }

    public sealed class InputAction
    {
        internal InputAction(int id, string descriptiveName, int categoryId)
        { this.id = id; this.descriptiveName = descriptiveName; this.categoryId = categoryId; }
        public int id { get; }
        public string descriptiveName { get; }
        public int categoryId { get; }
    }

    /// <summary>A map category; the user may remap it when the editor data holds default maps of it (what play registers).</summary>
    public sealed class InputMapCategory
    {
        internal InputMapCategory(int id, string name) { this.id = id; this.name = name; }
        public int id { get; }
        public string name { get; }
        /// <summary>
        /// This stub works it out from whether any default map of the category is registered; in
        /// Rewired it is the category's User Assignable setting from the Rewired Editor.
        /// </summary>
        public bool userAssignable => ReInput.mapping.m_defaultMaps.Exists(m => m.categoryId == id);
    }

    public sealed class InputLayout
    {
        internal InputLayout(int id, string name) { this.id = id; this.name = name; }
        public int id { get; }
        public string name { get; }
    }

    /// <summary>An input behavior with Rewired's default values; ToJsonString/ImportJsonString round-trip them.</summary>
    public sealed class InputBehavior
    {
        internal InputBehavior(int id, string name) { this.id = id; this.name = name; }
        public int id { get; private set; }
        public string name { get; set; }
        public float joystickAxisSensitivity { get; set; } = 1f;
        public bool digitalAxisSimulation { get; set; } = true;
        public float digitalAxisGravity { get; set; } = 3f;
        public float digitalAxisSensitivity { get; set; } = 3f;
        public float mouseXYAxisSensitivity { get; set; } = 1f;
        public float buttonDeadZone { get; set; } = 0.5f;
        public float buttonDoublePressSpeed { get; set; } = 0.3f;
        public float buttonShortPressTime { get; set; } = 0.25f;
        public float buttonLongPressTime { get; set; } = 1f;

        sealed class Dto
        {
            public int id { get; set; } public string name { get; set; }
            public float joystickAxisSensitivity { get; set; } public bool digitalAxisSimulation { get; set; }
            public float digitalAxisGravity { get; set; } public float digitalAxisSensitivity { get; set; }
            public float mouseXYAxisSensitivity { get; set; } public float buttonDeadZone { get; set; }
            public float buttonDoublePressSpeed { get; set; } public float buttonShortPressTime { get; set; } public float buttonLongPressTime { get; set; }
        }

        /// <summary>
        /// Only the id, the name and these nine settings are written and read back; Rewired's
        /// behavior has more settings, such as digitalAxisSnap and mouseXYAxisMode, which this stub
        /// lacks.
        /// </summary>
        public string ToJsonString()
        {
            return JsonSerializer.Serialize(new Dto
            {
                id = id, name = name, joystickAxisSensitivity = joystickAxisSensitivity, digitalAxisSimulation = digitalAxisSimulation,
                digitalAxisGravity = digitalAxisGravity, digitalAxisSensitivity = digitalAxisSensitivity, mouseXYAxisSensitivity = mouseXYAxisSensitivity,
                buttonDeadZone = buttonDeadZone, buttonDoublePressSpeed = buttonDoublePressSpeed, buttonShortPressTime = buttonShortPressTime, buttonLongPressTime = buttonLongPressTime,
            });
        }

        /// <summary>Takes the values from JSON written by ToJsonString (the id stays); false if the text is not such JSON.</summary>
        public bool ImportJsonString(string jsonString)
        {
            Dto d;
            try { d = JsonSerializer.Deserialize<Dto>(jsonString ?? ""); } catch (JsonException) { return false; }
            if (d == null) return false;
            name = d.name ?? name; joystickAxisSensitivity = d.joystickAxisSensitivity; digitalAxisSimulation = d.digitalAxisSimulation;
            digitalAxisGravity = d.digitalAxisGravity; digitalAxisSensitivity = d.digitalAxisSensitivity; mouseXYAxisSensitivity = d.mouseXYAxisSensitivity;
            buttonDeadZone = d.buttonDeadZone; buttonDoublePressSpeed = d.buttonDoublePressSpeed; buttonShortPressTime = d.buttonShortPressTime; buttonLongPressTime = d.buttonLongPressTime;
            return true;
        }
    }

    /// <summary>One binding in a controller map: an element of the controller (a key, a button, an axis) to an action.</summary>
    public sealed class ActionElementMap
    {
        static int s_nextId = 1;
        internal ActionElementMap(ControllerMap map, ElementAssignment a, int id)
        {
            controllerMap = map; this.id = id > 0 ? id : s_nextId++; if (this.id >= s_nextId) s_nextId = this.id + 1;
            actionId = a.actionId; elementType = a.elementType; elementIdentifierId = a.elementIdentifierId; axisRange = a.axisRange;
            keyCode = a.keyboardKey; modifierKeyFlags = a.modifierKeyFlags; axisContribution = a.axisContribution; invert = a.invert;
            if (map.controllerType == ControllerType.Keyboard && keyCode == KeyCode.None) keyCode = (KeyCode)elementIdentifierId;
            if (map.controllerType == ControllerType.Keyboard && elementIdentifierId == 0) elementIdentifierId = (int)keyCode;
        }
        public int id { get; }
        public ControllerMap controllerMap { get; internal set; }
        public int actionId { get; }
        public ControllerElementType elementType { get; }
        public int elementIdentifierId { get; }
        public AxisRange axisRange { get; }
        public KeyCode keyCode { get; }
        public ModifierKeyFlags modifierKeyFlags { get; }
        public Pole axisContribution { get; }
        public bool invert { get; }
        public string elementIdentifierName
        {
            get
            {
                Controller c = controllerMap?.controller;
                if (c != null) return c.ElementName(elementIdentifierId, keyCode);
                return controllerMap != null && controllerMap.controllerType == ControllerType.Keyboard ? ReInput.controllers.Keyboard.ElementName(elementIdentifierId, keyCode)
                    : controllerMap != null && controllerMap.controllerType == ControllerType.Mouse ? ReInput.controllers.Mouse.ElementName(elementIdentifierId, keyCode)
                    : "Button " + elementIdentifierId;
            }
        }
        internal ElementAssignment ToAssignment()
        {
            return new ElementAssignment(controllerMap.controllerType, elementType, elementIdentifierId, axisRange, keyCode, modifierKeyFlags, actionId, axisContribution, invert, id);
        }
        /// <summary>Same element of the controller (and same key with the same modifiers on a keyboard), overlapping direction.</summary>
        internal bool SameElement(ElementAssignment a)
        {
            if (elementType != a.elementType) return false;
            if (controllerMap.controllerType == ControllerType.Keyboard)
            {
                KeyCode k = a.keyboardKey != KeyCode.None ? a.keyboardKey : (KeyCode)a.elementIdentifierId;
                return keyCode == k && modifierKeyFlags == a.modifierKeyFlags;
            }
            if (elementIdentifierId != a.elementIdentifierId) return false;
            return elementType == ControllerElementType.Button || axisRange == AxisRange.Full || a.axisRange == AxisRange.Full || axisRange == a.axisRange;
        }
    }

    public struct ElementAssignment
    {
        public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey,
            ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert)
            : this(type, elementType, elementIdentifierId, axisRange, keyboardKey, modifierKeyFlags, actionId, axisContribution, invert, -1) { }
        public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyboardKey,
            ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId)
        {
            this.type = type; this.elementType = elementType; this.elementIdentifierId = elementIdentifierId; this.axisRange = axisRange;
            this.keyboardKey = keyboardKey; this.modifierKeyFlags = modifierKeyFlags; this.actionId = actionId;
            this.axisContribution = axisContribution; this.invert = invert; this.elementMapId = elementMapId;
        }
        public ControllerType type;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
        public int elementMapId;
    }

    /// <summary>The element the InputMapper saw go down while listening.</summary>
    public struct ControllerPollingInfo
    {
        internal ControllerPollingInfo(Controller controller, KeyCode key) { keyboardKey = controller.type == ControllerType.Keyboard ? key : KeyCode.None; }
        /// <summary>
        /// Only the keyboard key is kept; Rewired's polling info also gives the controller, the
        /// element type, the element identifier and the axis pole.
        /// </summary>
        public KeyCode keyboardKey { get; }
    }

    public sealed class ElementAssignmentConflictInfo
    {
        internal ElementAssignmentConflictInfo(ActionElementMap existing) { actionId = existing.actionId; }
        public int actionId { get; }
        public InputAction action => ReInput.mapping.GetAction(actionId);
    }

    /// <summary>A controller map: the bindings of one controller in one category and layout.</summary>
    public sealed class ControllerMap
    {
        static int s_nextId = 1;
        readonly List<ActionElementMap> m_elements = new List<ActionElementMap>();
        Controller m_controller;

        /// <summary>Stand-in: an empty map (play or a test fills it with CreateElementMap and registers it with mapping.SetDefaultMap).</summary>
        public ControllerMap(ControllerType controllerType, int categoryId, int layoutId)
        { id = s_nextId++; this.controllerType = controllerType; this.categoryId = categoryId; this.layoutId = layoutId; enabled = true; }

        public int id { get; }
        public ControllerType controllerType { get; }
        public int controllerId => m_controller?.id ?? 0;
        public int categoryId { get; }
        public int layoutId { get; }
        public bool enabled { get; set; }
        public Guid hardwareGuid { get; internal set; }
        public Controller controller => m_controller ?? ReInput.controllers.GetController(controllerType, 0);
        public IEnumerable<ActionElementMap> AllMaps => m_elements.ToList();

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId) { return m_elements.Where(e => e.actionId == actionId).ToList(); }
        public bool DeleteElementMap(int elementMapId) { return m_elements.RemoveAll(e => e.id == elementMapId) > 0; }

        /// <summary>Adds a binding; with an elementMapId of an existing binding, that binding is replaced.</summary>
        public ActionElementMap CreateElementMap(ElementAssignment elementAssignment)
        {
            if (elementAssignment.elementMapId > 0) m_elements.RemoveAll(e => e.id == elementAssignment.elementMapId);
            ActionElementMap aem = new ActionElementMap(this, elementAssignment, elementAssignment.elementMapId);
            m_elements.Add(aem);
            return aem;
        }

        public bool DoesElementAssignmentConflict(ActionElementMap elementMap)
        {
            if (elementMap == null) return false;
            ElementAssignment a = elementMap.ToAssignment();
            return m_elements.Any(e => e != elementMap && e.id != elementMap.id && e.SameElement(a));
        }
        internal IEnumerable<ActionElementMap> ElementAssignmentConflicts(ElementAssignment a)
        {
            return m_elements.Where(e => e.id != a.elementMapId && e.SameElement(a)).ToList();
        }

        internal void AttachTo(Controller c) { m_controller = c; if (c != null) hardwareGuid = c.hardwareTypeGuid; }

        internal ControllerMap Clone()
        {
            ControllerMap m = new ControllerMap(controllerType, categoryId, layoutId) { enabled = enabled, hardwareGuid = hardwareGuid };
            m.m_controller = m_controller;
            foreach (ActionElementMap e in m_elements) m.m_elements.Add(new ActionElementMap(m, e.ToAssignment(), -1));
            return m;
        }

        sealed class ElementDto
        {
            public int actionId { get; set; } public int elementType { get; set; } public int elementIdentifierId { get; set; }
            public int axisRange { get; set; } public int keyCode { get; set; } public int modifierKeyFlags { get; set; }
            public int axisContribution { get; set; } public bool invert { get; set; }
        }
        sealed class MapDto
        {
            public int controllerType { get; set; } public string hardwareGuid { get; set; } public int categoryId { get; set; }
            public int layoutId { get; set; } public bool enabled { get; set; } public List<ElementDto> elements { get; set; }
        }

        public string ToJsonString()
        {
            return JsonSerializer.Serialize(new MapDto
            {
                controllerType = (int)controllerType, hardwareGuid = hardwareGuid.ToString(), categoryId = categoryId, layoutId = layoutId, enabled = enabled,
                elements = m_elements.Select(e => new ElementDto
                {
                    actionId = e.actionId, elementType = (int)e.elementType, elementIdentifierId = e.elementIdentifierId, axisRange = (int)e.axisRange,
                    keyCode = (int)e.keyCode, modifierKeyFlags = (int)e.modifierKeyFlags, axisContribution = (int)e.axisContribution, invert = e.invert,
                }).ToList(),
            });
        }

        /// <summary>A map from JSON written by ToJsonString; null if the text is not such JSON or is for another controller type.</summary>
        public static ControllerMap CreateFromJson(ControllerType controllerType, string jsonString)
        {
            MapDto d;
            try { d = JsonSerializer.Deserialize<MapDto>(jsonString ?? ""); } catch (JsonException) { return null; }
            if (d == null || d.controllerType != (int)controllerType) return null;
            ControllerMap m = new ControllerMap(controllerType, d.categoryId, d.layoutId) { enabled = d.enabled };
            if (Guid.TryParse(d.hardwareGuid, out Guid g)) m.hardwareGuid = g;
            foreach (ElementDto e in d.elements ?? new List<ElementDto>())
                m.CreateElementMap(new ElementAssignment(controllerType, (ControllerElementType)e.elementType, e.elementIdentifierId, (AxisRange)e.axisRange,
                    (KeyCode)e.keyCode, (ModifierKeyFlags)e.modifierKeyFlags, e.actionId, (Pole)e.axisContribution, e.invert));
            return m;
        }
    }

    public sealed class ControllerMapSaveData
    {
        internal ControllerMapSaveData(ControllerMap map) { this.map = map; }
        public ControllerMap map { get; }
    }

    public sealed class PlayerSaveData
    {
        readonly List<ControllerMapSaveData> m_maps;
        readonly List<InputBehavior> m_behaviors;
        internal PlayerSaveData(List<ControllerMapSaveData> maps, List<InputBehavior> behaviors) { m_maps = maps; m_behaviors = behaviors; }
        public IEnumerable<ControllerMapSaveData> AllControllerMapSaveData => m_maps;
    }

    /// <summary>Rewired's layout manager: Apply() enables, in the player's maps, the layouts that the enabled rule sets name
    /// (loading the default map where the player has none) and disables the other layouts of the same controller type and category.</summary>
    public sealed class ControllerMapLayoutManager
    {
        readonly Player m_player;
        internal ControllerMapLayoutManager(Player player) { m_player = player; }
        public bool enabled { get; set; } = true;
        public List<RuleSet> ruleSets { get; } = new List<RuleSet>();

        public void Apply()
        {
            if (!enabled) return;
            foreach (RuleSet set in ruleSets)
            {
                if (set == null || !set.enabled) continue;
                foreach (Rule rule in set.rules)
                {
                    foreach (Controller c in m_player.controllers.Controllers.Where(x => x.type == rule.controllerType).ToList())
                    {
                        IEnumerable<int> categories = rule.categoryId >= 0 ? new[] { rule.categoryId }
                            : m_player.controllers.maps.GetAllMaps(c.type).Where(m => m.controllerId == c.id).Select(m => m.categoryId).Distinct().ToList();
                        foreach (int cat in categories)
                        {
                            if (m_player.controllers.maps.GetMap(c.type, c.id, cat, rule.layoutId) == null) m_player.controllers.maps.LoadMap(c.type, c.id, cat, rule.layoutId);
                            foreach (ControllerMap m in m_player.controllers.maps.GetAllMaps(c.type))
                                if (m.controllerId == c.id && m.categoryId == cat) m.enabled = m.layoutId == rule.layoutId;
                        }
                    }
                }
            }
        }

        public sealed class RuleSet
        {
            public bool enabled { get; set; } = true;
            public List<Rule> rules { get; } = new List<Rule>();
        }

        /// <summary>Enable this layout for the controller type, in one category (or all: -1).</summary>
        public sealed class Rule
        {
            internal Rule(ControllerType controllerType, int categoryId, int layoutId) { this.controllerType = controllerType; this.categoryId = categoryId; this.layoutId = layoutId; }
            public ControllerType controllerType { get; }
            public int categoryId { get; }
            public int layoutId { get; }
        }
    }
}
