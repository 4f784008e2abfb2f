/*
 * Fourteen states numbered by their order, from 0 for MoveToPlayer to 13 for Teleport. Inserting a
 * value in the middle renumbers every later one, and Unity stores enum fields as those numbers.
 */
namespace LuckyTower.CharacterSystem
{
    /// <summary>
    /// What a character's movement is doing at the moment (CharacterStats.WalkBehaviour / LastBehaviour).
    /// </summary>
    public enum WalkBehaviours
    {
        MoveToPlayer,
        WalkToPlayer,
        WaitForPlayer,
        Wait,
        Stay,
        Patrol,
        Evaluate,
        PickedUp,
        UsingSomething,
        OpenPlayArea,
        Idle,
        Dead,
        ApproachPlayer,
        Teleport
    }
}
