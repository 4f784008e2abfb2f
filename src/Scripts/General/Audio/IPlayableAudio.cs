/*
 * A contract for objects that play material-based sounds from an AudioSource. PlaySound has a
 * default body that does nothing, so an implementer that does not define it stays silent when
 * called through the interface.
 */
using UnityEngine;
using System;
using LuckyTower;

public interface IPlayableAudio
{
    public SoundMaterials SoundMaterial
    {
        get;

        set;
    }

    public AudioSource AudioSource
    {
        get;

        set;
    }


    public GameObject GameObject
    {
        get;
    }
    
    /// <summary>
    /// Plays sound of the given action from sound material's library. If none available, uses Hit/Noone or Noone/Noone respectively.
    /// </summary>
    /// <param name="action">Type of the action performed to this object.</param>
    public void PlaySound(ItemActionTypes action) {}
}
