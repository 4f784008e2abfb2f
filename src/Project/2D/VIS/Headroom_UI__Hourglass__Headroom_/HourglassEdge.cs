/*
 * Wraps characters and pickups horizontally: anything with either component that enters the
 * trigger moves to the target's x and keeps its own y and z. A player crossing also makes the head
 * manager reset the hourglass position.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;

public class HeadroomEdgeTeleporter : MonoBehaviour
{
    [SerializeField] private Transform m_target;

    private void OnTriggerEnter2D(Collider2D other)
    {
        Character character = other.GetComponent<Character>();
        PickupItem item = other.GetComponent<PickupItem>();

        if (character == null && item == null)
            return;

        other.gameObject.transform.position = new Vector3(m_target.position.x, other.gameObject.transform.position.y, other.gameObject.transform.position.z);

        if (character != null && character.Stats.CharacterType == CharacterTypes.Player)
        {
            VonWanstHeadManager.Instance.ResetHourglassPosition();
        }
    }
}
