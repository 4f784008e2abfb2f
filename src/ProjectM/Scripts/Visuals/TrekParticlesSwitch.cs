/*
 * Trigger zone that, when an object tagged Player enters it, sets the current player's footstep
 * particles to this zone's floor type.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class TrekParticlesSwitch : MonoBehaviour
{
    public FloorTypes FloorType
    {
        get { return m_floorType; }
        set { m_floorType = value; }
    }

    [SerializeField]
    FloorTypes m_floorType = FloorTypes.Stone;
    readonly string c_Player = "Player";
    public void OnTriggerEnter2D(Collider2D col)
    {
        if (col.CompareTag(c_Player))
        {
            // The player found through Player.CurrentPlayer is updated, not the entering
            // collider's own object.
            Player.CurrentPlayer.Components.TrekParticles.SetGround(FloorType);
        }
    }
}
