/*
 * Wraps a value with a float weight and provides static helpers to pick values at random with
 * probability proportional to weight, to drop entries from weighted lists, and to rescale weights
 * so they sum to about one. Every picking helper funnels into the list-based
 * GetRandomWeightedElement, which walks cumulative weights; the exclusion variants first build a
 * filtered copy. When removing from lists, entries are matched by instance, while SameElement
 * matches them by their element's Equals.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower.Utilities
{
    [System.Serializable]
    public class WeightedElement<T>
    {
        [SerializeField] private T m_element;
        [SerializeField] private float m_weight;

        public T Element { get { return m_element; } set { m_element = value; } }
        public float Weight { get { return m_weight; } set { m_weight = value; } }

        public WeightedElement(T element, float weight = 1f)
        {
            Element = element;
            Weight = weight;
        }

        /// <summary>
        /// Because E is constrained to class, == here compares references and ignores any Equals
        /// override.
        /// </summary>
        public static bool Compare<E>(E x, E y) where E : class => x == y;
    
        /// <summary>
        /// Ignores weights. It throws if A.Element is null, since Equals is called on it.
        /// </summary>
        public static bool SameElement(WeightedElement<T> A, WeightedElement<T> B)
        {
            return A.Element.Equals(B.Element);
        }
    
        public static bool SameElement(WeightedElement<T> A, T B)
        {
            return A.Element.Equals(B);
        }
    
        public static List<WeightedElement<T>> RemoveFromList(List<WeightedElement<T>> result, List<WeightedElement<T>> remove)
        {
            // Iterates a snapshot because removing from result while enumerating it would throw;
            // result itself is modified and returned.
            var elementsToRemove = new List<WeightedElement<T>>(result);
    
            foreach (WeightedElement<T> element in elementsToRemove)
            {
                foreach (WeightedElement<T> removeElement in remove)
                {
                    if (SameElement(element, removeElement))
                    {
                        // Removes this exact instance. If several remove entries match it, later
                        // calls find nothing and change nothing.
                        result.Remove(element);
                    }
                }
            }
    
            return result;
        }
    
        public static List<WeightedElement<T>> RemoveFromList(List<WeightedElement<T>> result, List<T> remove)
        {
            var elementsToRemove = new List<WeightedElement<T>>(result);
    
            foreach (WeightedElement<T> element in elementsToRemove)
            {
                // Same snapshot approach as the overload above, but matches against raw values
                // through the element's Equals.
                foreach (T removeElement in remove)
                {
                    if (SameElement(element, removeElement))
                    {
                        result.Remove(element);
                    }
                }
            }
    
            return result;
        }
    
        /// <summary> Gets one of the given weighted elements, with probability proportional to its weight.
        ///     Returns null if elements list is empty. If remove is set, removes the element from the given list. </summary>
        public static WeightedElement<T> GetRandomWeightedElement(List<WeightedElement<T>> elements, bool remove = false)
        {
            if (elements.Count == 0)
            {
                return null;
            }
    
            // Weights are summed fresh on every call, so a list changed between calls needs no
            // extra bookkeeping.
            float totalWeight = 0;
            for (int i = 0; i < elements.Count; i++)
            {
                totalWeight += elements[i].Weight;
            }
    
            float traversedWeight = 0;
            // Float Random.Range can return either end. For example, weights 1 and 3 give a total
            // of 4, and a roll of 2.5 passes 1, reaches 4 and picks the second entry. A roll of 0
            // picks the first entry even if its weight is 0, and a zero total always rolls 0.
            float randomWeight = Random.Range(0, totalWeight);
            foreach (var element in elements)
            {
                traversedWeight += element.Weight;
                if (traversedWeight >= randomWeight)
                {
                    if (remove)
                    {
                        elements.Remove(element);
                    }
                    return element;
                }
            }
            //In case we didn't find the element
            WeightedElement<T> first = elements[0];
            // Reached only when float rounding leaves the cumulative sum below the roll, or when
            // weights are negative; the first entry is used as a fallback.
            if (remove)
            {
                elements.Remove(first);
            }
            return first;
        }
    
        /// <summary> Gets one of the given weighted elements that is not excluded, with probability proportional to its
        ///     weight. Returns null if no element remains. </summary>
        public static WeightedElement<T> GetRandomWeightedElement(List<WeightedElement<T>> elements, List<WeightedElement<T>> excluded)
        {
            // Except compares WeightedElement instances by reference and also drops duplicate
            // instances, so an entry listed twice counts once. The result is a new list, leaving
            // the caller's list untouched.
            elements = elements.Except(excluded).ToList();
            return GetRandomWeightedElement(elements, false);
        }
    
        /// <summary> Gets one of the given weighted elements, with probability proportional to its weight.
        ///     Returns the default value if elements list is empty. If remove is set, removes the element from the given list.</summary>
        public static T GetRandomElement(List<WeightedElement<T>> elements, bool remove = false)
        {
            var weightedElement = GetRandomWeightedElement(elements, remove);
            if (weightedElement == null)
            {
                return default(T);
            }
            return weightedElement.Element;
        }
    
        /// <summary> Gets one of the given weighted elements that is not excluded, with probability proportional to its
        ///     weight. Returns the default value if no element remains.</summary>
        public static T GetRandomElement(List<WeightedElement<T>> elements, List<WeightedElement<T>> excluded, bool remove = false)
        {
            var candidates = elements.Except(excluded).ToList();
            var weightedElement = GetRandomWeightedElement(candidates, false);
            if (remove && weightedElement != null)
            {
                // The pick came from the filtered copy, so removal has to be applied to the
                // caller's list separately.
                elements.Remove(weightedElement);
            }
            if (weightedElement == null)
            {
                return default(T);
            }
            return weightedElement.Element;
        }
    
        /// <summary>
        /// Rescales weights in place so they sum to about one. For example, weights 1 and 2 (total
        /// 3) become 0.333 and 0.666. It runs only when at least two weights are positive and the
        /// total is positive; otherwise the list is returned unchanged.
        /// </summary>
        public static List<WeightedElement<T>> NormalizeProbabilites(List<WeightedElement<T>> elements)
        {
            // res is the same list as the argument, so every change is visible to the caller and
            // the return value is that same list.
            var res = elements;
            // Normalize probabilities
            if (res.Count > 1)
            {
                int weightedElementCount = 0;
                float totalWeight = 0.0f;
    
                // Count usable element and total weight
                for (int i = 0; i < res.Count; i++)
                {
                    totalWeight += res[i].Weight;
    
                    if (res[i].Weight > 0.0f)
                    {
                        weightedElementCount += 1;
                    }
                }
    
                if (totalWeight > 0.0f && weightedElementCount > 1)
                {
                    for (int i = 0; i < res.Count; i++)
                    {
                        var element = res[i];
                        // Floor truncates to three decimals, so the new sum can fall just short of
                        // 1, and the 0.001 scale adds small float error on top.
                        element.Weight = Mathf.Floor(1f / totalWeight * element.Weight * 1000.0f) * 0.001f;
    
                        res[i] = element;
                    }
                }
            }
            return res;
        }
    
    }
}
