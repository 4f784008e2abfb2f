/*
 * Restores and saves the items the player keeps in their hut room through VillageData.PlayerItems.
 * Initialize runs once: it spawns the stored items into the room and hooks the room's enter and
 * exit events. Leaving the room then resets the player's village shadow and writes every item
 * currently inside back to the save.
 */
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Village
{
    public class PlayerHutItemSave : MonoBehaviour, ISaveHelper
    {
        [SerializeField] private Room m_room;
        [SerializeField] private Transform m_spawnPoint;

        private bool m_initialize;

        private void Start()
        {
            Initialize();
        }

        public void Initialize()
        {
            // Blocks a second run, which would spawn the saved items twice and attach duplicate
            // event handlers.
            if (m_initialize)
            {
                return;
            }

            // The room is active only while items are spawned and handlers are attached, and it is
            // left inactive afterwards.
            m_room.gameObject.SetActive(true);

            foreach (ItemData itemData in DataManager.Instance.VillageData.PlayerItems)
            {
                ItemData.SpawnItem(itemData, null, m_room.gameObject);
            }
            GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
            void action()
            {
                if(GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
                }
            }
            m_room.OnPlayerEntersFirst += action;
            m_room.OnPlayerEnters += action;
            m_room.OnPlayerExits += () => GameManager.Instance.Player.Components.Shadow.Set2DShadowVillage();
            m_room.OnPlayerExits += () => Save();

            m_initialize = true;

            m_room.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            VillageManager.Instance.OnDestroy?.Invoke();
        }

        public bool Save()
        {
            if (m_room == null)
            {
                return false;
            }

            // Passing true also collects items on inactive objects, so the list is complete even
            // while the room is switched off; the saved list is replaced, not merged.
            PickupItem[] items = m_room.gameObject.GetComponentsInChildren<PickupItem>(true);
            List<ItemData> itemDatas = new List<ItemData>();
            foreach (PickupItem item in items)
            {
                ItemData data = ItemData.GetData(item);
                itemDatas.Add(data);
            }
            DataManager.Instance.VillageData.PlayerItems = itemDatas;
            DataManager.Instance.VillageData.Save();
            return true;
        }
    }
}
