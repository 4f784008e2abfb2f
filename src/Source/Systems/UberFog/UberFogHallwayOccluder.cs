/*
 * Stretches a fog occluder along a hallway between two marker transforms. When the player enters,
 * both moving ends collapse onto the player. While the base class fades the fog in, the ends ease
 * out toward lowerPoint and upperPoint; while it fades out, they ease back onto the player. The
 * base OccluderUpdate runs first and may clear turningOn or turningOff, so the ends move only
 * while a fade is still running.
 */
using UnityEngine;
using LuckyTower;

public class UberFogHallwayOccluder : UberFogOccluder
{
    [Header("Hallway Occluder Settings")]
    public Transform upperPoint;
    public Transform lowerPoint;

    public Vector3 currentPointLow;
    public Vector3 currentPointHigh;

    public float lerpSpeed;

    protected override void Start()
    {
        base.Start();
        TurnOffInstant();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Runs after the base OnEnable, so whatever auto-activation chose, a re-enabled hallway is
        // always hidden and autoActivate is cleared.
        TurnOffInstant();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(lowerPoint.position, upperPoint.position);
    }
    public override void PlayerEntered()
    {
        base.PlayerEntered();

        Vector3 target = LuckyTower.CharacterSystem.Player.CurrentPlayer.transform.position;

        currentPointHigh = target;
        currentPointLow = target;
    }

    protected override void OccluderUpdate(float deltaTime)
    {
        base.OccluderUpdate(deltaTime);

        if (turningOn)
        {
            // Lerp covers a fixed fraction of the remaining gap each tick: lerpSpeed 5 at
            // deltaTime 0.02 covers 10%, so the ends approach the markers without overshooting.
            currentPointLow = Vector3.Lerp(currentPointLow, lowerPoint.position, lerpSpeed * deltaTime);
            currentPointHigh = Vector3.Lerp(currentPointHigh, upperPoint.position, lerpSpeed * deltaTime);
            PlaceBetweenPoints(currentPointLow, currentPointHigh);
        }

        if (turningOff)
        {
            // With no current player there is no point to shrink toward, so the ends hold still
            // this tick.
            if (LuckyTower.CharacterSystem.Player.CurrentPlayer == null)
            {
                return;
            }

            Vector3 target = LuckyTower.CharacterSystem.Player.CurrentPlayer.transform.position;

            currentPointLow = Vector3.Lerp(currentPointLow, target, lerpSpeed * deltaTime);
            currentPointHigh = Vector3.Lerp(currentPointHigh, target, lerpSpeed * deltaTime);
            PlaceBetweenPoints(currentPointLow, currentPointHigh);
        }
    }
}
