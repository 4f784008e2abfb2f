/*
 * Forms a transformation can produce; the value handed to every
 * ITransformReaction.TransformReaction.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// What a character is transformed into (by a transformation potion or a curse).
    /// </summary>
    public enum TransformTo
    {
        Object,
        Companion,
        Evelius,
        Monster,
        VonWanst
    }
}
