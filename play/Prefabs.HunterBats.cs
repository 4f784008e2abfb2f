// The hunter's bats (EveliusHunter.m_batPrefab): the hunter's bat attack clip calls HunterAnimationEvents.SpawnBatAttack,
// which now and then (surely by its third call with none out yet) lets a bat out of a cloud beside him; the bat follows
// the player for good (FollowForever) and dashes at him.
// - the bat: BatBehaviour (a FlyingBehaviour) on an item (taken up once dead) with a kinematic body, its hitbox Damagable
//   (three hits), its bite (a DamageOnTouch on a trigger, on while it dashes) and its dash FX. Its Animator's clips end in
//   SetState: "wakeUp", "turn" and "hit" hand it back to Follow, "attack" starts its Dash.
// Blank placeholder art, silent clips.
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>
        /// The hunter's bat: the bat's body (Prefabs.Critters.BatBody) without a detection trigger, with the bat's Animator
        /// (Prefabs.Critters.BatController) starting in flight.
        /// </summary>
        static BatBehaviour HunterBatPrefab() => BatBody(BatController("fly"), false);
    }
}
