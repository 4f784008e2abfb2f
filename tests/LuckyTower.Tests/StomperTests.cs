// The stomper family of traps in Dungeon 2 to 4, as RoomGenerator places them from play's configuration (Prefabs.Stompers):
// the player climbs the tower until a hub's door leads into a room that holds one, goes in and meets it: the stomper comes
// down on him, the hook grabs him (takes his armour and lets him go, or hangs him), the pendulum's swing kills him.
using System.Linq;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class StomperTests : SceneTest
    {
        public StomperTests()
        {
            LoadMasterScene("the player lands");
        }

        [Fact]
        public void TheStomperRisesAndComesDownOnTheHeroStandingBelowIt()
        {
            Room room = EnterARoomWith<Stomper>();
            Stomper stomper = room.GetComponentInChildren<Stomper>();
            DamageOnTouch damage = stomper.GetComponentInChildren<DamageOnTouch>(true);
            Animator dust = stomper.transform.Find("Dust").GetComponent<Animator>();
            float floor = stomper.ForcedStartPos.position.y;   // its start place, on the floor
            int teeth = m_player.Stats.TeethCount;

            StandBefore(room, stomper.transform.position.x, 0f);
            float top = floor;
            RunUntil(() => (top = Mathf.Max(top, stomper.transform.position.y)) > floor + 2f, 300, "the stomper rises");
            RunUntil(() => damage.LastCharacterHit == m_player, 300, "the stomper comes down on the hero");
            Assert.True(m_player.Stats.TeethCount < teeth || m_player.Stats.Dead, "the stomper hurts the hero");
            RunUntil(() => dust.GetCurrentAnimatorStateInfo(0).IsName("dust"), 120, "the stomp raises dust");
            AssertNoExceptions();
        }

        [Fact]
        public void TheHookTakesTheArmourOffTheHeroItGrabsAndLetsHimGoThenHangsTheUnarmouredHero()
        {
            Room room = EnterARoomWith<Hook>();
            Hook hook = room.GetComponentInChildren<Hook>();
            HookOnTouch tip = hook.GetComponentInChildren<HookOnTouch>();
            string move = StandBefore(room, hook.transform.position.x, 3f);
            Armor armour = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem("PeasantArmor"), m_player.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.identity, room.transform).GetComponent<Armor>();
            EngineLoop.Run(10);
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentArmorInstance == armour, 60, "the player wears the armour");

            // The hero walks in under the hook: it grabs him, pulls him up and lets him go without his armour.
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = move == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(action);
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - hook.transform.position.x) < 0.2f, 120, "the hero walks in under the hook");
            input.Release(action);
            RunUntil(() => tip.HookedPlayer, 600, "the hook grabs the hero");
            Assert.Same(m_player, tip.Character);
            RunUntil(() => !tip.HookedPlayer, 300, "the hook lets the hero go");
            Assert.False(m_player.Stats.HasArmor);
            Assert.False(m_player.Stats.Dead);
            Assert.Null(m_player.transform.parent);

            // Back on the floor below it, the unarmoured hero is caught again and hangs dead from the hook.
            RunUntil(() => m_player.Stats.Dead, 900, "the hook kills the unarmoured hero");
            Assert.True(hook.KilledCharacter);
            AssertNoExceptions();
        }

        [Fact]
        public void ThePendulumSwingsByItsClipAndKillsTheHeroInItsWay()
        {
            Room room = EnterARoomWith<TrapPendulum>();
            TrapPendulum pendulum = room.GetComponentInChildren<TrapPendulum>();
            float left = 0f, right = 0f;
            RunUntil(() => (left = Mathf.Min(left, pendulum.Rotation)) < -50f && (right = Mathf.Max(right, pendulum.Rotation)) > 50f, 300, "the pendulum swings from side to side");

            StandBefore(room, pendulum.transform.position.x, 0f);
            RunUntil(() => m_player.Stats.Dead, 300, "the pendulum's blade kills the hero");
            Assert.Same(m_player, pendulum.GetComponent<DamageOnTouch>().LastCharacterHit);
            AssertNoExceptions();
        }
    }
}
