// The door to doom: one of Dungeon 3's unique rooms (RoomGenerator puts it behind a door of the dungeon's second hub),
// of the type UniqueRoomTypes.DoorToDoom that GameManager reads: entering it, the companions of the player's group stay
// out (GameManager deactivates them); leaving it, Wanst says he beat it ("doortodoom_beat"). Inside, a few steps past
// its entrance, a trigger with TimerColliderTurnOff: walked into, it turns itself off, and Wanst says he is doomed
// ("doortodoom_certaindeath") and will say no death line. No code of the game names what dooms him there, so the room
// holds only these. Blank placeholder art.
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The door-to-doom room: a floor, the entrance on the left, and the trigger 5 units in, as high as the room's door.</summary>
        static Room DoorToDoomRoom()
        {
            // Everything added below goes under the elements transform that UniqueRoom returns
            // through its out parameter.
            Room room = UniqueRoom("DoorToDoomRoom", UniqueRoomTypes.DoorToDoom, -7f, true, out Transform elements);
            // x -2 is 5 units right of the -7 passed to UniqueRoom, the room's entrance side.
            Transform t = KitArt.Child("DoomTrigger", elements, new Vector3(-2f, 0f, 0f));
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(0.5f, 3f);
            // A 0.5 by 3 box, raised by half its height, so it stands on the floor and covers y 0
            // to 3.
            trigger.offset = new Vector2(0f, 1.5f);
            // TimerColliderTurnOff is added to the same object as the trigger collider it works
            // with.
            t.gameObject.AddComponent<TimerColliderTurnOff>();
            return room;
        }
    }
}
