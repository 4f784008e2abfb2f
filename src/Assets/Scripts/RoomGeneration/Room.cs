/*
 * Names the special room kinds; None is value 0, the default for unset fields.
 */
using LuckyTower.Traps;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    public enum UniqueRoomTypes
    {
	    None,
	    Gambler,
	    DoorToDoom,
	    IndianaJones,
	    HiddenTreasure
    }
}
