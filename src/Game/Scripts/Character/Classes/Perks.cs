/*
 * Lists companion perks by name. Declaration order sets their numbers, FlyingDart 0 through
 * SpearKill10Ammo 5.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Perks that companions bring along; switched on and off with CharacterStats.SetCharacterPerkState.
    /// </summary>
    public enum Perks
    {
        FlyingDart,
        GoldenArmGolden,
        BannerSupportGoldChance,
        SuperBomb,
        OnFullHealthDodgeHits,
        SpearKill10Ammo
    }
}
