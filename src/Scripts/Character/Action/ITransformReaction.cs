/*
 * Contract for components that get the target form of a transformation and decide their own
 * response to it.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Implemented by components that react when their character is transformed.
    /// </summary>
    public interface ITransformReaction
    {
        void TransformReaction(TransformTo transformTo);
    }
}
