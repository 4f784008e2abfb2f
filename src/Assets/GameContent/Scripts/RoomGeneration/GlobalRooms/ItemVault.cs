/*
 * Runs a head room where the player sets one item on one of several pedestals. That choice, or the
 * timer running out, ends the room and passes the chosen library item to
 * VonWanstHeadManager.LeaveHeadRoom. Initialize subscribes SetCurrentObject to every pedestal's
 * ItemsChanged and registers an exit handler that runs once. ActivateItems decides which child
 * items are visible, pickable and priced. Each frame, Update moves the extended tongue to the
 * pedestal nearest the player and counts down the time. EndItemVault is the single ending path,
 * and m_finished lets it act only once. In HairMirror rooms, haircuts dropped in an ignore area
 * are saved to game data on exit.
 */
namespace LuckyTower.RoomGeneration
{
    using CharacterSystem;
    using Sound;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// A class that controls an item detect zone, where whatever item is detected can no longer be picked up and spawns a particle effect on top of it.
    /// </summary>
    public class ItemVault : HeadRoom
    {
        /// <summary>
        /// Parent whose active PickupItem children fill m_standardPool when that list is left empty
        /// in the Inspector.
        /// </summary>
        [Header("ItemVault")]

        [SerializeField]
        private Transform m_itemParent;
        /// <summary>
        /// Where the chosen item is moved on leaving the head, after its body is made dynamic
        /// again.
        /// </summary>
        [SerializeField]

        private Transform m_garbageSpot;
        /// <summary>
        /// Items that ActivateItems shows or hides. It is auto-filled once from m_itemParent only
        /// if empty.
        /// </summary>
        [SerializeField]
        private List<PickupItem> m_standardPool = new List<PickupItem>();
        /// <summary>
        /// Pedestals that accept items. Update picks among them by distance to each
        /// LocationPivotPoint.
        /// </summary>
        [SerializeField]

        private List<HeadRoomPedestal> m_pedestals;


        /// <summary>
        /// Tint given to items hidden by a restricted pool. ActivateItems treats a white renderer
        /// as already activated in the current call.
        /// </summary>
        [SerializeField]

        private Color m_inactiveItemColor;
        [SerializeField]

        private ParticleSystem m_itemSelectionParticles;

        [SerializeField]
        private AdjustableAudioClip[] m_pillowSounds;
        /// <summary>
        /// Set once EndItemVault runs. It blocks further selections, repeat endings and ignore-area
        /// removals.
        /// </summary>
        private bool m_finished;
        /// <summary>
        /// Flag used only inside SetCurrentObject. It tells whether any pedestal held an item in
        /// that pass.
        /// </summary>
        private bool m_objectSet;
        /// <summary>
        /// ItemID of the selected item, or -1 when no pedestal holds one.
        /// </summary>
        private int m_currentObject;
        /// <summary>
        /// Seconds left before Update ends the room. Initialize resets it from TimeInRoom.
        /// </summary>
        private float m_timeInRoomLeft;
        private AudioSource m_audioSource;
        private PickupItem m_objectReference;
        /// <summary>
        /// Pedestal whose tongue is currently out. It is null until the first Update and again
        /// after exit.
        /// </summary>
        private HeadRoomPedestal m_lastActivePedestal;

        /// <summary>
        /// First world position seen per ItemID, used to return priced items to their spot. Later
        /// items with the same ID do not overwrite it.
        /// </summary>
        private Dictionary<int, Vector3> m_itemStartPositions = new Dictionary<int, Vector3>();


        [Header("Mirror Headroom")]
        [SerializeField]
        private TriggerTagEvents m_ignoreArea;
        /// <summary>
        /// Numeric last characters of haircut items currently inside m_ignoreArea. The exit handler
        /// saves them as RemovedHaircuts.
        /// </summary>
        private List<int> m_ignoredHaircuts = new List<int>();

        /// <summary>
        /// What happens when the player enters the itemvault.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            m_audioSource = GetComponent<AudioSource>();
            // Timer and finish flag are reset here, so a re-entered room starts a fresh countdown.
            m_timeInRoomLeft = TimeInRoom;
            m_finished = false;

            // Initialize    
            foreach (HeadRoomPedestal pedestal in m_pedestals)
            {
                // Make Sure the room operates as expected.
                pedestal.Detect = true;

                // Next Object
                pedestal.ItemsChanged.AddListener(SetCurrentObject);
            }

            if (m_headroomType == HeadroomType.HairMirror)
            {
                // Retrieve the ignored haircuts from m_ignoreArea.
                m_ignoreArea.OnTriggerEnterEvent.AddListener((GameObject x) =>
                {
                    if (x.TryGetComponent<PickupItem>(out PickupItem item))
                    {
                        string itemName = item.ItemName;
                        int val;
                        // The substring length is Length - (Length - 1) = 1, which is the last
                        // character. A name ending in "7" yields 7, while a name ending in a
                        // letter fails to parse and is ignored.
                        if (int.TryParse(itemName.Substring(itemName.Length - 1, itemName.Length - (itemName.Length - 1)), out val))
                        {
                            if (!m_ignoredHaircuts.Contains(val))
                            {
                                m_ignoredHaircuts.Add(val);
                            }
                        }
                    }
                });
                m_ignoreArea.OnTriggerExitEvent.AddListener((GameObject x) =>
                {
                    // Exits are ignored once the room has finished, so items moved after the
                    // choice do not shrink the list the exit handler saves.
                    if (!m_finished)
                    {
                        if (x.TryGetComponent<PickupItem>(out PickupItem item))
                        {
                            string itemName = item.ItemName;
                            int val;

                            if (int.TryParse(itemName.Substring(itemName.Length - 1, itemName.Length - (itemName.Length - 1)), out val))
                            {
                                if (m_ignoredHaircuts.Contains(val))
                                {
                                    m_ignoredHaircuts.Remove(val);
                                }
                            }
                        }
                    }
                });
            }

            // Kept in a field so the handler can unsubscribe itself, which makes it run once per
            // Initialize. For HairMirror it assigns the ignored-haircut list instance itself to
            // RemovedHaircuts before saving.
            ExitHeadHandler = (int x) =>
            {
                // Remove controlled item
                if (m_objectReference != null)
                {
                    // Undoes the Static body type set in EndItemVault so the item can fall at the
                    // garbage spot.
                    m_objectReference.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                    m_objectReference.gameObject.transform.position = m_garbageSpot.position;
                }

                // Remove all potential items on pedestals
                foreach (HeadRoomPedestal pedestal2 in m_pedestals)
                {
                    pedestal2.ItemsOnStool.Clear();
                }

                // Cleared so the next Update sees no extended tongue and can extend one at once.
                m_lastActivePedestal = null;

                if (m_headroomType == HeadroomType.HairMirror)
                {
                    DataManager.Instance.GameData.RemovedHaircuts = m_ignoredHaircuts;
                    DataManager.Instance.GameData.Save();
                }

                VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;
            };

            // Initialize exit callback.
            VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;
        }

        /// <summary>
        /// Activate a pool of items to appear or set all items active.
        /// </summary>
        /// <param name="objectPool">If not null, activate only the items whose id is in the pool, otherwise show all items.</param>
        public void ActivateItems(List<int> objectPool, bool pricetag)
        {
            // Auto fill pool
            if (m_standardPool.Count == 0 && m_itemParent)
            {
                // Only items active in the hierarchy at this moment are collected, so a child
                // hidden before the first call never enters the pool.
                m_standardPool = m_itemParent.GetComponentsInChildren<PickupItem>().ToList().Where(x => x.gameObject.activeInHierarchy).ToList();

                foreach (var item in m_standardPool)
                {
                    // Start positions are recorded only for IDs not seen yet, so the first item
                    // with an ID defines it.
                    if (!m_itemStartPositions.TryGetValue(item.ItemID, out Vector3 _))
                    {
                        m_itemStartPositions.Add(item.ItemID, item.transform.position);
                    }
                }
            }

            if (objectPool == null)
            {
                // Only Activate the items
                foreach (PickupItem item in m_standardPool)
                {
                    // The last character of the library name decides a haircut's state. A removed
                    // haircut is moved near the ignore area, and a locked one is hidden and
                    // skipped. Names not ending in a digit skip both checks, and the item is
                    // shown.
                    if (m_headroomType == HeadroomType.HairMirror)
                    {
                        string itemName = GameManager.Instance.ItemLibrary.GetItem(item.ItemID).ItemName;

                        if (int.TryParse(itemName.Substring(itemName.Length - 1, itemName.Length - (itemName.Length - 1)), out int itemNumeric))
                        {
                            if (DataManager.Instance.GameData.RemovedHaircuts.Contains(itemNumeric))
                            {
                                // Vector3.one * Random.value shifts x, y and z by the same amount
                                // in [0, 1]; a value of 0.5 gives (0.5, 0.5, 0.5). When pricetag
                                // is true, the branch below still moves the item back to its start
                                // position.
                                item.gameObject.transform.position = m_ignoreArea.transform.position + Vector3.one * UnityEngine.Random.value;
                            }
                            if (!DataManager.Instance.GameData.UnlockedHaircuts.Contains(itemNumeric))
                            {
                                item.gameObject.SetActive(false);
                                continue;
                            }
                        }
                    }

                    item.gameObject.SetActive(true);

                    item.Renderer.color = Color.white;
                    item.EnablePickup = true;

                    // Priced items return to their recorded start position before AddPriceTag(-1).
                    // Without a price tag, any existing tag is removed.
                    if (pricetag)
                    {
                        if (m_itemStartPositions.TryGetValue(item.ItemID, out Vector3 newPos))
                        {
                            item.transform.position = newPos;
                        }
                        item.AddPriceTag(-1);
                    }
                    else
                    {
                        item.RemovePriceTag();
                    }
                }
            }
            else
            {
                // Only Show items from pool, deactivate others
                foreach (PickupItem item in m_standardPool)
                {
                    // Everything is first hidden, tinted and made unpickable, so white afterwards
                    // means an earlier ID in objectPool activated it.
                    item.gameObject.SetActive(false);
                    item.Renderer.color = m_inactiveItemColor;
                    item.EnablePickup = false;
                }

                foreach (int itemID in objectPool)
                {
                    // All Items with Same ID
                    foreach (PickupItem item in m_standardPool.Where(a => a.ItemID == itemID))
                    {
                        // Check if the item has already been set to be active.
                        if (item.Renderer.color == Color.white)
                            break;
                        else
                        {
                            item.gameObject.SetActive(true);

                            if (pricetag)
                            {
                                if (m_itemStartPositions.TryGetValue(item.ItemID, out Vector3 newPos))
                                {
                                    item.transform.position = newPos;
                                }
                                item.AddPriceTag(-1);
                            }

                            item.Renderer.color = Color.white;
                            item.EnablePickup = true;
                        }
                    }
                }
            }
        }

        protected void Update()
        {
            // Calculate the pedestal which is the closest and highlight the closest pedestal
            HeadRoomPedestal newPedestal = CalculateClosestPedestal();

            // The switch happens in two steps. An extended old tongue is told to retract, and the
            // new pedestal is activated only after Tongue sets TongueRetracted, which may take
            // several frames. Until then m_lastActivePedestal stays on the old pedestal.
            if (newPedestal != m_lastActivePedestal)
            {
                // These flags keep DeactivateTongue from being called again on a tongue that is
                // already going in or is in.
                if (m_lastActivePedestal != null && !m_lastActivePedestal.RetractingTongue && !m_lastActivePedestal.TongueRetracted)
                {
                    m_lastActivePedestal.DeactivateTongue();
                }
                if (m_lastActivePedestal == null || m_lastActivePedestal.TongueRetracted)
                {
                    newPedestal.ActivateTongue();
                    m_lastActivePedestal = newPedestal;
                }
            }

            // Exit Headroom
            m_timeInRoomLeft -= Time.deltaTime;

            // EndItemVault returns early once finished, so calling it every frame after time runs
            // out has no further effect.
            if (m_timeInRoomLeft <= 0)
            {
                EndItemVault();
            }
        }

        /// <summary>
        /// Listener for every pedestal's ItemsChanged. It ignores changes after the room has ended
        /// or when VonWanstHeadManager reports no picked-up item.
        /// </summary>
        private void SetCurrentObject()
        {
            if (m_finished)
                return;

            if (!VonWanstHeadManager.Instance.PickedUpItem)
                return;

            // Integer Random.Range excludes the upper bound, so any index from 0 to Length - 1 can
            // be played.
            AdjustableAudioClip selected = m_pillowSounds[UnityEngine.Random.Range(0, m_pillowSounds.Length)];
            m_audioSource.PlayOneShot(selected.Clip, selected.Volume);

            foreach (HeadRoomPedestal pedestal in m_pedestals)
            {
                // The last item on a stool becomes the selection, that pedestal stops detecting,
                // and the room ends at once. Later pedestals in this loop only overwrite the
                // fields, because EndItemVault returns once finished.
                if (pedestal.ItemsOnStool.Count > 0)
                {
                    m_currentObject = pedestal.ItemsOnStool[pedestal.ItemsOnStool.Count - 1].ItemID;
                    m_objectReference = pedestal.ItemsOnStool[pedestal.ItemsOnStool.Count - 1];

                    pedestal.Detect = false;
                    m_objectSet = true;
                    EndItemVault();
                }
            }

            // When no pedestal held an item, the selection is cleared to -1 and null, so a later
            // timeout ends the room with no chosen object.
            if (m_objectSet)
                m_objectSet = false;
            else
            {
                m_currentObject = -1;
                m_objectReference = null;
            }
        }

        /// <summary>
        /// Shared ending for both a choice and a timeout. It freezes the chosen item as a static
        /// body, spawns particles at its ImpactFxTarget and shakes the camera. It then leaves the
        /// head room with the library item for m_currentObject.
        /// </summary>
        private void EndItemVault()
        {
            if (m_finished)
                return;

            m_finished = true;

            if (m_objectReference != null)
            {
                m_objectReference.Rigidbody.bodyType = RigidbodyType2D.Static;

                ParticleSystem particles = Instantiate(m_itemSelectionParticles, m_objectReference.ImpactFxTarget.position, Quaternion.identity);

                // Particle scale grows with item size. A prefab of scale 1 becomes 0.4 for Tiny,
                // 0.8 for Medium and 1.3 for UltraCrazyMegaBig, and other values keep the prefab
                // scale.
                switch ((PickupItem.SizeSteps)m_objectReference.Size)
                {
                    case PickupItem.SizeSteps.Tiny:
                        particles.transform.localScale *= 0.4f;
                        break;
                    case PickupItem.SizeSteps.Small:
                        particles.transform.localScale *= 0.6f;
                        break;
                    case PickupItem.SizeSteps.Medium:
                        particles.transform.localScale *= 0.8f;
                        break;
                    case PickupItem.SizeSteps.Big:
                        particles.transform.localScale *= 1.0f;
                        break;
                    case PickupItem.SizeSteps.SuperBig:
                        particles.transform.localScale *= 1.2f;
                        break;
                    case PickupItem.SizeSteps.UltraCrazyMegaBig:
                        particles.transform.localScale *= 1.3f;
                        break;
                    default:
                        break;
                }

                CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0f, 0f, 0f, GameManager.Instance.Player.gameObject);
            }

            VonWanstHeadManager.Instance.LeaveHeadRoom(GameManager.Instance.ItemLibrary.GetItem(m_currentObject));
        }

        /// <summary>
        /// Scans linearly for the pedestal whose LocationPivotPoint is nearest the player. On equal
        /// distances the earlier pedestal wins, because the comparison is strict.
        /// </summary>
        private HeadRoomPedestal CalculateClosestPedestal()
        {
            float closestDistance = Mathf.Infinity;
            Player player = GameManager.Instance.Player;
            HeadRoomPedestal result = null;

            foreach (HeadRoomPedestal pedestal in m_pedestals)
            {
                float pedestalDistance = Vector3.Distance(player.transform.position, pedestal.LocationPivotPoint.transform.position);

                if (pedestalDistance < closestDistance)
                {
                    closestDistance = pedestalDistance;
                    result = pedestal;
                }
            }

            return result;
        }
    }
}
