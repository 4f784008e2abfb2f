/*
 * Shows or hides a talk icon as the player enters or leaves this object's trigger. The trigger
 * starts disabled, so nothing happens until EnableIcon(true) turns on the icon and the collider
 * together.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class IconHelper : MonoBehaviour
{
	[SerializeField] private Animator m_talkIcon = default;
	private bool m_allowAnimation = false;
	private Collider2D m_triggerCollider = default;
	private int m_appear = Animator.StringToHash("appear");
	private int m_disappear = Animator.StringToHash("disappear");
	private const string m_playerLayer = "Player";

	public bool AllowAnimation { get => m_allowAnimation; set => m_allowAnimation = value; }
	public GameObject TalkIcon => m_talkIcon.gameObject;

	private void Start()
	{
		m_triggerCollider = GetComponent<Collider2D>();
		m_triggerCollider.enabled = false;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if (m_talkIcon == null)
		{
			return;
		}

		// The layer is looked up by name on every event; appear needs this object active, and
		// disappear needs the icon active.
		if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer) && gameObject.activeSelf)
		{
			m_talkIcon.Play(m_appear);
		}

	}
	private void OnTriggerExit2D(Collider2D collision)
	{
		if (m_talkIcon == null)
		{
			return;
		}

		if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer) && m_talkIcon.gameObject.activeSelf)
		{
			m_talkIcon.Play(m_disappear);
		}
	}

	public void EnableIcon(bool enable)
	{
		m_talkIcon.gameObject.SetActive(enable);
		m_triggerCollider.enabled = enable;
	}
}
