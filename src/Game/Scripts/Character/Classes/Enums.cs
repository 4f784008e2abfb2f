/*
 * Holds item enums. UsableType has only Special, and UsableDatabase builds one id table per value.
 */
namespace LuckyTower.Items
{
    /// <summary> Enums shared by the item code. </summary>
    public static class Enums
    {
        /// <summary> The kind of a usable (an ability a character can use, kept in UsableDatabase). </summary>
        public enum UsableType
        {
            Special,
        }
    }
}
