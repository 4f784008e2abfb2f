/*
 * Handles the drop-through key. Over a one-way platform, a press disables collision between the
 * character and the collider below; otherwise the press tries a normal jump. On release, one
 * coroutine on the character restores collision with each ignored collider once it no longer
 * overlaps the character, checking every fixed update.
 */
using LuckyTower.CharacterSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Implementation of the Command base class with the jump-Actioninterface.
/// </summary>
public class JumpDownCommand : Command
{
    /// <summary>
    /// Holds the reference to the character.
    /// </summary>
    private Character character;

    private Collider2D collider;

    private Coroutine resetRoutine;
    private ContactFilter2D filter;

    private List<Collider2D> ignoredColliders = new List<Collider2D>();
    private List<int> removeIndices = new List<int>();
    private List<Collider2D> collisions = new List<Collider2D>();

    /// <summary>
    /// Constructor that initializes a jump command.
    /// </summary>
    /// <param name="character">The character the command appiles to.</param>
    /// <param name="key">Id of the corresponding key.</param>
    /// <param name="modifierId">Id of the corresponding key that acts like a modifier key.</param>
    public JumpDownCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        this.character = character;

        // The overlap test in ResetEffector sees only GroundLayer colliders, so an ignored
        // collider outside that mask never counts as overlapping and is restored on the next fixed
        // step.
        filter.useLayerMask = true;
        filter.layerMask = character.Components.GroundLayer;
    }

    /// <summary>
    /// Used to describe the actions that are to be atken when the key is pressed down once.
    /// </summary>
    public override void GetKeyDown()
    {
        if (!character.Components.DialogueManager.DialogueRework)
        {
            character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        // OR-ing the below layer's bit into OneWayLayer leaves the mask unchanged only if that bit
        // is already set. With OneWayLayer 8 (layer 3), BelowLayer 3 gives 8 | 8 = 8 and drops
        // through, while BelowLayer 4 gives 8 | 16 = 24 and falls back to jumping.
        if ((character.Components.OneWayLayer | (1 << character.Utilities.BelowLayer)) == character.Components.OneWayLayer && character.Utilities.BelowCollider != null)
        {
            collider = character.Utilities.BelowCollider;
            Physics2D.IgnoreCollision(character.Components.Collider, collider);
            ignoredColliders.Add(collider);
            AllActionsDone = true;

            return;
        }

        if (!character.Components.DialogueManager.DialogueRework)
        {
            character.Components.DialogueManager.RestartIdleRoutine(true);
        }

        if (character.Actions.Jump())
            AllActionsDone = true;
    }
    public override void GetKeyUp()
    {
        // The null check keeps a single coroutine running. ResetEffector clears the field when it
        // ends, so a release after that starts a new one.
        if (resetRoutine == null)
        {
            resetRoutine = character.StartCoroutine(ResetEffector());
        }
    }
    private IEnumerator ResetEffector()
    {
        while (ignoredColliders.Count > 0)
        {
            yield return new WaitForFixedUpdate();
            removeIndices.Clear();
            Physics2D.OverlapCollider(character.Components.Collider, filter, collisions);
            foreach (Collider2D coll in ignoredColliders.Except(collisions))
            {
                removeIndices.Add(ignoredColliders.IndexOf(coll));
                Physics2D.IgnoreCollision(character.Components.Collider, coll, false);
            }

            // Colliders no longer overlapping were restored above; removing them from the highest
            // index down keeps the lower indices recorded in removeIndices valid.
            for (int i = ignoredColliders.Count - 1; i > -1; i--)
            {
                if (removeIndices.Contains(i))
                    ignoredColliders.RemoveAt(i);
            }
        }

        resetRoutine = null;
    }
}
