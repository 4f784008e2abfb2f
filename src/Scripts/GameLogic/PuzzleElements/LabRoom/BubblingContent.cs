/*
 * Finds the PuzzleCauldron among its parent's children at Start and forwards EmptyCauldron calls
 * to it.
 */
using LuckyTower.Potions;
using UnityEngine;

public class BubblingContent : MonoBehaviour
{
    PuzzleCauldron cauldron;
    void Start() 
    {
        cauldron = transform.parent.GetComponentInChildren<PuzzleCauldron>();
    }

    void EmptyCauldron()
    {
        cauldron.EmptyCauldron();
    }
}
