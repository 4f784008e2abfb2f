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
        /// The hunter's bat: the bat's body (Prefabs.Critters.BatBody) without a detection trigger, with its Animator
        /// (HunterBatController).
        /// </summary>
        static BatBehaviour HunterBatPrefab() => BatBody(HunterBatController(), false);

        /// <summary>
        /// The bat's states: "fly" ("Idle", "ForceIdle"; "Hanging" and "Reset" lead to "hanging"), "wakeUp" ("WakeUp"), "turn"
        /// ("Turn"), "attack" ("Attack", into "dash"), "hit" ("Hit"), "dead" ("Dead"). The clips of waking, turning and being
        /// hit end in SetState(Follow), the attack's in SetState(Dash).
        /// </summary>
        static RuntimeAnimatorController HunterBatController()
        {
            var controller = new RuntimeAnimatorController { name = "BatController", defaultState = "fly" };
            foreach (string loop in new[] { "hanging", "fly", "dash", "dead" }) controller.AddClip(new AnimationClip { name = loop, isLooping = true });
            foreach (var (state, next) in new[] { ("wakeUp", FlyingBehaviour.FlyingState.Follow), ("turn", FlyingBehaviour.FlyingState.Follow), ("hit", FlyingBehaviour.FlyingState.Follow), ("attack", FlyingBehaviour.FlyingState.Dash) })
            {
                var clip = new AnimationClip { name = state, length = 0.3f };
                clip.AddEvent(new AnimationEvent { time = clip.length, functionName = "SetState", intParameter = (int)next });
                controller.AddClip(clip);
                controller.AddExitTransition(state, state == "attack" ? "dash" : "fly");
            }
            foreach (var (trigger, state) in new[] { ("Hanging", "hanging"), ("Reset", "hanging"), ("WakeUp", "wakeUp"), ("Idle", "fly"), ("ForceIdle", "fly"), ("Turn", "turn"), ("Attack", "attack"), ("Hit", "hit"), ("Dead", "dead") })
            {
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
                controller.AddTransition(trigger, state);
            }
            return controller;
        }
    }
}
