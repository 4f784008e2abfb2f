/*
 * Static helpers that share no state except one lazily made runner object. WaitUntil either runs
 * its action at once or starts WaitUntilRoutine, on the given launcher or on that runner. The
 * other coroutines are returned for the caller to start itself. GetUniqueIndices is built on
 * ShuffleList, and the PickupItem overload of AssignSortingLayer hands on to the SortingGroup or
 * Renderer overload. All the random helpers draw from UnityEngine.Random, so they share its one
 * sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

/// <summary>
/// Helpers used all over the game: coroutines that wait, random rolls (UnityEngine.Random, so a run stays the same
/// for the same seed), component look-ups, layers and sorting layers.
/// </summary>
public static class UtilityFunctions
{
    #region Coroutines
    /// <summary>Waits the given seconds (scaled time), then runs the action if there is one.</summary>
    public static IEnumerator Wait(float seconds, Action action = null)
    {
        // With zero or negative seconds nothing is yielded, so a started coroutine runs the action
        // inside the StartCoroutine call itself.
        if (seconds > 0f)
            yield return new WaitForSeconds(seconds);

        action?.Invoke();
    }

    /// <summary>Waits the given number of frames, then runs the action.</summary>
    public static IEnumerator WaitFrames(int frames, Action action)
    {
        // Each null yield resumes one frame later, so 3 waits three frames. Zero or a negative
        // count runs the action at once.
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }

        action?.Invoke();
    }

    /// <summary>
    /// Runs the action once the two transforms are farther apart than the distance
    /// (only along x when horizontalOnly). Ends without the action when one of them is destroyed.
    /// </summary>
    public static IEnumerator DistanceEvent(Transform first, Transform second, float distance, Action action, bool horizontalOnly = false)
    {
        while (true)
        {
            // Unity's overloaded == makes a destroyed Transform compare equal to null, so a
            // destroyed transform ends the wait here without the action.
            if (first == null || second == null)
                yield break;

            // For first at (0,0) and second at (3,4), the horizontal distance is 3 and the full
            // distance is 5. With distance 4, only the full check fires.
            float current = horizontalOnly
                ? Mathf.Abs(first.position.x - second.position.x)
                : Vector3.Distance(first.position, second.position);

            // The check is strictly greater, so a gap exactly equal to distance keeps waiting. A
            // gap already wide enough fires on the first pass, before any frame passes.
            if (current > distance)
                break;

            yield return null;
        }

        action?.Invoke();
    }

    /// <summary>
    /// Starts a coroutine (on the launcher, or on a hidden runner that survives scene loads) that runs the action
    /// once the condition is true. With a time out above 0 it gives up after that many seconds, and then runs the
    /// action only if invokeOnTimeOut. skipIfNull runs the action at once without waiting (for callers whose
    /// condition would touch a missing object) and returns null.
    /// </summary>
    public static Coroutine WaitUntil(Func<bool> condition, Action action, MonoBehaviour coroutineLauncher = null,
        float timeOut = 0f, bool invokeOnTimeOut = false, bool skipIfNull = false)
    {
        // This path ignores the condition, the launcher and the time out.
        if (skipIfNull)
        {
            action?.Invoke();
            return null;
        }

        // An inactive launcher cannot start a coroutine in Unity, so the runner takes over. A
        // routine on the launcher stops if the launcher is disabled or destroyed, and its action
        // then never runs.
        MonoBehaviour launcher = coroutineLauncher != null && coroutineLauncher.gameObject.activeInHierarchy
            ? coroutineLauncher
            : CoroutineRunner.Instance;

        return launcher.StartCoroutine(WaitUntilRoutine(condition, action, timeOut, invokeOnTimeOut));
    }

    private static IEnumerator WaitUntilRoutine(Func<bool> condition, Action action, float timeOut, bool invokeOnTimeOut)
    {
        // Time.time is scaled time, so with timeScale at 0 the time out does not advance. With
        // timeOut 2 started at 10, the routine gives up on the first frame where Time.time is 12
        // or more.
        float startTime = Time.time;

        // A null condition counts as met and runs the action at once. A condition that is already
        // true runs the action before the first yield.
        while (condition != null && !condition())
        {
            // A timeOut of zero or below waits forever.
            if (timeOut > 0f && Time.time - startTime >= timeOut)
            {
                if (invokeOnTimeOut)
                    action?.Invoke();
                yield break;
            }

            yield return null;
        }

        action?.Invoke();
    }

    /// <summary>Hidden object that runs coroutines that have no owner. Kept across scene loads.</summary>
    private class CoroutineRunner : MonoBehaviour
    {
        /// <summary>
        /// Unity's null check makes a destroyed runner count as missing, so the getter builds a new
        /// one.
        /// </summary>
        private static CoroutineRunner m_instance;

        public static CoroutineRunner Instance
        {
            get
            {
                if (m_instance == null)
                {
                    GameObject runnerObject = new GameObject("UtilityFunctions.CoroutineRunner");
                    // Keeps coroutines that are waiting alive when the scene changes.
                    UnityEngine.Object.DontDestroyOnLoad(runnerObject);
                    m_instance = runnerObject.AddComponent<CoroutineRunner>();
                }
                return m_instance;
            }
        }
    }
    #endregion

    #region Random
    /// <summary>True or false, half and half.</summary>
    public static bool CoinFlip() => Random.value < 0.5f;

    /// <summary>1 or -1, half and half.</summary>
    public static int CoinFlipInt() => CoinFlip() ? 1 : -1;

    /// <summary>True with the given chance in percent (0 never, 100 always).</summary>
    public static bool RollChance(int percent) => Random.Range(0, 100) < percent;

    /// <summary>True with the given chance as a fraction (0 never, 1 always).</summary>
    public static bool RollChance(float chance) => Random.value < chance;

    /// <summary>A random element, or the default value of T for an empty or missing list.</summary>
    public static T GetRandomElement<T>(this IList<T> list)
    {
        if (list == null || list.Count == 0)
            return default;

        // The int overload of Random.Range excludes Count, so the index runs from 0 to Count - 1.
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>A shuffled copy of the list (Fisher-Yates); the list itself stays as it is.</summary>
    public static List<T> ShuffleList<T>(List<T> list)
    {
        // A null list makes the List constructor throw ArgumentNullException.
        List<T> shuffled = new List<T>(list);
        for (int i = shuffled.Count - 1; i > 0; i--)
        {
            // j may equal i, so an element can stay where it is; that is what keeps every order
            // equally likely.
            int j = Random.Range(0, i + 1);
            T temp = shuffled[i];
            shuffled[i] = shuffled[j];
            shuffled[j] = temp;
        }
        return shuffled;
    }

    public static T RandomEnumValue<T>() where T : Enum
    {
        // GetValues returns one entry per name, aliases included. For FacingDirections that is
        // four entries, two per value, so each direction still has even odds.
        Array values = Enum.GetValues(typeof(T));
        return (T)values.GetValue(Random.Range(0, values.Length));
    }

    /// <summary>Count different random numbers from min (inclusive) to max (exclusive); null if there are fewer than count.</summary>
    public static int[] GetUniqueIndices(int min, int maxExclusive, int count)
    {
        // With min 2, maxExclusive 7 and count 3, there are five candidates and three of 2 to 6
        // come back. A count of 0 gives an empty array.
        if (count < 0 || maxExclusive - min < count)
            return null;

        List<int> all = new List<int>();
        for (int i = min; i < maxExclusive; i++)
        {
            all.Add(i);
        }

        // The result is in random order, not sorted.
        return ShuffleList(all).Take(count).ToArray();
    }
    #endregion

    #region Components
    public static bool TryGetComponentInChildren<T>(GameObject gameObject, out T component, bool includeInactive = false)
    {
        // Unity's GetComponentInChildren looks at the object itself before its children. Inactive
        // children are searched only with includeInactive.
        component = gameObject != null ? gameObject.GetComponentInChildren<T>(includeInactive) : default;
        return component != null;
    }

    /// <summary>
    /// Not an extension method on purpose: TrapFakeDoor calls it bare through "using static UtilityFunctions", which does
    /// not bring extension methods in. The extension form (go.TryGetComponentInParent) is GameObjectExtensions.
    /// </summary>
    public static bool TryGetComponentInParent<T>(GameObject gameObject, out T component)
    {
        component = gameObject != null ? gameObject.GetComponentInParent<T>() : default;
        return component != null;
    }

    public static IEnumerable<T> GetComponentsInChildrenNoAlloc<T>(GameObject gameObject, bool includeInactive)
    {
        // A missing object gives an empty list, so callers can loop without a null check.
        List<T> components = new List<T>();
        if (gameObject != null)
            components.AddRange(gameObject.GetComponentsInChildren<T>(includeInactive));
        return components;
    }

    /// <summary>Resets every trigger parameter of the animator.</summary>
    public static void ResetAllAnimatorTriggers(Animator animator)
    {
        if (animator == null)
            return;

        // A trigger stays set until a transition consumes it, so resetting them all keeps an
        // earlier SetTrigger from firing later.
        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.type == AnimatorControllerParameterType.Trigger)
                animator.ResetTrigger(parameter.name);
        }
    }

    /// <summary>Copies the values that make up an item (weight, size, damage, knockback, potion) from source to target.</summary>
    public static void CopyValues(PickupItem source, PickupItem target)
    {
        if (source == null || target == null)
            return;

        target.Weight = source.Weight;
        target.Size = source.Size;
        target.Damage = source.Damage;
        target.ThrowDamage = source.ThrowDamage;
        target.Knockback = source.Knockback;
        target.PotionColor = source.PotionColor;
        target.IngredientType = source.IngredientType;

        // The weapon gets the source's Damage as DamageCaused, and the source's ThrowDamage, so
        // the item and its weapon agree. Knockback goes only to the item.
        if (target.ItemWeapon != null)
        {
            target.ItemWeapon.DamageCaused = source.Damage;
            target.ItemWeapon.ThrowDamage = source.ThrowDamage;
        }
    }
    #endregion

    #region Layers
    public static bool LayerInMask(LayerMask mask, int layer) => LayerInMask(mask.value, layer);

    /// <summary>
    /// For layer 8, the mask bit is 1 &lt;&lt; 8 = 256, so a mask of 256 is true and a mask of 512
    /// is false.
    /// </summary>
    public static bool LayerInMask(int mask, int layer) => (mask & (1 << layer)) != 0;

    /// <summary>Puts the item (its sorting group, else its renderer) on the sorting layer; order int.MinValue keeps the order it has.</summary>
    public static void AssignSortingLayer(this PickupItem item, string sortingLayer, int sortingOrder)
    {
        if (item == null)
            return;

        // A SortingGroup orders everything beneath it as one unit by its own layer and order, so
        // when there is one, its values are the ones that count.
        if (item.SortingGroup != null)
            AssignSortingLayer(item.SortingGroup, sortingLayer, sortingOrder);
        else
            AssignSortingLayer(item.Renderer, sortingLayer, sortingOrder);
    }

    public static void AssignSortingLayer(Renderer renderer, string sortingLayer, int sortingOrder)
    {
        if (renderer == null)
            return;

        renderer.sortingLayerName = sortingLayer;
        // int.MinValue is the marker for leaving sortingOrder unchanged.
        if (sortingOrder != int.MinValue)
            renderer.sortingOrder = sortingOrder;
    }

    public static void AssignSortingLayer(SortingGroup sortingGroup, string sortingLayer, int sortingOrder)
    {
        if (sortingGroup == null)
            return;

        sortingGroup.sortingLayerName = sortingLayer;
        if (sortingOrder != int.MinValue)
            sortingGroup.sortingOrder = sortingOrder;
    }
    #endregion

    #region Other
    public static float GetDistance(Vector2 a, Vector2 b) => Vector2.Distance(a, b);

    public static float GetDistance(Vector3 a, Vector3 b) => Vector3.Distance(a, b);

    /// <summary>Seconds as hours and minutes, "H:MM".</summary>
    public static string FormatTimeToHours(float seconds)
    {
        // Negative input counts as 0 and leftover seconds are dropped. 3725 s is 62 minutes,
        // "1:02"; 90000 s is "25:00", since hours do not wrap.
        int totalMinutes = Mathf.FloorToInt(Mathf.Max(seconds, 0f) / 60f);
        return string.Format("{0}:{1:00}", totalMinutes / 60, totalMinutes % 60);
    }

    /// <summary>
    /// Casts a ray against two masks. Item1: the first mask was hit. Item2: the second mask was hit by a collider
    /// with one of the tags. Item3: the hit of the first mask, else the tagged hit of the second.
    /// </summary>
    public static Tuple<bool, bool, RaycastHit2D> TagCast(Vector3 origin, Vector2 direction, float distance,
        LayerMask firstMask, LayerMask secondMask, params string[] tags)
    {
        // The first mask is cast on its own, so its nearest hit decides Item1 whatever the second
        // mask holds.
        RaycastHit2D firstHit = Physics2D.Raycast(origin, direction, distance, firstMask);
        bool hitFirst = firstHit.collider != null;

        RaycastHit2D taggedHit = default;
        bool hitTagged = false;
        // The second mask is searched separately, so a tagged collider counts even when a
        // first-mask collider lies in front of it. The first match in RaycastAll's order is kept,
        // and an empty tags array never matches.
        foreach (RaycastHit2D hit in Physics2D.RaycastAll(origin, direction, distance, secondMask))
        {
            if (hit.collider != null && tags.Any(tag => hit.collider.CompareTag(tag)))
            {
                taggedHit = hit;
                hitTagged = true;
                break;
            }
        }

        // When neither mask hits, Item3 is a default hit whose collider is null.
        return new Tuple<bool, bool, RaycastHit2D>(hitFirst, hitTagged, hitFirst ? firstHit : taggedHit);
    }
    #endregion

    #region Extensions
    /// <summary>True if the two flag values share at least one flag (unlike Enum.HasFlag, None matches nothing).</summary>
    public static bool HasFlagForEnum(this Enum value, Enum flag)
    {
        if (value == null || flag == null)
            return false;

        // With flags A = 1, B = 2 and C = 4, a value of A|B (3) against a flag of B|C (6) gives 3
        // & 6 = 2, so the result is true. Enum.HasFlag would need both B and C and would give
        // false. A zero flag always gives false.
        return (Convert.ToInt64(value) & Convert.ToInt64(flag)) != 0;
    }

    /// <summary>Centre of what the renderer draws, in world space.</summary>
    public static Vector3 GetSpriteWorldCenter(this Renderer renderer)
    {
        // The bounds are the axis-aligned world box, so for a rotated sprite this is the box
        // centre.
        return renderer.bounds.center;
    }
    #endregion
}
