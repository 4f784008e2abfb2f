// Damage, armour and status effects on the player that play spawns in MasterScene, through the game's own paths:
// the generator's spikes hit the player (DamageOnTouch → CharacterAction.GetDamaged), the library's armour is put on
// (Use → CharacterAction.EquipArmor), a status is added (CharacterStatusEffects.AddStatusEffect) and runs out.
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

        /// <summary>From 3 units before the spike the player walks into it, holding the move until it hits him.</summary>
        void WalkInto(DamageOnTouch spike)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            int move = StandBefore(GameManager.Instance.CurrentRoom, spike.transform.position.x, 3f) == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            input.Hold(move);
            RunUntil(() => spike.LastCharacterHit == m_player, 180, "the player walks into the spikes");
            input.Release(move);
        }

        /// <summary>The player is put onto the spike, which hits him again whenever his invincibility is over.</summary>
        void StandIn(DamageOnTouch spike)
        {
            Kit.Set(spike, "m_damageOnStay", true);
            m_player.transform.position = spike.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(() => spike.LastCharacterHit == m_player, 30, "the spikes hit the player");
        }

        [Fact]
        public void StandingInTheSpikesAHitCostsAToothAndAHitWithoutTeethLeftKillsTheHero()
        {
            StandIn(Spikes());
            EngineLoop.Run(15);
            Assert.Equal(1, m_player.Stats.TeethCount);
            Assert.False(m_player.Stats.Dead);

            RunUntil(() => m_player.Stats.Dead, 300, "the next hit kills the hero");
            Assert.Equal(0, m_player.Stats.TeethCount);
            Assert.Equal(0, m_player.Stats.Health);
            AssertNoExceptions();
        }

        [Fact]
        public void ArmourTakesTheHitsInsteadOfTeethUntilItBreaks()
        {
            Armor armor = WearArmour();
            StandIn(Spikes());
            EngineLoop.Run(5);
            Assert.Equal(1, armor.CurrentArmorValue);
            Assert.Equal(2, m_player.Stats.TeethCount);
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);

            RunUntil(() => !m_player.Stats.HasArmor, 120, "the next hit breaks the armour");
            Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void TheFastStatusRunsOutAfterItsDuration()
        {
            float walking = m_player.Stats.MovementSpeedMultiplier;
            m_player.StatusEffects.AddStatusEffect(Status.Fast, 1f);
            EngineLoop.Run(5);
            Assert.Contains(Status.Fast, m_player.StatusEffects.CurrentStatus);
            Assert.True(m_player.Stats.MovementSpeedMultiplier > walking);

            EngineLoop.Run(60);
            Assert.DoesNotContain(Status.Fast, m_player.StatusEffects.CurrentStatus);
            Assert.Equal(walking, m_player.Stats.MovementSpeedMultiplier);
            AssertNoExceptions();
        }

        // The rules those jobs rest on: damage by type against armour, the shield block, poison running out.
        [Theory]
        [InlineData(DamageOnTouch.DamageTypes.NudeOnly, true, false)]    // only hurts the unarmoured
        [InlineData(DamageOnTouch.DamageTypes.TwoHit, false, false)]     // breaks any armour at once
        [InlineData(DamageOnTouch.DamageTypes.Instakill, true, true)]    // kills through armour
        public void DamageTypesAgainstArmour(DamageOnTouch.DamageTypes type, bool armourStays, bool dead)
        {
            Armor armor = WearArmour();
            DamageOnTouch spike = Spikes();
            spike.DamageType = type;
            WalkInto(spike);
            EngineLoop.Run(5);
            Assert.Equal(armourStays, m_player.Stats.HasArmor);
            Assert.Equal(armourStays, armor != null);
            Assert.Equal(dead, m_player.Stats.Dead);
            if (!dead) Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void PoisonThatRunsOutKillsInsteadOfWearingOff()
        {
            m_player.StatusEffects.AddStatusEffect(Status.Poisoned, 1f);
            m_player.StatusEffects.PoisonStatus.remainingTime = 0.5f;   // the player's poison lasts 120 s
            EngineLoop.Run(5);
            Assert.False(m_player.Stats.Dead);
            Assert.True(EngineLoop.RunUntil(() => m_player.Stats.Dead, 120));
            AssertNoExceptions();
        }
    }
}
