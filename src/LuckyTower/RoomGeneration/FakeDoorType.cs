/*
 * Declaration order fixes the numbers: Broom 0, Cardboard 1, IronMaiden 2, Toilet 3.
 */
namespace LuckyTower.RoomGeneration
{
    /// <summary> What a fake door really is; also part of the dialogue key "{character}_{doorType}". </summary>
    public enum FakeDoorType
    {
        Broom,
        Cardboard,
        IronMaiden,
        Toilet,
    }
}
