/*
 * Periodically rolls a chance and, on success, creates one weighted-random prefab at a random
 * point inside a box collider's world bounds, parented under that collider. OnEnable starts the
 * repeating roll and caches the box corners. OnDisable stops the roll and destroys every
 * PickupItem left under the area. When m_playAnimation is set, the animator fetched in Start is
 * triggered after each spawn.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Utilities;
using LuckyTower;

public class SpawnRandomItem : MonoBehaviour
{
    [SerializeField] List<WeightedElement<GameObject>> m_objectsToSpawn = new List<WeightedElement<GameObject>>();
    [SerializeField] BoxCollider2D m_itemArea;

    [Tooltip("every x-seconds, how often should item actually spawn?")]
    [SerializeField, Range(0, 1)] private float m_spawnProbability;

    [Tooltip("every x seconds, check if item should be spawned or not.")]
    [SerializeField, Range(0.01f, 5)] private float m_spawnFrequency;

    [Header("Optional: trigger Animation when Object gets instantiated ")]
    [SerializeField] private bool m_playAnimation;
    [SerializeField] private string m_triggerToCall;

    private Vector2 m_leftTopMargin;
    private Vector2 m_rightBottomMargin;
    private Animator m_animator;

    private void Start()
    {
        if(m_playAnimation)
        {
            m_animator = GetComponent<Animator>();
        }
    }

    private void OnEnable()
    {
        // Runs RollProbability at once and then every m_spawnFrequency seconds. With
        // m_spawnProbability 0.25 and a frequency of 2, an item appears on average about once
        // every 8 seconds.
        InvokeRepeating("RollProbability", 0, m_spawnFrequency);
        // The corners are read from the bounds on every enable, so moving the area between enables
        // is picked up. For example, center (0,0) and size (4,2) give top-left (-2,1) and
        // bottom-right (2,-1).
        m_leftTopMargin = new Vector2(m_itemArea.bounds.center.x - m_itemArea.bounds.size.x / 2, m_itemArea.bounds.center.y + m_itemArea.bounds.size.y / 2);
        m_rightBottomMargin = new Vector2(m_itemArea.bounds.center.x + m_itemArea.bounds.size.x / 2, m_itemArea.bounds.center.y - m_itemArea.bounds.size.y / 2);
    }

    private void OnDisable()
    {
        CancelInvoke();

        // when the room gets destroyed, remove all the potential items on the ground. 
        PickupItem[] items = m_itemArea.GetComponentsInChildren<PickupItem>();
        foreach (PickupItem item in items)
        {
            Destroy(item.gameObject);
        }
    }

    private void RollProbability()
    {
        if (UtilityFunctions.RollChance(m_spawnProbability))
        {
            SpawnItem();
        }
    }

    private void SpawnItem()
    {
        Vector2 randomPosition = new Vector2(Random.Range(m_leftTopMargin.x, m_rightBottomMargin.x), Random.Range(m_leftTopMargin.y, m_rightBottomMargin.y));
        GameObject randomObject = Instantiate(WeightedElement<GameObject>.GetRandomElement(m_objectsToSpawn, false));
        randomObject.transform.SetParent(m_itemArea.transform);
        randomObject.transform.position = new Vector3(randomPosition.x, randomPosition.y, 0);

        if(m_playAnimation)
        {
            m_animator.SetTrigger(m_triggerToCall);
        }
    }
}
