/*
 * Plays a prophecy dialogue when the item is used; items without the prophecy flag refuse use. The
 * dialogue keys are built from the player's character name: a start block, then one block for each
 * prophecy entry in the village data, then an end block. They play in that order on the user's
 * dialogue manager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Items
{
    public class ReadableSpecialItem : SpecialItem
    {
        [SerializeField] string m_text;
        [SerializeField] bool m_prophecy;

        public override bool Use(LuckyTower.CharacterSystem.Character character)
        {
            if (!m_prophecy)
            {
                return false;
            }

            string[] keys = m_prophecy ? GetProphecyKeys() : GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(m_text, int.MaxValue, false, null);

            StartCoroutine(character.Components.DialogueManager.PlayDialogueRoutine(null, null, keys, false));

            return true;
        }

        string[] GetProphecyKeys()
        {
            List<string> newKeys = new List<string>();

            string characterName = GameManager.Instance.Player.CharacterName.ToString();

            newKeys.AddRange(GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{characterName}_prophecy_start", int.MaxValue, false, null));

            foreach(int itemID in DataManager.Instance.VillageData.Prophecy)
            {
                // An entry of -1 uses the fail key; any other value is looked up as an item ID,
                // and that item's name forms the key.
                string itemName = itemID == -1 ? "fail" : GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;
                newKeys.AddRange(GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{characterName}_headroom_{itemName}", int.MaxValue, false, null));
            }

            newKeys.AddRange(GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{characterName}_prophecy_end", int.MaxValue, false, null));

            return newKeys.ToArray();
        }
    }
}
