/*
 * Roles as bit flags, one power of two each, so a single enemy can combine several roles with
 * bitwise OR and each is tested alone.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Roles of a lab enemy (PatrolingEnemy.PatrolEnemyType). Tested with HasFlag, so every role has its own bit.
    /// </summary>
    [System.Flags]
    public enum PatrolEnemyTypes
    {
        Guard = (1 << 0),
        Patrol = (1 << 1),
        Inspector = (1 << 2),
        Wizard = (1 << 3)
    }
}
