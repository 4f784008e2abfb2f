/*
 * Three plain values with default numbers, from 0 for Player to 2 for Enemy.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Who a character is in the game: the player, a companion of the player or an enemy.
    /// </summary>
    public enum CharacterTypes
    {
        Player,
        Companion,
        Enemy
    }
}
