/*
 * A room-generation rule that writes the generator's element direction: fixed left or right, the
 * opposite of its current value, or a coin toss. The value is stored on the generator, so it
 * outlasts this call, and the candidate list is not touched.
 */
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Set Direction", menuName = "Lucky Tower/Room Generation Rules/Set Direction", order = 1)]
public class RuleSetDirection : Rule
{
    [SerializeField]
    private directionEnum selection;

    public override void Evaluate(RoomGenerator roomGenerator, ref List<WeightedElement<LevelElement>> candidates)
    {
        // Only happen once
        HandleOnce(roomGenerator);
        
        switch (selection)
        {
            case directionEnum.Left:
                roomGenerator.Direction = ElementDirection.Left;
                break;
            case directionEnum.Right:
                roomGenerator.Direction = ElementDirection.Right;
                break;
            // Any value other than Right becomes Right, and Right becomes Left.
            case directionEnum.Flip:
                roomGenerator.Direction = roomGenerator.Direction == ElementDirection.Right
                    ? ElementDirection.Left
                    : ElementDirection.Right;
                break;
            // The float overload includes both ends, and only values above 0.5 give Right, so an
            // exact 0.5 gives Left.
            case directionEnum.Random:
                roomGenerator.Direction = Random.Range(0f, 1f) > 0.5f ? ElementDirection.Right : ElementDirection.Left;
                break;
            

        }
    }
    
    #region Internal Data Structures

    /// <summary>
    /// Enum of options that determines how the rule operates.
    /// </summary>
    [System.Serializable]
    enum directionEnum
    {
        Left,
        Right,
        Flip,
        Random
    }

    #endregion // Internal Data Structures
}
