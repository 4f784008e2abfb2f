/*
 * Holds only an animation-state enum whose single value, walk, has index 0.
 */
namespace LuckyTower.Village
{
    /// <summary>
    /// The monster egg. Its animation states double as colour sets of the monster's material (ReplaceColor.RandomizeMaterial takes the index).
    /// </summary>
    public class Egg
    {
        public enum Anim_State
        {
            walk
        }
    }
}
