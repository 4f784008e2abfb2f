/*
 * Declares three field attributes derived from PropertyAttribute, which Unity uses to select
 * custom property drawers; MinMaxSliderAttribute stores its slider range in two readonly floats.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class Bounds2dAttribute : PropertyAttribute
{
    public Bounds2dAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
public class MinMaxSliderAttribute : PropertyAttribute
{
    public readonly float min;
    public readonly float max;

    /// <summary>
    /// With no arguments, the slider range defaults to 0 to 1.
    /// </summary>
    public MinMaxSliderAttribute() : this (0f, 1f) { }

    public MinMaxSliderAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}

public class SortingLayerAttribute : PropertyAttribute { }
