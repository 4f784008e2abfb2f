/*
 * Holds a serialized WanstTooth value and exposes it through a read-write property.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Utilities;
using UnityEngine;

/// <summary>
/// Basic Components for a tooth.
/// </summary>
public class Tooth : MonoBehaviour
{
	[SerializeField]
	private WanstTooth m_tooth					= default;

	public WanstTooth WanstTooth
	{
		get
		{
			return m_tooth;
		}
		set
		{
			m_tooth = value;
		}
	}
}
