/*
 * Drives a master crusher that moves left from a start point to an end point. As it passes each of
 * three doors, it starts the crusher inside that door's target room and turns off that target
 * door's collider. On Start it becomes the shared static instance and survives scene loads. It
 * also scales each room crusher's speed so that crusher covers its own span in the same time the
 * master covers the matching corridor segment. GetPosition lets a room crusher that is re-enabled
 * mid-run jump to where it would be by now.
 */
using LuckyTower;
using LuckyTower.Evelius;
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrusherManager : DungeonEndCrusherMisc
{
    [SerializeField]
    private float m_managerSpeed = .01f;
    [SerializeField]
    LayerMask m_collisionMask;

    List<DungeonEndCrusherMisc> m_roomCrushers = new List<DungeonEndCrusherMisc>();

    [Header("Door Positions")]
    [SerializeField]
    Door m_doorA;
    [SerializeField]
    Door m_doorB;
    [SerializeField]
    Door m_doorC;

    private Collider2D m_doorACollider;
    private Collider2D m_doorBCollider;
    private Collider2D m_doorCCollider;

    List<float> m_distanceOutside = new List<float>();
    List<float> m_distanceInside = new List<float>();

    static CrusherManager m_instance;
    public static CrusherManager Instance
    {
        get
        {
            return m_instance;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        m_instance = this;
        // Unity's DontDestroyOnLoad only works on root objects, so the object is detached from its
        // parent first.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);

        m_speed = m_managerSpeed;
        GameManager.Instance.OnDestroyAction += () =>
        {
            // Unity's overloaded equality reports a destroyed object as null, so this skips the
            // Destroy call when the object is already gone.
            if (this != null && gameObject != null)
            {
                Destroy(gameObject);
            }
        };
        m_crusher.gameObject.SetActive(false);
        m_startX = m_startPoint.position.x;
        m_endX = m_endPoint.position.x;
        m_distance = Mathf.Abs(m_startX - m_endX);

        // These are the colliders of the doors inside the rooms, not of the corridor doors. They
        // are cached so CrushRoutine can turn each one off as the master passes its corridor door.
        m_doorACollider = m_doorA.TargetDoor.gameObject.GetComponent<Collider2D>();
        m_doorBCollider = m_doorB.TargetDoor.gameObject.GetComponent<Collider2D>();
        m_doorCCollider = m_doorC.TargetDoor.gameObject.GetComponent<Collider2D>();

        // Both lists must stay in the same order. Index 0 pairs the start-to-door-A segment with
        // the room behind door A, index 1 pairs A-to-B with room B, and index 2 pairs B-to-C with
        // room C.
        FillOutsideList(m_startX, m_doorA.transform.position.x, m_doorB.transform.position.x, m_doorC.transform.position.x);
        PopulateLists(m_doorA);
        PopulateLists(m_doorB);
        PopulateLists(m_doorC);

        for (int i = 0; i < m_roomCrushers.Count; i++)
        {
            // For example, with manager speed 0.01, a room span of 6 and a corridor segment of 12,
            // the room speed is 0.005. Both then take 1200 seconds, so the room crusher finishes
            // as the master reaches the next door.
            m_roomCrushers[i].Speed = m_managerSpeed * (m_distanceInside[i] / m_distanceOutside[i]);
        }

        void FillOutsideList(float s, float d, float b, float c)
        {
            m_distanceOutside.Add(Mathf.Abs(s - d));
            m_distanceOutside.Add(Mathf.Abs(d - b));
            m_distanceOutside.Add(Mathf.Abs(b - c));
        }

        void PopulateLists(Door door)
        {
            DungeonEndCrusherMisc crushMisc = door.TargetRoom.GetComponentInChildren<DungeonEndCrusherMisc>();

            // Initialize must run before Distance is read, because Distance is only computed
            // there. Each target room needs a DungeonEndCrusherMisc somewhere in its children.
            crushMisc.Initialize();

            m_roomCrushers.Add(crushMisc);

            m_distanceInside.Add(crushMisc.Distance);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The collider must be on a layer in m_collisionMask and also carry the Player tag.
        if (!UtilityFunctions.LayerInMask(m_collisionMask, collision.gameObject.layer) || !collision.gameObject.CompareTag("Player"))
            return;

        StartSpikes();
    }

    public void StartSpikes()
    {
        if (EveliusHunter.Instance)
            EveliusHunter.Instance.gameObject.SetActive(false);

        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHammerGuyBreakOut);
        m_crusher.gameObject.SetActive(true);
        StartCrusher();
        // Removing this trigger collider means the sequence can start only once.
        Destroy(GetComponent<Collider2D>());
    }

    protected override IEnumerator CrushRoutine()
    {
        // The segment tests assume the door x positions fall in the order start > A > B > C. A
        // room crusher is started only while its room is active, but the check repeats every
        // frame, so a room that becomes active while the master is still in its segment starts
        // then. At an x exactly equal to a door position, no branch matches for that frame.
        while (m_crusher.transform.position.x > m_endX)
        {
            m_crusher.transform.position += Vector3.left * m_speed * Time.deltaTime;

            float x = m_crusher.transform.position.x;

            if (x < m_startX && x > m_doorA.transform.position.x && m_roomCrushers[0].gameObject.activeInHierarchy && !m_roomCrushers[0].Moving)
            {
                m_roomCrushers[0].StartCrusher();
            }
            else if (x < m_doorA.transform.position.x && x > m_doorB.transform.position.x)
            {
                m_doorACollider.enabled = false;
                if (m_roomCrushers[1].gameObject.activeInHierarchy && !m_roomCrushers[1].Moving)
                    m_roomCrushers[1].StartCrusher();
            }
            else if (x < m_doorB.transform.position.x && x > m_doorC.transform.position.x)
            {
                m_doorBCollider.enabled = false;
                if (m_roomCrushers[2].gameObject.activeInHierarchy && !m_roomCrushers[2].Moving)
                    m_roomCrushers[2].StartCrusher();
            }
            else if (x < m_doorC.transform.position.x)
            {
                m_doorCCollider.enabled = false;
            }

            yield return null;
        }
    }

    public float GetPosition(float start, float target)
    {
        float x = m_crusher.transform.position.x;

        float s = -1;
        float e = -1;

        if (x < m_startX && x > m_doorA.transform.position.x)
        {
            s = m_startX;
            e = m_doorA.transform.position.x;
        }
        else if (x < m_doorA.transform.position.x && x > m_doorB.transform.position.x)
        {
            s = m_doorA.transform.position.x;
            e = m_doorB.transform.position.x;
        }
        else if (x < m_doorB.transform.position.x && x > m_doorC.transform.position.x)
        {
            s = m_doorB.transform.position.x;
            e = m_doorC.transform.position.x;
        }
        else
        {
            return target;
        }

        // The factors of 100 cancel, so this is a linear map of the master's fraction through the
        // segment onto start..target. Example: segment 20 to 10 with x = 15 gives 50 percent; with
        // start 0 and target -6 the result is -3. The segment is chosen from the master's position
        // alone, not from which room is calling.
        float value = ((((x - s) * 100) / (e - s)) * (target - start) / 100) + start;
        return value;

    }
}
