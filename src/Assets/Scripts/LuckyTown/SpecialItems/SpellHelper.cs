/*
 * Keeps a flying spell pointed along its velocity. When the spell is destroyed, its trail is left
 * behind to fade out on its own.
 */
using LuckyTower;
using LuckyTower.Utilities;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This helper class handles the flight rotation and trail effects of a spell.
/// </summary>
public class SpellHelper : MonoBehaviour
{
	#region serialize fields
	[SerializeField]
	private SpellType m_type						= SpellType.None;

	[SerializeField]
	private TrailRenderer m_trail					= null;

	[SerializeField]
	private List<WeightedElement<PickupItem>> m_junk= null;
	#endregion

	#region public properties
	public SpellType Type
	{
		get
		{
			return m_type;
		}
		set
		{
			m_type = value;
		}
	}

	public List<WeightedElement<PickupItem>> Junk
	{
		get
		{
			return m_junk;
		}
		set
		{
			m_junk = value;
		}
	}
	#endregion

	#region private and protected fields
	private float m_startTime						= 0;

	private Rigidbody2D m_rigidbody;
	#endregion

	#region Start initialization

	void Start()
	{
		m_startTime = Time.time;

		m_rigidbody = GetComponentInParent<Rigidbody2D>();
	}

	#endregion

	private void Update()
	{ 
		// Speeds near zero are skipped, so a spell at rest keeps its last angle instead of turning
		// toward an arbitrary direction.
		if(m_rigidbody.velocity.magnitude > 0.01f)
		{
			// Atan2 gives radians and Rigidbody2D.rotation takes degrees, so the factor converts
			// between the two.
			m_rigidbody.rotation = Mathf.Atan2(m_rigidbody.velocity.y, m_rigidbody.velocity.x) * 57.29578f;
		}
	}

	private void OnDestroy()
	{
		FXManager.Instance.ItemImpactFX.PlayImpactSpellFXAt(m_trail.transform);

		// The trail is detached so it outlives the spell, and its time is set to the spell's
		// lifetime: a 1.5 s flight keeps the whole 1.5 s path visible. Autodestruct then removes
		// the trail once it has faded.
		m_trail.transform.parent = null;
		m_trail.time = Time.time - m_startTime;
		m_trail.emitting = false;
		m_trail.autodestruct = true;
	}

	public enum SpellType
	{
		None	= 0,
		Potion	= 1,
		Junk	= 2,
		Sound	= 3
	}
}
