/*
 * Turns on a random selection of objects from a weighted list, or one chosen by index, and can
 * hide or destroy the rest. Start runs EnableObjects once when m_randomizeOnStart is set, and
 * other code can call it with an index to force a particular choice.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Utilities;

public class EnableRandomObject : MonoBehaviour
{
    #region Setup/Destroy
    
    [SerializeField] private bool m_randomizeOnStart = true;
    
    #endregion

    #region Behavior Properties
    
    [SerializeField] private bool disableRandomObject;
    [SerializeField] private int minAmount = 1;
    [SerializeField] private int maxAmount = 1;
    [SerializeField] private bool m_destroyUnused;
    [SerializeField] public bool m_disableOthers;
    [SerializeField] private List<WeightedElement<GameObject>> m_objects = new List<WeightedElement<GameObject>>();

    public int MinAmount
    {
        get => minAmount;
        set => minAmount = value;
    }

    public int MaxAmount
    {
        get => maxAmount;
        set => maxAmount = value;
    }

    public List<WeightedElement<GameObject>> Objects
    {
        get => m_objects;
        set => m_objects = value;
    }

    #endregion

    #region Behaviors
    
    /// <summary>
    /// Enables random objects on start if set to randomize on start.
    /// </summary>
    private void Start()
    {
        if (m_randomizeOnStart)
            EnableObjects();
    }
    
    /// <summary>
    /// Makes a random number of random objects appear based on the max and min values.
    /// </summary>
    /// <param name="setValue"> Sets value instead of randomizing if set to higher than -1. </param>
    /// <returns> If set isn't -1, the enabled object is returned. </returns>
    public GameObject EnableObjects(int setValue = -1)
    {
        // randomly grabs a number between the max and min
        int numberOfObjects = Random.Range(MinAmount, MaxAmount + 1);

        GameObject go = null;

        if (setValue == -1)
        {
            // activates the random set of objects
            for (int i = 0; i < numberOfObjects; i++)
            {
                go = WeightedElement<GameObject>.GetRandomElement(m_objects, true);
                // With disableRandomObject set, the picked objects are switched off instead of on.
                go.SetActive(!disableRandomObject);
            }   
        }
        else
        {
            // The index is clamped into the list, so 7 with three objects picks index 2 and -5
            // picks index 0.
            go = m_objects[Mathf.Clamp(setValue, 0, m_objects.Count - 1)].Element;
            go.SetActive(true);
        }
        
        // Both clean-up passes compare only against go, which is the last random pick or the
        // forced object. The other objects are set to the opposite state from the picks.
        if (m_disableOthers)
            foreach (var obj in m_objects)
                if (obj.Element != go)
                    obj.Element.SetActive(disableRandomObject);
            
        // destroys unused objects from scene
        if (m_destroyUnused)
            foreach (var obj in m_objects)
                if (obj.Element != go)
                    Destroy(obj.Element);

        if (setValue == -1)
            return null;
        
        return go;
    }
    #endregion
}
