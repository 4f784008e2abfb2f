/*
 * Lists the sleeper states; Asleep is 0, so an unassigned field starts Asleep.
 */
using LuckyTower.UI;
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

namespace LuckyTower.Traps
{
	public enum SleeperStates
	{
		Asleep,
		Awake,
		Dead,
		Attacking,
		Eating,
		EndlessSleeping
	}
}
