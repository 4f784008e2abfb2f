/*
 * Fight behaviours as ordered numbers, None 0 through Monster 6, so a descending sort lists
 * Monster first.
 */
namespace LuckyTower.Combat
{
    /// <summary>
    /// How a companion or an enemy behaves in a fight. CombatManager sorts by it (OrderByDescending), so the order matters.
    /// </summary>
    public enum CombatStyles
    {
        None,
        Aggressive,
        Defensive,
        Passive,
        Waiting,
        Supporting,
        Monster,
    }
}
