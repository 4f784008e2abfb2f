/*
 * Base class for spell items; it adds only the SpecialSpells enum to SpecialItem.
 */
using LuckyTower;
using LuckyTower.Items;
using UnityEngine;

/// <summary>
/// Base class for all spell special items.
/// </summary>
public class SpellSpecialItem : SpecialItem
{
	#region public enum for types
	
	public enum SpecialSpells
	{
		None		= 0,
		SoundOnly = 1
	}
	#endregion
}
