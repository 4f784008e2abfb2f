/*
 * A room-generation rule that, each time it is evaluated, raises the current room's depth layer
 * count by a fixed amount and leaves the candidate list untouched.
 */
using UnityEngine;
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;

[CreateAssetMenu(fileName = "Depth Layer Increment", menuName = "Lucky Tower/Room Generation Rules/Depth Layer Increment", order = 1)]
public class RuleDepthLayerIncrement : Rule
{
    /// <summary>
    /// Added as is, so a negative value lowers the count and zero leaves the depth unchanged.
    /// </summary>
    [SerializeField] int incrementBy = 1;

    public override void Evaluate(RoomGenerator roomGenerator, ref List<WeightedElement<LevelElement>> candidates)
    {
        // Only happen once, or once per new room, if this is a level generation rule
        HandleOnce(roomGenerator);

        // increase current room depth
        roomGenerator.CurrentRoom.DepthLayers += incrementBy;
    }
}
