/*
 * Only two distinct values exist: Left equals left (0) and Right equals right (1), so either
 * spelling compares equal.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// The direction a character looks to. The sources write both casings, so the capitalised names are aliases.
    /// </summary>
    public enum FacingDirections
    {
        left,
        right,
        Left = left,
        Right = right
    }
}
