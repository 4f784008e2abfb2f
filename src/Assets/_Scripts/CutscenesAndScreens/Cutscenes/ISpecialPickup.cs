/*
 * A caller asks the object through Pickup and gets back whether the object handled it.
 */
namespace LuckyTower.Items
{
    /// <summary>
    /// An object that reacts itself to the pick-up command instead of being picked up as a PickupItem
    /// (coins, the gold stash, the ATM). Returns whether the pick-up was handled.
    /// </summary>
    public interface ISpecialPickup
    {
        bool Pickup();
    }
}
