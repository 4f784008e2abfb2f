/*
 * Empty behaviour: its Start and Update hooks contain no code.
 */
using UnityEngine;

public class UberFogYLock : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
