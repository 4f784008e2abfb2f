/*
 * Two-value answer to whether an animation is running; Idle is first, so it is the default value.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Whether a named animation of a character is running, as answered by CharacterAnimator.GetAnimationState:
    /// Idle once it is no longer played on any layer, Playing while it is.
    /// </summary>
    public enum AnimationState
    {
        Idle,
        Playing
    }
}
