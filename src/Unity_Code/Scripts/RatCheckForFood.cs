/*
 * Lets a rat grab edible items with a trigger collider and carry them parented to this object,
 * letting go when the rat is picked up or dies. Grabbing removes the food from HoleCheckForFood's
 * tracking, freezes its physics and sorts it behind the rat; DropFood reverses each of those
 * changes. Rat.HasFood mirrors whether food is held, which steers RatMovement toward home and lets
 * the rat enter a hole it is blocked from.
 */
using LuckyTower;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class RatCheckForFood : MonoBehaviour
{
    private PickupItem foodInMouth;
    private Animator ratAnimator;
    private Rat m_rat;
    private RatMovement m_ratMovement;

    private int ratSpriteOrder;
    private int foodPrevLayerOrder;
    private void Start()
    {
        m_rat = GetComponentInParent<Rat>();
        m_ratMovement = GetComponentInParent<RatMovement>();
        PickupItem pickup = GetComponentInParent<PickupItem>();
        ratAnimator = GetComponentInParent<Animator>();
        // The rat's sorting order is read once; held food is drawn five below it.
        ratSpriteOrder = m_rat.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>().sortingOrder;

        pickup.OnPickupEvent += c =>
        {
            StartCoroutine(DropFood());
        };

        m_rat.OnDeathEvent += () =>
        {
            StartCoroutine(DropFood());
        };
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Uses Unity's object-to-bool conversion, so destroyed food also counts as nothing held.
        if(foodInMouth == true)
        {
            return;
        }

        PickupItem item = collision.GetComponent<PickupItem>();
        if(item != null)
        {
            if(item.IngredientType == PickupItem.Ingredient.Edible || item.IngredientType == PickupItem.Ingredient.Pumpkin || item.IngredientType == PickupItem.Ingredient.Mushroom || item.IngredientType == PickupItem.Ingredient.Broccoli || item.IngredientType == PickupItem.Ingredient.Leek)
            {
                if(!m_rat.Dead)
                {
                    HoleCheckForFood hole = collision.transform.GetComponentInParent<HoleCheckForFood>();
                    if (hole == true)
                    {
                        hole.FoodIsRemoved();
                    }
                    ratAnimator.SetTrigger("Bite");
                    // Clears only the stored movement velocity; FixedUpdate then applies zero
                    // horizontal speed while keeping gravity.
                    m_ratMovement.Velocity = Vector2.zero;
                    foodInMouth = item;
                    foodInMouth.EnablePickup = false;
                    foodInMouth.transform.SetParent(transform);
                    foodInMouth.transform.position = transform.position;
                    foodInMouth.transform.rotation = new Quaternion(0, 0, 0, 0);
                    foodInMouth.transform.localScale = new Vector3(1, 1, 1);
                    Rigidbody2D fRB = foodInMouth.GetComponent<Rigidbody2D>();
                    fRB.bodyType = RigidbodyType2D.Kinematic;
                    fRB.velocity = Vector2.zero;
                    fRB.freezeRotation = true;
                    // Looked up after the reparent, so the food's SortingGroup is now among this
                    // object's children.
                    UnityEngine.Rendering.SortingGroup foodSpriteLayer = GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();
                    foodPrevLayerOrder = foodSpriteLayer.sortingOrder;
                    foodSpriteLayer.sortingOrder = ratSpriteOrder - 5;
                    m_rat.HasFood = true;
                }
            }
        }
    }

    private IEnumerator DropFood()
    {
        if(foodInMouth == false)
        {
            yield break;
        }

        // Waits at least a frame, so the release happens after the pickup or death event rather
        // than inside it.
        yield return new WaitForSeconds(0);

        foodInMouth.transform.SetParent(null);
        foodInMouth.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Dynamic;
        foodInMouth.EnablePickup = true;
        foodInMouth.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>().sortingOrder = foodPrevLayerOrder;
        foodInMouth = null;

        // The rat may already be destroyed by this point.
        if (m_rat)
        {
            m_rat.HasFood = false;
        }
    }
}
