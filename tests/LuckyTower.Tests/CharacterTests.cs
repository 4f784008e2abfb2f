// Damage, armour and status effects on the player that play spawns in MasterScene, through the game's own paths:
// a DamageOnTouch trigger hits the player (CharacterAction.GetDamaged), an ArmorSpecialItem is used
// (CharacterAction.EquipArmor), a status is added (CharacterStatusEffects.AddStatusEffect) and runs out.
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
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

        /// <summary>A trap's damage trigger (DamageOnTouch on a trigger collider), put over the player.</summary>
        DamageOnTouch Spikes(int damage, DamageOnTouch.DamageTypes type = DamageOnTouch.DamageTypes.Regular)
        {
            GameObject prefab = Kit.Prefab("Spikes");
            var collider = prefab.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.size = new Vector2(1f, 1f);
            DamageOnTouch spikes = prefab.AddComponent<DamageOnTouch>();
            spikes.DamageCaused = damage;
            spikes.DamageType = type;
            spikes.TargetLayerMask = 1 << Prefabs.Layers.Player;
            return Object.Instantiate(spikes, m_player.transform.position + new Vector3(0f, 0.5f, 0f), Quaternion.identity);
        }

        /// <summary>
        /// An item prefab as the game's items are built: a PickupItem that is also a Weapon (every item can be swung;
        /// DropItem reads its ItemWeapon), its special behaviour on a child.
        /// </summary>
        static T ItemPrefab<T>(string name) where T : SpecialItem
        {
            using (EngineLoop.BuildingAssets())
            {
                GameObject prefab = Kit.Prefab(name);
                prefab.layer = Prefabs.Layers.Items;
                var body = prefab.AddComponent<Rigidbody2D>();
                var collider = prefab.AddComponent<BoxCollider2D>();
                PickupItem item = prefab.AddComponent<PickupItem>();
                Kit.Set(item, "m_rigidbody", body);
                Kit.Set(item, "m_renderer", KitArt.SpriteChild("Sprite", prefab.transform, new Vector2(0.6f, 0.6f)));
                Kit.Set(item, "m_collider", collider);
                Kit.Set(item, "m_gravityCollider", collider);
                prefab.AddComponent<Weapon>();
                return KitArt.Child("Special", prefab.transform).gameObject.AddComponent<T>();
            }
        }

        /// <summary>An armour item lying at the player's feet.</summary>
        Armor ArmourItem(int armorValue)
        {
            GameObject prefab = ItemPrefab<ArmorSpecialItem>("Armour").transform.parent.gameObject;
            Armor armor;
            using (EngineLoop.BuildingAssets())
            {
                armor = prefab.AddComponent<Armor>();
                armor.ArmorItem = Kit.Asset<ArmorItem>("Breastplate");
                armor.ArmorItem.armorValue = armorValue;
            }
            return Object.Instantiate(armor, m_player.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
        }

        /// <summary>The player puts the armour on (SpecialItem.Use → CharacterAction.EquipArmor).</summary>
        Armor WearArmour(int armorValue)
        {
            Armor armor = ArmourItem(armorValue);
            Assert.True(armor.GetComponentInChildren<ArmorSpecialItem>().Use(m_player));
            EngineLoop.Run(5);
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);
            return armor;
        }

        [Fact]
        public void AHitCostsTheHeroAToothAndAHitWithoutTeethLeftKillsHim()
        {
            DamageOnTouch spikes = Spikes(1);
            Kit.Set(spikes, "m_damageOnStay", true);
            EngineLoop.Run(5);
            Assert.Equal(1, m_player.Stats.TeethCount);
            Assert.False(m_player.Stats.Dead);

            Assert.True(EngineLoop.RunUntil(() => m_player.Stats.Dead, 300));
            Assert.Equal(0, m_player.Stats.TeethCount);
            Assert.Equal(0, m_player.Stats.Health);
            AssertNoExceptions();
        }

        [Fact]
        public void ArmourTakesTheHitInsteadOfATooth()
        {
            Armor armor = WearArmour(2);
            Spikes(1);
            EngineLoop.Run(5);
            Assert.Equal(1, armor.CurrentArmorValue);
            Assert.Equal(2, m_player.Stats.TeethCount);
            Assert.Same(armor, m_player.Stats.CurrentArmorInstance);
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

        // The rules those jobs rest on: damage by type against armour, the shield block, invincibility after a hit,
        // poison running out.
        [Theory]
        [InlineData(DamageOnTouch.DamageTypes.Regular, 1, false, false)]    // the last armour point: the armour breaks
        [InlineData(DamageOnTouch.DamageTypes.NudeOnly, 2, true, false)]    // only hurts the unarmoured
        [InlineData(DamageOnTouch.DamageTypes.TwoHit, 2, false, false)]     // breaks any armour at once
        [InlineData(DamageOnTouch.DamageTypes.Instakill, 2, true, true)]    // kills through armour
        public void DamageTypesAgainstArmour(DamageOnTouch.DamageTypes type, int armorValue, bool armourStays, bool dead)
        {
            Armor armor = WearArmour(armorValue);
            Spikes(1, type);
            EngineLoop.Run(5);
            Assert.Equal(armourStays, m_player.Stats.HasArmor);
            Assert.Equal(armourStays, armor != null);
            Assert.Equal(dead, m_player.Stats.Dead);
            if (!dead) Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void AShieldInHandBlocksAHitFromTheFront()
        {
            ShieldSpecialItem shield = ItemPrefab<ShieldSpecialItem>("Shield");
            shield.StartValue = 2;
            Kit.Set(shield, "m_damageSteps", new[] { KitArt.Blank });
            using (EngineLoop.BuildingAssets()) Kit.Set(shield, "m_debris", KitArt.Child("Debris", shield.transform).gameObject.AddComponent<ParticleSystem>());
            shield = Object.Instantiate(shield.transform.parent.gameObject, m_player.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).GetComponentInChildren<ShieldSpecialItem>();
            EngineLoop.Run(2);
            m_player.Actions.PickUp(shield.ParentItem);
            EngineLoop.Run(5);
            Assert.Same(shield, m_player.Stats.CurrentShield);

            DamageOnTouch spikes = Spikes(1);
            spikes.DamageAnimationType = DamageOnTouch.DamageAnimationTypes.Regular;
            spikes.transform.position = m_player.transform.position + new Vector3(0.2f * Mathf.Sign(m_player.transform.localScale.x), 0.5f, 0f);
            EngineLoop.Run(5);
            Assert.Equal(1, shield.Value);
            Assert.Equal(2, m_player.Stats.TeethCount);
            AssertNoExceptions();
        }

        [Fact]
        public void AfterAHitThePlayerIsInvincibleForAWhile()
        {
            Spikes(1);
            EngineLoop.Run(5);
            Spikes(1);
            EngineLoop.Run(5);
            Assert.Equal(1, m_player.Stats.TeethCount);

            EngineLoop.Run(60);
            Spikes(1);
            EngineLoop.Run(5);
            Assert.Equal(0, m_player.Stats.TeethCount);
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
