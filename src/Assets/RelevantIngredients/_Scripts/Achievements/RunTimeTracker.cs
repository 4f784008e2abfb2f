/*
 * Times a run with a single persistent MonoBehaviour. StartRunTime zeroes and starts the clock,
 * Update adds frame time while it runs, and StopRunTime freezes the value that RunTime reads.
 */
using UnityEngine;

public class RunTimeTracker : MonoBehaviour {
	private bool m_runGoing;
	private float m_runTime;
	private static RunTimeTracker m_instance;

	public float RunTime { get { return m_runTime; } }
	public static RunTimeTracker Instance {
		get {
			// Lazily finds an instance in the scene and keeps it across scene loads; if none
			// exists, it logs a warning and returns null.
			if (m_instance == null) {
				m_instance = FindObjectOfType<RunTimeTracker>();

				if (m_instance == null) {
					Debug.LogWarning("No RunTimeTracker available, but you're trying to access it... Look at your Disable/Destroy methods.");
					return null;
				}

				DontDestroyOnLoad(m_instance.gameObject);
			}

			return m_instance;
		} private set {
			m_instance = value;
		}
	}
	
	private void Awake() {
		if (m_instance == null) {
			m_instance = this;
			DontDestroyOnLoad(gameObject);
		} else if (m_instance != this) {
			Destroy(gameObject);
		}
	}
    
	private void Update () {
		if (!m_runGoing) { return; }

		m_runTime += Time.deltaTime;
	}

	public void StartRunTime () {
		m_runTime = 0;
		m_runGoing = true;
	}

	public void StopRunTime () {
		m_runGoing = false;
	}
	
	public static string FormatTime(float timeInSeconds) {
		int minutes = Mathf.FloorToInt(timeInSeconds / 60);
		// Example: 125.7 seconds gives 2 minutes and 5 seconds, which is formatted as 2:05.
		int seconds = Mathf.FloorToInt(timeInSeconds % 60);
		return string.Format("{0:0}:{1:00}", minutes, seconds);
	}
}
