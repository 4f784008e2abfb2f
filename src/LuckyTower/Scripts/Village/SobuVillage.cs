/*
 * Drives the Sobu NPC in the village: its dialogue choice, its talk prompt and the teleporter back
 * to the tower. Once the tower is destroyed, the NPC and the teleporter are removed. Otherwise,
 * entering the teleporter closes out the run's per-run village flags and saves. OpenMenu decides
 * whether the talk window may open and may instead arm the endgame flag. DialogueLogic reads that
 * flag together with saved village progress to pick the opening dialogue key.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Village
{
    public class SobuVillage : DialogueTrigger
    {
        [SerializeField] private Door m_teleporter;
        [SerializeField] private GameObject m_hubertsFamily;

        private bool m_talking;
        private bool m_endgameTrigger;
        private bool m_getUp;

        /// <summary>
        /// Set from outside; while it is true, OpenMenu refuses to open and the next dialogue uses
        /// the getup key, whose end action clears it again.
        /// </summary>
        public bool GetUp { get => m_getUp; set => m_getUp = value; }

        private void Start()
        {
            base.Start();

            m_npcName = "sobu";
            if (DataManager.Instance.GameData.DestroyedTower)
            {
                if (DataManager.Instance.VillageData.HubertsHealed)
                {
                    m_hubertsFamily.SetActive(true);
                }
                Destroy(m_teleporter.gameObject);
                Destroy(gameObject);
            }
            else
            {
                // Declared first and assigned on the next statement; it runs each time the player
                // enters the teleporter.
                UnityAction action = null;
                action = () =>
                {
                    // A rescue of Alva during this run becomes permanent here, before all per-run
                    // flags are cleared and HubertMood is reset to Postal.
                    if (DataManager.Instance.VillageData.AlvaSavedRun)
                    {
                        DataManager.Instance.VillageData.Alva = true;
                    }
                    DataManager.Instance.VillageData.AlvaSavedRun = false;
                    DataManager.Instance.VillageData.SobuSavedRun = false;
                    DataManager.Instance.VillageData.HubertSavedRun = false;
                    DataManager.Instance.VillageData.HubertHappyRun = false;
                    DataManager.Instance.VillageData.InterestPayed = false;
                    DataManager.Instance.VillageData.HubertMood = CharacterStats.LoyalityLevel.Postal;
                    DataManager.Instance.VillageData.Save();
                    GameManager.Instance.Player.Stats.TeleportLair = true;
                    GameManager.Instance.Player.Stats.LoadScene = VillageManager.LoadScene.MasterScene;
                };
                m_teleporter.OnEnterDoor.AddListener(action);
                m_hubertsFamily.SetActive(false);
            }
        }

        protected override bool OpenMenu()
        {
            if (m_talking || m_getUp)
            {
                return false;
            }

            // No talk window opens until FirstThrone is set in the save data.
            if (!DataManager.Instance.VillageData.FirstThrone)
            {
                return false;
            }

            // Until PotionSobu is set, holding an item named EveliusPotion in either hand arms
            // m_endgameTrigger and skips the talk window instead of opening it.
            if (!DataManager.Instance.VillageData.PotionSobu)
            {
                if ((GameManager.Instance.Player.Stats.HasWeapon &&
                GameManager.Instance.Player.Stats.WeaponItem.ItemName == "EveliusPotion") ||
                (GameManager.Instance.Player.Stats.HasSecondItem &&
                GameManager.Instance.Player.Stats.ItemInSecondHand.ItemName == "EveliusPotion"))
                {
                    m_endgameTrigger = true;
                    return false;
                }
            }
            // The same action is passed for all three window callbacks, so any response starts the
            // dialogue; the window is anchored 1.66 units above this object.
            Action action = () =>
            {
                DialogueOptions.Talking = true;
                m_talking = true;
                StartDialogue();
            };
            GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(
                action, action, action, TalkState.TalkPrompt, 0f, true, false, true, transform, Vector2.up * 1.66f, null, null, null);
            return true;
        }

        protected override IEnumerator DialogueLogic()
        {
            // Keys are tried in this order: first meeting, endgame, getup, then hints. With Alva
            // unset the key is alva_hint; with Alva set but AlvaPotion unset it is potion_hint;
            // with both set it is annoyed.
            Action endAction = null;
            string startKey = string.Empty;
            if (!DataManager.Instance.VillageData.FirstThrone)
            {
                startKey = "first";
                endAction = () =>
                {
                    DataManager.Instance.VillageData.FirstThrone = true;
                    DataManager.Instance.VillageData.Save();
                    GameManager.Instance.Player.Utilities.UnFreeze();
                    m_talking = false;
                    CancelThis();
                };

                // The first and endgame branches freeze the player for the dialogue. Their end
                // actions save the flag that stops the branch repeating, then unfreeze.
                GameManager.Instance.Player.Utilities.Freeze();
            }
            else if (m_endgameTrigger)
            {
                startKey = "endgame";
                endAction = () =>
                {
                    DataManager.Instance.VillageData.PotionSobu = true;
                    DataManager.Instance.VillageData.Save();
                    GameManager.Instance.Player.Utilities.UnFreeze();
                    m_talking = false;
                    CancelThis();
                };

                GameManager.Instance.Player.Utilities.Freeze();
            }
            else
            {
                endAction = () =>
                {
                    m_getUp = false;
                    m_talking = false;
                    CancelThis();
                };
                if (m_getUp)
                {
                    startKey = "getup";
                }
                else
                {
                    startKey = "annoyed";
                    if (!DataManager.Instance.VillageData.Alva)
                    {
                        startKey = "alva_hint";
                    }
                    else if (!DataManager.Instance.VillageData.AlvaPotion)
                    {
                        startKey = "potion_hint";
                    }
                }
            }
            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(endAction, m_audioComponents, GetKeys(startKey)));
        }

        /// <summary>
        /// Fades out over one second and waits that same second, so the scene switch starts after
        /// the fade ends.
        /// </summary>
        private IEnumerator LoadScene(VillageManager.LoadScene scene)
        {
            SceneFadeManager.Instance.FadeOut(1f);
            yield return new WaitForSeconds(1f);

            SceneLoader.LoadSceneByName(scene);
        }
    }
}
