/*
 * Values number from Footstep at 0 to SoundSpell at 22 in this order; inserting one in the middle
 * renumbers every value after it.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// The sounds a character plays (CharacterSounds.PlaySound).
    /// </summary>
    public enum SoundEffects
    {
        Footstep,
        Run,
        Jump,
        Landing,
        Falling,
        Swoosh,
        HitSomething,
        GotHit,
        Hurt,
        Grab,
        Equip,
        Unequip,
        AddGold,
        PutInTooth,
        Drink,
        EatItem,
        OpenDoor,
        BananaSlide,
        DeathPendulum,
        DeathSpikes,
        TransformIntoMonster,
        TransformOutOfMonster,
        SoundSpell
    }
}
