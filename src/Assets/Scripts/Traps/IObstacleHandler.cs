/*
 * One callback, AfterObstacle, that takes nothing and returns nothing.
 */
namespace LuckyTower.Traps
{
    /// <summary> A level element that changes once the room generator has placed it behind an obstacle. </summary>
    public interface IObstacleHandler
    {
        void AfterObstacle();
    }
}
