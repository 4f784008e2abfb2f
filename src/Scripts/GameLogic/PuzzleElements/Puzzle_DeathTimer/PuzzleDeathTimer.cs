/*
 * Counts time from the first frame. Once deathTime (60 seconds unless DeathTime is set) has
 * passed, it subtracts the character's maximum health from its health every frame. DestroySelf
 * removes only this component.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

public class PuzzleDeathTimer : MonoBehaviour
{
    private float time = 0;
    private float deathTime = 60;

    public float DeathTime { set { deathTime = value; } }

    private void Update()
    {
        time += Time.deltaTime;
        if (time >= deathTime)
        {
            Character character = GetComponent<Character>();
            character.Stats.Health -= character.Stats.MaximumHealth;
        }
    }

    public void DestroySelf()
    {
        Destroy(this);
    }
}
