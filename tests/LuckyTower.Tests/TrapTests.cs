// Traps and puzzles in the tower that play builds in MasterScene, as RoomGenerator places them from the segment
// configuration (Prefabs.Traps): the player goes through the hub door into the room that holds one and meets it —
// spikes (TrapSpikeConnector → TrapSpike → DamageOnTouch), a gap (DamageOnTouch TwoHit + TrapGap), a lever and a
// weighted step that the generator linked to a portcullis (IElementSender.TriggerElements → IElementReceiver).
using System.Linq;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class TrapTests : SceneTest
    {
        public TrapTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>The generated instance of T (the first in the tower's rooms, active or not).</summary>
        static T Generated<T>() where T : Component
        {
            T found = Object.FindObjectsOfType<T>(true).OrderBy(c => c.transform.position.x).FirstOrDefault();
            Assert.True(found != null, "the generator placed no " + typeof(T).Name + " in the tower");
            return found;
        }

        static Room RoomOf(Component c)
        {
            return RoomGenerator.Instance.m_rooms.First(r => r.LevelElements.Any(e => e.GetComponentsInChildren<Transform>(true).Contains(c.transform)));
        }

        /// <summary>The player goes through the hub door that leads to the trap's room (Up at the door).</summary>
        Room EnterRoomOf(Component trap)
        {
            Room room = RoomOf(trap);
            // The first entry of a segment's end room builds the next segment (SegmentManager), which fails in play's
            // tower for now (RoomGenerator.BlackFgShape, §3); the room counts as seen so that only the way in runs.
            room.VisitedRoom = true;
            Door door = GameManager.Instance.SegmentStartHub.ExitDoors.First(d => d.TargetRoom == room);
            m_player.transform.position = new Vector3(door.transform.position.x, 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player stands at the door");
            EngineLoop.Run(10);
            Type("Up");
            RunUntil(() => GameManager.Instance.CurrentRoom == room && !GameManager.Instance.InEnterDoor && m_player.Stats.InputAllowed, 600, "the player enters " + room.name);
            EngineLoop.Run(10);
            return room;
        }

        /// <summary>Puts the player on the floor a few units before x (on the room entrance's side) and returns the move action towards x.</summary>
        string StandBefore(Room room, float x, float distance)
        {
            float side = Mathf.Sign(room.LevelElements[0].transform.position.x - x);
            m_player.transform.position = new Vector3(x + side * distance, room.LevelElements[0].transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands before the trap");
            return side > 0 ? "MoveLeft" : "MoveRight";
        }

        [Fact]
        public void WalkingIntoTheSpikesCostsTheHeroAToothThroughTheirDamageOnTouch()
        {
            Assert.Empty(GameManager.Instance.SegmentStartHub.GetComponentsInChildren<Trap>(true));   // none in the start hub
            TrapSpike spike = Generated<TrapSpike>();
            Room room = EnterRoomOf(spike);
            Assert.True(spike.gameObject.activeInHierarchy);
            int teeth = m_player.Stats.TeethCount;

            string move = StandBefore(room, spike.transform.position.x, 3f);
            Type("hold " + move + " 90");
            DamageOnTouch damage = spike.GetComponent<DamageOnTouch>();
            Assert.Same(m_player, damage.LastCharacterHit);
            Assert.Equal((int)Weapon.DamageSteps.Light, damage.DamageCaused);
            Assert.Equal(teeth - 1, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void TheGapInTheFloorCatchesTheUnarmouredHero()
        {
            TrapGap gap = Generated<TrapGap>();
            Room room = EnterRoomOf(gap);

            string move = StandBefore(room, gap.transform.position.x, 2.5f);
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight);
            RunUntil(() => m_player.Stats.Dead, 240, "the hero falls into the gap and dies");
            Assert.Same(m_player, gap.GetComponent<DamageOnTouch>().LastCharacterHit);
            Assert.True(m_player.transform.position.y < room.LevelElements[0].transform.position.y - 0.5f);
            AssertNoExceptions();
        }

        [Fact]
        public void PullingTheLeverOpensThePortcullisThatTheGeneratorLinkedToIt()
        {
            Lever lever = Generated<Lever>();
            Room room = EnterRoomOf(lever);
            PuzzlePortculis gate = room.GetComponentsInChildren<PuzzlePortculis>().OrderBy(g => Mathf.Abs(g.transform.position.x - lever.transform.position.x)).First();
            float gateX = gate.transform.position.x;

            // Closed, the portcullis holds the hero back.
            string move = StandBefore(room, gateX, 2f);
            Type("hold " + move + " 90");
            Assert.True(Mathf.Abs(m_player.transform.position.x - gateX) > 0.2f && Mathf.Sign(m_player.transform.position.x - gateX) == Mathf.Sign(lever.transform.position.x - gateX), "the closed portcullis blocks the way");

            // A hit pulls the lever (its Damagable dies → LeverPulled → TriggerElements → the portcullis).
            lever.GetComponent<Damagable>().GetDamaged(1);
            Assert.True(lever.m_active);
            RunUntil(() => gate.Open, 120, "the portcullis opens");
            Type("hold " + move + " 90");
            Assert.True(Mathf.Sign(m_player.transform.position.x - gateX) != Mathf.Sign(lever.transform.position.x - gateX), "the hero walks through the open portcullis");
            AssertNoExceptions();
        }

        /// <summary>An item of the given weight (a PickupItem that is also a Weapon, as the game's items are built).</summary>
        static PickupItem Item(string name, PickupItem.WeightSteps weight, Vector3 position, Transform parent)
        {
            GameObject prefab;
            using (EngineLoop.BuildingAssets())
            {
                prefab = Kit.Prefab(name);
                prefab.layer = Prefabs.Layers.Items;
                var body = prefab.AddComponent<Rigidbody2D>();
                var collider = prefab.AddComponent<BoxCollider2D>();
                collider.size = new Vector2(0.6f, 0.6f);
                collider.offset = new Vector2(0f, 0.3f);
                PickupItem item = prefab.AddComponent<PickupItem>();
                Kit.Set(item, "m_rigidbody", body);
                Kit.Set(item, "m_renderer", KitArt.SpriteChild("Sprite", prefab.transform, new Vector2(0.6f, 0.6f)));
                Kit.Set(item, "m_collider", collider);
                Kit.Set(item, "m_gravityCollider", collider);
                Kit.Set(item, "m_weight", weight);
                prefab.AddComponent<Weapon>();
            }
            return Object.Instantiate(prefab, position, Quaternion.identity, parent).GetComponent<PickupItem>();
        }

        [Fact]
        public void AHeavyEnoughItemOnTheWeightedStepOpensThePortcullis()
        {
            PuzzleWeightedStep step = Generated<PuzzleWeightedStep>();
            Room room = EnterRoomOf(step);
            PuzzlePortculis gate = room.GetComponentsInChildren<PuzzlePortculis>().OrderBy(g => Mathf.Abs(g.transform.position.x - step.transform.position.x)).First();
            Vector3 above = step.transform.position + Vector3.up;

            // A light item is not enough.
            PickupItem light = Item("Cup", PickupItem.WeightSteps.Light, above, room.transform);
            EngineLoop.Run(60);
            Assert.True(light.OnTriggerPlate);
            Assert.False(step.Active);
            Assert.False(gate.Open);

            // Together with a heavy one the step goes down and the linked portcullis opens.
            Item("Anvil", PickupItem.WeightSteps.Heavy, above + Vector3.up, room.transform);
            RunUntil(() => step.Active, 60, "the weighted step takes the weight");
            RunUntil(() => gate.Open, 120, "the portcullis opens");
            AssertNoExceptions();
        }
    }
}
