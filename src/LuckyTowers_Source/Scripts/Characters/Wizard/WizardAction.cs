/*
 * Wizard action class that only passes the character to the CharacterAction constructor.
 */
using Rewired;
using UnityEngine;
using LuckyTower.Combat;

namespace LuckyTower.CharacterSystem
{
    public class WizardAction : CharacterAction
    {
        public WizardAction(Character character) : base(character)
        {
        }
    }
}
