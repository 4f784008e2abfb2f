/*
 * Marker that weighted steps invoke when this object is counted or uncounted; in one-shot mode the
 * first invocation removes just this component.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpecialWeightTrigger : MonoBehaviour
{
    [SerializeField] bool m_oneshot = true;

    public UnityEvent OnTriggerPlate;

    void Start()
    {
        if (m_oneshot)
            OnTriggerPlate.AddListener(() => { Destroy(this); });
    }
}
