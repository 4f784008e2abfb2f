/*
 * A room-generation rule that narrows the candidate elements to those whose GameObject layer is,
 * or is not, in a chosen layer mask.
 */
using UnityEngine;
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;

[CreateAssetMenu(fileName = "Layer", menuName = "Lucky Tower/Room Generation Rules/Layer", order = 1)]
public class RuleLayer : Rule
{
    /// <summary>
    /// An empty mask (value 0) turns filtering off. Otherwise a candidate counts as on the layer
    /// when OR-ing its layer bit into the mask leaves the mask unchanged: mask 0b0110 with layer 2
    /// gives 0b0110 (a match), while layer 3 gives 0b1110 (no match).
    /// </summary>
    public LayerMask targetLayer;
    public bool isOnLayer = true;

    public override void Evaluate(RoomGenerator roomGenerator, ref List<WeightedElement<LevelElement>> candidates)
    {
        // Only happen once
        HandleOnce(roomGenerator);
        
        // only adjust if anything is set
        if (targetLayer.value != 0)
        {
            // we select the candidates that are layer xyz (isOnLayer = true)
            // or not on layer xyz (isOnLayer = false)
            candidates = candidates.FindAll(s => (isOnLayer == ((targetLayer | (1 << s.Element.gameObject.layer))
                                                              == targetLayer)));
        }
    }
}
