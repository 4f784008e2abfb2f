/*
 * Replaces this slot at Start with a randomly chosen ingredient. The ingredient is placed at the
 * slot, parented to the slot's parent and made kinematic, and then the slot is destroyed.
 */
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.Utilities;
using UnityEngine;

public class IngredientSlot : MonoBehaviour
{
    [SerializeField] private List<WeightedElement<GameObject>> ingredientOptions = new List<WeightedElement<GameObject>>();
    [SerializeField] private bool objectIsHanging;

    void Start()
    {
        ingredientOptions = WeightedElement<GameObject>.NormalizeProbabilites(ingredientOptions);
        GameObject ingredientPrefab = WeightedElement<GameObject>.GetRandomWeightedElement(ingredientOptions, false).Element;
        // If the chosen option has no element, the slot stays in place with no ingredient.
        if (ingredientPrefab == null)
        {
            return;
        }
        GameObject ingredient = Instantiate(ingredientPrefab);

        PickupItem item = ingredient.GetComponent<PickupItem>(); 
        if (item.RotateWhenHanging && objectIsHanging)
        {
            // Only z and w are set, so the item turns about the z axis alone.
            ingredient.transform.rotation = new Quaternion(0, 0, 90, 90);
        }

        ingredient.transform.SetParent(transform.parent);
        ingredient.transform.position = transform.position;
        ingredient.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Destroy(gameObject);
    }
}
