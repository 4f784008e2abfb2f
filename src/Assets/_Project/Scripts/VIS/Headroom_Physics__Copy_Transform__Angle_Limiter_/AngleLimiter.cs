/*
 * Keeps a body joined by a RelativeJoint2D within maxAngle of its connected body's rotation. On
 * each physics step FixedUpdate compares the two Z angles, with the connected one shifted by the
 * joint's angular offset. When the gap exceeds the limit, it rotates this transform back by a
 * fraction of the overshoot and syncs the change into the 2D physics scene. isMirrored reflects
 * both angles as 180 minus the angle and flips the sign of the correction.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;


[RequireComponent(typeof(RelativeJoint2D))]
public class AngleLimiter : MonoBehaviour
{
    public float maxAngle = 40f;
    public float lerpSpeed = 0.1f;
    [Range(1, 16)]
    public int updateTimeInMS = 16;
    public bool isMirrored;
    RelativeJoint2D m_rela;
    public RelativeJoint2D rela
    {
        get
        {
            if (m_rela == null)
            {
                m_rela = GetComponent<RelativeJoint2D>();
            }
            return m_rela;
        }
    }

    Rigidbody2D connectedRB;
    Rigidbody2D m_rb2D;
    public Rigidbody2D rb2D
    {
        get
        {
            if (m_rb2D == null)
            {
                m_rb2D = GetComponent<Rigidbody2D>();
            }
            return m_rb2D;
        }
    }
    HingeJoint2D m_hinge;
    public HingeJoint2D hinge
    {
        get
        {
            if (m_hinge == null)
            {
                m_hinge = GetComponent<HingeJoint2D>();
            }
            return m_hinge;
        }
    }

    public Vector3 ogLocalPos;

    private Task updateTask;
    private bool active;

    void Start()
    {
        // Cached once here and read on every FixedUpdate, so the joint needs a connected body
        // before Start.
        connectedRB = rela.connectedBody;
        ogLocalPos = transform.localPosition;
    }

    void OnDisable()
    {
        active = false;
    }

    async Task JointUpdateTask()
    {
        while (active)
        {
            await Task.Delay(updateTimeInMS);
            Debug.Log("Tick");
            if (gameObject.name == "Ragdoll_Legs_Combined")
            {
                Vector2 anchorPos = rela.target;
                float d = Vector2.Distance(anchorPos, transform.position);
                DebugX.DrawCircle(anchorPos, 0.025f, DebugX.Team.Zalsavel);
                Debug.DrawLine(rela.attachedRigidbody.position, anchorPos, Color.blue);
                DebugX.Log($"Distance {d}");

                if (d > 0.15f)
                {
                    DebugX.Log($"Forced Joint Position @ {Time.frameCount}");
                    d = Vector2.Distance(anchorPos, transform.position);
                    DebugX.Log($"Distance is now {d}");

                    DebugX.Log($"Turned rb2D back on @ {Time.frameCount}");
                }
            }
        }
    }

    void FixedUpdate()
    {
        float qAngleA;
        float qAngleB;
        if (isMirrored)
        {
            qAngleA = Quaternion.Inverse(connectedRB.transform.rotation).eulerAngles.z + rela.angularOffset;
            qAngleA = 180 - qAngleA;

            qAngleB = Quaternion.Inverse(transform.rotation).eulerAngles.z;
            qAngleB = 180 - qAngleB;
        }
        else
        {
            qAngleA = Quaternion.Inverse(connectedRB.transform.rotation).eulerAngles.z + rela.angularOffset;
            qAngleB = Quaternion.Inverse(transform.rotation).eulerAngles.z;
        }
        // DeltaAngle wraps to the range -180 to 180, so 350 and 10 differ by 20, not 340.
        float deltaAngle = Mathf.DeltaAngle(qAngleA, qAngleB);

        if (Mathf.Abs(deltaAngle) > maxAngle)
        {
            // Example: with maxAngle 40, A = 0 and B = 50, the delta is 50 and the target is A +
            // 40 = 40. That gives angleClamped = DeltaAngle(50, 40) = -10, and the unmirrored
            // rotation is +10 * fixedDeltaTime * lerpSpeed degrees, moving B toward 40.
            float angleClamped = Mathf.DeltaAngle(qAngleB, deltaAngle < 0 ? qAngleA - maxAngle : qAngleA + maxAngle);
            transform.Rotate(Vector3.forward, (isMirrored ? angleClamped : -angleClamped) * Time.fixedDeltaTime * lerpSpeed, Space.World);
            // Pushes the moved transform into the physics engine at once, so joints and queries
            // see the corrected rotation without waiting for the next automatic sync.
            Physics2D.SyncTransforms();
        }
    }
}
