/*
 * Values are fixed by hand, so reordering the lines changes no number; by the slot rule, Pawnshop
 * (2) uses prefab slot 1 and PillarWalk (5) uses slot 4.
 */
namespace LuckyTower.RoomGeneration
{
    /// <summary>
    /// The rooms inside Von Wanst's head. The value indexes the head-room prefabs of VonWanstHeadManager, where
    /// SetupRoom (0) shares slot 0 with HairMirror (value - 1 for every value above 0).
    /// </summary>
    public enum HeadroomType
    {
        SetupRoom = 0,
        HairMirror = 1,
        Pawnshop = 2,
        BarberShop = 3,
        ItemVault = 4,
        PillarWalk = 5,
    }
}
