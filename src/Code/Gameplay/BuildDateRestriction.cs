/*
 * When m_restricted is on, Awake quits the application once the local time is past midnight
 * starting the configured day, so it closes from that day onward.
 */
using UnityEngine;
using System;

public class BuildDateRestriction : MonoBehaviour
{
	private enum Month { January, February, March, April, May, June, July, August, September, October, November, December }

	[SerializeField] private bool m_restricted = false;
	[SerializeField, Range(1, 31)] private int m_day;
	[SerializeField] private Month m_month = Month.January;
	[SerializeField] private int m_year = 0;
	
	private void Awake()
	{
		if(!m_restricted)
		{
			return;
		}

		DateTime _date = DateTime.Now;
		// The enum is zero-based, so adding one gives DateTime's 1 to 12 months.
		DateTime _setDate = new DateTime(m_year, (int)m_month + 1, m_day);

		if (DateTime.Compare(_date, _setDate) > 0)
		{
			Application.Quit();
		}
    }
}
