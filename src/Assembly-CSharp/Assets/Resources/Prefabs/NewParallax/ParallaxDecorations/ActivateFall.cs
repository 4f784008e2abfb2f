/*
 * Receives 2D trigger-enter callbacks through an empty handler, so an overlap causes no effect.
 */
using UnityEngine;

public class ActivateFall : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
    }
}
