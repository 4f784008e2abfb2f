// Stand-in for Rewired's runtime (ReInput, Player, controllers): input comes from what `play` or a test presses (Player.Press/Hold/Release) and from keys held through UnityEngine.Input that the player's enabled keyboard/mouse/joystick maps bind to actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }

    /// <summary>
    /// Rewired's entry point. Always ready (there is no InputManager object to wait for). One player (id 0), the keyboard and
    /// the mouse; no joystick is connected. Editor data (actions, categories, layouts,
    /// layout rule sets) is read from the game's generated RewiredConsts by reflection; default controller maps are those
    /// that play or a test registers with mapping.SetDefaultMap (an empty map otherwise). Frame edges come from
    /// EngineLoop.s_frameStartHooks, after the keys' (see InputFrame in UnityEngine/Input.cs).
    /// </summary>
    public static partial class ReInput
    {
        static readonly Action s_frameAction = BeginFrame;
        static UserDataStore s_userDataStore;
        static readonly HashSet<UserDataStore> s_initializedStores = new HashSet<UserDataStore>();

        public static bool isReady { get { Ensure(); return true; } }
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static readonly MappingHelper mapping = new MappingHelper();
        /// <summary>
        /// Nothing in this stub raises these two events, since no joystick ever connects. Rewired
        /// raises them when a controller connects or disconnects.
        /// </summary>
        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        /// <summary>The scene's UserDataStore (the component that Rewired's InputManager would hold); found on first use and
        /// initialized then (OnInitialize), as Rewired does when it starts.</summary>
        public static UserDataStore userDataStore
        {
            get
            {
                if (!(s_userDataStore is object) || !s_userDataStore)
                {
                    s_userDataStore = UnityEngine.Object.FindObjectOfType<UserDataStore>();
                    if (s_userDataStore is object && s_initializedStores.Add(s_userDataStore)) s_userDataStore.StandInInitialize();
                }
                return s_userDataStore;
            }
        }

        /// <summary>Back to the start: no actions held, the player's maps and the joysticks gone, the data store forgotten.</summary>
        public static void Reset()
        {
            players.ResetAll();
            controllers.ResetAll();
            mapping.ResetAll();
            s_userDataStore = null;
            s_initializedStores.Clear();
        }

        internal static void Ensure()
        {
            InputFrame.Ensure();
            if (!InputFrame.s_afterKeys.Contains(s_frameAction)) InputFrame.s_afterKeys.Add(s_frameAction);
        }

        static void BeginFrame() { players.BeginFrame(); }

        public sealed class PlayerHelper
        {
            readonly List<Player> m_players = new List<Player>();
            Player m_system;
            internal PlayerHelper() { }
            List<Player> All { get { if (m_players.Count == 0) m_players.Add(new Player(0, "Player0")); return m_players; } }
            public Player GetPlayer(int playerId)
            {
                Ensure();
                if (playerId == SystemPlayer.id) return SystemPlayer;
                foreach (Player p in All) if (p.id == playerId) return p;
                Debug.LogError("Rewired: no player with id " + playerId);
                return null;
            }
            public Player SystemPlayer { get { if (m_system == null) m_system = new Player(9999999, "SystemPlayer"); return m_system; } }
            internal void BeginFrame() { foreach (Player p in All) p.BeginFrame(); m_system?.BeginFrame(); }
            internal void ResetAll() { m_players.Clear(); m_system = null; }
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper() { }
            readonly List<Joystick> m_joysticks = new List<Joystick>();
            Keyboard m_keyboard; Mouse m_mouse;
            public Keyboard Keyboard => m_keyboard ?? (m_keyboard = new Keyboard());
            public Mouse Mouse => m_mouse ?? (m_mouse = new Mouse());
            public int joystickCount => m_joysticks.Count;
            public IList<Joystick> Joysticks => m_joysticks.AsReadOnly();
            public IEnumerable<Controller> Controllers { get { yield return Keyboard; yield return Mouse; foreach (Joystick j in m_joysticks) yield return j; } }
            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return controllerId == 0 ? Keyboard : null;
                    case ControllerType.Mouse: return controllerId == 0 ? Mouse : null;
                    case ControllerType.Joystick: return m_joysticks.FirstOrDefault(j => j.id == controllerId);
                    default: return null;
                }
            }
            internal int JoystickIndex(Joystick j) { return m_joysticks.IndexOf(j); }
            internal void ResetAll() { m_joysticks.Clear(); }
        }

        public sealed partial class MappingHelper
        {
            internal MappingHelper() { }
            internal readonly List<ControllerMap> m_defaultMaps = new List<ControllerMap>();

            public IList<InputAction> Actions => RewiredCatalog.Actions;
            public IList<InputMapCategory> MapCategories => RewiredCatalog.Categories;
            public IEnumerable<InputAction> ActionsInCategory(int categoryId) { return RewiredCatalog.Actions.Where(a => a.categoryId == categoryId); }
            public InputAction GetAction(int actionId) { return RewiredCatalog.Actions.FirstOrDefault(a => a.id == actionId); }
            public InputMapCategory GetMapCategory(int categoryId) { return RewiredCatalog.Categories.FirstOrDefault(c => c.id == categoryId); }
            public IList<InputLayout> MapLayouts(ControllerType controllerType) { return RewiredCatalog.Layouts(controllerType); }
            public InputLayout GetLayout(ControllerType controllerType, int layoutId) { return MapLayouts(controllerType).FirstOrDefault(l => l.id == layoutId); }

            /// <summary>A fresh copy of the layout rule set from the editor data (RewiredConsts.LayoutManagerRuleSet).</summary>
            public ControllerMapLayoutManager.RuleSet GetControllerMapLayoutManagerRuleSetInstance(int ruleSetId) { return RewiredCatalog.RuleSet(ruleSetId); }

            /// <summary>Stand-in: registers a default controller map (what Rewired's editor data would hold) for its controller
            /// type, category and layout; replaces an earlier one.</summary>
            public void SetDefaultMap(ControllerMap map)
            {
                m_defaultMaps.RemoveAll(m => m.controllerType == map.controllerType && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                m_defaultMaps.Add(map.Clone());
            }

            /// <summary>A new instance of the default map for the controller, category and layout: the registered default, else an
            /// empty map; null when the category or layout does not exist.</summary>
            public ControllerMap GetControllerMapInstance(ControllerIdentifier controllerIdentifier, int categoryId, int layoutId)
            {
                ControllerType type = controllerIdentifier.controllerType;
                if (GetMapCategory(categoryId) == null || GetLayout(type, layoutId) == null) return null;
                ControllerMap def = m_defaultMaps.FirstOrDefault(m => m.controllerType == type && m.categoryId == categoryId && m.layoutId == layoutId);
                ControllerMap map = def != null ? def.Clone() : new ControllerMap(type, categoryId, layoutId);
                map.hardwareGuid = controllerIdentifier.hardwareTypeGuid;
                return map;
            }
            public ControllerMap GetControllerMapInstance(Controller controller, int categoryId, int layoutId)
            {
                if (controller == null) return null;
                ControllerMap map = GetControllerMapInstance(controller.identifier, categoryId, layoutId);
                map?.AttachTo(controller);
                return map;
            }

            /// <summary>A copy of the player's map for the controller, category and layout if it has one, else the default.</summary>
            public ControllerMap GetControllerMapInstanceSavedOrDefault(int playerId, Controller controller, int categoryId, int layoutId)
            {
                if (controller == null) return null;
                Player p = players.GetPlayer(playerId);
                ControllerMap own = p?.controllers.maps.GetMap(controller.type, controller.id, categoryId, layoutId);
                if (own != null) { ControllerMap copy = own.Clone(); copy.AttachTo(controller); return copy; }
                return GetControllerMapInstance(controller, categoryId, layoutId);
            }

            public IList<InputBehavior> GetInputBehaviors(int playerId) { Player p = players.GetPlayer(playerId); return p == null ? new List<InputBehavior>() : p.Behaviors; }
            public InputBehavior GetInputBehavior(int playerId, int behaviorId) { return GetInputBehaviors(playerId).FirstOrDefault(b => b.id == behaviorId); }
            internal void ResetAll() { m_defaultMaps.Clear(); }
        }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Nothing assigns this property, so it always reads Keyboard (the enum's 0). Rewired's
        /// arguments describe the controller that actually changed.
        /// </summary>
        public ControllerType controllerType { get; }
    }

    public struct ControllerIdentifier
    {
        public ControllerIdentifier(ControllerType controllerType, Guid hardwareTypeGuid) { this.controllerType = controllerType; this.hardwareTypeGuid = hardwareTypeGuid; }
        public ControllerType controllerType { get; }
        public Guid hardwareTypeGuid { get; }
    }

    public abstract class Controller
    {
        protected Controller(int id, string name, ControllerType type, Guid hardwareTypeGuid)
        { this.id = id; this.name = name; this.type = type; this.hardwareTypeGuid = hardwareTypeGuid; }
        public int id { get; }
        public string name { get; }
        public ControllerType type { get; }
        public Guid hardwareTypeGuid { get; }
        public ControllerIdentifier identifier => new ControllerIdentifier(type, hardwareTypeGuid);
        public bool isConnected => type != ControllerType.Joystick || ReInput.controllers.Joysticks.Contains(this);
        public override string ToString() { return name; }

        /// <summary>The key through which this controller's element is held (UnityEngine.Input), KeyCode.None if none.</summary>
        internal abstract KeyCode KeyOf(ActionElementMap aem);
        /// <summary>The element a key stands for on this controller; false if the key is not one of its elements.</summary>
        internal abstract bool TryElement(KeyCode key, out int elementId, out string elementName);
        internal abstract string ElementName(int elementId, KeyCode keyCode);
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard, Guid.Empty) { }
        internal override KeyCode KeyOf(ActionElementMap aem) { return aem.keyCode; }
        internal override bool TryElement(KeyCode key, out int elementId, out string elementName)
        {
            elementId = (int)key; elementName = ElementName(elementId, key);
            return key != KeyCode.None && (int)key < (int)KeyCode.Mouse0;
        }
        internal override string ElementName(int elementId, KeyCode keyCode)
        {
            string s = (keyCode != KeyCode.None ? keyCode : (KeyCode)elementId).ToString();
            if (s.StartsWith("Alpha") && s.Length == 6) return s.Substring(5);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++) { if (i > 0 && (char.IsUpper(s[i]) || char.IsDigit(s[i]) && !char.IsDigit(s[i - 1]))) sb.Append(' '); sb.Append(s[i]); }
            return sb.ToString();
        }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse, Guid.Empty) { }
        // Elements: 0 Mouse Horizontal, 1 Mouse Vertical, 2 Mouse Wheel, 3 Left Mouse Button, 4 Right Mouse Button, 5..9 Mouse Button 3..7 (keys Mouse0..Mouse6).
        internal override KeyCode KeyOf(ActionElementMap aem) { int b = aem.elementIdentifierId - 3; return b >= 0 && b <= 6 ? KeyCode.Mouse0 + b : KeyCode.None; }
        internal override bool TryElement(KeyCode key, out int elementId, out string elementName)
        {
            bool ok = key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
            elementId = ok ? 3 + (key - KeyCode.Mouse0) : -1; elementName = ok ? ElementName(elementId, key) : null;
            return ok;
        }
        internal override string ElementName(int elementId, KeyCode keyCode)
        {
            switch (elementId)
            {
                case 0: return "Mouse Horizontal"; case 1: return "Mouse Vertical"; case 2: return "Mouse Wheel";
                case 3: return "Left Mouse Button"; case 4: return "Right Mouse Button";
                default: return "Mouse Button " + (elementId - 2);
            }
        }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id, string name, Guid hardwareTypeGuid) : base(id, name, ControllerType.Joystick, hardwareTypeGuid) { }
        // Elements: button n = id n, held by KeyCode.JoystickButtonN or Joystick{k}ButtonN (k = 1 + connection index).
        internal override KeyCode KeyOf(ActionElementMap aem)
        {
            int k = ReInput.controllers.JoystickIndex(this);
            int b = aem.elementIdentifierId;
            if (aem.elementType != ControllerElementType.Button || b < 0 || b >= 20 || k < 0 || k >= 8) return KeyCode.None;
            return KeyCode.Joystick1Button0 + k * 20 + b;
        }
        internal override bool TryElement(KeyCode key, out int elementId, out string elementName)
        {
            int k = ReInput.controllers.JoystickIndex(this);
            elementId = -1;
            if (key >= KeyCode.JoystickButton0 && key <= KeyCode.JoystickButton19) elementId = key - KeyCode.JoystickButton0;
            else if (k >= 0 && k < 8 && key >= KeyCode.Joystick1Button0 + k * 20 && key < KeyCode.Joystick1Button0 + k * 20 + 20) elementId = key - (KeyCode.Joystick1Button0 + k * 20);
            elementName = elementId >= 0 ? ElementName(elementId, key) : null;
            return elementId >= 0;
        }
        internal override string ElementName(int elementId, KeyCode keyCode) { return "Button " + elementId; }
    }

    /// <summary>
    /// A Rewired player. Its action state is fixed at the start of each frame: an action is held while play or a test holds it
    /// (Press = the next frame only; Hold until Release), or while a key bound to it in one of the player's enabled maps is held (UnityEngine.Input).
    /// </summary>
    public sealed partial class Player
    {
        readonly InputEdges<int> m_actions = new InputEdges<int>();
        internal readonly List<InputBehavior> Behaviors = new List<InputBehavior> { new InputBehavior(0, "Default") };

        internal Player(int id, string name) { this.id = id; descriptiveName = name; controllers = new ControllerHelper(this); }
        public int id { get; }
        public string descriptiveName { get; set; }
        public ControllerHelper controllers { get; }

        // ---- stand-in controls (for play and tests) ----
        /// <summary>Stand-in: the action is held for exactly the next frame.</summary>
        public void Press(int actionId) { ReInput.Ensure(); m_actions.Tap(actionId); controllers.lastActive = ReInput.controllers.Keyboard; }
        /// <summary>Stand-in: the action is held from the next frame until Release (at least one frame).</summary>
        public void Hold(int actionId) { ReInput.Ensure(); m_actions.Hold(actionId); controllers.lastActive = ReInput.controllers.Keyboard; }
        /// <summary>Stand-in: releases a held action; GetButtonUp answers true in the next frame.</summary>
        public void Release(int actionId) { ReInput.Ensure(); m_actions.Release(actionId); }

        // ---- Rewired's API ----
        public bool GetButton(int actionId) { ReInput.Ensure(); return m_actions.IsHeld(actionId); }
        public bool GetButtonDown(int actionId) { ReInput.Ensure(); return m_actions.IsDown(actionId); }

        /// <summary>The player's maps to save (only the user-assignable categories' if asked).</summary>
        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
        {
            List<ControllerMapSaveData> list = new List<ControllerMapSaveData>();
            foreach (ControllerMap m in controllers.maps.GetAllMaps())
            {
                InputMapCategory c = ReInput.mapping.GetMapCategory(m.categoryId);
                if (userAssignableMapsOnly && (c == null || !c.userAssignable)) continue;
                list.Add(new ControllerMapSaveData(m));
            }
            return new PlayerSaveData(list, Behaviors);
        }

        internal void BeginFrame()
        {
            HashSet<int> extra = new HashSet<int>();
            foreach (ControllerMap map in controllers.maps.GetAllMaps())
            {
                if (!map.enabled || map.controller == null) continue;
                foreach (ActionElementMap aem in map.AllMaps)
                {
                    // Only elements held through a KeyCode count here. The mouse axes and wheel
                    // (ids 0..2) and any joystick axis give KeyCode.None, so they never drive an
                    // action in this stub, unlike Rewired, which reads axes as input.
                    KeyCode k = map.controller.KeyOf(aem);
                    if (k == KeyCode.None || !Input.GetKey(k) || !ModifiersHeld(aem.modifierKeyFlags)) continue;
                    extra.Add(aem.actionId);
                    if (!Input.GetKeyDown(k)) continue;
                    controllers.lastActive = map.controller;
                }
            }
            m_actions.BeginFrame(extra);
        }

        static bool ModifiersHeld(ModifierKeyFlags f)
        {
            if (f == ModifierKeyFlags.None) return true;
            if ((f & ModifierKeyFlags.Shift) != 0 && !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) return false;
            if ((f & ModifierKeyFlags.Control) != 0 && !(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))) return false;
            if ((f & ModifierKeyFlags.Alt) != 0 && !(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))) return false;
            if ((f & ModifierKeyFlags.Command) != 0 && !(Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))) return false;
            return true;
        }

        public sealed class ControllerHelper
        {
            readonly Player m_player;
            internal Controller lastActive;
            internal ControllerHelper(Player player) { m_player = player; maps = new MapHelper(player); }
            public MapHelper maps { get; }
            public int joystickCount => ReInput.controllers.joystickCount;
            public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;
            public IEnumerable<Controller> Controllers => ReInput.controllers.Controllers;
            public Controller GetController(ControllerType controllerType, int controllerId) { return ReInput.controllers.GetController(controllerType, controllerId); }
            /// <summary>The controller that gave input last (a key bound in one of the player's maps going down, or the keyboard
            /// for the stand-in's Press/Hold); the keyboard until then.</summary>
            public Controller GetLastActiveController()
            {
                if (lastActive == null || !lastActive.isConnected) lastActive = ReInput.controllers.Keyboard;
                return lastActive;
            }

            public sealed class MapHelper
            {
                readonly Player m_player;
                readonly List<ControllerMap> m_maps = new List<ControllerMap>();
                internal MapHelper(Player player) { m_player = player; layoutManager = new ControllerMapLayoutManager(player); }
                public ControllerMapLayoutManager layoutManager { get; }

                public IEnumerable<ControllerMap> GetAllMaps() { return m_maps.ToList(); }
                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) { return m_maps.Where(m => m.controllerType == controllerType).ToList(); }
                public ControllerMap GetMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId)
                {
                    return m_maps.FirstOrDefault(m => m.controllerType == controllerType && m.controllerId == controllerId && m.categoryId == categoryId && m.layoutId == layoutId);
                }

                /// <summary>Adds the map for the controller; a map already there with the same category and layout is replaced.</summary>
                public void AddMap(Controller controller, ControllerMap map, bool isEnabled)
                {
                    if (controller == null || map == null) return;
                    m_maps.RemoveAll(m => m.controllerType == controller.type && m.controllerId == controller.id && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                    map.AttachTo(controller);
                    map.enabled = isEnabled;
                    m_maps.Add(map);
                }
                public bool RemoveMap(ControllerType controllerType, int controllerId, int mapId)
                {
                    return m_maps.RemoveAll(m => m.controllerType == controllerType && m.controllerId == controllerId && m.id == mapId) > 0;
                }

                /// <summary>Loads the default map (mapping.GetControllerMapInstance) for the controller, category and layout, replacing the player's.</summary>
                public void LoadMap(ControllerType controllerType, int controllerId, int categoryId, int layoutId, bool startEnabled = true)
                {
                    Controller c = ReInput.controllers.GetController(controllerType, controllerId);
                    ControllerMap map = ReInput.mapping.GetControllerMapInstance(c, categoryId, layoutId);
                    if (map != null) AddMap(c, map, startEnabled);
                }

                public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps)
                {
                    return m_maps.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.ElementMapsWithAction(actionId)).ToList();
                }
            }
        }
    }

    /// <summary>Reads the editor data that the game's generated RewiredConsts holds (actions, categories, layouts, rule sets).</summary>
    internal static class RewiredCatalog
    {
        static List<InputAction> s_actions;
        static List<InputMapCategory> s_categories;

        static Type Find(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName, false);
                if (t != null) return t;
            }
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null) return null;
            foreach (AssemblyName n in entry.GetReferencedAssemblies())
            {
                try { Type t = Assembly.Load(n).GetType(fullName, false); if (t != null) return t; } catch (Exception) { }
            }
            return null;
        }

        static IEnumerable<FieldInfo> Consts(Type t)
        {
            return t == null ? Enumerable.Empty<FieldInfo>() : t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int));
        }

        internal static IList<InputMapCategory> Categories
        {
            get
            {
                if (s_categories != null) return s_categories;
                Type t = Find("RewiredConsts.InputCategories");
                List<InputMapCategory> list = Consts(t).Select(f => new InputMapCategory((int)f.GetRawConstantValue(), f.Name)).ToList();
                if (t == null) return new List<InputMapCategory> { new InputMapCategory(0, "Default") };
                return s_categories = list;
            }
        }

        internal static IList<InputAction> Actions
        {
            get
            {
                if (s_actions != null) return s_actions;
                Type t = Find("RewiredConsts.InputActions");
                if (t == null) return new List<InputAction>();
                List<InputAction> list = new List<InputAction>();
                foreach (FieldInfo f in Consts(t))
                {
                    Rewired.Dev.ActionIdFieldInfo info = f.GetCustomAttribute<Rewired.Dev.ActionIdFieldInfo>();
                    InputMapCategory c = info == null ? null : Categories.FirstOrDefault(x => x.name == info.categoryName);
                    list.Add(new InputAction((int)f.GetRawConstantValue(), info?.friendlyName ?? f.Name, c?.id ?? 0));
                }
                return s_actions = list.OrderBy(a => a.id).ToList();
            }
        }

        internal static IList<InputLayout> Layouts(ControllerType type)
        {
            string nested = type == ControllerType.Custom ? "CustomController" : type.ToString();
            Type t = Find("RewiredConsts.InputLayouts+" + nested);
            List<InputLayout> list = Consts(t).Select(f => new InputLayout((int)f.GetRawConstantValue(), f.Name)).ToList();
            if (list.Count == 0) list.Add(new InputLayout(0, "Default"));
            return list;
        }

        /// <summary>A rule set from RewiredConsts.LayoutManagerRuleSet. Its rules are read from the names: "EnableKeyboardOnly" /
        /// "EnableKeyboardMouse" enable, for the keyboard and the mouse in every category, the layout whose name with "Key" read
        /// as "Keyboard" is the rest of the rule set's name (KeyOnly / KeyMouse).</summary>
        internal static ControllerMapLayoutManager.RuleSet RuleSet(int ruleSetId)
        {
            FieldInfo f = Consts(Find("RewiredConsts.LayoutManagerRuleSet")).FirstOrDefault(x => (int)x.GetRawConstantValue() == ruleSetId);
            if (f == null) return null;
            ControllerMapLayoutManager.RuleSet set = new ControllerMapLayoutManager.RuleSet();
            string want = f.Name.StartsWith("Enable") ? f.Name.Substring(6) : f.Name;
            foreach (ControllerType ct in new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick })
                foreach (InputLayout l in Layouts(ct))
                    if (l.name == want || (l.name.StartsWith("Key") && "Keyboard" + l.name.Substring(3) == want))
                        set.rules.Add(new ControllerMapLayoutManager.Rule(ct, -1, l.id));
            return set;
        }
    }
}
