/*
 * Holds the master list of weighted trap prefabs and pushes it into trap slots.
 * setTrapSlotProbabilities swaps each slot entry for the manager's entry with the same prefab and
 * drops prefabs the manager doesn't list, and only then lets the slot create its trap. trapUsed
 * confirms that the prefab carries a Trap component and then rescales all weights to sum to one.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class TrapManager : MonoBehaviour
{
    [Tooltip("List of trap prefabs and the probability with which they should appear")]
    public List<TrapPrefabWeight> trapPrefabsWeights = new List<TrapPrefabWeight>();

    public void setTrapSlotProbabilities(TrapSlot slot)
    {
        for (int i = 0; i < slot.trapPrefabsWeights.Count; i++)
        {
            bool contained = false;
            var trapInSlot = slot.trapPrefabsWeights[i];
            foreach (var trap in trapPrefabsWeights)
            {
                if (trapInSlot.trapPrefab.Equals(trap.trapPrefab))
                {
                    // There is no break, so if the manager lists a prefab twice, the later entry
                    // wins.
                    slot.trapPrefabsWeights[i] = trap;
                    contained = true;
                }
            }

            if (!contained)
            {
                slot.trapPrefabsWeights.Remove(trapInSlot);
                // Steps back so the element that shifted into index i after the removal is not
                // skipped.
                i--;
            }
        }
        slot.createTrap();
    }

    public void trapUsed(TrapPrefabWeight trap)
    {
        // Looks on the prefab root first, then in its children; a prefab with neither is logged
        // and leaves the weights untouched.
        Trap comp = trap.trapPrefab.GetComponent<Trap>();
        if (comp == null)
            comp = trap.trapPrefab.GetComponentInChildren<Trap>();
        if (comp == null)
        {
            Debug.LogError(trap.trapPrefab.name + " does not have a trap Component.");
            return;
        }
        normalizeWeights();
    }

    private void changeProbabilityOfTrap(TrapPrefabWeight trap, Trap trapComponent)
    {
        for (int i = 0; i < trapPrefabsWeights.Count; i++)
        {
            if (trapPrefabsWeights[i].trapPrefab.Equals(trap.trapPrefab))
            {
                TrapPrefabWeight pair = trapPrefabsWeights[i];
                trapPrefabsWeights[i] = pair;
                return;
            }
        }
        Debug.LogError("probability was not changed for " + trap.trapPrefab.name);
    }

    private void removeTrap(TrapPrefabWeight trap)
    {
        for (int i = 0; i < trapPrefabsWeights.Count; i++)
        {
            if (trapPrefabsWeights[i].trapPrefab.Equals(trap.trapPrefab))
            {
                trapPrefabsWeights.Remove(trapPrefabsWeights[i]);
                return;
            }
        }
    }

    /// <summary>
    /// Divides every weight by their sum, e.g. 2, 1, 1 become 0.5, 0.25, 0.25; if all weights are
    /// zero, each becomes NaN.
    /// </summary>
    private void normalizeWeights()
    {
        float weightSum = 0;
        for (int i = 0; i < trapPrefabsWeights.Count; i++)
        {
            weightSum += trapPrefabsWeights[i].weight;

        }
        for (int i = 0; i < trapPrefabsWeights.Count; i++)
        {
            TrapPrefabWeight pair = trapPrefabsWeights[i];
            pair.weight /= weightSum;
            trapPrefabsWeights[i] = pair;
        }
    }
}
