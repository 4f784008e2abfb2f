/*
 * Lowers a spiked ceiling in numSteps steps, from the height above the floor recorded by
 * SetHeightAndTries, one step per TakeStep call. Each step eases the spikes to a target over
 * stepTime and then raises OnMovementEnd, passing true when the floor was reached. After the final
 * step, which turns damage on, the spikes wait spikeResetTime. They then lose damage, stepCount
 * returns to 0 and they move back up.
 */
using System.Collections;
using UnityEngine;

public class PuzzleCeilingSpikes : MonoBehaviour
{
    [Space]
    [Tooltip("How long does it take for the spikes to take a step downwards.")]
    public float stepTime = 0.5f;

    [Tooltip("How long after the spikes reach the bottom, do they reset?")]
    public float spikeResetTime = 5f;

    [Tooltip("How high should the spikes be, so the player has not yet been crushed")]
    public float playerHeight = 1.5f;

    [Tooltip("How fast the steps approach the ground. Each step, the spikes will be following this graph to know how far to descend.")]
    public AnimationCurve descendCurve = AnimationCurve.Linear(1, 1, 0, 0);

    [Tooltip("For each step, how fast do the spikes descend.")]
    public AnimationCurve descendCurvePerStep = AnimationCurve.Linear(1, 1, 0, 0);

    public BoxCollider2D ceilingCollider;

    public bool deactivateDamageOnStart = true;

    DamageOnTouch damageOnTouch;

    private int numSteps = 3;
    private float height = 3;
    private float stepCount = 0;
    private float floorY = 0;
    private bool reset = true;


    public System.Action<bool> OnMovementEnd;

    void Awake()
    {
        damageOnTouch = GetComponent<DamageOnTouch>();

        if (deactivateDamageOnStart)
            EnableDamage(false);
    }

    public void EnableDamage(bool isEnabled)
    {
        // The collider and the damage are opposite: a harmless ceiling is solid, a damaging one is
        // not.
        ceilingCollider.enabled = !isEnabled;

        if (isEnabled)
            damageOnTouch.EnableDamage();
        else
            damageOnTouch.DisableDamage();
    }

    public void SetHeightAndTries(float h, int i)
    {
        numSteps = i;
        height = h;
        Vector3 p = transform.position;
        // The current position becomes the floor, and the spikes are lifted by h above it.
        floorY = transform.position.y;
        transform.position = new Vector3(p.x, p.y + height, p.z);

        stepCount = 0;

        if (stepTime >= spikeResetTime) Debug.LogWarning("stepTime should be shorter than spikeResetTime. Else the animation will be funky.");
    }


    public void TakeStep()
    {
        reset = false;
        // Calls after the last step do nothing until the reset sets stepCount back to 0.
        if (stepCount >= numSteps)
            return;

        stepCount += 1;

        float targetY;

        if (stepCount == numSteps)
        {
            targetY = floorY;
        }
        else
        {
            // Steps before the last stay at least playerHeight above the floor. With floor 0,
            // height 3, playerHeight 1.5 and a curve value of 0.5, the target is 1.5 + 1.5 × 0.5 =
            // 2.25.
            targetY = floorY + playerHeight + (height - playerHeight) * (descendCurve.Evaluate(stepCount / numSteps));
        }

        float prevY = transform.position.y;


        StartCoroutine(SpikesDescend(targetY, prevY));

        if (stepCount == numSteps)
        {
            Debug.Log("Spikes ascend is called");
            StartCoroutine(SpikesAscend());
        }
    }

    IEnumerator SpikesDescend(float targetY, float prevY)
    {
        float t = 0;
        float timer = 0;

        if (stepCount == numSteps)
        {
            EnableDamage(true);
        }
        else if (stepCount == 0)
        {
            EnableDamage(false);
        }

        while (t < 1)
        {
            // After a fixed-update wait, Time.deltaTime returns the fixed step, so the move
            // advances by physics ticks.
            yield return new WaitForFixedUpdate();

            timer += Time.deltaTime;
            Vector3 prevPos = this.transform.position;

            t = timer / stepTime;
            float newY = prevY + descendCurvePerStep.Evaluate(t) * (targetY - prevY);

            this.transform.position = new Vector3(prevPos.x, newY, prevPos.z);
        }

        OnMovementEnd?.Invoke(targetY == floorY);
    }

    private IEnumerator SpikesAscend()
    {
        EnableDamage(true);
        reset = true;

        yield return new WaitForSeconds(spikeResetTime);
        EnableDamage(false);
        stepCount = 0;
        // The ascent reuses SpikesDescend from the floor to the top; because stepCount is now 0,
        // it also keeps damage off.
        StartCoroutine(SpikesDescend(floorY + height, floorY));
    }

    void OnEnable()
    {
        // Coroutines stop on disable, so a reset that was interrupted by disabling restarts here.
        if (stepCount != 0 && reset)
        {
            StartCoroutine(SpikesAscend());
        }
    }
}
