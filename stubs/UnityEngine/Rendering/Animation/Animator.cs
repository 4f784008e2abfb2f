// Stand-in for Unity's Animator, its controller and clips, and the legacy Animation component's type: parameters and the played state are real;
// the controller's few declared transitions (on a trigger, a bool or an int, with exit time) are taken and clip events are sent, no blending.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorRecorderMode { Offline = 0, Playback = 1, Record = 2 }
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public partial class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public int intParameter { get; set; }
        public float floatParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        /// <summary>Stand-in: the argument a receiver's method with a parameter of that type gets, as Unity picks it.</summary>
        internal object ParameterFor(Type type)
        {
            if (type == typeof(int)) return intParameter;
            if (type.IsEnum) return Enum.ToObject(type, intParameter);
            if (type == typeof(float)) return floatParameter;
            if (type == typeof(string)) return stringParameter;
            if (type == typeof(AnimationEvent)) return this;
            return type.IsInstanceOfType(objectReferenceParameter) ? objectReferenceParameter : null;
        }
    }

    /// <summary>A clip: a name, a length, its events and the curves it plays onto the animated hierarchy.</summary>
    public partial class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        internal sealed class Binding { public string path; public Type type; public string property; public AnimationCurve curve; }
        internal readonly List<Binding> m_bindings = new List<Binding>();
        /// <summary>A curve for a property of the component of the type on the object at the path under the animator ("" the animator's
        /// own object): Transform's m_LocalPosition.x/y/z, localEulerAnglesRaw.x/y/z, m_LocalScale.x/y/z; a Behaviour's or
        /// Collider's m_Enabled; GameObject's m_IsActive; else the component's float, int or bool field or property of that name.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            m_bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
            if (curve != null) m_bindings.Add(new Binding { path = relativePath ?? "", type = type, property = propertyName, curve = curve });
        }
        public AnimationClip() { }
        /// <summary>
        /// The length can be set here and starts at 1 second. In Unity it is read-only and comes
        /// from the clip's own curves and frames.
        /// </summary>
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// This flag can be set here. Unity's isLooping is read-only and follows the clip's loop
        /// setting.
        /// </summary>
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get => m_events.ToArray(); set { m_events.Clear(); if (value != null) m_events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { m_events.Add(evt); }
    }
    public partial class Motion : Object { }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    /// <summary>A controller asset: its clips and declared parameters (play fills them; no art here, so the stand-in builds them with AddClip/AddParameter).</summary>
    public partial class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_clips = new List<AnimationClip>();
        internal readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();
        /// <summary>Stand-in: the state an Animator with this controller starts in.</summary>
        public string defaultState { get; set; }
        public virtual AnimationClip[] animationClips => m_clips.ToArray();
        internal readonly Dictionary<int, string> m_tags = new Dictionary<int, string>();
        internal readonly Dictionary<int, string> m_stateClips = new Dictionary<int, string>();
        /// <summary>Stand-in: declares a clip and the state that plays it (by default named as the clip) with the state's tag ("" untagged, as Unity's default).</summary>
        public void AddClip(AnimationClip clip, string tag = "", string state = null)
        {
            m_clips.Add(clip);
            m_tags[Animator.StringToHash(state ?? clip.name)] = tag;
            if (state != null) m_stateClips[Animator.StringToHash(state)] = clip.name;
        }
        /// <summary>Stand-in: declares a parameter (a bool with its default value).</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type, bool defaultBool = false) { m_parameters.Add(new AnimatorControllerParameter { name = name, type = type, defaultBool = defaultBool }); }
        internal sealed class Transition { public int parameter; public string toState; public int layer; public bool value = true; public Transition and; public int? equals; public int from; }
        internal readonly List<Transition> m_transitions = new List<Transition>();
        /// <summary>Stand-in: a transition from any state to toState, taken by the animator's next update once the trigger is set; it consumes the trigger.</summary>
        public void AddTransition(string trigger, string toState) { AddTransition(trigger, toState, 0); }
        /// <summary>Stand-in: a transition from any other state of the layer to toState, taken by the animator's update while the
        /// parameter holds: a trigger once set (it consumes it), a bool while true.</summary>
        public void AddTransition(string parameter, string toState, int layer) { m_transitions.Add(new Transition { parameter = Animator.StringToHash(parameter), toState = toState, layer = layer }); }
        /// <summary>Stand-in: a transition from any other state of the layer to toState, taken while the bool parameter equals value (Unity's If / IfNot condition).</summary>
        public void AddTransition(string parameter, bool value, string toState, int layer) { m_transitions.Add(new Transition { parameter = Animator.StringToHash(parameter), toState = toState, layer = layer, value = value }); }
        /// <summary>Stand-in: as above, with a second bool condition that must hold too (Unity takes a transition when all its conditions hold).</summary>
        public void AddTransition(string parameter, bool value, string parameter2, bool value2, string toState, int layer) { m_transitions.Add(new Transition { parameter = Animator.StringToHash(parameter), toState = toState, layer = layer, value = value, and = new Transition { parameter = Animator.StringToHash(parameter2), value = value2 } }); }
        /// <summary>Stand-in: a transition from fromState only (not from any state) to toState, taken while the parameter holds value (a bool, or an int it equals), and the bool parameter2 value2 if given.</summary>
        public void AddStateTransition(string fromState, string parameter, object value, string toState, int layer, string parameter2 = null, bool value2 = true)
        {
            var t = new Transition { parameter = Animator.StringToHash(parameter), toState = toState, layer = layer, from = Animator.StringToHash(fromState), value = !(value is bool b) || b, equals = value is int i ? i : (int?)null };
            if (parameter2 != null) t.and = new Transition { parameter = Animator.StringToHash(parameter2), value = value2 };
            m_transitions.Add(t);
        }
        internal readonly Dictionary<int, (int parameter, string[] clips)> m_blendTrees = new Dictionary<int, (int, string[])>();
        /// <summary>Stand-in: makes the state a 1D blend tree on the float parameter, its clips (declared with AddClip) at the
        /// thresholds 0, 1, 2... in the order given; it plays the clip at the threshold nearest the parameter (the game sets
        /// whole values, at which that clip has all the weight).</summary>
        public void AddBlendTree(string state, string parameter, params string[] clips) { m_blendTrees[Animator.StringToHash(state)] = (Animator.StringToHash(parameter), clips); }
        internal readonly Dictionary<int, string> m_exitTransitions = new Dictionary<int, string>();
        /// <summary>Stand-in: a transition with exit time, from fromState (on any layer) to toState once fromState's clip has played once.</summary>
        public void AddExitTransition(string fromState, string toState) { m_exitTransitions[Animator.StringToHash(fromState)] = toState; }
        internal virtual AnimationClip FindClip(int stateHash)
        {
            int clipHash = m_stateClips.TryGetValue(stateHash, out var clipName) ? Animator.StringToHash(clipName) : stateHash;
            foreach (var c in m_clips) if (c != null && Animator.StringToHash(c.name) == clipHash) return c;
            return null;
        }
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        RuntimeAnimatorController m_controller;
        /// <summary>The controller overridden: its states, parameters and transitions are this one's, its clips replaced by name.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            set
            {
                m_controller = value;
                m_parameters.Clear(); m_transitions.Clear(); m_tags.Clear(); m_exitTransitions.Clear(); m_blendTrees.Clear();
                if (value == null) return;
                m_parameters.AddRange(value.m_parameters); m_transitions.AddRange(value.m_transitions);
                foreach (var t in value.m_tags) m_tags[t.Key] = t.Value;
                foreach (var b in value.m_blendTrees) m_blendTrees[b.Key] = b.Value;
                foreach (var e in value.m_exitTransitions) m_exitTransitions[e.Key] = e.Value;
                defaultState = value.defaultState;
            }
        }
        public AnimationClip this[string name] { get { m_overrides.TryGetValue(name, out var c); return c; } set { m_overrides[name] = value; } }
        /// <summary>The clip that replaces the given one of the overridden controller (by its name), or that clip.</summary>
        AnimationClip Overridden(AnimationClip clip) { return clip != null && m_overrides.TryGetValue(clip.name, out var o) && o != null ? o : clip; }
        internal override AnimationClip FindClip(int stateHash) { return m_controller != null ? Overridden(m_controller.FindClip(stateHash)) : null; }
        public override AnimationClip[] animationClips
        {
            get
            {
                var l = new List<AnimationClip>();
                if (runtimeAnimatorController != null)
                    foreach (var c in runtimeAnimatorController.animationClips) l.Add(Overridden(c));
                return l.ToArray();
            }
        }
    }

    public partial struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_FullPath, m_Tag; internal float m_NormalizedTime, m_Length, m_Speed; internal bool m_Loop;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name || h == m_Path; }
        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
        public bool loop => m_Loop;
    }

    public partial struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip; internal float m_Weight;
        public AnimationClip clip => m_Clip;
    }

    /// <summary>
    /// Keeps the parameters the game sets and the state it plays per layer. A state's normalized time advances with
    /// (scaled or unscaled) time over its clip's length: the controller's clip named like the state, else 1 second.
    /// </summary>
    public partial class Animator : Behaviour
    {
        const string c_layer = "Base Layer";
        static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
        static uint[] s_crc;

        /// <summary>A stable hash of the name (CRC-32), as Unity's.</summary>
        public static int StringToHash(string name)
        {
            if (s_crc == null)
            {
                var t = new uint[256];
                for (uint i = 0; i < 256; i++) { uint c = i; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[i] = c; }
                s_crc = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (char ch in name ?? "") crc = s_crc[(crc ^ (byte)ch) & 0xFF] ^ (crc >> 8);
            int h = (int)(crc ^ 0xFFFFFFFFu);
            if (name != null && !s_names.ContainsKey(h)) s_names[h] = name;
            return h;
        }

        sealed class Param { public AnimatorControllerParameterType type; public string name; public float f; public int i; public bool b; public int setFrame; }
        sealed class LayerState { public int hash; public float startTime, startNorm; public float weight; public int transitionFrame = -1; public float eventsSent = float.NegativeInfinity; }

        readonly Dictionary<int, Param> m_params = new Dictionary<int, Param>();
        readonly Dictionary<int, LayerState> m_layers = new Dictionary<int, LayerState>();
        RuntimeAnimatorController m_controller;
        float m_speed = 1f;
        AnimatorUpdateMode m_updateMode;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            // Swapping to or from an override of the same controller keeps the states playing (Unity's documented behaviour).
            set { if (!SameController(m_controller, value)) m_layers.Clear(); m_controller = value; Declared(); }
        }
        static RuntimeAnimatorController Base(RuntimeAnimatorController c) { return c is AnimatorOverrideController o ? o.runtimeAnimatorController : c; }
        static bool SameController(RuntimeAnimatorController a, RuntimeAnimatorController b) { return a != null && ReferenceEquals(Base(a), Base(b)); }
        // Adds the controller's declared parameters (with their defaults) once per controller.
        [NonSerialized] RuntimeAnimatorController m_declared;
        Dictionary<int, Param> Declared()
        {
            if (m_controller != null && !ReferenceEquals(m_declared, m_controller))
            {
                m_declared = m_controller;
                foreach (var p in m_controller.m_parameters) if (!m_params.ContainsKey(p.nameHash)) m_params[p.nameHash] = new Param { type = p.type, name = p.name, f = p.defaultFloat, i = p.defaultInt, b = p.defaultBool };
            }
            return m_params;
        }
        /// <summary>
        /// The flag is only stored. This stub never resets the played states when the animator is
        /// disabled, so they are always kept. Unity resets them on disable unless the flag is set.
        /// </summary>
        public bool keepAnimatorStateOnDisable { get; set; }
        /// <summary>
        /// The flag is only stored, and this stub logs nothing. Unity logs warnings here, for
        /// example when a parameter or state does not exist.
        /// </summary>
        public bool logWarnings { get; set; } = true;
        public AnimatorRecorderMode recorderMode { get; private set; }
        /// <summary>
        /// This counts the layers up to the highest one played or queried so far. Unity's count is
        /// the number of layers declared in the controller.
        /// </summary>
        public int layerCount => 1 + (m_layers.Count > 0 ? MaxLayer() : 0);
        int MaxLayer() { int m = 0; foreach (var k in m_layers.Keys) m = Math.Max(m, k); return m; }
        float Now => m_updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        public AnimatorUpdateMode updateMode { get => m_updateMode; set { Rebase(); m_updateMode = value; foreach (var l in m_layers.Values) l.startTime = Now; } }
        public float speed { get => m_speed; set { Rebase(); m_speed = value; } }
        // Folds the time run so far into each state's start, so a change of speed or clock applies from now on.
        void Rebase() { float now = Now; foreach (var l in m_layers.Values) { l.startNorm = Normalized(l); l.startTime = now; } }

        LayerState Layer(int layer)
        {
            if (!m_layers.TryGetValue(layer, out var s))
            {
                s = new LayerState { weight = layer == 0 ? 1f : 0f, startTime = Now, hash = m_controller != null && layer == 0 && m_controller.defaultState != null ? StringToHash(m_controller.defaultState) : 0 };
                m_layers[layer] = s;
            }
            return s;
        }
        float ClipLength(int hash) { var c = Clip(hash); return c != null && c.length > 0 ? c.length : 1f; }
        // The clip a state plays: a blend tree's is the one at the threshold nearest its parameter.
        AnimationClip Clip(int hash)
        {
            if (m_controller == null) return null;
            if (m_controller.m_blendTrees.TryGetValue(hash, out var tree))
                hash = StringToHash(tree.clips[Mathf.Clamp(Mathf.RoundToInt(GetFloat(tree.parameter)), 0, tree.clips.Length - 1)]);
            return m_controller.FindClip(hash);
        }
        float Normalized(LayerState l) { return l.startNorm + (playbackMode ? 0f : (Now - l.startTime) * m_speed / ClipLength(l.hash)); }

        // Parameters: set by name or hash; kept even when no controller declares them.
        Param Get(int hash, AnimatorControllerParameterType type)
        {
            // A parameter set by a name the controller never declared is created here and kept.
            // Unity warns that the parameter does not exist and ignores the call.
            if (!Declared().TryGetValue(hash, out var p)) { s_names.TryGetValue(hash, out var n); p = new Param { type = type, name = n ?? hash.ToString() }; m_params[hash] = p; }
            return p;
        }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { var p = Get(id, AnimatorControllerParameterType.Bool); p.b = value; p.setFrame = Time.frameCount; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { TakeTransitions(); return Declared().TryGetValue(id, out var p) && p.b; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { var p = Get(id, AnimatorControllerParameterType.Trigger); p.b = true; p.setFrame = Time.frameCount; }
        // The animator's update after the frame a trigger was set in: the controller's transition on it plays its state and consumes it.
        void TakeTransitions()
        {
            if (m_controller == null) return;
            TakeParameterTransitions();
            foreach (var layer in new List<int>(m_layers.Keys))
                if (m_controller.m_exitTransitions.TryGetValue(m_layers[layer].hash, out var next) && Normalized(m_layers[layer]) >= 1f)
                    Transit(StringToHash(next), layer);
        }
        // The transitions whose parameter condition holds (a state left so sends no more of its clip's events).
        void TakeParameterTransitions()
        {
            foreach (var t in m_controller.m_transitions)
            {
                if (t.from != 0 && Layer(t.layer).hash != t.from) continue;
                if (!Declared().TryGetValue(t.parameter, out var p) || (t.equals.HasValue ? p.i != t.equals.Value : p.b != t.value)) continue;
                if (t.and != null && (!Declared().TryGetValue(t.and.parameter, out var q) || q.b != t.and.value)) continue;
                if (p.type == AnimatorControllerParameterType.Trigger && p.setFrame < Time.frameCount) { p.b = false; Transit(StringToHash(t.toState), t.layer); }
                else if ((p.type == AnimatorControllerParameterType.Bool || t.equals.HasValue) && Layer(t.layer).hash != StringToHash(t.toState)) Transit(StringToHash(t.toState), t.layer);
            }
        }
        // A transition has no blend time here: the state it enters counts as in transition for the frame that takes it.
        void Transit(int hash, int layer) { Play(hash, layer, 0f); Layer(layer).transitionFrame = Time.frameCount; }
        // Unity's animator update: the state machine takes the transitions whose conditions hold, the events of the clips
        // played since the last update are sent (SendMessage to the animator's object, with the event's string or object
        // parameter that the receiving method takes), the clip's curves are sampled onto the animated objects, then the states
        // whose clip ended leave by their exit transitions.
        void Update()
        {
            if (m_controller == null) return;
            Layer(0);   // the default state plays from the first update on, even if nothing asked for it yet
            TakeParameterTransitions();
            foreach (var layer in new List<int>(m_layers.Keys))
            {
                LayerState l = m_layers[layer];
                AnimationClip clip = Clip(l.hash);
                float now = Normalized(l), from = l.eventsSent;
                l.eventsSent = now;
                if (clip == null || clip.length <= 0f) continue;
                foreach (AnimationEvent e in clip.events)
                {
                    float at = e.time / clip.length;
                    for (float loop = Mathf.Max(0f, Mathf.Floor(from)); loop <= now && (loop == 0f || clip.isLooping); loop++)
                        if (at + loop > from && at + loop <= now && l.hash == m_layers[layer].hash)
                            Engine.SendAnimationEvent(gameObject, e);
                }
                if (l.hash == m_layers[layer].hash) Sample(clip, now);
            }
            TakeTransitions();
        }
        // The clip's curves at the state's time (a looping clip wraps, another holds its end) written onto their objects.
        void Sample(AnimationClip clip, float normalized)
        {
            if (clip.m_bindings.Count == 0) return;
            float time = (clip.isLooping || clip.wrapMode == WrapMode.Loop ? normalized - Mathf.Floor(normalized) : Mathf.Clamp01(normalized)) * clip.length;
            foreach (var b in clip.m_bindings)
            {
                Transform target = b.path.Length == 0 ? transform : transform.Find(b.path);
                if (target == null) continue;
                if (!m_defaults.ContainsKey((target, b.type, b.property))) m_defaults[(target, b.type, b.property)] = (b, Read(target, b));
                Write(target, b, b.curve.Evaluate(time));
            }
        }
        // The value each animated property had before the animator first wrote it (Unity's default values).
        readonly Dictionary<(Transform, Type, string), (AnimationClip.Binding, float)> m_defaults = new Dictionary<(Transform, Type, string), (AnimationClip.Binding, float)>();
        static float Read(Transform target, AnimationClip.Binding b)
        {
            int dot = b.property.LastIndexOf('.');
            string name = dot < 0 ? b.property : b.property.Substring(0, dot);
            int axis = dot < 0 ? -1 : "xyzw".IndexOf(b.property[dot + 1]);
            if (b.type == typeof(GameObject)) return target.gameObject.activeSelf ? 1f : 0f;
            if (b.type == typeof(Transform))
            {
                Vector3 v = name == "m_LocalPosition" ? target.localPosition : name == "m_LocalScale" ? target.localScale : target.localEulerAngles;
                return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
            }
            Component c = target.GetComponent(b.type);
            if (c == null) return 0f;
            if (name == "m_Enabled") return (c is Behaviour be ? be.enabled : c is Collider2D co ? co.enabled : !(c is Renderer r) || r.enabled) ? 1f : 0f;
            const System.Reflection.BindingFlags any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                object v = t.GetField(name, any)?.GetValue(c) ?? t.GetProperty(name, any)?.GetValue(c);
                if (v != null) return v is bool on ? (on ? 1f : 0f) : System.Convert.ToSingle(v);
            }
            return 0f;
        }
        static void Write(Transform target, AnimationClip.Binding b, float value)
        {
            int dot = b.property.LastIndexOf('.');
            string name = dot < 0 ? b.property : b.property.Substring(0, dot);
            int axis = dot < 0 ? -1 : "xyzw".IndexOf(b.property[dot + 1]);
            if (b.type == typeof(GameObject)) { if (name == "m_IsActive") target.gameObject.SetActive(value > 0.5f); return; }
            if (b.type == typeof(Transform))
            {
                if (name == "m_LocalPosition") target.localPosition = With(target.localPosition, axis, value);
                else if (name == "localEulerAnglesRaw" || name == "localEulerAngles") target.localEulerAngles = With(target.localEulerAngles, axis, value);
                else if (name == "m_LocalScale") target.localScale = With(target.localScale, axis, value);
                return;
            }
            Component c = target.GetComponent(b.type);
            if (c == null) return;
            if (name == "m_Enabled") { if (c is Behaviour be) be.enabled = value > 0.5f; else if (c is Collider2D co) co.enabled = value > 0.5f; else if (c is Renderer r) r.enabled = value > 0.5f; return; }
            const System.Reflection.BindingFlags any = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, any);
                if (f != null) { f.SetValue(c, Convert(f.FieldType, value)); return; }
                var p = t.GetProperty(name, any);
                if (p != null && p.CanWrite) { p.SetValue(c, Convert(p.PropertyType, value)); return; }
            }
        }
        static Vector3 With(Vector3 v, int axis, float value) { if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else if (axis == 2) v.z = value; return v; }
        static object Convert(Type type, float value) { return type == typeof(bool) ? value > 0.5f : type == typeof(int) ? (object)Mathf.RoundToInt(value) : value; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Get(id, AnimatorControllerParameterType.Trigger).b = false; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Get(id, AnimatorControllerParameterType.Float).f = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return Declared().TryGetValue(id, out var p) ? p.f : 0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Get(id, AnimatorControllerParameterType.Int).i = value; }
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var l = new List<AnimatorControllerParameter>();
                foreach (var p in Declared().Values) l.Add(new AnimatorControllerParameter { name = p.name, type = p.type, defaultFloat = p.f, defaultInt = p.i, defaultBool = p.b });
                return l.ToArray();
            }
        }

        // States.
        public void Play(string stateName) { Play(StringToHash(StripLayer(stateName)), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(StripLayer(stateName)), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(StripLayer(stateName)), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        /// <summary>Records the state; normalizedTime -infinity restarts it unless it is already the current state.</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            // Layer -1 always means layer 0 here. In Unity it plays the state on the first layer
            // that has a state of that name.
            var l = Layer(layer < 0 ? 0 : layer);
            if (float.IsNegativeInfinity(normalizedTime)) { if (l.hash == stateNameHash) return; normalizedTime = 0f; }
            // Any hash is recorded as the current state, even one the controller has no state for.
            // Unity warns that the state could not be found and keeps playing the current state.
            l.hash = stateNameHash; l.startNorm = normalizedTime; l.startTime = Now; l.eventsSent = normalizedTime - 1e-4f; l.transitionFrame = -1;
        }
        static string StripLayer(string n) { return n != null && n.StartsWith(c_layer + ".") ? n.Substring(c_layer.Length + 1) : n; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Reading the state info takes any pending transitions and exit transitions at once.
            // In Unity a query never advances the state machine, which moves only in the
            // animator's update.
            TakeTransitions();
            var l = Layer(layerIndex);
            var clip = Clip(l.hash);
            s_names.TryGetValue(l.hash, out var n);
            return new AnimatorStateInfo
            {
                m_Name = l.hash, m_Path = l.hash, m_FullPath = n != null ? StringToHash(c_layer + "." + n) : l.hash,
                m_Tag = StringToHash(m_controller != null && m_controller.m_tags.TryGetValue(l.hash, out var tag) ? tag : ""),
                m_NormalizedTime = Normalized(l), m_Length = ClipLength(l.hash), m_Speed = m_speed, m_Loop = clip != null && (clip.isLooping || clip.wrapMode == WrapMode.Loop)
            };
        }
        /// <summary>
        /// With no blend time, this is true only in the frame that took the transition. Unity
        /// reports true for the whole duration of the transition's blend.
        /// </summary>
        public bool IsInTransition(int layerIndex) { TakeTransitions(); return Layer(layerIndex).transitionFrame == Time.frameCount; }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = Clip(Layer(layerIndex).hash);
            // At most one clip is returned, with the full weight of 1. Unity returns every clip
            // blended into the state, each with its own weight.
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = clip, m_Weight = 1f } };
        }

        /// <summary>
        /// The weight is only stored. Nothing here blends layers by it, whereas Unity mixes each
        /// layer's output according to its weight.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight) { Layer(layerIndex).weight = weight; }

        // Playback: the recorded time is frozen while in playback mode.
        [NonSerialized] bool playbackMode;
        /// <summary>
        /// The value is only stored. Playback here just freezes every state's time, while Unity
        /// moves playback through recorded frames by this value.
        /// </summary>
        public float playbackTime { get; set; }
        public void StartPlayback() { Rebase(); playbackMode = true; recorderMode = AnimatorRecorderMode.Playback; }
        public void StopPlayback() { playbackMode = false; recorderMode = AnimatorRecorderMode.Offline; foreach (var l in m_layers.Values) l.startTime = Now; }

        /// <summary>Writes the default values back: each animated property gets the value it had before the animator first wrote it.</summary>
        public void WriteDefaultValues() { foreach (var d in m_defaults) if (d.Key.Item1 != null) Write(d.Key.Item1, d.Value.Item1, d.Value.Item2); }
        /// <summary>Advances the played states by deltaTime (in addition to the clock).</summary>
        public void Update(float deltaTime) { foreach (var l in m_layers.Values) l.startNorm += deltaTime * m_speed / ClipLength(l.hash); }
    }

    /// <summary>The legacy Animation component: only a field's type here (MonsterInWall), nothing plays it.</summary>
    public partial class Animation : Behaviour { }
}
