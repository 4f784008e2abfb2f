/*
 * Moves a block of spikes between a start height and a floor height for the weighted-pedestal
 * room. SetStartValues must run first to fix both heights. DescendSpeed must be assigned before
 * StartSpikesMoving, because the descent moves by descendSpeed every frame. Starting either
 * movement stops the other, and the child PuzzleCeilingSpikes deal damage from the start of a
 * descent until a recede completes.
 */
using System.Collections;
using UnityEngine;

public class IndianaJonesSpikes : MonoBehaviour
{
    [SerializeField] private float ascendSpeed = 10f;
    [SerializeField, Range(1f, 2f)] private float descendSpeedMultiplier = 1f;

    public GameObject SpikesUpSound;
    public GameObject SpikesDownSound;

    public AudioClip SpikesHitSound;
    public AudioSource SpikesHitSoundAudioSource;

    private float descendSpeed;

    private float heightAboveGround;
    private float startY;
    private float endY;

    PuzzleCeilingSpikes[] puzzleCeilingSpikes;

    public float DescendSpeed
    {
        // Speed scales with height per element: value 0.38, Height 6, 3 elements and multiplier 1
        // give 0.76 units per second. Assigning it mid-descent changes speed at once.
        // NumberOfElements must be nonzero.
        set { descendSpeed = value * (Height / NumberOfElements) * descendSpeedMultiplier; }
    }

    public float Height
    {
        get { return heightAboveGround; }
    }

    public int NumberOfElements { get; set; }

    private void OnEnable()
    {
        // Always reset to start position to prevent reposition bug
        transform.position = new Vector3(transform.position.x, startY, transform.position.z);
    }

    public void SetStartValues(Transform newStartPos)
    {
        heightAboveGround = newStartPos.localPosition.y;
        startY = newStartPos.position.y;
        // Example: a start transform at local y 5 and world y 12 gives height 5 and endY 12 − 5 +
        // 0.7 = 7.7.
        endY = startY - heightAboveGround + 0.7f; // 0.7f is the height of the spikes;
    }

    public void SetSpikesOnFloor()
    {
        transform.position = new Vector3(transform.position.x, endY, 0f);
        SpikesUpSound.SetActive(false);
        SpikesDownSound.SetActive(false);
    }

    public void StartSpikesMoving()
    {
        StopAllCoroutines();
        StartCoroutine(MoveSpikesDown(endY));
    }

    public void SpikesRecede()
    {
        StopAllCoroutines();
        StartCoroutine(MoveSpikesUp(startY));
    }

    IEnumerator MoveSpikesDown(float goalYPos)
    {
        EnableDamageColliders(true);

        SpikesDownSound.SetActive(true);
        SpikesUpSound.SetActive(false);

        while (transform.position.y > goalYPos)
        {
            transform.position += Vector3.down * descendSpeed * Time.deltaTime;
            yield return null;
        }

        // The loop can pass the goal by up to one frame's movement, so the position is snapped to
        // the goal.
        transform.position = new Vector3(transform.position.x, goalYPos, transform.position.z);

        // When the spikes show up after the other spikes that are not pushed down
        SpikesHitSoundAudioSource.PlayOneShot(SpikesHitSound);

        SpikesUpSound.SetActive(false);
        SpikesDownSound.SetActive(false);
    }

    IEnumerator MoveSpikesUp(float goalYPos)
    {
        // The distance is measured before moving, so the hit sound plays only when the spikes rose
        // more than 0.6 units.
        float diff = Mathf.Abs(transform.position.y - goalYPos);

        SpikesDownSound.SetActive(false);
        SpikesUpSound.SetActive(true);

        while (transform.position.y < goalYPos)
        {
            transform.position += Vector3.up * ascendSpeed * Time.deltaTime;
            yield return null;
        }

        if (diff > 0.6)
        {
            SpikesHitSoundAudioSource.PlayOneShot(SpikesHitSound);
        }

        transform.position = new Vector3(transform.position.x, goalYPos, transform.position.z);

        SpikesUpSound.SetActive(false);
        SpikesDownSound.SetActive(false);

        EnableDamageColliders(false);
    }

    void EnableDamageColliders(bool isEnabled)
    {
        if (puzzleCeilingSpikes == null)
        {
            // Children are cached on the first call; children added later are not included.
            puzzleCeilingSpikes = GetComponentsInChildren<PuzzleCeilingSpikes>();
        }
        foreach (var spikes in puzzleCeilingSpikes)
        {
            spikes?.EnableDamage(isEnabled);
        }
    }
}
