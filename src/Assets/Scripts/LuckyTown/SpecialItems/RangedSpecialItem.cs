/*
 * Base class for special items with a ranged attack. RangedAttack does nothing here; derived items
 * such as the magic wand override it to cast.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Utilities;
using UnityEngine;

/// <summary>
/// Base class for ranged special items.
/// </summary>
public class RangedSpecialItem : SpecialItem
{
	#region Start initialization method

	protected override void Start()
	{
		base.Start();
	}

	#endregion

	/// <summary>
	/// Just a empty attack method that can be overridden in derived classes.
	/// </summary>
	/// <param name="character"></param>
	public virtual void RangedAttack(Character character)
	{

	}
}
