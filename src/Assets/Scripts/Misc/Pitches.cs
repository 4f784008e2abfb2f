/*
 * Three pitches, numbered from High at 0 to Low at 2.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// Voice pitch of a character (CharacterSounds.ChangePitch).
    /// </summary>
    public enum Pitches
    {
        High,
        Medium,
        Low
    }
}
