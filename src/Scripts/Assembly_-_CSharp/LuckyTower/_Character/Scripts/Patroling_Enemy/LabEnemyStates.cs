/*
 * Alarm levels in rising order; Idle comes first, so an unset field of this type is Idle.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Alarm state of a lab enemy: idle, aware of the player (or of a body), or raging after it.
    /// </summary>
    public enum LabEnemyStates
    {
        Idle,
        Aware,
        Rage
    }
}
