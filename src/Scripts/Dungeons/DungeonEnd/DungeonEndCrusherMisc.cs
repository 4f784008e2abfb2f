/*
 * Base crusher that slides m_crusher left from its start point to its end point at m_speed units
 * per second in a coroutine. When it arrives, it turns off m_door's collider if one is set.
 * CrusherManager calls Initialize and sets Speed. Unity stops coroutines when an object is
 * disabled, so OnEnable restarts a crusher that was still moving.
 */
using LuckyTower.RoomGeneration;
using System.Collections;
using UnityEngine;

public class DungeonEndCrusherMisc : MonoBehaviour
{
    [SerializeField]
    Door m_door;
    [SerializeField]
    protected GameObject m_crusher;
    [SerializeField]
    protected Transform m_startPoint;
    [SerializeField]
    protected Transform m_endPoint;
    protected float m_speed;
    public float Speed { get => m_speed; set => m_speed = value; }

    protected float m_startX;
    protected float m_endX;

    bool m_moving;

    bool m_restart;

    protected float m_distance;
    public float Distance { get => m_distance; set => m_distance = value; }
    public bool Moving { get => m_moving; }

    Coroutine m_crushRoutine;



    System.Action EnterRoomHandler;
    System.Action ExitRoomHandler;



    public void Initialize()
    {
        m_startX = m_startPoint.position.x;
        m_endX = m_endPoint.position.x;
        m_distance = Mathf.Abs(m_startX - m_endX);
    }

    private void OnEnable()
    {
        if (m_moving)
        {
            // m_moving is cleared first because StartCrusher returns early while it is set.
            m_moving = false;
            m_restart = true;
            StartCrusher();
        }
    }

    public void StartCrusher()
    {
        if (m_moving)
            return;

        m_moving = true;
        m_crushRoutine = StartCoroutine(CrushRoutine());
    }

    protected virtual IEnumerator CrushRoutine()
    {


        // Once m_restart is set it stays true, so every later start also snaps to the position
        // that CrusherManager maps from the master crusher's progress.
        if (m_restart)
        {
            float x = CrusherManager.Instance.GetPosition(m_startX, m_endX);
            m_crusher.transform.position = new Vector3(x, m_crusher.transform.position.y, m_crusher.transform.position.z);
        }

        while (m_crusher.transform.position.x > m_endX)
        {
            // StopCrusher clears m_moving, which ends the loop on the next frame.
            if (!m_moving)
                yield break;

            m_crusher.transform.position += Vector3.left * m_speed * Time.deltaTime;
            yield return null;
        }

        if (m_door)
            m_door.GetComponent<Collider2D>().enabled = false;
    }

    public void StopCrusher()
    {
        if (!m_moving)
            return;

        m_moving = false;

        if (m_crushRoutine != null)
            StopCoroutine(m_crushRoutine);
    }
}
