// Traps and puzzles in the tower that play builds in MasterScene, as RoomGenerator places them from the segment
// configuration (Prefabs.Traps): the player goes through the hub door into the room that holds one and meets it —
// spikes (TrapSpikeConnector → TrapSpike → DamageOnTouch), a gap (DamageOnTouch TwoHit + TrapGap), a lever and a
// weighted step that the generator linked to a portcullis (IElementSender.TriggerElements → IElementReceiver); in
// Dungeon 2 to 4 the lights-out trap (TrapLightsOut puts out the room's torches, its eyes hunt the hero in the dark).
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the constructor loads a fresh MasterScene
    /// before each one.
    /// </summary>
    public class TrapTests : SceneTest
    {
        public TrapTests()
        {
            // The text is the description used when waiting for the player to land.
            LoadMasterScene("the player lands");
        }

        [Fact]
        public void WalkingIntoTheSpikesCostsTheHeroAToothThroughTheirDamageOnTouch()
        {
            // The start hub holds no traps, inactive ones included.
            Assert.Empty(GameManager.Instance.SegmentStartHub.GetComponentsInChildren<Trap>(true));   // none in the start hub
            TrapSpike spike = Generated<TrapSpike>();
            Room room = EnterRoomOf(spike);
            Assert.True(spike.gameObject.activeInHierarchy);
            // The tooth count is read before the walk so the loss can be measured.
            int teeth = m_player.Stats.TeethCount;

            // The returned action name is reused below to keep walking toward the spike for 90
            // steps.
            string move = StandBefore(room, spike.transform.position.x, 3f);
            Type("hold " + move + " 90");
            DamageOnTouch damage = spike.GetComponent<DamageOnTouch>();
            Assert.Same(m_player, damage.LastCharacterHit);
            // The spike deals the Light damage step, compared as its int value.
            Assert.Equal((int)Weapon.DamageSteps.Light, damage.DamageCaused);
            // One touch costs exactly one tooth.
            Assert.Equal(teeth - 1, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void TheGapInTheFloorCatchesTheUnarmouredHero()
        {
            TrapGap gap = WalkIntoTheGap(out Room room);
            Assert.Same(m_player, gap.GetComponent<DamageOnTouch>().LastCharacterHit);
            // Ending more than half a unit below the room's first element means the player fell
            // into the gap.
            Assert.True(m_player.transform.position.y < room.LevelElements[0].transform.position.y - 0.5f);
            AssertNoExceptions();
        }

        [Fact]
        public void PullingTheLeverOpensThePortcullisThatTheGeneratorLinkedToIt()
        {
            // A lever in a room without a monster: only the lever and its portcullis are met.
            Lever lever = Object.FindObjectsOfType<Lever>(true).First(l => l.GetComponentInParent<Room>(true).GetComponentInChildren<Enemy>(true) == null);
            Room room = EnterRoomOf(lever);
            // The portcullis nearest the lever along x is taken as the one the generator linked to
            // it.
            PuzzlePortculis gate = room.GetComponentsInChildren<PuzzlePortculis>().OrderBy(g => Mathf.Abs(g.transform.position.x - lever.transform.position.x)).First();
            float gateX = gate.transform.position.x;

            // Closed, the portcullis holds the hero back.
            string move = StandBefore(room, gateX, 2f);
            Type("hold " + move + " 90");
            // The player must have stopped more than 0.2 from the gate and still be on the lever's
            // side of it.
            Assert.True(Mathf.Abs(m_player.transform.position.x - gateX) > 0.2f && Mathf.Sign(m_player.transform.position.x - gateX) == Mathf.Sign(lever.transform.position.x - gateX), "the closed portcullis blocks the way");

            // The hero walks back to the lever and strikes it: the hit pulls it (its Damagable dies → LeverPulled →
            // TriggerElements → the portcullis).
            float side = Mathf.Sign(lever.transform.position.x - gateX);
            int back = side > 0 ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(back);
            // With the gate at 10 and the lever at 6, side is -1 and the walk ends once the
            // player's x drops below 6.8.
            RunUntil(() => side * (lever.transform.position.x - m_player.transform.position.x) < 0.8f, 300, "the hero walks back to the lever");
            input.Release(back);
            Type("Attack");
            RunUntil(() => lever.m_active, 60, "the blow pulls the lever");
            RunUntil(() => gate.Open, 120, "the portcullis opens");
            Type("hold " + move + " 90");
            // After the second walk, the player is on the other side of the gate from the lever.
            Assert.True(Mathf.Sign(m_player.transform.position.x - gateX) != Mathf.Sign(lever.transform.position.x - gateX), "the hero walks through the open portcullis");
            AssertNoExceptions();
        }

        /// <summary>The library's item, dropped from the position into the room.</summary>
        static PickupItem Drop(string name, Vector3 position, Room room)
        {
            // The item is parented to the room so it belongs to the room like its other objects.
            return Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem(name), position, Quaternion.identity, room.transform);
        }

        [Fact]
        public void AHeavyEnoughItemOnTheWeightedStepOpensThePortcullis()
        {
            PuzzleWeightedStep step = Generated<PuzzleWeightedStep>();
            Room room = EnterRoomOf(step);
            PuzzlePortculis gate = room.GetComponentsInChildren<PuzzlePortculis>().OrderBy(g => Mathf.Abs(g.transform.position.x - step.transform.position.x)).First();
            Vector3 above = step.transform.position + Vector3.up;

            // A light item is not enough.
            PickupItem light = Drop("Cup", above, room);
            EngineLoop.Run(60);
            // The cup lies on the plate, yet its weight alone neither moves the step nor opens the
            // gate.
            Assert.True(light.OnTriggerPlate);
            Assert.False(step.Active);
            Assert.False(gate.Open);

            // Together with a heavy one the step goes down and the linked portcullis opens.
            Drop("Anvil", above + Vector3.up, room);
            RunUntil(() => step.Active, 60, "the weighted step takes the weight");
            RunUntil(() => gate.Open, 120, "the portcullis opens");
            AssertNoExceptions();
        }

        [Fact]
        public void TheLightsOutTrapPutsOutTheTorchesAndItsEyesEatTheHeroInTheDark()
        {
            Room room = EnterRoomWith<TrapLightsOut>();
            TrapLightsOut trap = room.GetComponentInChildren<TrapLightsOut>();
            // The Light2D of each torch in the room is what the trap dims.
            Light2D[] torches = room.GetComponentsInChildren<TorchLightHandler>().Select(t => t.GetComponent<Light2D>()).ToArray();
            Assert.NotEmpty(torches);
            RunUntil(() => torches.All(t => t.intensity > 0.5f), 300, "the torches burn");   // flickering

            // Von Wanst walks into the trap: the torches go out one after the other, the dark plane covers the view.
            string move = StandBefore(room, trap.transform.position.x, 3f);
            var input = Rewired.ReInput.players.GetPlayer(0);
            // Maps the returned direction name to the Rewired action so it can be held until a
            // position is reached rather than for a fixed time.
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - trap.transform.position.x) < 0.5f, 300, "the hero walks into the trap");
            input.Release(action);
            // The torches must be fully out, at intensity exactly 0.
            RunUntil(() => torches.All(t => t.intensity == 0f), 600, "the torches go out");
            RunUntil(() => trap.lightsOutPlane.activeSelf, 600, "the dark plane comes");
            // The dark plane is parented to the main camera so it covers the view wherever the
            // camera moves.
            Assert.Same(CameraManager.Instance.MainCamera.transform, trap.lightsOutPlane.transform.parent);
            DoorLightEvents[] doors = room.GetComponentsInChildren<DoorLightEvents>();   // and the doors' lights come on
            Assert.NotEmpty(doors);
            Assert.All(doors, door => Assert.True(door.DoorLightObject.activeSelf));

            // In the dark the eyes come, and in the end they hunt the hero down and eat him.
            RunUntil(() => trap.EyesSpawned, 60 * 40, "the eyes come");
            RunUntil(() => m_player.Stats.Dead, 60 * 90, "an eye eats the hero");
            // Some eye must be within 0.5 of a point 1.5 above the player's position.
            Assert.Contains(trap.GetComponentsInChildren<LightsOutMonster>(), e => Vector2.Distance(e.transform.position, m_player.transform.position + new Vector3(0f, 1.5f, 0f)) <= 0.5f);
            AssertNoExceptions();
        }
    }
}
