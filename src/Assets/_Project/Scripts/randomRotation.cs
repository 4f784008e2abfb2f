/*
 * Gives this object a random world rotation about the z axis when it starts; the range spans two
 * full turns, so any angle can come up.
 */
using UnityEngine;

/// <summary>
/// puts a random rotation on every rigidbody to maybe favour a better rope look
/// </summary>
public class randomRotation : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        transform.rotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(-360f, 360f)));
    }
}
