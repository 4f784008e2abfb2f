// Damage, armour and status effects on the player that play spawns in MasterScene, through the game's own paths:
// the generator's spikes hit the player (DamageOnTouch → CharacterAction.GetDamaged), the library's armour is put on
// (Use → CharacterAction.EquipArmor), a gap's pit and the Indiana Jones room's ceiling spikes meet him armoured, an
// eaten apple's status runs out.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public class CharacterTests : SceneTest
    {
        public CharacterTests()
        {
            LoadMasterScene("the player lands");
        }

        /// <summary>The library's item laid down at the player's feet.</summary>
        PickupItem Lay(string name)
        {
            PickupItem item = Object.Instantiate(GameManager.Instance.ItemLibrary.GetItem(name), m_player.transform.position + new Vector3(0f, 0.1f, 0f), Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            EngineLoop.Run(10);
            return item;
        }

        /// <summary>The player puts on the library's PeasantArmor (two hits) lying at his feet (Use: CharacterAction.EquipArmor).</summary>
        Armor WearArmour()
        {
            Armor armor = Lay("PeasantArmor").GetComponent<Armor>();
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentArmorInstance == armor, 60, "the player wears the armour");
            return armor;
        }

        /// <summary>The player goes into the room of the generator's spikes; returns the damage trigger of the spike nearest the entrance.</summary>
        DamageOnTouch Spikes()
        {
            TrapSpike spike = Generated<TrapSpike>();
            float entrance = EnterRoomOf(spike).LevelElements[0].transform.position.x;
            return spike.SpikeConnector.Spikes.OrderBy(s => Mathf.Abs(s.transform.position.x - entrance)).First().GetComponent<DamageOnTouch>();
        }

        /// <summary>The player is put onto the spike, which hits him each time it comes up, until the condition holds.</summary>
        void StandIn(DamageOnTouch spike, System.Func<bool> condition, string what)
        {
            m_player.transform.position = spike.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(condition, 300, what);
        }

        [Fact]
        public void StandingInTheSpikesAHitCostsAToothAndAHitWithoutTeethLeftKillsTheHero()
        {
            DamageOnTouch spike = Spikes();
            StandIn(spike, () => m_player.Stats.TeethCount == 1, "a hit by the spikes costs a tooth");
            Assert.False(m_player.Stats.Dead);
            StandIn(spike, () => m_player.Stats.TeethCount == 0, "the next hit costs the last tooth");
            Assert.False(m_player.Stats.Dead);
            StandIn(spike, () => m_player.Stats.Dead, "a hit without teeth left kills the hero");
            Assert.Equal(0, m_player.Stats.Health);
            AssertNoExceptions();
        }

        [Fact]
        public void ArmourTakesTheHitsInsteadOfTeethUntilItBreaks()
        {
            Armor armor = WearArmour();
            DamageOnTouch spike = Spikes();
            StandIn(spike, () => armor.CurrentArmorValue == 1, "a hit by the spikes costs the armour a hit");
            Assert.Equal(2, m_player.Stats.TeethCount);
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);
            StandIn(spike, () => !m_player.Stats.HasArmor, "the next hit breaks the armour");
            Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void TheFastStatusOfAnEatenAppleRunsOutAfterItsDuration()
        {
            float walking = m_player.Stats.MovementSpeedMultiplier;
            PickupItem apple = Lay("Apple");
            Type("PickUp");
            RunUntil(() => m_player.Stats.CurrentWeapon == apple.ItemWeapon, 60, "the player holds the apple");
            EngineLoop.Run(20);   // the pick-up's end
            Type("Use");
            RunUntil(() => m_player.StatusEffects.CurrentStatus.Contains(Status.Fast), 120, "the eaten apple makes him fast");
            Assert.True(m_player.Stats.MovementSpeedMultiplier > walking);

            RunUntil(() => !m_player.StatusEffects.CurrentStatus.Contains(Status.Fast), 60 * 11, "the fast status runs out (the apple's 10 seconds)");
            Assert.Equal(walking, m_player.Stats.MovementSpeedMultiplier);
            AssertNoExceptions();
        }

        // The rules those jobs rest on: damage by type against armour.
        /// <summary>A gap's pit (TwoHit) breaks any armour at once: the armoured hero walking into it loses that, not a tooth.</summary>
        [Fact]
        public void TheGapTakesTheArmourOfTheHeroWhoWalksIntoIt()
        {
            Armor armor = WearArmour();
            TrapGap gap = Generated<TrapGap>();
            Room room = EnterRoomOf(gap);
            var input = Rewired.ReInput.players.GetPlayer(0);
            int move = StandBefore(room, gap.transform.position.x, 2.5f) == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(move);
            RunUntil(() => !m_player.Stats.HasArmor, 240, "the gap takes his armour");
            input.Release(move);
            EngineLoop.Run(5);
            Assert.True(armor == null);
            Assert.False(m_player.Stats.Dead);
            Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        /// <summary>The Indiana Jones room's ceiling spikes (Instakill) kill the hero who took the prize through his armour.</summary>
        [Fact]
        public void TheCeilingSpikesKillTheHeroThroughHisArmour()
        {
            Room room = EnterRoomWith<IndianaJonesRoomGenerator>();
            Armor armor = WearArmour();
            IndianaWeightedStep pedestal = room.GetComponentsInChildren<IndianaWeightedStep>().First(p => p.Prize.GetComponent<LuckyTower.Items.GoldSack>() == null);
            StandBefore(room, pedestal.transform.position.x, 0.8f);
            EngineLoop.Run(30);
            Type("PickUp");
            RunUntil(() => m_player.Stats.Dead, 600, "the ceiling spikes come down on the hero who took the prize");
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);
            AssertNoExceptions();
        }
    }
}
