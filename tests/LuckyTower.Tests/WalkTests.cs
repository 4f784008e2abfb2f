// Walking through the rooms of the tower that play builds in MasterScene: the walls that RoomGenerator stands at a
// room's ends stop the player on the floor; a hit that he survives (a trap's or a monster's) stops him only until the
// hurt animation ends (its clip event, CharacterAnimator.DeactivateDamagedBool); a killed monster falls as a ragdoll;
// Up at the hub's hideout hides the player, Up again brings him out.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class WalkTests : SceneTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts in a freshly loaded
        /// MasterScene with the player landed.
        /// </summary>
        public WalkTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>The first of the room's T on the way from its entrance (the generated trap or monster).</summary>
        static T FirstOnTheWay<T>(Room room) where T : Component
        {
            // Distance from the entrance is measured only along x: with the entrance at x 0, a
            // trap at 4 comes before one at −6.
            float entrance = room.EntranceDoor.transform.position.x;
            // First throws if the room has no T, so callers pick the room with DoorToRoomWith of
            // the same type.
            return room.GetComponentsInChildren<T>().OrderBy(c => Mathf.Abs(c.transform.position.x - entrance)).First();
        }

        [Fact]
        public void TheWallBehindTheEntranceStopsThePlayerOnTheFloor()
        {
            Room room = EnterRoomBehind(RightmostDoor(GameManager.Instance.SegmentStartHub));
            // First throws unless the room has a Wall under an object named "Start Wall".
            Wall wall = room.GetComponentsInChildren<Wall>().First(w => w.transform.parent.name == "Start Wall");
            float floor = m_player.transform.position.y;
            // side is +1 when the wall is to the player's right and −1 when it is to his left; it
            // sets the direction held below and the sign of the gap measured.
            float side = Mathf.Sign(wall.transform.position.x - m_player.transform.position.x);

            Type("hold " + (side > 0 ? "MoveRight" : "MoveLeft") + " 120");
            Assert.True(m_player.Utilities.IsGrounded());
            // The walk into the wall may move him up or down by at most 0.05.
            Assert.InRange(m_player.transform.position.y, floor - 0.05f, floor + 0.05f);
            // Stopped at the wall: the player's half width (0.3) and the wall's (0.5) apart, on the entrance's side.
            Assert.InRange(side * (wall.transform.position.x - m_player.transform.position.x), 0.79f, 0.81f);
            AssertNoExceptions();
        }

        [Theory]
        [InlineData("spikes")]
        [InlineData("monster")]
        public void AfterAHitHeSurvivesThePlayerWalksAgainOnceTheHurtAnimationEnds(string hazard)
        {
            // The hazard parameter chooses both the room and whether the player has to attack.
            bool spikes = hazard == "spikes";
            Room room = EnterRoomBehind(spikes ? DoorToRoomWith<TrapSpike>() : DoorToRoomWith<Enemy>());
            // The two branches have different types, so one is cast to Component to give the
            // conditional a type.
            Component source = spikes ? FirstOnTheWay<TrapSpike>(room) : (Component)FirstOnTheWay<Enemy>(room);
            // The player stands 3 units beyond it, seen from the entrance (so that his way back is free).
            float beyond = Mathf.Sign(source.transform.position.x - room.EntranceDoor.transform.position.x);
            // Slightly above the entrance's height, so he drops onto the floor instead of starting
            // inside it.
            m_player.transform.position = new Vector3(source.transform.position.x + 3f * beyond, room.EntranceDoor.transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands beyond the " + hazard);
            int teeth = m_player.Stats.TeethCount;

            // He walks into the spikes; the monster he walks up to and hits, which then joins the fight and hits back.
            var input = Rewired.ReInput.players.GetPlayer(0);
            // He walks back toward the hazard: left when he stands to its right.
            int move = beyond > 0 ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(move);
            // && binds tighter than ||: the walk ends on a lost tooth, or, for the monster only,
            // once he is within 1 unit of it.
            RunUntil(() => m_player.Stats.TeethCount < teeth || !spikes && Mathf.Abs(source.transform.position.x - m_player.transform.position.x) < 1f, 600, "the player walks up to the " + hazard);
            input.Release(move);
            // Only the monster is hit first; the spikes hurt him as he walks into them.
            if (!spikes) Type("Attack");
            RunUntil(() => m_player.Stats.TeethCount < teeth, 600, "the " + hazard + " hit the player");
            // Exactly one tooth lost, and he survives it.
            Assert.Equal(teeth - 1, m_player.Stats.TeethCount);
            Assert.False(m_player.Stats.Dead);
            Assert.False(m_player.Stats.InputAllowed);   // stopped in his tracks

            // The hurt animation has 30 frames to give the input back.
            RunUntil(() => m_player.Stats.InputAllowed, 30, "the hurt animation ends and gives the player his input back");
            Assert.False(m_player.Components.Animator.GetAnimationBool("Damaged"));

            // He walks back the way he came (for a second: the room's other monster may be coming at him from there).
            float x = m_player.transform.position.x;
            Type("hold " + (beyond > 0 ? "MoveRight" : "MoveLeft") + " 60");
            // He must move more than 1 unit away from the hazard in the 60 frames.
            Assert.True(beyond * (m_player.transform.position.x - x) > 1f, "the player walks again (from " + x + " to " + m_player.transform.position.x + ")");
            AssertNoExceptions();
        }

        [Fact]
        public void AKilledMonsterFallsAsARagdoll()
        {
            Room room = EnterRoomBehind(DoorToRoomWith<Enemy>());
            Enemy monster = FirstOnTheWay<Enemy>(room);
            // The ragdoll is taken from the living monster, before the fight.
            Ragdoll ragdoll = monster.Components.Animator.ragdoll;
            Assert.NotNull(ragdoll);

            // The player walks up to it and hits it until it dies.
            var input = Rewired.ReInput.players.GetPlayer(0);
            // At most six attack rounds; the loop stops early once the monster is dead.
            for (int attacks = 0; attacks < 6 && !monster.Stats.Dead; attacks++)
            {
                int move = monster.transform.position.x > m_player.transform.position.x ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
                input.Hold(move);
                // Each round first closes to within 1.5 units, on whichever side the monster now
                // stands.
                EngineLoop.RunUntil(() => Mathf.Abs(monster.transform.position.x - m_player.transform.position.x) < 1.5f, 300);
                input.Release(move);
                Type("Attack");
                // 30 frames between attacks let each hit land before the next walk.
                Type("wait 30");
            }
            Assert.True(monster.Stats.Dead);

            // The limp body in place of the animated one, hanging on the corpse that can be picked up.
            Assert.All(ragdoll.objetsToTurnOn, o => Assert.True(o.activeInHierarchy));
            Assert.All(ragdoll.objectsToTurnOff, o => Assert.False(o.activeSelf));
            // The corpse's PickupItem is the same one the ragdoll is hanging on.
            Assert.Same(monster.GetComponent<PickupItem>(), ragdoll.currPickupItem);
            AssertNoExceptions();
        }

        [Fact]
        public void ThePlayerHidesInTheHubsHideoutAndComesOut()
        {
            HideOut hideOut = GameManager.Instance.SegmentStartHub.GetComponentInChildren<HideOut>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            // He stops at 0.1 before the hideout's x or past it, close enough for Up to hide him.
            RunUntil(() => m_player.transform.position.x >= hideOut.transform.position.x - 0.1f, 300, "the player walks to the hideout");
            input.Release(RewiredConsts.InputActions.MoveRight);
            // 20 frames let him come to a stop before Up is pressed.
            EngineLoop.Run(20);

            Type("Up");
            Assert.True(hideOut.PlayerHiddenHere);
            Assert.True(m_player.Stats.HiddenInHideout);
            Assert.Same(hideOut, m_player.Stats.CurrentHideOut);
            // Hidden means the animator object is switched off and the player can't be hurt.
            Assert.False(m_player.Components.Animator.gameObject.activeSelf);   // out of sight
            Assert.True(m_player.Stats.IsInvulnerable);
            Assert.True(hideOut.transform.Find("Curtain").gameObject.activeSelf);
            Vector3 hidden = m_player.transform.position;
            Type("hold MoveLeft 20");
            // While he hides, input moves him nowhere; his position stays exactly the same.
            Assert.Equal(hidden, m_player.transform.position);   // he stays in it

            Type("Up");
            Assert.False(hideOut.PlayerHiddenHere);
            Assert.False(m_player.Stats.HiddenInHideout);
            Assert.True(m_player.Components.Animator.gameObject.activeSelf);
            Assert.False(m_player.Stats.IsInvulnerable);
            Assert.False(hideOut.transform.Find("Curtain").gameObject.activeSelf);
            Type("hold MoveLeft 30");
            // Out again, 30 frames of MoveLeft take him more than half a unit from where he hid.
            Assert.True(m_player.transform.position.x < hidden.x - 0.5f);   // he walks on
            AssertNoExceptions();
        }
    }
}
