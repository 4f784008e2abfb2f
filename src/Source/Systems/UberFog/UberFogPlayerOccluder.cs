/*
 * Keeps a fog occluder stretched around the player, from a point ahead in the facing direction to
 * a point behind. Start creates an anchor under the original parent and detaches the occluder
 * itself. Each fog tick, UpdateTargetPosition raycasts from that anchor for walls and floor and
 * eases the front and back targets toward the results, and PlaceBetweenPoints lays the sprite
 * between them. Player events hook in: a direction change swaps front and back, death unsubscribes
 * and locks the occluder in place, entering a room snaps and unlocks it, and a transform destroys
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using System.Linq;

public class UberFogPlayerOccluder : UberFogOccluder
{
	private readonly int m_walkingProp = Animator.StringToHash("Walking");
	private readonly int m_speedProp = Animator.StringToHash("SpeedPotion");

	[Header("Player Occluder Settings")]
    [SerializeField] private bool locked = false;

    [SerializeField] private float viewDistanceFront;
    [SerializeField] private float viewDistanceBack;
    [SerializeField] private float viewDistanceIntoWalls;
    [SerializeField] private float viewHeight;
    /// <summary>
    /// Per-axis easing rates: x drives horizontal target movement, y vertical.
    /// </summary>
    [SerializeField] private Vector2 lerpSpeed;

    /// <summary>
    /// Stays under the occluder's original parent after the occluder detaches; every raycast starts
    /// from it.
    /// </summary>
    private Transform fogAnchor;

    Vector3 prevFloorRayHit;
    Vector2 wallRayHit;
    bool wallWasHit;

    Vector3 targetViewPosition;
    Vector3 ogOccluderOffset;

    bool isLerping;
    float elapsedTime;
    Vector3 startPos;

    bool initialized = false;

    /// <summary>
    /// Reused buffer that the wall raycast refills on each call.
    /// </summary>
    List<RaycastHit2D> raycastHitsWall = new List<RaycastHit2D>();

    RaycastHit2D raycastHitFront;
    RaycastHit2D raycastHitBack;
    RaycastHit2D raycastHitFloor;

    Vector3 targetViewFront;
    Vector3 targetViewBack;
    private UberFogOccluder m_playerBodyFogOccluder;
    public UberFogOccluder playerBodyFogOccluder
    {
        get
        {
            if (m_playerBodyFogOccluder == null)
            {
                m_playerBodyFogOccluder = LuckyTower.CharacterSystem.Player.CurrentPlayer.GetComponentInChildren<UberFogOccluder>();
            }

            return m_playerBodyFogOccluder;
        }
    }

    private void OnDrawGizmos()
    {
        DrawRayHit(raycastHitFront, Color.magenta);
        DrawRayHit(raycastHitBack, Color.magenta * 0.5f);
        DrawRayHit(raycastHitFloor, Color.blue);

        DrawPoint(targetViewFront, Color.white);
        DrawPoint(targetViewBack, Color.black);
    }

    void DrawRayHit(RaycastHit2D hit2D, Color color)
    {
        if (hit2D.collider != null)
        {
            Gizmos.color = color;
            Gizmos.DrawSphere(hit2D.point, 0.2f);
        }
    }

    void DrawPoint(Vector3 pos, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawSphere(pos, 0.25f);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        // Assumes a current player exists at enable time; both handlers are removed again in
        // UnsubscribeFromEvents.
        LuckyTower.CharacterSystem.Player.CurrentPlayer.Actions.OnDeath += PlayerDeath;
        LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.OnDirectionChange += PlayerChangesDirection;
    }

    protected void UnsubscribeFromEvents()
    {
        if (LuckyTower.CharacterSystem.Player.CurrentPlayer != null)
        {
            LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.OnDirectionChange -= PlayerChangesDirection;
            LuckyTower.CharacterSystem.Player.CurrentPlayer.Actions.OnDeath -= PlayerDeath;
        }

        // Unlike the player and fog-system cases, this line relies on GameManager.Instance being
        // set.
        LuckyTower.GameManager.Instance.Player.Actions.OnTransform -= OnPlayerTransform;

        if (UberFogSystem.Instance)
        {
            UberFogSystem.Instance.onEnterNewRoom -= EnterNewRoom;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Without a fog system the method returns before creating the anchor, so initialized stays
        // false and OccluderUpdate never moves the occluder.
        if (UberFogSystem.Instance == null)
        {
            return;
        }

        LuckyTower.GameManager.Instance.Player.Actions.OnTransform += OnPlayerTransform;
        UberFogSystem.Instance.onEnterNewRoom += EnterNewRoom;
        fogAnchor = new GameObject("FogOccluder_Player_Anchor").transform;
        fogAnchor.transform.parent = transform.parent;
        fogAnchor.transform.position = transform.position;
        prevFloorRayHit = fogAnchor.position;

        // Detaching lets PlaceBetweenPoints set world position and scale without the parent's
        // transform carrying the sprite along, while the anchor keeps following the parent.
        transform.parent = null;

        // Snaps the targets at once so the first tick does not ease in from zero vectors.
        UpdateTargetPosition(1,true);

        initialized = true;
    }

    protected override void OccluderUpdate(float deltaTime)
    {
        base.OccluderUpdate(deltaTime);

        if (!LuckyTower.GameManager.Instance)
        {
            return;
        }

        if (!LuckyTower.CharacterSystem.Player.CurrentPlayer)
        {
            return;
        }

        // locked freezes the sprite where it stands; the base fade still runs above.
        if (!locked && initialized)
        {
            UpdateTargetPosition(deltaTime);
            PlaceBetweenPoints(targetViewFront, targetViewBack);
        }
    }

    public void LockPlayerFog()
    {
        locked = true;
    }

    public void UnLockPlayerFog()
    {
        locked = false;
    }

    public void SetVisible(bool visible, bool instant)
    {
        if (visible)
        {
            this.TurnOn(instant);
        }
        else
        {
            this.TurnOff(instant);
        }
    }

    protected void PlayerChangesDirection(bool right, int instanceID)
    {
        // After a turn, the old back point becomes the front and already lies on the new facing
        // side. Example: front 16 and back 8 around anchor 10 become front 8 and back 16, then
        // ease to 4 and 12 without crossing the player.
        Vector3 tempFront = new Vector3(targetViewFront.x, targetViewFront.y, targetViewFront.z);

        targetViewFront = targetViewBack;
        targetViewBack = tempFront;
    }

    public void UpdateTargetPosition(float deltaTime, bool instant = false, bool forceOnPlayer = false)
    {
        bool lookingRight = LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.LastDirection.x > 0;
        
        // Starts from the current targets, so a coordinate the raycasts do not set keeps its
        // value; y changes only when a floor is found or forceOnPlayer is set.
        Vector3 updatedViewFront = targetViewFront;
        Vector3 updatedViewBack = targetViewBack;

        CalculateViewDistance(ref updatedViewFront,ref raycastHitFront, true);
        CalculateViewDistance(ref updatedViewBack, ref raycastHitBack, false);

        if (RayCastAgainstTheFloor(ref raycastHitFloor))
        {
            updatedViewFront.y = raycastHitFloor.point.y + viewHeight;
            updatedViewBack.y = raycastHitFloor.point.y + viewHeight;
        }
        else if (forceOnPlayer)
        {
            updatedViewFront.y = GameManager.Instance.Player.transform.position.y;
            updatedViewBack.y = GameManager.Instance.Player.transform.position.y;
        }

        // Keeps the current back target from passing the front: facing right it may not lie right
        // of the front, facing left not left of it.
        if (lookingRight)
        {
            targetViewBack.x = Mathf.Min(targetViewBack.x, targetViewFront.x);
        }
        else
        {
            targetViewBack.x = Mathf.Max(targetViewBack.x, targetViewFront.x);
        }
        
        // Each axis eases at its own rate; instant copies the computed points directly.
        if (!instant)
        {
            targetViewFront.x = Mathf.Lerp(targetViewFront.x, updatedViewFront.x, deltaTime * lerpSpeed.x);
            targetViewFront.y = Mathf.Lerp(targetViewFront.y, updatedViewFront.y, deltaTime * lerpSpeed.y);

            targetViewBack.x = Mathf.Lerp(targetViewBack.x, updatedViewBack.x, deltaTime * lerpSpeed.x);
            targetViewBack.y = Mathf.Lerp(targetViewBack.y, updatedViewBack.y, deltaTime * lerpSpeed.y);
        }
        else
        {
            targetViewFront = updatedViewFront;
            targetViewBack = updatedViewBack;
        }
    }

    /// <summary>
    /// Sets desiredTarget.x only, and leaves it unchanged without an anchor. Example facing right,
    /// anchor x 10, viewDistanceFront 6: no wall gives 16; a wall at x 13 with safeSpace.x 1 and
    /// viewDistanceIntoWalls 0.5 gives 12.5. The padded edge at 13.5 then reaches half a unit into
    /// the wall, before the falloff band.
    /// </summary>
    protected void CalculateViewDistance(ref Vector3 desiredTarget, ref RaycastHit2D raycastHit2D, bool front)
    {
        if (fogAnchor == null)
        {
            return;
        }

        bool lookingRight = LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.LastDirection.x > 0;
        
        // Back rays use the opposite of LastDirection and the back view distance.
        if (RayCastAgainstWall(ref raycastHit2D, front ? LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.LastDirection : -LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.LastDirection, front ? viewDistanceFront : viewDistanceBack))
        {
            if (front)
            {
                if (raycastHit2D.distance < viewDistanceFront + safeSpace.x)
                {
                    desiredTarget.x = lookingRight ? raycastHit2D.point.x - safeSpace.x + viewDistanceIntoWalls : raycastHit2D.point.x + safeSpace.x - viewDistanceIntoWalls;
                }
            }
            else
            {
                if (raycastHit2D.distance < viewDistanceBack + safeSpace.x)
                {
                    desiredTarget.x =  lookingRight ? raycastHit2D.point.x + safeSpace.x - viewDistanceIntoWalls : raycastHit2D.point.x - safeSpace.x + viewDistanceIntoWalls;
                }
            }
        }
        else
        {
            if (front)
            {
                desiredTarget.x = lookingRight ? fogAnchor.position.x + viewDistanceFront : fogAnchor.position.x - viewDistanceFront;
            }
            else
            {
                desiredTarget.x = lookingRight ? fogAnchor.position.x - viewDistanceBack : fogAnchor.position.x + viewDistanceBack;
            }
        }
    }

    protected bool RayCastAgainstTheFloor(ref RaycastHit2D hitReference)
    {
        if(fogAnchor == null)
        {
            return false;
        }

        // Casts 2 units down on the player's ground layer; the hits are then sorted nearest first,
        // so the closest acceptable surface wins.
        RaycastHit2D[] raycastHits = Physics2D.RaycastAll(fogAnchor.position, Vector2.down, 2, LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.GroundLayer);

        List<RaycastHit2D> orderedRaycastHits = raycastHits.ToList();
        orderedRaycastHits.Sort((RaycastHit2D a, RaycastHit2D b) => a.distance.CompareTo(b.distance));

        foreach (var item in orderedRaycastHits)
        {
            // Triggers, one-way colliders, MonsterInGapTrigger objects and colliders tagged
            // Untagged or IgnoreHammerGuy are never taken as floor.
            if (item.collider.isTrigger)
            {
                continue;
            }

            int hitLayer = item.collider.gameObject.layer;

            if (((LayerMask)LayerMask.GetMask("OneWayCollider")).Includes(hitLayer))
            {
                continue;
            }

            if (item.collider.GetComponent<MonsterInGapTrigger>() != null)
            {
                continue;
            }

            if (item.collider.gameObject.tag.Equals("Untagged"))
            {
                continue;
            }
            if (item.collider.gameObject.tag.Equals("IgnoreHammerGuy"))
            {
                continue;
            }

            DrawArrow.ForDebug(fogAnchor.position, (Vector3)item.point - fogAnchor.position, UberFogSystem.Instance.deltaTime, Color.blue);

            // On a false return, hitReference keeps its old value, so callers check the result
            // before reading it.
            hitReference = item;
            return true;
        }
        return false;
    }

    protected bool RayCastAgainstWall(ref RaycastHit2D hitReference, Vector2 direction, float viewDistance)
    {

        if(fogAnchor == null)
        {
            return false;
        }

        ContactFilter2D filter2D = new ContactFilter2D();
        filter2D.useLayerMask = true;
        filter2D.layerMask = LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.WallLayer;

        // Rays start 1.5 units above the anchor and have no length limit; the distance cut happens
        // in the loop below.
        Vector2 origin = (Vector2)fogAnchor.position + Vector2.up * 1.5f;
        // This overload fills raycastHitsWall and returns how many hits it holds.
        int hits = Physics2D.Raycast(origin, direction, filter2D, raycastHitsWall, Mathf.Infinity);

        raycastHitsWall.Sort((RaycastHit2D first, RaycastHit2D second) => first.distance.CompareTo(second.distance));

        wallWasHit = false;

        for (int i = 0; i < hits; i++)
        {
            RaycastHit2D raycastHit2D = raycastHitsWall[i];

            // The nearest hit tagged Wall within viewDistance plus safeSpace.x wins; closer
            // colliders with other tags are passed over.
            if (raycastHit2D.collider.gameObject.tag.Equals("Wall") && raycastHit2D.distance < viewDistance + safeSpace.x)
            {
                hitReference = raycastHit2D;
                Debug.DrawLine(origin, raycastHit2D.point, Color.magenta);
                return true;
            }
        }

        return false;
    }

    public void EnterNewRoom()
    {
        DebugX.Log("Entered New Room", DebugX.Team.Justus);
        // Snaps with forceOnPlayer, so if no floor is found the targets' y takes the player's y.
        // The sprite is then placed at once, and any lock left by death is lifted.
        UpdateTargetPosition(1f, true, true);
        PlaceBetweenPoints(targetViewFront,targetViewBack);
        UnLockPlayerFog();
    }

    protected void PlayerDeath()
    {
        // Unsubscribing first stops further direction swaps and room snaps; the lock then keeps
        // the occluder fixed where the player died.
        UnsubscribeFromEvents();

        LockPlayerFog();
    }

    protected void OnPlayerTransform()
    {
        UnsubscribeFromEvents();

        // The occluder removes itself on a player transformation, after dropping its event
        // handlers.
        Destroy(gameObject);
    }

    public override void LightsOut()
    {
        // Unlike the base class, this fades without setting isInLightsOffTrap, so later turn calls
        // still work.
        TurnOff();
    }

    public override void LightsOn()
    {
        TurnOn();
    }
}

public static class LayerMaskExtensions
{
    /// <summary>
    /// Tests the layer's bit in the mask. Example: layer 8 checks bit value 1 &lt;&lt; 8 = 256.
    /// </summary>
    public static bool Includes(this LayerMask mask, int layer)
    {
        return (mask.value & (1 << layer)) > 0;
    }
}
