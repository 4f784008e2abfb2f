/*
 * Places at most one randomly chosen trap inside a rectangular area of its own transform.
 * createTrap first totals the weights, then rolls against canBeEmpty. If the slot is not left
 * empty, it picks a prefab by cumulative weight, parents an instance to this slot at a random
 * local point inside bounds, and records its Trap component in myTrap. Start can remove existing
 * children so that only traps created afterwards remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrapSlot : MonoBehaviour
{
    //the bounds in which the trap can spawn
    [Bounds2d]
    [SerializeField] private Bounds _bounds = new Bounds(Vector3.zero, Vector3.one);
    public Bounds bounds { get => _bounds; set => _bounds = value; }

    /// <summary>
    /// Cached by CalcWeightedSum and read by GetRandomTrapPrefab, so it must be recomputed before
    /// each pick whenever the list or its weights change.
    /// </summary>
    private float weightedSum; //the sum of all weighted trap probabilities

    //if true the slot will clear all children on start before placing traps
    [Space]
    [Tooltip("Should all children be removed in Start before adding new traps")]
    public bool clearOnStart = true;

    /// <summary>
    /// A roll between 0.001 and 1 must exceed this for a trap to spawn: 0.25 leaves about a quarter
    /// of slots empty, 0 always spawns, and 1 never does.
    /// </summary>
    [Range(0f, 1f)] public float canBeEmpty = 0.25f;

    [Tooltip("List of trap prefabs and the probability with which they should appear")]
    public List<TrapPrefabWeight> trapPrefabsWeights = new List<TrapPrefabWeight>();

    [Space]
    public Trap myTrap = null;

    private Color color = new Color(1f, 0f, 0f, 0.25f);


    private void Start()
    {
        if (clearOnStart) Clear();
    }

    /// <summary>
    /// The sum is computed first because InstantiateRandomTrap picks against the cached
    /// weightedSum.
    /// </summary>
    public void createTrap()
    {
        CalcWeightedSum();
        InstantiateRandomTrap();
    }

    private void OnDrawGizmos()
    {
        // Drawing with the local-to-world matrix lets the local bounds be used directly, so the
        // cube follows the slot's position, rotation and scale.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = color;
        Gizmos.DrawCube(bounds.center, bounds.size);
    }

    //Instantiate a random trap with the probability weightings
    private void InstantiateRandomTrap()
    {
        if (trapPrefabsWeights.Count > 0)
        {
            if (UnityEngine.Random.Range(0.001f,1f) > canBeEmpty)
            {
                GameObject trapPrefab = GetRandomTrapPrefab();
                if (trapPrefab != null) //if a prefab was found
                {
                    // Parented to the slot, so the local position set below is in the same space
                    // as bounds.
                    GameObject theTrap = Instantiate(trapPrefab, transform);
                    theTrap.transform.localPosition = PositionInBoundsLocal();

                    myTrap = theTrap.GetComponent<Trap>();
                    if (myTrap == null)
                    {
                        myTrap = theTrap.GetComponentInChildren<Trap>();
                    }

                    if (myTrap != null)
                    {
                        // Takes the Room from the slot's great-grandparent, so the slot must sit
                        // three levels below the room object.
                        myTrap.parentRoom = transform.parent.parent.parent.GetComponent<LuckyTower.RoomGeneration.Room>();
                    }
                }
            }
            else
            {
                Debug.LogFormat("{0} trapslot will be empty", this.name);
                
            }
            
        }

    }

    //Calculates the sum of all trap weightings
    private void CalcWeightedSum()
    {
        weightedSum = 0;
        for (int i = 0; i < trapPrefabsWeights.Count; i++)
        {
            weightedSum += trapPrefabsWeights[i].weight;
        }
    }

    //Chooses a random trap with given weightings and return its prefab
    private GameObject GetRandomTrapPrefab()
    {
        float selectedPrefabSum = 0;
        // With weights 1, 3 and 0 the sum is 4. A selector of 2.5 passes the first entry (running
        // sum 1) and stops at the second (running sum 4 ≥ 2.5). The comparison is inclusive, so a
        // selector of exactly 0 returns the first entry.
        float randomSelector = UnityEngine.Random.Range(0f, weightedSum);
        foreach (var prefabWeight in trapPrefabsWeights)
        {
            selectedPrefabSum += prefabWeight.weight;
            if (selectedPrefabSum >= randomSelector)
            {
                return prefabWeight.trapPrefab;
            }
        }
        return null; //there was no trap prefab found
    }

    //calculate a random position in the bounds (local space)
    private Vector2 PositionInBoundsLocal()
    {
        return new Vector2(UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                           UnityEngine.Random.Range(bounds.min.y, bounds.max.y));
    }

    //calculate a random position in the bounds (global space)
    private Vector2 PositionInBoundsGlobal()
    {
        return transform.TransformPoint(PositionInBoundsLocal());
    }

    private void Clear()
    {
        if (transform.childCount > 0)
        {
            // Destroy is deferred to the end of the frame, so the children still exist while this
            // loop walks the transform.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }
    }

    #region ---Debugging---
    [ContextMenu("Log Random Trap Prefab")]
    public void LogRandomTrapPrefab()
    {
        CalcWeightedSum();
        Debug.Log(GetRandomTrapPrefab().name);
    }
    [ContextMenu("Log Random Trap Prefab x10000")]
    public void LogRandomTrapPrefab10()
    {
        CalcWeightedSum();
        for (int i = 0; i < 10000; i++)
        {
            Debug.Log(GetRandomTrapPrefab().name);
        }

    }
    [ContextMenu("Instantiate Random Trap")]
    public void InstantiateRandomTrapEditor()
    {
        CalcWeightedSum();
        InstantiateRandomTrap();
    }

    #endregion
}

[System.Serializable]
public struct TrapPrefabWeight
{
    public GameObject trapPrefab;
    [Range(0f, 10f)] public float weight;

    public TrapPrefabWeight(GameObject prefab, float weight = 1)
    {
        this.trapPrefab = prefab;
        this.weight = weight;
    }
}
