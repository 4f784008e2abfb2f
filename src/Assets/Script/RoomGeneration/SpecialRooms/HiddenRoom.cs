/*
 * Keeps a door hidden until EnableHiddenDoor is called. That call shows the door, instantiates the
 * hidden room prefab at this object's position, links the door with that room's entrance through
 * RoomGenerator.ConnectDoors and then deactivates the new room.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.RoomGeneration;
using LuckyTower.Items;
using LuckyTower.Utilities;

/// <summary>
/// This script is attached to the button. It enables the door and connects the current room to a new room.
/// </summary>
public class HiddenRoom : MonoBehaviour
{
    [SerializeField]
    private Door m_door;

    [SerializeField]
    private Room m_hiddenRoom;


    // Start is called before the first frame update
    void Start()
    {
        m_door.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Enables the hidden door and connects the current room to the next one.
    /// </summary>
    public void EnableHiddenDoor()
    {
        m_door.gameObject.SetActive(true);
        Room hiddenRoom = Instantiate(m_hiddenRoom, transform.position, Quaternion.identity, null);
        RoomGenerator.ConnectDoors(m_door, GameManager.Instance.CurrentRoom, hiddenRoom.EntranceDoor, hiddenRoom);
        // The room is deactivated only after the doors are connected; each call creates another
        // room instance.
        hiddenRoom.gameObject.SetActive(false);
    }

   
}
