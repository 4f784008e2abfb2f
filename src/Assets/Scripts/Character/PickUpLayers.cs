/*
 * Names pick up mask layers; Wall, the only entry, has index 0.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Indices into the pick up layer mask of a character (cast to int as a layer index).
    /// </summary>
    public enum PickUpLayers
    {
        Wall
    }
}
