// The hammer guy of Dungeon 3 and 4 (Prefabs.HammerGuy): the player climbs the tower to the first hub with a door into a
// room that RoomGenerator closed with the hammer guy's wall, stands before the wall and waits. The wall breaks (its
// clip's event "HammerGuyBreaksOut" lets him out), he runs at the player, grabs him and smashes him ("KillPlayer": no
// health left, his body hidden). Hidden in the hideout before his wall, the player is safe from him.
// The powder keg of Dungeon 4 (Prefabs.PowderKeg): seen, its fuse burns down and the tower explodes (the exploding
// tower's film, then the hero is destroyed), unless the hero walks into it first, which puts the fuse out.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Each test starts with MasterScene loaded and the player landed, from the constructor, before
    /// the climb in EnterTheFirstRoomWith.
    /// </summary>
    public class HammerGuyTests : SceneTest
    {
        public HammerGuyTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>Up the tower from Dungeon 2's second hub to the first hub with a door into a room that holds a T, and
        /// into that room (room); the T (one that passes which, if given) as it was found there (the keg leaves the room once the camera meets it). Where no
        /// room up to Dungeon 4 holds one, the same in the towers of the next seeds.</summary>
        T EnterTheFirstRoomWith<T>(out Room room, System.Func<T, bool> which = null) where T : Component
        {
            // Without a filter, every T counts.
            which ??= t => true;
            WalkIntoDungeonTwosSecondHub();
            // The loop ends only by returning. Each pass either enters the found room, restarts
            // with the next seed from Dungeon 4's hub, climbs into the next segment when a door
            // leads to a SegmentEnd room, or goes on through the floor's exit room.
            while (true)
            {
                // Picks the first exit door whose target room holds a matching T, inactive ones
                // included.
                Door door = GameManager.Instance.CurrentRoom.ExitDoors.FirstOrDefault(d => d.TargetRoom.GetComponentsInChildren<T>(true).Any(which));
                if (door != null)
                {
                    // The T is taken before the room is entered, while it is still where it was
                    // placed.
                    T found = door.TargetRoom.GetComponentsInChildren<T>(true).First(which);
                    room = EnterRoomBehind(door);
                    return found;
                }
                if (InDungeonFoursHub())
                {
                    // Reaching Dungeon 4's hub without a find starts the climb over in the next
                    // seed's tower, from Dungeon 2's second hub.
                    RestartWithTheNextSeed("no room with a " + typeof(T).Name + " up to Dungeon 4");
                    WalkIntoDungeonTwosSecondHub();
                }
                else if (GameManager.Instance.CurrentRoom.ExitDoors.Any(d => d.TargetRoom.RoomType.HasFlag(RoomType.SegmentEnd))) ClimbIntoTheNextSegment();
                else EnterRoomBehind(EnterTheFloorsExitRoom().ExitDoors[0]);
            }
        }

        [Fact]
        public void TheHammerGuyBreaksOutOfHisWallCatchesTheHeroAndSmashesHim()
        {
            HammerGuyWall wall = EnterTheFirstRoomWith<HammerGuyWall>(out Room room);
            // For example, an x scale of 1 gives inward -1, which puts the player 3 to the left of
            // the wall.
            float inward = wall.transform.lossyScale.x > 0 ? -1f : 1f;   // the room lies on the side the wall's x scale turns to
            // He is placed 3 from the wall on the room's side, 0.1 above the first level element's
            // y, keeping his z.
            m_player.transform.position = new Vector3(wall.transform.position.x + inward * 3f, room.LevelElements[0].transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands before the wall");

            // 60 * 6 gives up to six seconds for the break-out.
            RunUntil(() => room.GetComponentInChildren<TrapHammerGuy>() != null, 60 * 6, "the hammer guy breaks out of the wall");
            TrapHammerGuy guy = room.GetComponentInChildren<TrapHammerGuy>();
            RunUntil(() => m_player.Stats.CarriedByHammerguy, 60 * 3, "the hammer guy catches the hero");
            // While carried, the hero's transform is parented to the hammer guy's.
            Assert.Same(guy.transform, m_player.transform.parent);
            // His "hit" clip's event "KillPlayer" smashes the hero: no health left, his body hidden (a copy lies there).
            RunUntil(() => guy.KilledPlayer, 60 * 3, "the hammer guy smashes the hero");
            Assert.Equal(0, m_player.Stats.Health);
            // The smash must be recorded as coming from this hammer guy.
            Assert.Same(guy, m_player.Stats.LastDamageSource);
            // His animator's object is switched off, which hides his body.
            Assert.False(m_player.Components.Animator.gameObject.activeSelf);
            AssertNoExceptions();
        }

        [Fact]
        public void TheHammerGuyRunsPastTheHeroHiddenInTheHideoutBeforeHisWall()
        {
            HammerGuyWall wall = EnterTheFirstRoomWith<HammerGuyWall>(out Room room);
            // The hideout is searched for under the wall itself.
            HideOut hideOut = wall.GetComponentInChildren<HideOut>();
            m_player.transform.position = hideOut.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands before the hideout");
            // Up at the hideout hides him, and the assert checks it at once.
            Type("Up");
            Assert.True(m_player.Stats.HiddenInHideout);

            // The hideout is not damaged by the hammer guy (HideoutDamageTypes.Hammerguy): he runs past it.
            RunUntil(() => room.GetComponentInChildren<TrapHammerGuy>() != null, 60 * 6, "the hammer guy breaks out of the wall");
            TrapHammerGuy guy = room.GetComponentInChildren<TrapHammerGuy>();
            // beyond is the hideout's distance from the wall plus 2; for a hideout 3 from the
            // wall, that is 5. The wait ends once the guy is farther than that from the wall, or
            // gone.
            float beyond = Mathf.Abs(hideOut.transform.position.x - wall.transform.position.x) + 2f;
            RunUntil(() => guy == null || Mathf.Abs(guy.transform.position.x - wall.transform.position.x) > beyond, 60 * 4, "he runs past the hideout");
            // He must be neither carried nor hurt.
            Assert.False(m_player.Stats.CarriedByHammerguy);
            Assert.Equal(m_player.Stats.MaximumHealth, m_player.Stats.Health);
            // Up again leaves the hideout.
            Type("Up");
            Assert.False(m_player.Stats.HiddenInHideout);
            AssertNoExceptions();
        }

        /// <summary>A keg with floor 6 before it on its room's entrance side, where the hero stands in view of it, in a room that
        /// holds no other character. This passes by the companion room where play's seed puts a keg: there a trap inlet's
        /// stomper kills the hero standing still during the film; his death stops the fuse (TrapPowderKeg's DeadEvent
        /// listener), and StopFuse destroys the keg's component and with it the routine that kills him after the film, so his
        /// body stays.</summary>
        static bool FloorInViewOfIt(TrapPowderKeg keg)
        {
            Room room = keg.GetComponentInParent<Room>(true);
            float x = keg.transform.position.x;
            // The room must hold no Character at all, inactive ones included. There must also be
            // floor 6 from the keg toward the room's first level element; for example, with the
            // keg at 20 and the first element at 12, the sign is -1 and the floor is checked at
            // 14.
            return room.GetComponentInChildren<Character>(true) == null && FloorUnder(room, x + 6f * Mathf.Sign(room.LevelElements[0].transform.position.x - x));
        }

        [Fact]
        public void ThePowderKegsFuseEndsInTheTowersExplosion()
        {
            TrapPowderKeg keg = EnterTheFirstRoomWith<TrapPowderKeg>(out Room room, FloorInViewOfIt);
            StandBefore(room, keg.transform.position.x, 6f);   // in view of the keg, out of its reach

            // Seen, the keg's fuse burns down; its clip's last event has Wanst say his last words and the tower explodes.
            RunUntil(() => CameraManager.Instance.PlayingVideo, 60 * 15, "the fuse burns down and the tower explodes");
            // The film must be the library's exploding tower.
            Assert.Same(GameManager.Instance.VideoLibrary.ExplodingTower, CameraManager.Instance.MainVideoPlayer.clip);
            // Unity's equality makes the destroyed hero compare equal to null.
            RunUntil(() => m_player == null, 60 * 6, "the explosion destroys the hero after the film");
            Assert.Equal(0, m_player.Stats.Health);
            AssertNoExceptions();
        }

        [Fact]
        public void WalkingIntoThePowderKegPutsItsFuseOut()
        {
            TrapPowderKeg keg = EnterTheFirstRoomWith<TrapPowderKeg>(out Room room, FloorInViewOfIt);
            // The animator is kept in its own variable because keg compares equal to null once its
            // component is destroyed.
            Animator fuse = keg.GetComponent<Animator>();
            // The move StandBefore returns is held for 120 steps, walking him from 6 before the
            // keg into it.
            Type("hold " + StandBefore(room, keg.transform.position.x, 6f) + " 120");

            RunUntil(() => keg == null, 60, "the fuse goes out");   // the trap's part is done
            // The fuse's animator remains but is disabled.
            Assert.False(fuse.enabled);
            // He then waits fifteen seconds at 60 per second, the span the explosion test gives
            // the fuse, and no film may start.
            EngineLoop.Run(60 * 15);
            Assert.False(CameraManager.Instance.PlayingVideo);
            // The hero must still exist and be alive.
            Assert.True(m_player != null && !m_player.Stats.Dead);   // not destroyed by an explosion
            AssertNoExceptions();
        }
    }
}
