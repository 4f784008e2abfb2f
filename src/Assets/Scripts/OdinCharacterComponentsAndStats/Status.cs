/*
 * None is 0 and the default; a new effect belongs at the end, after BlobHungry (16), so every
 * stored number keeps its effect.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Potion and status effects. Stored as int in ItemData and MonsterData, so the order must stay as it is.
    /// </summary>
    public enum Status
    {
        None,
        Drunk,
        Fast,
        InLove,
        Poisoned,
        Silent,
        Strong,
        Weird,
        Transform,
        Gold,
        Water,
        Evelius,
        Kill,
        Anti,
        Damage,
        BatHungry,
        BlobHungry
    }
}
