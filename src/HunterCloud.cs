/*
 * FireEvent raises OnEventFired and does nothing when there is no subscriber; DestroyObject
 * destroys this object.
 */
using System;
using UnityEngine;

public class HunterCloud : MonoBehaviour
{
    public Action OnEventFired;

    public void FireEvent()
    {
        OnEventFired?.Invoke();
    }

    public void DestroyObject()
    {
        Destroy(gameObject);
    }
}
