/*
 * At Start, keeps its child active with probability m_probabilityActive and otherwise destroys
 * this object. With 0.5, a Random.value of 0.3 keeps it and 0.7 destroys it. The first child of
 * the transform is used when none is assigned.
 */
using System;
using UnityEngine;

public class MonsterInGapActiveProbability : MonoBehaviour
{
    #region FIELDS
    [SerializeField]  float m_probabilityActive = .5f;
    [SerializeField] GameObject m_childObject;

    #endregion
    #region UNITY METHODS
    private void Start()
    {
        if(m_childObject == null)
        {
            m_childObject = transform.GetChild(0).gameObject;
        }
        m_childObject.SetActive(false);

        bool isActive = UnityEngine.Random.value < m_probabilityActive;

        if (m_childObject != null)
        {
            m_childObject.SetActive(isActive);
        }
        if (!isActive)
        {
            Destroy(this.gameObject);
        }

        
    }

    #endregion
}
