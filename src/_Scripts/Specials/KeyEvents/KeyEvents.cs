using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Event asset that is made out of key value pair of dialogue keys and their respective UnityEvent.
/// This way you can setup many interactable environment with events that are easily translateable
/// by associating the event directly with the dialogue key.
/// </summary>
[CreateAssetMenu(fileName = "KeyEvents", menuName = "Lucky Tower/KeyEvents", order = 0)]
public class KeyEvents : ScriptableObject
{

    /// <summary>
    /// Key-UnityEvent pairs
    /// </summary>
    public List<KeyEvent> EventList { get => m_eventList; set => m_eventList = value; }

    /// <summary>
    /// Key-UnityEvent pairs
    /// </summary>
    [SerializeField] List<KeyEvent> m_eventList = new List<KeyEvent>();

    /// <summary>
    /// Key and O a single event happening with a delay. Key needs to be the exact dialogue itentifier.
    /// <br></br>
    /// Dialogue identifier can be found in the loca table.
    /// <br></br>
    /// Delay is counted in seconds.
    /// <br></br>
    /// Event is optional but needs to be set for the setup to work.
    /// </summary>
    [System.Serializable]
    public struct KeyEvent
    {

        /// <summary>
        /// Key needs to be the exact dialogue itentifier.
        /// <br></br>
        /// Dialogue identifier can be found in the loca table.
        /// </summary>
        [SerializeField] string m_key;

        /// <summary>
        /// Delay the eventual be triggered by after the key has been played. In seconds.
        /// </summary>
        [SerializeField] float m_delay;

        /// <summary>
        /// Event to be triggered by the set key.
        /// </summary>
        [SerializeField] UnityEvent m_event;

        /// <summary>
        /// Key needs to be the exact dialogue itentifier.
        /// <br></br>
        /// Dialogue identifier can be found in the loca table.
        /// </summary>
        public string Key { get => m_key; set => m_key = value; }

        /// <summary>
        /// Delay the eventual be triggered by after the key has been played. In seconds.
        /// </summary>
        public float Delay { get => m_delay; set => m_delay = value; }

        /// <summary>
        /// Event to be triggered by the set key.
        /// </summary>
        public UnityEvent Event { get => m_event; set => m_event = value; }
    }

}
