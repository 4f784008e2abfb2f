// The prophecy: drawn by the splash's DataManager for the new village, fulfilled by the player who comes back into the
// village wearing the prophecy's helmet and armour with its weapons in his hands; the throne guard's check makes him
// king and TrackProphecy gives him "The chosen one".
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Play;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace LuckyTower.Tests
{
    public partial class VillageTests
    {
        [Fact]
        public void ThePlayerWearingTheDrawnProphecyIsMadeKingByTheThroneGuard()
        {
            // Booting to the main menu lets the splash's DataManager draw a prophecy for a new
            // village.
            BootToMainMenu();
            List<int> prophecy = DataManager.Instance.VillageData.Prophecy;
            Assert.Equal(4, prophecy.Count);   // helmet, armour and two one-handed weapons

            // The prophecy's items kept in the hut, one beside the other from its door.
            var names = new List<string>();
            // ItemName turns each drawn ID into the item's name through the prophecy library.
            foreach (int id in prophecy) names.Add(ItemName(id));
            Player player = EnterTheHutKeeping(names);

            // He puts on the helmet and the armour and takes both weapons.
            foreach (PickupItem item in VillageManager.Instance.SpawnHutRoom.GetComponentsInChildren<PickupItem>())
            {
                player.transform.position = item.transform.position + new Vector3(-0.2f, 0.1f, 0f);
                EngineLoop.Run(10);
                // Helmets and armour are put on with Use; the two weapons are taken up with
                // PickUp, one for each hand.
                bool worn = item.GetComponent<Helmet>() != null || item.GetComponent<Armor>() != null;
                Type(worn ? "Use" : "PickUp");
                PickupItem taken = item;
                // Any of the four slots counts, since each item ends up in one of them.
                RunUntil(() => player.Stats.HelmetItem == taken || player.Stats.ArmorItem == taken || player.Stats.WeaponItem == taken || player.Stats.ItemInSecondHand == taken, 60, "the player takes the " + item.ItemName);
                // The 20 extra frames let the pickup finish before the player moves to the next
                // item.
                EngineLoop.Run(20);
            }
            // The village loaded again: the player comes back in what he wears, and the throne guard takes his post.
            var said = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => said.Add(text);
            // The log handler is added only around the reload, so messages from the earlier steps
            // are not counted.
            Application.logMessageReceived += onLog;
            try
            {
                SceneManager.LoadScene("VillageScene");
                // The reloaded scene has a new player object, so a CurrentPlayer different from
                // the old one shows the village came back.
                RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null && Player.CurrentPlayer != player, 240, "the village again");
                EngineLoop.Run(10);
            }
            finally { Application.logMessageReceived -= onLog; }
            Assert.True(DataManager.Instance.VillageData.King);
            Assert.Contains(said, line => line.Contains("NEW ACHIEVEMENT: The chosen one was achieved!"));   // TrackProphecy
            AssertNoExceptions();
        }

        /// <summary>The prophecy scroll kept in the hut draws the prophecy anew as it comes into being; taken up, Use reads it
        /// out line by line: the start, a line for each of its items, the end.</summary>
        [Fact]
        public void TheProphecyScrollDrawsTheProphecyAnewAndUseReadsItOut()
        {
            BootToMainMenu();
            // The prophecy is cleared first, so a count of 4 afterwards shows that the scroll drew
            // it.
            DataManager.Instance.VillageData.Prophecy.Clear();
            Player player = EnterTheHutKeeping(new List<string> { "ProphecyScroll" });
            EngineLoop.Run(5);
            List<int> prophecy = DataManager.Instance.VillageData.Prophecy;
            Assert.Equal(4, prophecy.Count);   // drawn anew by the scroll

            PickupItem scroll = VillageManager.Instance.SpawnHutRoom.GetComponentInChildren<ReadableSpecialItem>().ParentItem;
            player.transform.position = scroll.transform.position + new Vector3(-0.2f, 0.1f, 0f);
            EngineLoop.Run(10);
            Type("PickUp");
            RunUntil(() => player.Stats.WeaponItem == scroll, 60, "the player takes the scroll");
            EngineLoop.Run(20);
            TMPro.TMP_Text line = player.Components.AudioComponents.TextBox;
            var spoken = new List<string>();
            Type("Use");
            RunUntil(() =>
            {
                // A text is recorded only while the box is shown and only when it differs from the
                // last one recorded, so each line is counted once however many frames it stays up.
                if (line.gameObject.activeInHierarchy && (spoken.Count == 0 || spoken[spoken.Count - 1] != line.text)) spoken.Add(line.text);
                // The reading is done at prophecy.Count + 2 lines: the start, four item lines and
                // the end make 6.
                return spoken.Count == prophecy.Count + 2 && !player.Components.DialogueManager.InDialogue;
            }, 60 * 60, "he reads out the prophecy");
            // Each expected line is the loca entry for the key with "_1_1" added.
            string Text(string key) => GameManager.Instance.LocaDatabase.KeyValuePairs[key + "_1_1"].Text;
            Assert.Equal(Text("wanst_prophecy_start"), spoken[0]);
            for (int i = 0; i < prophecy.Count; i++)
                Assert.Equal(Text("wanst_headroom_" + ItemName(prophecy[i]).ToLower()), spoken[i + 1]);
            Assert.Equal(Text("wanst_prophecy_end"), spoken[prophecy.Count + 1]);
            AssertNoExceptions();
        }

        /// <summary>The village loaded (from the main menu) with the named items kept in the hut, one beside the other from its
        /// door; the player stands in the hut.</summary>
        Player EnterTheHutKeeping(List<string> items)
        {
            PlayerPrefs.SetInt("deletedata", 1);
            VillageData village = DataManager.Instance.VillageData;
            // HouseLevel 1 makes the player start in the hut, where the items are kept.
            village.HouseLevel = 1;
            for (int i = 0; i < items.Count; i++)
            {
                // Item i is placed at x = -6.5 + 2i, so four items stand at -6.5, -4.5, -2.5 and
                // -0.5, all at y 160.5.
                village.PlayerItems.Add(new ItemData { Name = items[i], Position = new Vector3(-6.5f + 2f * i, 160.5f, 0f), Rotation = Quaternion.identity, Scale = Vector3.one });
            }
            village.Save();
            // Both data sets are saved before the scene load.
            DataManager.Instance.GameData.Save();
            SceneManager.LoadScene("VillageScene");
            // The wait is for a grounded player with input allowed, so callers can move him and
            // type commands right away.
            RunUntil(() => GameManager.Instance != null && GameManager.Instance.Initialized && Player.CurrentPlayer != null
                && Player.CurrentPlayer.Stats.InputAllowed && Player.CurrentPlayer.Utilities.IsGrounded(), 240, "the player stands in the hut");
            return Player.CurrentPlayer;
        }

        /// <summary>The name of the prophecy library's item with the ID.</summary>
        static string ItemName(int id)
        {
            var items = new List<PickupItem>();
            foreach (string list in new[] { "m_helmets", "m_armors", "m_weapons" })
                items.AddRange((List<PickupItem>)Kit.Get(DataManager.Instance.ProphecyLibrary, list));
            // If no item has the ID, List.Find returns null and .ItemName throws.
            return items.Find(item => item.ItemID == id).ItemName;
        }
    }
}
