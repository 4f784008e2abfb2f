/*
 * Shows a door bubble and key icon while the player stands in a trigger area under a door, and
 * plays a pop-out animation with a cloud effect when the player leaves the area or enters the
 * door. Start caches the icons' local positions and hides them. Entering the trigger pops the
 * icons in and subscribes to the door's enter event; leaving, or that event, unsubscribes and runs
 * the exit animation. The m_active flag records whether the bubble is shown and gates both trigger
 * callbacks.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnterDoorTrigger : MonoBehaviour
{
    [SerializeField] private Door m_door;
    [SerializeField] private Animator m_animator;
    [SerializeField] private SpriteRenderer m_keyRenderer;
    [SerializeField] private ParticleSystem m_cloudFX;
    [SerializeField] private float m_dissapearAnim = 0.2f;

    private bool m_active;
    private Vector3 m_animatorPos;
    private Vector3 m_keyPos;

    private Collider2D m_collider;

    private UnityEngine.Events.UnityAction OnEnterDoor;

    private const string c_playerTag = "Player";

    private void Start()
    {
        // Replaces any Inspector value with the door found on a parent.
        m_door = GetComponentInParent<Door>();
        m_collider = GetComponent<Collider2D>();

        // Lowering the area by one unit sets it into the ground below the door.
        transform.position += Vector3.down; //to position the area in the ground

        // Rest positions are cached here and restored each time the bubble pops in.
        m_animatorPos = m_animator.transform.localPosition;
        m_animator.gameObject.SetActive(false);
        m_keyPos = m_keyRenderer.transform.localPosition;
        m_keyRenderer.gameObject.SetActive(false);

        // Stored in a field so the same delegate can be removed from the door event later; it also
        // removes itself, so one door entry plays one exit animation.
        OnEnterDoor = () =>
        {
            m_door.OnEnterDoor.RemoveListener(OnEnterDoor);
            ShowBubble(false);
        };
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Ignores entry while the bubble is already shown.
        if (m_active)
            return;
        if (!collision.gameObject.CompareTag(c_playerTag))
            return;

        ShowBubble(true);
        m_door.OnEnterDoor.AddListener(OnEnterDoor);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (!m_active)
            return;
        if (!collision.gameObject.CompareTag(c_playerTag))
            return;

        ShowBubble(false);
        m_door.OnEnterDoor.RemoveListener(OnEnterDoor);
    }

    private void ShowBubble(bool active)
    {
        if (active)
        {
            // A delay of 0 skips the wait loop and starts growing the icons at once.
            StartCoroutine(ShowIcons(0f));
        }
        else
        {
            StartCoroutine(EnterDoor());
        }
    }

    private IEnumerator ShowIcons(float delay)
    {
        m_active = true;
        float time = 0f;

        //pop up new bubble
        m_animator.transform.localPosition = m_animatorPos;
        // The icons start at zero scale and grow toward one.
        m_animator.transform.localScale = Vector3.zero;
        m_animator.gameObject.SetActive(true);
        m_animator.Play("door");

        m_keyRenderer.transform.localPosition = m_keyPos;
        m_keyRenderer.transform.localScale = Vector3.zero;
        m_keyRenderer.gameObject.SetActive(true);

        while (time < delay)
        {
            time += Time.deltaTime;
            yield return null;
        }

        time = 0f;

        while (time < 1f)
        {
            // Lerping from the current value with a rising time eases the grow-in over
            // m_dissapearAnim seconds, and the icons reach full scale and their rest positions
            // once time hits 1.
            time += Time.deltaTime / m_dissapearAnim;
            m_animator.transform.localPosition = Vector2.Lerp(m_animator.transform.localPosition, m_animatorPos, time);
            m_keyRenderer.transform.localPosition = Vector2.Lerp(m_keyRenderer.transform.localPosition, m_keyPos, time);
            m_animator.transform.localScale = Vector2.Lerp(m_animator.transform.localScale, Vector3.one, time);
            m_keyRenderer.transform.localScale = Vector2.Lerp(m_keyRenderer.transform.localScale, Vector3.one, time);
            yield return null;
        }
    }

    private IEnumerator EnterDoor()
    {
        float elapsed = 0f;

        float targetUp = 1.3f;
        float targetDown = 0.8f;

        // With the default 0.2 s, the bubble grows from 1 to 1.3 over 0.05 s, holds for 0.05 s,
        // then shrinks to 0.8 over 0.1 s; only the bubble is scaled, not the key.
        float first = m_dissapearAnim / 4f;
        float second = m_dissapearAnim / 4f;
        float third = m_dissapearAnim / 2f;

        while (elapsed <= m_dissapearAnim)
        {
            elapsed += Time.deltaTime;

            float scale = 0f;

            if (elapsed <= first)
            {
                float stepOne = elapsed / first;
                scale = Mathf.Lerp(1f, targetUp, stepOne);
            }
            else if (elapsed <= first + second)
            {                                                           //bubble up at X
                scale = targetUp;
            }
            else
            {
                float stepTwo = (elapsed - first - second) / third;
                scale = Mathf.Lerp(targetUp, targetDown, stepTwo);
            }

            m_animator.transform.localScale = new Vector3(scale, scale, scale);
            

            yield return null;
        }

        yield return null;

        // The cloud is parented to the current room and placed at the bubble's position.
        ParticleSystem cloudFX = Instantiate(m_cloudFX, transform.position, Quaternion.identity);
        cloudFX.transform.parent = GameManager.Instance.CurrentRoom.transform;
        cloudFX.transform.position = m_animator.transform.position;
        cloudFX.Play();

        m_animator.gameObject.SetActive(false);

        m_keyRenderer.gameObject.SetActive(false);

        // Cleared before the collider toggle, so the next enter callback can show the bubble
        // again.
        m_active = false;

        // Turning the collider off for one frame and back on lets a player still standing inside
        // fire OnTriggerEnter2D again.
        m_collider.enabled = false;
        yield return null;
        m_collider.enabled = true;
    }
}
