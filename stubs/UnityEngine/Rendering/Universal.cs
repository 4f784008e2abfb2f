// Stand-in for URP's volumes (UnityEngine.Rendering: Volume, VolumeProfile, VolumeComponent, parameters) and URP's 2D light and the post effects the game adjusts (UnityEngine.Rendering.Universal).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    [Serializable] public abstract partial class VolumeParameter
    {
        public bool overrideState { get; set; }
        internal abstract object Boxed { get; set; }
        public T GetValue<T>() { return (T)Boxed; }
        /// <summary>Copies the other parameter's value (not its override state), as Unity does.</summary>
        public void SetValue(VolumeParameter parameter) { if (parameter != null) Boxed = parameter.Boxed; }
        public override string ToString() { return Boxed + (overrideState ? "" : " (no override)"); }
    }

    [Serializable] public partial class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;
        public VolumeParameter() { }
        protected VolumeParameter(T value, bool overrideState) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        internal override object Boxed { get => m_Value; set => this.value = (T)value; }
    }

    [Serializable] public partial class FloatParameter : VolumeParameter<float> { public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { } }
    [Serializable] public partial class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 value, bool overrideState = false) : base(value, overrideState) { } }

    /// <summary>A set of parameters; its public VolumeParameter fields are its parameters.</summary>
    public partial class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        public IReadOnlyList<VolumeParameter> parameters
        {
            // This list is rebuilt by reflection on every read, and each read returns a new list.
            // Unity gathers a component's parameters once, when the component is enabled, and
            // keeps that collection.
            get
            {
                var l = new List<VolumeParameter>();
                foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    if (typeof(VolumeParameter).IsAssignableFrom(f.FieldType) && f.GetValue(this) is VolumeParameter p) l.Add(p);
                return l;
            }
        }
        public void SetAllOverridesTo(bool state) { foreach (var p in parameters) p.overrideState = state; }
    }

    public sealed partial class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool isDirty = true;
        public T Add<T>(bool overrides = false) where T : VolumeComponent { return (T)Add(typeof(T), overrides); }
        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type)) throw new InvalidOperationException("Component already exists in the volume");
            var c = (VolumeComponent)Activator.CreateInstance(type);
            c.name = type.Name;
            c.SetAllOverridesTo(overrides);
            components.Add(c); isDirty = true;
            return c;
        }
        public bool Has(Type type) { foreach (var c in components) if (c != null && c.GetType() == type) return true; return false; }
        public bool TryGet<T>(out T component) where T : VolumeComponent { return TryGet(typeof(T), out component); }
        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            foreach (var c in components) if (c != null && c.GetType() == type) { component = (T)c; return true; }
            component = null; return false;
        }
        public void Reset() { isDirty = true; }
    }

    public partial class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed partial class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }
    public sealed partial class ShadowsMidtonesHighlights : VolumeComponent
    {
        public Vector4Parameter shadows = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }
    public sealed partial class Light2D : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
    }
}
