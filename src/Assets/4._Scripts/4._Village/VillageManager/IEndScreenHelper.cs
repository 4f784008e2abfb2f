namespace LuckyTower.Village
{
    /// <summary>
    /// Implemented by the rooms that show an end screen (funeral, monster cave, tavern); the GameManager and the final cutscene call it.
    /// </summary>
    public interface IEndScreenHelper
    {
        /// <summary>
        /// Sets up and shows this room's end screen.
        /// </summary>
        void SetEndScreen();
    }
}
