// The random townsfolk on the village street: randos with a drawn look, dressed as merchants or peasants; one who walks
// about says his small talk when the player walks up to him and talks.
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Village;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests
    {
        [Fact]
        public void TownsfolkStandDressedOnTheStreetWithADrawnLookAndOneSaysHisSmallTalk()
        {
            Player player = EnterVillage();
            GenericVillageNPC[] folk = Object.FindObjectsOfType<GenericVillageNPC>();
            // The check comes before the asserts, so errors from spawning the townsfolk are
            // reported first.
            AssertNoExceptions();
            Assert.InRange(folk.Length, 3, 4);
            foreach (GenericVillageNPC villager in folk)
            {
                // Every villager must be a direct child of the Overworld room.
                Assert.Equal(VillageManager.Instance.Overworld.transform, villager.transform.parent);
                // The pattern is anchored only at the start, so any armour name that begins with
                // MerchantsShirt or PeasantArmor passes.
                Assert.All(villager.GetComponentsInChildren<Armor>(true), armor => Assert.Matches("^(MerchantsShirt|PeasantArmor)", armor.GetComponent<PickupItem>().ItemName));
                // This is needed because Assert.All passes on an empty set, so a villager with no
                // armour would otherwise go unnoticed.
                Assert.NotEmpty(villager.GetComponentsInChildren<Armor>(true));
                // The rando's look: the eyes drawn are the one shown, and the emotions the animator switches are theirs.
                foreach (CompanionRandomizer look in villager.GetComponentsInChildren<CompanionRandomizer>())
                {
                    var animator = look.GetComponent<CharacterAnimator>();
                    Transform eyes = animator.EyesEmotion[0].transform.parent;
                    // Among the eye sprites under one parent, only the drawn set may be active.
                    Assert.Equal(new[] { eyes }, eyes.parent.Cast<Transform>().Where(t => t.gameObject.activeSelf));
                    // The active child's index must be the Eyes value in the rando's data.
                    Assert.Equal(eyes, eyes.parent.GetChild(look.RandoDataInstance.Eyes));
                    Assert.Equal(LocaDatabase.Characters.Excito, animator.Character.CharacterName);
                }
            }

            // He walks about: the player keeps beside him until he stops to talk.
            GenericVillageNPC walker = folk.First(v => v.Type == TownsfolkSpot.TownsfolkType.Interactive);
            // Beside moves the player next to the walker on every call and always returns true, so
            // it can lead the wait conditions and keep him alongside while the walker moves.
            bool Beside() { player.transform.position = walker.transform.position + new Vector3(0f, 0.1f, 0f); return true; }
            InteractionWindow window = player.Components.InteractionWindow;
            RunUntil(() => Beside() && window.IsVisible && window.SecondAction != null, 300, "his talk prompt opens");
            Type("hold SecondOption 3");
            TMPro.TMP_Text line = walker.AudioComponents.TextBox;
            RunUntil(() => Beside() && line.gameObject.activeSelf, 300, "he speaks");
            Assert.Equal("Lovely day for not climbing a tower, isn't it?", line.text);
            // The test ends once the walker has stopped talking and the player may move again.
            RunUntil(() => !walker.DialogueOptions.Talking && player.Stats.AllowMovement, 900, "the player may go");
            AssertNoExceptions();
        }
    }
}
