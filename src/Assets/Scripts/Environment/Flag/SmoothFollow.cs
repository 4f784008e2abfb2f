/*
 * Each frame eases this object toward the target with SmoothDamp, carrying velocity between frames
 * and capping speed at maxSpeed.
 */
using UnityEngine;

public class SmoothFollow : MonoBehaviour {
    public Transform target;
    public float smoothTime = 0.05F;
    public float maxSpeed = 1F;
    private Vector3 velocity = Vector3.zero;
    
    // Update is called once per frame
    void Update()
    {
        transform.position = Vector3.SmoothDamp(transform.position, target.position, ref velocity, smoothTime, maxSpeed);
    }
}
