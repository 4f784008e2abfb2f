/*
 * Contract for lights-out reactions: a mask object property plus one call for lights out and one
 * for lights on.
 */
using UnityEngine;

/// <summary>
/// Something that reacts when the lights of a room go out and come back (TrapLightsOut); it may have a mask object
/// (set by instantiateRimLightMask) that TrapLightsOut animates.
/// </summary>
public interface ILightsOutHandler
{
    GameObject LightsOutMask { get; set; }

    void LightsOut();

    void LightsOn();
}
