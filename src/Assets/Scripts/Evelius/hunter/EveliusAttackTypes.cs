/*
 * None is value 0, so a field of this type starts as no attack.
 */
namespace LuckyTower.Evelius
{
    /// <summary>
    /// The attacks the hunter Evelius can pick from (weighted in HunterMovement).
    /// </summary>
    public enum EveliusAttackTypes
    {
        None,
        Bite,
        NosePinch,
        Scratch,
        SpawnBats,
        Puke
    }
}
