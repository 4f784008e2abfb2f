// Damage and armour on the player that play spawns in MasterScene, through the game's own paths: the generator's spikes
// hit the player (DamageOnTouch → CharacterAction.GetDamaged), the armour that falls out of the locked chest is put on
// (Use → CharacterAction.EquipArmor), and an oven's fire, a gap's pit and the Indiana Jones room's ceiling spikes meet him
// armoured.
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
            // Every test starts from a fresh master scene with the player landed before it looks
            // for its rooms.
            LoadMasterScene("the player lands");
        }

        /// <summary>The player opens the locked chest up the tower (Dungeon 2's) and puts on the PeasantArmor (two hits) that falls
        /// out of it (Use beside it: CharacterAction.EquipArmor), and goes back into the hub.</summary>
        Armor WearArmour()
        {
            Room chestRoom = OpenTheLockedChest();
            PickupItem loot = null;
            // The assignment inside the condition keeps the found item for after the wait;
            // EnablePickup must also be true, so an item still falling out of the chest is not
            // taken.
            RunUntil(() => (loot = chestRoom.GetComponentsInChildren<PickupItem>().FirstOrDefault(i => i.ItemName == "PeasantArmor")) != null && loot.EnablePickup, 120, "the chest's armour falls out");
            Armor armor = loot.GetComponent<Armor>();
            EngineLoop.Run(60);   // it lands
            // Setting him 0.1 above the armour puts it within his reach, which ItemToPickUp must
            // show before Use is typed.
            m_player.transform.position = loot.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(() => m_player.Stats.ItemToPickUp == loot, 120, "the player stands at the armour");
            Type("Use");
            RunUntil(() => m_player.Stats.CurrentArmorInstance == armor, 60, "the player wears the armour");
            // Going back out through the chest room's entrance puts the player in the hub, so the
            // next room can be searched from there.
            EnterRoomBehind(chestRoom.EntranceDoor);
            return armor;
        }

        /// <summary>The player goes into the room of the generator's spikes; returns the damage trigger of the spike nearest the entrance.</summary>
        DamageOnTouch Spikes()
        {
            TrapSpike spike = Generated<TrapSpike>();
            // The room's first level element marks the entrance, so the spike chosen is the first
            // one met on walking in.
            float entrance = EnterRoomOf(spike).LevelElements[0].transform.position.x;
            return spike.SpikeConnector.Spikes.OrderBy(s => Mathf.Abs(s.transform.position.x - entrance)).First().GetComponent<DamageOnTouch>();
        }

        /// <summary>The player is put onto the spike, which hits him each time it comes up, until the condition holds.</summary>
        void StandIn(DamageOnTouch spike, System.Func<bool> condition, string what)
        {
            // Each call sets the position again, so repeated calls keep the player on the same
            // spike.
            m_player.transform.position = spike.transform.position + new Vector3(0f, 0.1f, 0f);
            RunUntil(condition, 300, what);
        }

        [Fact]
        public void StandingInTheSpikesAHitCostsAToothAndAHitWithoutTeethLeftKillsTheHero()
        {
            DamageOnTouch spike = Spikes();
            // He starts with two teeth, the count later tests check to be unchanged, so one hit
            // leaves 1.
            StandIn(spike, () => m_player.Stats.TeethCount == 1, "a hit by the spikes costs a tooth");
            Assert.False(m_player.Stats.Dead);
            Collider2D trigger = spike.GetComponent<Collider2D>();
            // A disabled trigger means the spikes are down and cannot hit.
            RunUntil(() => !trigger.enabled, 300, "the spikes go down");
            StandIn(spike, () => trigger.enabled, "standing in them, the spikes come up again");
            Assert.Equal(1, m_player.Stats.TeethCount);   // while they were down, no hit
            StandIn(spike, () => m_player.Stats.TeethCount == 0, "the next hit costs the last tooth");
            Assert.False(m_player.Stats.Dead);
            StandIn(spike, () => m_player.Stats.Dead, "a hit without teeth left kills the hero");
            // Death on the toothless hit also leaves health at exactly 0.
            Assert.Equal(0, m_player.Stats.Health);
            AssertNoExceptions();
        }

        /// <summary>The seed whose tower has an oven in a room off the hub of the locked chest.</summary>
        const int c_ovenSeed = 62;

        /// <summary>Up the tower from the chest, the armoured hero walks into an oven: its fire's burn costs the armour a hit, not a
        /// tooth; out of it and in again, the next burn breaks the armour.</summary>
        [Fact]
        public void ArmourTakesTheHitsInsteadOfTeethUntilItBreaks()
        {
            Type("hold MoveRight 20");   // the move hint is done
            // Restarting with the fixed seed gives a tower that holds an oven, which the layout of
            // other seeds may lack.
            RestartWithSeed(c_ovenSeed);
            Armor armor = WearArmour();
            Room room = EnterRoomWith<Oven>();
            float oven = room.GetComponentInChildren<Oven>().transform.position.x;
            StandBefore(room, oven, 3f);
            // The armour starts at two hits, so one burn brings CurrentArmorValue to 1.
            WalkTowards(oven, () => armor.CurrentArmorValue == 1, "the oven's fire burns the armour a hit");
            // Teeth stay at 2, so the burn went to the armour alone.
            Assert.Equal(2, m_player.Stats.TeethCount);
            EngineLoop.Run(120);   // the oven opens again
            StandBefore(room, oven, 3f);
            WalkTowards(oven, () => !m_player.Stats.HasArmor, "the next burn breaks the armour");
            Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        // The rules those jobs rest on: damage by type against armour.
        /// <summary>A gap's pit (TwoHit) breaks any armour at once: the armoured hero walking into it loses that, not a tooth.</summary>
        [Fact]
        public void TheGapTakesTheArmourOfTheHeroWhoWalksIntoIt()
        {
            Armor armor = WearArmour();
            // Passing true also finds inactive enemies, so a gap is skipped even if its monster
            // has not woken yet.
            Room room = EnterRoomWith<TrapGap>(g => g.GetComponentInParent<Room>(true).GetComponentInChildren<Enemy>(true) == null);   // no monster in its room
            TrapGap gap = room.GetComponentInChildren<TrapGap>();
            var input = Rewired.ReInput.players.GetPlayer(0);
            int move = StandBefore(room, gap.transform.position.x, 2.5f) == "MoveLeft" ? RewiredConsts.InputActions.MoveLeft : RewiredConsts.InputActions.MoveRight;
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);
            input.Hold(move);
            // The move stays held until the armour is gone and is released right after, so he does
            // not walk on into the pit.
            RunUntil(() => !m_player.Stats.HasArmor, 240, "the gap takes his armour");
            input.Release(move);
            EngineLoop.Run(5);
            // Unity's overloaded == makes a destroyed component equal null; the 5 steps before
            // give time for it to be destroyed.
            Assert.True(armor == null);
            Assert.False(m_player.Stats.Dead);
            Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        /// <summary>The Indiana Jones room's ceiling spikes (Instakill) kill the hero who took the prize through his armour.</summary>
        [Fact]
        public void TheCeilingSpikesKillTheHeroThroughHisArmour()
        {
            Armor armor = WearArmour();
            Room room = EnterRoomWith<IndianaJonesRoomGenerator>();
            // The first pedestal whose prize is no GoldSack is chosen.
            IndianaWeightedStep pedestal = room.GetComponentsInChildren<IndianaWeightedStep>().First(p => p.Prize.GetComponent<LuckyTower.Items.GoldSack>() == null);
            StandBefore(room, pedestal.transform.position.x, 0.8f);
            EngineLoop.Run(30);
            Type("PickUp");
            RunUntil(() => m_player.Stats.Dead, 600, "the ceiling spikes come down on the hero who took the prize");
            // The same armour is still worn, so the kill went through it without using it up.
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);
            AssertNoExceptions();
        }
    }
}
