/*
 * Watches a trigger in front of a wall hole for loose edible items and tells the sibling
 * HoleInWall when one arrives or leaves, so the hole can time a rat. It tracks one item at a time,
 * ignores food a rat is holding, and can destroy the tracked food on request.
 */
using LuckyTower;
using UnityEngine;

public class HoleCheckForFood : MonoBehaviour
{
    private HoleInWall holeInWall;
    private PickupItem pickup;

    private void Start()
    {
        holeInWall = gameObject.transform.parent.GetComponentInChildren<HoleInWall>();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(pickup == true) { return; }

        PickupItem item = collision.GetComponent<PickupItem>();    
        // Food in a rat's mouth is parented under RatCheckForFood, so finding one here means the
        // item is being carried.
        RatCheckForFood rat = collision.transform.GetComponentInParent<RatCheckForFood>();
        if(item != null)
        {
            if(item.IngredientType == PickupItem.Ingredient.Edible || item.IngredientType == PickupItem.Ingredient.Pumpkin || item.IngredientType == PickupItem.Ingredient.Mushroom || item.IngredientType == PickupItem.Ingredient.Broccoli || item.IngredientType == PickupItem.Ingredient.Leek)
            {
                if (rat == null)
                {
                    pickup = item;
                    holeInWall.FoodInFrontOfHole();
                }
            }
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if(collision.GetComponent<PickupItem>() == pickup)
        {
            FoodIsRemoved();
        }
    }

    public void DestroyFood()
    {
        if (pickup == true)
        {
            Destroy(pickup.gameObject);
        }
    }

    public void FoodIsRemoved()
    {
        pickup = null;
        holeInWall.FoodWasRemoved();
    }
}
