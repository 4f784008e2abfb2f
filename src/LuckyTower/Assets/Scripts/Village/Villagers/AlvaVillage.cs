/*
 * Runs the alchemist villager through a quest kept in the save data. She first reacts to the
 * player's progress, then hands over a recipe, then accepts ingredients dropped in her area, and
 * finally gives a potion in every later conversation. Start reads the saved village flags to
 * decide whether she still exists, whether the explosion scene plays, and whether saved
 * ingredients are respawned and the drop area kept. Drops go to the drop-area listener, which
 * saves the distinct ingredient IDs and starts the brewing talk once all of them are present.
 * DialogueLogic picks the dialogue key and the completion callback from the same flags plus
 * per-instance fields, and brewing finishes only when the player next leaves the room.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.RoomGeneration;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Village
{
    public class AlvaVillage : DialogueTrigger
    {
        [SerializeField] private Room m_room;
        [SerializeField] private Transform m_spawnPoint;
        [SerializeField] private PickupItem m_eveliusPotion;
        [SerializeField] private EveliusDropArea m_dropArea;

        /// <summary>
        /// Per-instance flags that are not saved: m_talking blocks new menus during a conversation,
        /// m_dropped and m_allIngredients select the drop and brewing dialogues, m_disbelieveContd
        /// selects the follow-up to disbelieve_start, and m_explosion blocks interaction from
        /// UnfreezePlayer until a post-explosion dialogue ends.
        /// </summary>
        private bool m_talking;
        private bool m_disbelieveContd;
        private bool m_explosion;
        private bool m_dropped;
        private bool m_allIngredients;
        private bool m_brewing;

        private Animator m_animator;
        private static int c_explodeProp = Animator.StringToHash("Explode");

        private void Start()
        {
            base.Start();
            m_npcName = "alva";
            m_animator = GetComponent<Animator>();
            // Once the tower is destroyed, only the potion is left at Alva's position. Returning
            // here skips all of the room wiring below.
            if (DataManager.Instance.GameData.DestroyedTower)
            {
                Instantiate(m_eveliusPotion, transform.position, Quaternion.identity, m_room.transform);
                Destroy(gameObject);
                return;
            }

            if (DataManager.Instance.VillageData.Alva)
            {
                // The explosion plays only once, on the first load after a saved run while
                // SecondAlva is still false. SecondAlva is set before the dialogue so later loads
                // skip it, and the frozen player is released by the give_recipe or explode
                // callback.
                if (DataManager.Instance.VillageData.AlvaSavedRun && !DataManager.Instance.VillageData.SecondAlva)
                {
                    DataManager.Instance.VillageData.SecondAlva = true;
                    m_animator.SetTrigger(c_explodeProp);
                    GameManager.Instance.Player.Utilities.Freeze();
                }
            }

            if (!DataManager.Instance.VillageData.AlvaPotion)
            {
                foreach (int id in DataManager.Instance.VillageData.AlvaItems)
                {
                    // Saved ingredients are recreated on each load until the potion exists.
                    // Vector3.one * Random.value moves every axis by the same amount in [0,1]; for
                    // example, 0.3 gives (+0.3,+0.3,+0.3), so the items don't land exactly on top
                    // of each other.
                    Instantiate(GameManager.Instance.ItemLibrary.GetItem(id), m_spawnPoint.position + (Vector3.one * Random.value), Quaternion.identity, m_room.transform);
                }
            }

            GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();

            // Only Wanst gets the shadow reset again on entering the room; other characters rely
            // on the single reset done just above.
            System.Action c = () =>
            {
                if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
                {
                    GameManager.Instance.Player.Components.Shadow.Reset2DShadowVillage();
                }
            };

            m_room.OnPlayerEntersFirst += c;
            m_room.OnPlayerEnters += c;

            System.Action d = null;
            // Leaving the room restores the shadow and ends any conversation, so a dialogue never
            // carries over between visits.
            d = () =>
            {
                GameManager.Instance.Player.Components.Shadow.Set2DShadowVillage();
                m_talking = false;
                CancelThis(true);
            };
            m_room.OnPlayerExits += d;
            // Before the potion exists, the drop area collects ingredients; after that it is
            // removed so nothing more can be dropped.
            if (!DataManager.Instance.VillageData.AlvaPotion)
            {
                SetupDropArea();
                return;
            }
            else
            {
                Destroy(m_dropArea.gameObject);
            }
        }

        /// <summary>
        /// With TakeAnyItem set and OnlyPickCorrect false, every drop near Alva arrives through
        /// OnWrongItemDropped, and EatMultiple lets several items build up in ItemsInArea.
        /// </summary>
        private void SetupDropArea()
        {
            m_dropArea.ItemsInArea.Clear();
            UnityAction a = null;
            a = () =>
            {
                // Each dropped item stays collectable. Picking it back up removes it from
                // ItemsInArea and unsubscribes this handler, so the handler fires at most once per
                // item.
                PickupItem item = m_dropArea.DroppedItem;

                System.Action<Character> pickup = null;
                pickup = (Character c) =>
                {
                    m_dropArea.ItemsInArea.Remove(item);
                    item.OnPickupEvent -= pickup;
                };
                item.EnablePickup = true;
                item.OnPickupEvent += pickup;
                // Without the recipe, drops are only held; nothing is saved and no dialogue
                // starts.
                if (!DataManager.Instance.VillageData.AlvaRecipe)
                {
                    return;
                }
                // Collects the distinct IDs of ingredients in the area and skips non-ingredients
                // and duplicates; for example, two copies of one ingredient plus an unrelated item
                // give one ID.
                List<int> ids = new List<int>();

                foreach (PickupItem it in m_dropArea.ItemsInArea)
                {
                    if (VillageManager.Instance.AlvaIngredients.Any((PickupItem i) => i.ItemID == it.ItemID) && !ids.Contains(it.ItemID))
                    {
                        ids.Add(it.ItemID);
                    }
                }
                // The saved list is overwritten on each drop, and Start respawns exactly this list
                // on the next load.
                DataManager.Instance.VillageData.AlvaItems = ids;
                DataManager.Instance.VillageData.Save();
                // When every ingredient is present, the area is removed, the items are locked, the
                // player is frozen and the brewing dialogue starts. Unity destroys the area at the
                // end of the frame, so ItemsInArea can still be read below.
                if (VillageManager.Instance.AlvaIngredients.All((PickupItem x) => ids.Contains(x.ItemID)))
                {
                    Destroy(m_dropArea.gameObject);
                    CancelThis(true);
                    foreach (PickupItem item2 in m_dropArea.ItemsInArea)
                    {
                        item2.EnablePickup = false;
                    }

                    GameManager.Instance.Player.Utilities.Freeze();

                    m_allIngredients = true;
                    DialogueOptions.Talking = true;
                    m_talking = true;
                    m_brewing = true;
                    StartDialogue();
                }
                else if (VillageManager.Instance.AlvaIngredients.Any((PickupItem i) => i.ItemID == item.ItemID) && !m_talking)
                {
                    m_dropped = true;
                    DialogueOptions.Talking = true;
                    m_talking = true;
                    StartDialogue();
                }
            };
            m_dropArea.OnlyPickCorrect = false;
            m_dropArea.TakeAnyItem = true;
            m_dropArea.EatMultiple = true;
            m_dropArea.OnWrongItemDropped.AddListener(a);
        }

        /// <summary>
        /// Refuses interaction during a conversation, while the brewing dialogue is pending, and
        /// from UnfreezePlayer until the post-explosion dialogue ends. Otherwise all three window
        /// callbacks start the same dialogue.
        /// </summary>
        protected override bool OpenMenu()
        {
            if (m_talking || m_allIngredients || m_explosion)
            {
                return false;
            }

            System.Action a = () =>
            {
                DialogueOptions.Talking = true;
                m_talking = true;
                StartDialogue();
            };
            // TalkState.Alva is used only between learning the recipe and receiving the potion;
            // every other phase uses Alva70.
            GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(a, a, a, DataManager.Instance.VillageData.AlvaRecipe && !DataManager.Instance.VillageData.AlvaPotion ? TalkState.Alva : TalkState.Alva70, 0f, true, false, true, transform, Vector2.up * 1.66f, null, null, null);
            return true;
        }

        /// <summary>
        /// Chooses one dialogue key and its completion callback, checked in this priority order:
        /// potion, pending drop, recipe (brewing or reminder), then the story before the recipe.
        /// </summary>
        protected override IEnumerator DialogueLogic()
        {
            System.Action a = null;
            string text = string.Empty;

            // The default callback only ends the talk; branches that need side effects replace it.
            a = () =>
            {
                m_talking = false;
                CancelThis(true);
            };

            // After brewing, every conversation spawns another potion one unit to the right and
            // reports it to the achievement tracker.
            if (DataManager.Instance.VillageData.AlvaPotion)
            {
                a = () =>
                {
                    m_talking = false;
                    Instantiate(m_eveliusPotion, transform.position + Vector3.right, Quaternion.identity, m_room.transform);
                    AchievementManager.Instance.TrackUniquePotion();
                    CancelThis(true);
                };
                text = "potion";
            }
            else if (m_dropped)
            {
                a = () =>
                {
                    m_talking = false;
                    m_dropped = false;
                    CancelThis(true);
                };
                text = "drop";
            }
            else if (DataManager.Instance.VillageData.AlvaRecipe)
            {
                if (m_allIngredients)
                {
                    a = () =>
                    {
                        GameManager.Instance.Player.Utilities.UnFreeze(true);
                        m_allIngredients = false;
                        m_talking = false;
                        // The potion isn't granted here. Removing the ingredients and setting
                        // AlvaPotion wait until the player next leaves the room, and the handler
                        // unsubscribes itself so it runs once.
                        System.Action OnExit = null;
                        OnExit = () =>
                        {
                            // Removes every ingredient item in the room, extra copies included, by
                            // matching IDs against the ingredient list.
                            PickupItem[] ingredients = m_room.gameObject.GetComponentsInChildren<PickupItem>();

                            for (int index = 0; index < ingredients.Length; index++)
                            {
                                PickupItem item = ingredients[index];

                                if (VillageManager.Instance.AlvaIngredients.Any((PickupItem i) => i.ItemID == item.ItemID))
                                {
                                    Destroy(item.gameObject);
                                }
                            }

                            CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.AnvilGroundHit);

                            DataManager.Instance.VillageData.AlvaItems.Clear();
                            DataManager.Instance.VillageData.AlvaPotion = true;

                            DataManager.Instance.VillageData.Save();

                            m_room.OnPlayerExits -= OnExit;
                        };

                        m_room.OnPlayerExits += OnExit;
                        CancelThis(true);
                    };
                    text = "brewing";
                }
                else
                {
                    text = "recipe";
                }
            }
            else
            {
                // Before the recipe, the dialogue depends on FirstThrone and SecondAlva: neither
                // gives basic, FirstThrone alone starts the disbelieve thread, both give the
                // recipe, and SecondAlva alone plays explode.
                bool flag = DataManager.Instance.VillageData.FirstThrone;
                bool secondAlva = DataManager.Instance.VillageData.SecondAlva;
                // The disbelieve_start callback sets this, so later conversations with this
                // instance continue that thread; AlvaDisbelieve only chooses which follow-up text
                // plays.
                if (m_disbelieveContd)
                {
                    a = () =>
                    {
                        m_talking = false;
                        CancelThis(true);
                    };
                    if (DataManager.Instance.VillageData.AlvaDisbelieve)
                    {
                        text = "disbelieve_again";
                    }
                    else
                    {
                        text = "disbelieve_first";
                    }
                }
                else if (!flag && !secondAlva)
                {
                    text = "basic";
                }
                else if (flag && !secondAlva)
                {
                    a = () =>
                    {
                        m_disbelieveContd = true;
                        m_talking = false;
                        CancelThis(true);
                    };
                    text = "disbelieve_start";
                }
                else if (flag && secondAlva)
                {
                    // Learning the recipe is saved here, so the recipe branch above takes over
                    // from the next dialogue on.
                    a = () =>
                    {
                        m_explosion = false;
                        GameManager.Instance.Player.Utilities.UnFreeze(true);
                        DataManager.Instance.VillageData.AlvaRecipe = true;
                        DataManager.Instance.VillageData.Save();
                        m_talking = false;
                        CancelThis(true);
                    };
                    text = "give_recipe";
                }
                else if (!flag && secondAlva)
                {
                    a = () =>
                    {
                        m_explosion = false;
                        GameManager.Instance.Player.Utilities.UnFreeze(true);
                        m_talking = false;
                        CancelThis(true);
                    };
                    text = "explode";
                }
            }

            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(a, m_audioComponents, GetKeys(text)));
        }

        /// <summary>
        /// Sets m_explosion before starting the dialogue, so OpenMenu refuses interaction until the
        /// give_recipe or explode callback clears it.
        /// </summary>
        public void UnfreezePlayer()
        {
            m_explosion = true;
            StartDialogue();
        }
    }
}
