/*
 * Stages the cave ending for a monster run: the saved village monsters become posed props around a
 * campfire, and the player is seated among them. On Start the monsters are spawned from
 * VillageData.MonsterData, unless the tower was destroyed, in which case the cave removes itself.
 * OpenMenu begins the CutScene coroutine, which fades out, cleans the room, seats the player,
 * places the monsters, fades back in, saves and shows the end screen. SetEndScreen runs the same
 * staging at once, with no fades and no saving. The TutorialEnd choice resets the run flags and
 * stores the player's monster first in the saved list.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static LuckyTower.Village.VillageManager;

namespace LuckyTower.Village
{
    public class MonsterCave : DialogueTrigger, IEndScreenHelper, ISaveHelper
    {
        [SerializeField] private Room m_room;
        [SerializeField] private Enemy m_monsterPrefab;
        [SerializeField] private RuntimeAnimatorController m_monsterAnimator;
        [SerializeField] private Transform m_playerPosition;
        [SerializeField] private MonsterCaveSpot[] m_monsterPositions;
        [SerializeField] private GameObject m_fireOff;
        [SerializeField] private GameObject m_fireOn;
        /// <summary>
        /// One value serves as both fade length and wait, so each wait ends just as its fade does.
        /// The whole cutscene takes about 4 seconds.
        /// </summary>
        private float m_fadeDuration = 2f;

        /// <summary>
        /// Holds every spawned monster, including any that SetMonsterAnimations later destroys, so
        /// its Count is the number spawned.
        /// </summary>
        private List <Enemy> m_monsterList = new List<Enemy>();
        /// <summary>
        /// Set after one spawn pass, so that Start followed by SetEndScreen never spawns the
        /// monsters twice.
        /// </summary>
        private bool m_monstersSpawned;

        private void Start()
        {
            base.Start();

            if (DataManager.Instance.GameData.DestroyedTower)
            {
                Destroy(gameObject);
            }
            else
            {
                SpawnMonsters();
            }
        }

        private void SpawnMonsters()
        {
            // Returns without doing anything on the second call, leaving m_monsterList as it is.
            if (m_monstersSpawned) return;

            // The shuffled list is written back to VillageData, so the saved order changes on
            // every spawn.
            DataManager.Instance.VillageData.MonsterData = UtilityFunctions.ShuffleList(DataManager.Instance.VillageData.MonsterData);
            foreach (MonsterData monsterData in DataManager.Instance.VillageData.MonsterData)
            {
                // The integer Random.Range excludes its maximum, so the offset is one of -3 to 2
                // units.
                int xOffSet = UnityEngine.Random.Range(-3, 3);
                Enemy newMonster = GameObject.Instantiate(m_monsterPrefab, transform.position + Vector3.right * xOffSet, Quaternion.identity, m_room.transform);
                Destroy(newMonster.GetComponent<MonsterColorManager>());
                newMonster.Init(true);
                newMonster.InitializeEquipment(99);
                Destroy(newMonster.GetComponentInChildren<ScaleRandomizer>());
                newMonster.Components.ColorReplacer.RandomizeMaterial((int)Egg.Anim_State.walk);

                // Any gear the prefab starts with is unequipped and its dropped item destroyed,
                // leaving a bare monster for ApplyMonsterDataInstance to dress.
                if (newMonster.Stats.HasHelmet)
                {
                    newMonster.Actions.UnequipHelmet();
                    Destroy(newMonster.Stats.LastDroppedItem.gameObject);
                }
                if (newMonster.Stats.HasArmor)
                {
                    newMonster.Actions.UnequipArmor();
                    Destroy(newMonster.Stats.LastDroppedItem.gameObject);
                }
                if (newMonster.Stats.HasWeapon)
                {
                    newMonster.Actions.EquipWeapon(null, false, true);
                    Destroy(newMonster.Stats.LastDroppedItem.gameObject);
                }
                
                MonsterRandomizer monsterRandomizer = newMonster.GetComponentInChildren<MonsterRandomizer>();
                monsterRandomizer.MonsterDataInstance = monsterData;
                monsterRandomizer.ApplyMonsterDataInstance();
                // Each handler captures its own monsterData. Killing a monster removes that entry,
                // raises MonstersKilled and saves right away, so a dead monster never spawns
                // again.
                newMonster.Actions.OnDeath += delegate
                {
                    DataManager.Instance.VillageData.MonsterData.Remove(monsterData); 
                    DataManager.Instance.VillageData.MonstersKilled++;
                    DataManager.Instance.VillageData.Save();
                };
                m_monsterList.Add(newMonster);
            }
            m_monstersSpawned = true;
        }

        private void SetPlayer(Player player)
        {
            // The player is parented under m_playerPosition with zero offset and unit scale, so
            // the seat transform alone sets where and how large they appear.
            player.transform.SetParent(m_playerPosition);
            player.transform.localPosition = Vector3.zero;
            player.transform.localScale = Vector3.one;
            player.Components.Animator.DeativateBlinkBool();
            player.Components.Animator.DeactivateSalsa();
            player.Components.Animator.PlayAnimationState("sitdown", 2);
            player.Components.Animator.AnimatorComponent.SetBool("SitDown", true);
            player.Components.ColorReplacer.ClearEffect.SetActive(false);
            player.Components.ColorReplacer.StrengthFX.SetActive(false);
            player.Components.ShowEquipFX = false;
            
            foreach (ParticleSystem hitGroundFX in player.Components.ColorReplacer.m_hitGroundFX)
            {
                hitGroundFX.gameObject.SetActive(false);
            }
            player.StatusEffects.RemoveStatusEffect(Status.Poisoned);

            // The item goes into WeaponFrontTemp before EquipWeapon(null) clears it, so a
            // reference survives while the object stays hidden.
            if (player.Stats.HasWeapon)
            {
                player.Utilities.WeaponFrontTemp = player.Stats.WeaponItem;
                player.Actions.EquipWeapon(null, false, true);
                player.Utilities.WeaponFrontTemp.gameObject.SetActive(false);
            }
            if (player.Stats.HasSecondItem)
            {
                player.Utilities.WeaponBackTemp = player.Stats.ItemInSecondHand;
                player.Actions.DropItemInBackHand(true);
                player.Utilities.WeaponBackTemp.gameObject.SetActive(false);
            }
            player.Utilities.ForceStandardEyeTarget = true;
            // Kinematic mode keeps physics from moving the seated player off the seat.
            player.Components.Rigidbody.isKinematic = true;
            player.Components.DialogueManager.IdleAllowed = false;
            player.Components.DialogueManager.enabled = false;
            player.Stats.CommandPattern.CanComment = false;
            player.Utilities.UpdateInput();
        }

        protected override bool OpenMenu()
        {
            Player player = GameManager.Instance.Player;
            // Refuses unless the player is the Monster character, has no running transform
            // duration and is not in combat. Returning false leaves the interaction unopened.
            if (player.CharacterName != LocaDatabase.Characters.Monster || player.StatusEffects.TransformStatus.duration != 0 || CombatManager.InCombat)
            {
                return false;
            }
            
            // The same delegate fills all three callback slots, so whichever one the window calls
            // starts the cutscene.
            Action action = delegate {
                StartCoroutine(CutScene());
            };
            player.Components.InteractionWindow.OpenWindow(action, action, action, TalkState.MonsterEndscreen, 0, true, false, true, transform, Vector2.up * 1.66f);
            return true;
        }

        protected override IEnumerator DialogueLogic()
        {
            // Ends this dialogue at once, because the cave acts only through OpenMenu.
            CancelThis(true);
            yield break;
        }

        private void SavePlayerMonster()
        {
            MonsterRandomizer playerMonster = GameManager.Instance.Player.GetComponentInChildren<MonsterRandomizer>();
            // These three calls fill MonsterDataInstance from the player before it is stored.
            playerMonster.GetMonsterStatusEffects();
            playerMonster.GetMonsterHelmetArmor();
            playerMonster.GetMonsterWeapons();
            DataManager.Instance.VillageData.MonsterData = UtilityFunctions.ShuffleList(DataManager.Instance.VillageData.MonsterData);
            // Inserting after the shuffle keeps the player's monster at index 0, ahead of the
            // reshuffled others.
            DataManager.Instance.VillageData.MonsterData.Insert(0, playerMonster.MonsterDataInstance);
            DataManager.Instance.VillageData.Save();
        }

        private void SetMonsterAnimations()
        {
            // This loop runs over the larger of the two counts but breaks when the monsters run
            // out. Example: 5 monsters and 3 spots place monsters 0 to 2 and destroy 3 and 4. With
            // 2 monsters and 3 spots, the loop stops at x = 2.
            int length = Mathf.Max(m_monsterPositions.Length, m_monsterList.Count);
            for (int x = 0; x < length; x++)
            {
                if (x >= m_monsterList.Count) break;
                if (x >= m_monsterPositions.Length)
                {
                    Destroy(m_monsterList[x].gameObject);
                    continue;
                }
                Enemy monster = m_monsterList[x];
                monster.transform.position = m_monsterPositions[x].transform.position;
                monster.transform.SetParent(m_monsterPositions[x].transform);
                monster.transform.localScale = Vector3.one;
                monster.Components.Animator.AnimatorComponent.runtimeAnimatorController = m_monsterAnimator;
                // A random blend value up to the spot's MaxBlend makes monsters sharing one spot
                // type look different.
                monster.Components.Animator.AnimatorComponent.SetFloat(m_monsterPositions[x].BlendParam, UnityEngine.Random.Range(0, m_monsterPositions[x].MaxBlend));
                monster.Components.Animator.PlayAnimationState(m_monsterPositions[x].Anim.ToString(), 0);
                // Removing the Rigidbody and the Enemy behaviour leaves each monster as a fixed
                // prop under its spot.
                Destroy(monster.Components.Rigidbody);
                Destroy(monster.Components.Animator);
                Destroy(monster);
            }
        }

        private IEnumerator CutScene()
        {
            Player player = GameManager.Instance.Player;
            player.Stats.AllowMovement = false;
            // Taking away the cave's BoxCollider2D ends its collision-based interaction for the
            // rest of the scene.
            Destroy(GetComponent<BoxCollider2D>());
            CameraManager.Instance.FadeOut(m_fadeDuration);
            yield return new WaitForSeconds(m_fadeDuration);
            // The room is rebuilt only after the wait, while the screen is fully faded out, so the
            // rearranging is never seen.
            CleanupRoom();

            SetPlayer(player);
            
            SetMonsterAnimations();

            m_fireOff.SetActive(false);
            m_fireOn.SetActive(true);
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);
            CameraManager.Instance.FadeIn(m_fadeDuration);
            yield return new WaitForSeconds(m_fadeDuration);

            // The inventory is cleared before the saves below, so the stored game data has an
            // empty inventory.
            DataManager.Instance.GameData.Inventory = new PlayerInventory();
            DataManager.Instance.VillageData.EndScreen = EndScreenType.Cave;

            VillageManager.Instance.SaveAll();
            DataManager.Instance.VillageData.Save();
            DataManager.Instance.GameData.Save();
            DataManager.Instance.GlobalSettings.Save();
            ShowEndscreenMenu();
        }

        private void ShowEndscreenMenu()
        {
            UnityEngine.Events.UnityAction MainMenuAction = delegate
            {
                // Loads the main menu without resetting any run flags.
                StartCoroutine(LoadScene(VillageManager.LoadScene.MainMenu));
            };
            UnityEngine.Events.UnityAction TutorialEndAction = delegate
            {
                DataManager.Instance.VillageData.EndScreen = EndScreenType.None;
                // Alva becomes true only if AlvaSavedRun was set. All the other saved-run flags
                // are simply cleared.
                if (DataManager.Instance.VillageData.AlvaSavedRun) DataManager.Instance.VillageData.Alva = true;
                DataManager.Instance.VillageData.AlvaSavedRun = false;
                DataManager.Instance.VillageData.SobuSavedRun = false;
                DataManager.Instance.VillageData.HubertSavedRun = false;
                DataManager.Instance.VillageData.HubertHappyRun = false;
                DataManager.Instance.VillageData.InterestPayed = false;
                DataManager.Instance.VillageData.HubertMood = CharacterStats.LoyalityLevel.Postal;
                DataManager.Instance.VillageData.Save();
                // SavePlayerMonster saves VillageData again, after adding the player's monster.
                SavePlayerMonster();
                StartCoroutine(LoadScene(VillageManager.LoadScene.TutorialEnd));
            };


            UIManager.Instance.ShowEndScreen(MainMenuAction, TutorialEndAction, GetBarText());
        }

        private string GetBarText()
        {
            string text = string.Empty;
            // Counts spawned monsters plus the player, clamped to 1..3. For example, 0 monsters
            // gives "monstercave1", and 5 monsters gives 6, clamped to "monstercave3".
            int monstersSaved = Mathf.Clamp(m_monsterList.Count + 1, 1, 3);
            string key = $"monstercave{monstersSaved}";
            if (DataManager.Instance.GlobalSettings.UILocaDictionary.TryGetValue(key, out GlobalSettings.LocalizedTexts uI))
            {
                text = uI.GetText(DataManager.Instance.GlobalSettings.TextLanguage);
            }
            else
            {
                // A missing key is logged and the bar text stays empty.
                DebugX.Log("Something went wrong! Check key " + key, DebugX.Team.All, null);
            }
            return text;
        }

        private IEnumerator LoadScene(VillageManager.LoadScene scene)
        {
            // The load starts only after the 1-second fade has had time to finish.
            SceneFadeManager.Instance.FadeOut(1f, false);
            yield return new WaitForSeconds(1f);
            SceneLoader.LoadSceneByName(scene);
        }

        public void SetEndScreen()
        {
            Player player = GameManager.Instance.Player;
            player.Stats.AllowMovement = false;
            m_fireOff.SetActive(false);
            m_fireOn.SetActive(true);

            CleanupRoom();
            SetPlayer(player);
            // SpawnMonsters has to run before SetMonsterAnimations, because positioning reads
            // m_monsterList. When Start already spawned the monsters, the guard makes this call do
            // nothing.
            SpawnMonsters();
            SetMonsterAnimations();
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);
            ShowEndscreenMenu();
        }

        private void CleanupRoom()
        {
            var items = m_room.GetComponentsInChildren<PickupItem>().ToList();
            // Pickups whose ItemWeapon.IsAlive is true are dropped from the list, so they are not
            // destroyed.
            items.RemoveAll(i => i.ItemWeapon.IsAlive);
            foreach (var item in items)
            {
                Destroy(item.gameObject);
            }

            var helpers = m_room.GetComponentsInChildren<DebrisHelper>();
            foreach (var item in helpers)
            {
                Destroy(item.gameObject);
            }
        }

        public bool Save()
        {
            // Clears the inventory only for the Monster character. Other characters keep theirs,
            // and the method always reports success.
            if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Monster)
                DataManager.Instance.GameData.Inventory = new PlayerInventory();

            return true;
        }
    }
}
