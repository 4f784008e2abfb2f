/*
 * Lists the three item events whose sounds the audio code looks up.
 */
namespace LuckyTower
{
    /// <summary>
    /// What happened to an item that plays a sound; the name (lower case) is part of the sound key.
    /// </summary>
    public enum ItemActionTypes
    {
        Drop,
        Hit,
        Break
    }
}
