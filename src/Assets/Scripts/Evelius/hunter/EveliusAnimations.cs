/*
 * Each value's ToString() must equal an animator state name exactly, underscores and case
 * included, so renaming a value changes which state is asked for. The values number from 0 in this
 * order.
 */
namespace LuckyTower.Evelius
{
    /// <summary>
    /// Animator state names of the flying (hunter) Evelius. The names are used as they are: PlayAnimation(EveliusAnimations.x.ToString()).
    /// </summary>
    public enum EveliusAnimations
    {
        ev_flying_idle,
        ev_flying_turn,
        ev_flying_attack,
        ev_flying_attack_bite,
        ev_flying_attack_bite_armor,
        ev_flying_attack_scratch,
        ev_flying_attack_puke,
        ev_flying_attack_bats,
        ev_flying_nose_pinch,
        ev_flying_hurt,
        ev_flying_hitground,
        ev_flying_retreat,
        ev_flying_retreat_end,
        ev_flying_stunned_getup,
        ev_flying_stunned_hurt,
        ev_flying_dead,
        ev_attack_anticipate
    }
}
