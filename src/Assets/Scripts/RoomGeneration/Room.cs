using LuckyTower.Data;
using LuckyTower.FiniteStateMachine;
using LuckyTower.RoomGeneration.RoomData;
using LuckyTower.ScriptableObjects;
using LuckyTower.Treasure;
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
