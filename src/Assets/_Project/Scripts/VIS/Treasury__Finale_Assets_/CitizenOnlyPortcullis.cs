/*
 * Shows the open portcullis object when the village data's Citizen flag is set, and the closed one
 * otherwise.
 */
using UnityEngine;
using UnityEngine.Events;

public class CitizenOnlyPortcullis : MonoBehaviour
{
    [SerializeField] private GameObject m_closed;
    [SerializeField] private GameObject m_open;

    /// <summary>
    /// The flag is read again each time this component is enabled, not every frame.
    /// </summary>
    private void OnEnable()
    {
        m_closed.SetActive(!DataManager.Instance.VillageData.Citizen);
        m_open.SetActive(DataManager.Instance.VillageData.Citizen);
    }
}
