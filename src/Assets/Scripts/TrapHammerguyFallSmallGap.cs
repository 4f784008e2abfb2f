/*
 * Launches the Rigidbody2D in a spinning arc that mirrors the object's horizontal facing when the
 * fall method runs, and removes the whole object when the destroy method runs.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class TrapHammerguyFallSmallGap : MonoBehaviour
{
    private Rigidbody2D body;

    [SerializeField]
    private GameObject hammer;

    void Start()
    {
        body = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
    }

    public void HammerguyFallImpulseAnimationEvent()
    {
        float direction = transform.localScale.x / Mathf.Abs(transform.localScale.x);
        
        // The body is fetched here as well, in case this runs before Start has cached it.
        if (!body)
        {
            body = GetComponent<Rigidbody2D>();
        }
        body.simulated = true;
        body.velocity = new Vector2(0.7f * direction, 3f);
        body.angularVelocity = -150f * direction;
    }

    public void DestroyHammerguyAnimationEvent()
    {
        Destroy(gameObject);
    }
    
}
