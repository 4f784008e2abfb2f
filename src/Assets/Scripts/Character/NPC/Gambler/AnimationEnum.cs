/*
 * Gives the three gestures the fixed values 0 to 2, so a gesture can be handled as an int and (g +
 * 1) % 3 gives the gesture that beats g.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// The gestures of the gambler's rock-paper-scissors game, in the order of the card animations (used as int).
    /// Each gesture is beaten by the next one, Rock following Scissors.
    /// </summary>
    public enum AnimationEnum
    {
        Rock = 0,
        Paper = 1,
        Scissors = 2
    }
}
