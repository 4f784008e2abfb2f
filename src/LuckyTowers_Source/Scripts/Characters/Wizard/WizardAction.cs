using Rewired;
using UnityEngine;
using LuckyTower.Combat;
using LuckyTower.Pools;

namespace LuckyTower.CharacterSystem
{
    public class WizardAction : CharacterAction
    {
        public WizardAction(Character character) : base(character)
        {
        }
    }
}
