/*
 * Makes several EnableRandomObject components pick their objects together so that, where possible,
 * no two groups activate objects with the same name. Awake copies each component's weighted list
 * and disables the component, and Start does the picking instead. Groups are handled in shuffled
 * order. Each group gets between MinAmount and MaxAmount picks, preferring names no earlier group
 * used and falling back to its full list when none are left. With m_disableOthers set, every
 * object in a group that this group did not pick is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Utilities;

public class LinkEnableRandomObjects : MonoBehaviour
{
    [SerializeField]
    private List<EnableRandomObject> m_enableRandomObjects = new List<EnableRandomObject>();

    private List<List<WeightedElement<GameObject>>> m_weightedElelmentsListList = new List<List<WeightedElement<GameObject>>>();

    private List<string> m_activatedNames = new List<string>();

    [SerializeField]
    private bool m_disableOthers;

    private void Awake()
    {
        if (enabled)
        {
            foreach (var enasableRandom in m_enableRandomObjects)
            {
                m_weightedElelmentsListList.Add(new List<WeightedElement<GameObject>>(enasableRandom.Objects));
                enasableRandom.enabled = false;
            }
        }
    }

    private void Start()
    {
        int[] randomCombinationIndex = GenerateRandomOder(m_weightedElelmentsListList.Count);
        for (int i = 0; i < randomCombinationIndex.Length; i++)
        {
            int randomValueIndex = randomCombinationIndex[i];
            // The integer Random.Range excludes its maximum, so adding 1 makes MaxAmount
            // reachable.
            int index = Random.Range(m_enableRandomObjects[randomValueIndex].MinAmount, m_enableRandomObjects[randomValueIndex].MaxAmount + 1);
            List<WeightedElement<GameObject>> unactivatedObjectsList = new List<WeightedElement<GameObject>>(m_weightedElelmentsListList[randomValueIndex]);
            // Matching is by name, so distinct objects that share a name count as already used.
            unactivatedObjectsList.RemoveAll(x => m_activatedNames.Contains(x.Element.name));
            List<string> curNames = new List<string>();
            for (int j = 0; j < index; j++)
            {
                GameObject obj;
                if (unactivatedObjectsList.Count != 0)
                {
                    obj = WeightedElement<GameObject>.GetRandomElement(unactivatedObjectsList, true);
                } else
                {
                    obj = WeightedElement<GameObject>.GetRandomElement(m_enableRandomObjects[randomValueIndex].Objects);
                }
                obj.SetActive(true);
                curNames.Add(obj.name);
                m_activatedNames.Add(obj.name);
            }

            unactivatedObjectsList = new List<WeightedElement<GameObject>>(m_weightedElelmentsListList[randomValueIndex]);
            // Only names picked by this group are spared, so an object activated by an earlier
            // group is deactivated here if it also appears in this list.
            unactivatedObjectsList.RemoveAll(x => curNames.Contains(x.Element.name));
            if (m_disableOthers)
            {
                foreach (var notAcitvated in unactivatedObjectsList)
                {
                    notAcitvated.Element.SetActive(false);
                }
            }
        }
    }

   
    /// <summary>
    /// Starts from 0 to len-1 and swaps each slot with a random slot, so the result is always a
    /// permutation and every group is visited exactly once; len 0 gives an empty array.
    /// </summary>
    private int[] GenerateRandomOder(int len)
    {
        int[] randomOrder = new int[len];
        for (int i = 0; i < len; i++)
        {
            randomOrder[i] = i;
        }

        for (int i = 0; i < len; i++)
        {
            int val = randomOrder[i];
            int swapIndex = Random.Range(0, len);
            randomOrder[i] = randomOrder[swapIndex];
            randomOrder[swapIndex] = val;
        }

        return randomOrder;
    }

}
