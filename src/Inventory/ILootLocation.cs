/*
 * Pairs a loot location with its index in the game; the constructor sets both values together.
 */
namespace LuckyTower.Items
{
    public struct LootLocation
    {
        public ILootLocation Location { get; set; }
        public int IndexInGame { get; set; }
        public LootLocation(ILootLocation l, int i)
        {
            Location = l;
            IndexInGame = i;
        }
    }
}
