/*
 * A room-generation rule that filters candidate level elements by their LevelElementType flags, in
 * one of three modes chosen by a private enum. The filtered list replaces the caller's list
 * through the ref parameter, and a type of None leaves every candidate in place.
 */
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Level Element Type", menuName = "Lucky Tower/Room Generation Rules/Level Element Type", order = 1)]
public class RuleLevelElementType : Rule
{
    [SerializeField, Tooltip("check rule against this selection criteria. " +
                                             "Read as: select elements of " +
                                             "[type and other / not / only] type")]
    private typeSelectionEnum selection;
    public LevelElementType type;

    public override void Evaluate(RoomGenerator roomGenerator, ref List<WeightedElement<LevelElement>> candidates)
    {
        // Only happen once
        HandleOnce(roomGenerator);

        // only do this when the rule has been specified
        if (type != LevelElementType.None)
        {
            // HasFlag needs every bit of type to be set on the element, so a multi-bit type
            // matches only elements that carry all of those bits.
            switch (selection)
            {
                // Keeps elements whose type contains type, whatever other flags they also carry.
                case typeSelectionEnum.and:
                    candidates = candidates.FindAll(s => s.Element.ElementType.HasFlag(type));
                    break;
                // Drops every element that "and" would keep, so the two modes split the list
                // between them.
                case typeSelectionEnum.not:
                    candidates = candidates.FindAll(s => !s.Element.ElementType.HasFlag(type));
                    break;
                // Exact equality, so an element with any extra flag is dropped.
                case typeSelectionEnum.only:
                    candidates = candidates.FindAll(s => s.Element.ElementType == type);
                    break;
            }
        }

    }

    #region Internal Data Structures

    /// <summary>
    /// Enum of options that determines how the rule operates.
    /// </summary>
    [System.Serializable]
    enum typeSelectionEnum
    {
        and,
        not,
        only,
    }

    #endregion // Internal Data Structures
}
