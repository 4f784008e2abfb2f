/*
 * Fills a vending machine window with copies of the Automat's pickup item and animates them as
 * they are handed out. Initialize must run first. It reads the item from the sibling Automat and
 * picks a slot layout from the item's size and name. It then caps the Automat's stock to that
 * layout's slot count, spawns the copies column by column, and parents and sorts them under
 * m_objectParent. Each GiveOutItem drops the front copy of the current column, slides the rest of
 * that column forward one slot, and steps back to earlier columns as columns empty, with m_objects
 * and m_currentColumn as the shared state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    public class AutomatWindowAnimation : MonoBehaviour
    {
        /// <summary>
        /// Parent of all spawned copies; slot offsets are local to it, and the drop cutoff is
        /// measured in its local space.
        /// </summary>
        [SerializeField] private GameObject m_objectParent;
        /// <summary>
        /// Shown only for the tiny and flat layouts.
        /// </summary>
        [SerializeField] private GameObject m_windowShelf;
        /// <summary>
        /// Cloned for each copy, and again as the liquid wrapper for potions; it must carry a
        /// SpriteRenderer.
        /// </summary>
        [SerializeField] private GameObject m_objectPrefab;
        /// <summary>
        /// World units per second a given-out copy falls.
        /// </summary>
        [SerializeField] private float m_droppingSpeed = 3.0f;
        /// <summary>
        /// Local units per second the remaining copies slide toward their next slot.
        /// </summary>
        [SerializeField] private float m_movingUpSpeed = 0.3f;

        // Column, row
        private List<List<GameObject>> m_objects = new List<List<GameObject>>();
        /// <summary>
        /// Set only after Initialize completes; GiveOutItem does nothing before that.
        /// </summary>
        private bool m_initialized = false;
        private Automat m_automat;
        private PickupItem m_item;

        private Sprite m_itemSprite;
        private Material m_itemMaterial;
        private GameObject m_itemLiquidChild;
        private GameObject m_itemSpriteChild;
        /// <summary>
        /// Filled only when random sprites are in use.
        /// </summary>
        private Sprite[] m_itemSpriteOptions;

        private int m_itemCount;
        /// <summary>
        /// Column the next GiveOutItem draws from: the last column SpawnObjects filled, stepped
        /// back as columns empty.
        /// </summary>
        private int m_currentColumn;
        private bool m_usingRandomSprites;

        /// <summary>
        /// Distance in local units at which a sliding copy counts as arrived.
        /// </summary>
        private readonly float c_epsilon = 2e-2f;
        /// <summary>
        /// Local y at or below which a dropping copy is destroyed.
        /// </summary>
        private readonly float c_cutoffHeight = -1.0f;

        /// <summary>
        /// Slot offsets per layout, outer index column, inner index row. An empty column is a gap
        /// that holds nothing but lowers the sorting order of every later column by one. This tiny
        /// table has 8 usable columns of 4, so 32 slots.
        /// </summary>
        private readonly Vector3[][] c_tinyItemPositions = new Vector3[][] {
            new Vector3[] { new Vector3(-0.229f, -0.075f, 0.0f), new Vector3(-0.143f, -0.035f, 0.0f), new Vector3(-0.049f, 0.014f, 0.0f), new Vector3(0.048f, 0.035f, 0.0f) },
            new Vector3[] { new Vector3(-0.036f, -0.08f, 0.0f), new Vector3(0.074f, -0.042f, 0.0f), new Vector3(0.175f, 0.008f, 0.0f), new Vector3(0.272f, 0.044f, 0.0f) },
            new Vector3[] { new Vector3(0.169f, -0.082f, 0.0f), new Vector3(0.279f, -0.043f, 0.0f), new Vector3(0.382f, -0.008f, 0.0f), new Vector3(0.463f, 0.030f, 0.0f) },
            new Vector3[] { new Vector3(0.393f, -0.082f, 0.0f), new Vector3(0.488f, -0.032f, 0.0f), new Vector3(0.549f, 0.012f, 0.0f), new Vector3(0.614f, 0.056f, 0.0f) },
            new Vector3[] { },
            new Vector3[] { new Vector3(-0.229f, -0.455f, 0.0f), new Vector3(-0.143f, -0.415f, 0.0f), new Vector3(-0.049f, -0.394f, 0.0f), new Vector3(0.048f, -0.345f, 0.0f) },
            new Vector3[] { new Vector3(-0.036f, -0.46f, 0.0f), new Vector3(0.074f, -0.422f, 0.0f), new Vector3(0.175f, -0.388f, 0.0f), new Vector3(0.272f, -0.336f, 0.0f) },
            new Vector3[] { new Vector3(0.169f, -0.462f, 0.0f), new Vector3(0.279f, -0.423f, 0.0f), new Vector3(0.382f, -0.388f, 0.0f), new Vector3(0.463f, -0.35f, 0.0f) },
            new Vector3[] { new Vector3(0.393f, -0.462f, 0.0f), new Vector3(0.488f, -0.412f, 0.0f), new Vector3(0.549f, -0.368f, 0.0f), new Vector3(0.614f, -0.324f, 0.0f) }
        };

        /// <summary>
        /// Two columns of 3, so 6 slots.
        /// </summary>
        private readonly Vector3[][] c_smallItemPositions = new Vector3[][] {
            new Vector3[] { new Vector3(-0.144f, -0.352f, 0.0f), new Vector3(-0.042f, -0.283f, 0.0f), new Vector3(0.061f, -0.226f, 0.0f) },
            new Vector3[] { new Vector3(0.302f, -0.352f, 0.0f), new Vector3(0.404f, -0.283f, 0.0f), new Vector3(0.507f, -0.226f, 0.0f) }
        };

        /// <summary>
        /// Two usable columns of 3 around one gap, so 6 slots.
        /// </summary>
        private readonly Vector3[][] c_flatItemPositions = new Vector3[][] {
            new Vector3[] { new Vector3(0.142f, 0.048f, 0.0f), new Vector3(0.27f, 0.109f, 0.0f), new Vector3(0.398f, 0.179f, 0.0f) },
            new Vector3[] { },
            new Vector3[] { new Vector3(0.134f, -0.361f, 0.0f), new Vector3(0.255f, -0.295f, 0.0f), new Vector3(0.398f, -0.237f, 0.0f) }
        };

        /// <summary>
        /// One column of 2 slots.
        /// </summary>
        private readonly Vector3[][] c_bulkyItemPositions = new Vector3[][] {
            new Vector3[] { new Vector3(0.098f, -0.364f, 0.0f), new Vector3(0.279f, -0.284f, 0.0f) }
        };

        /// <summary>
        /// A single slot.
        /// </summary>
        private readonly Vector3[][] c_humongousItemPositions = new Vector3[][] {
            new Vector3[] { new Vector3(0.16f, -0.016f, 0.0f) }
        };

        /// <summary>
        /// Sprite of the last copy given out, read by GetCurrentItemSprite.
        /// </summary>
        private Sprite m_currentSprite;
        /// <summary>
        /// Refers to one of the tables above; InitializeReferences compares it by reference to
        /// decide on the shelf.
        /// </summary>
        private Vector3[][] m_positions;

        /// <summary>
        /// InitializeReferences overwrites this from the item's Sprite child, so a value set before
        /// Initialize is discarded.
        /// </summary>
        public bool UsingRandomSprites { get => m_usingRandomSprites; set => m_usingRandomSprites = value; }

        /// <summary>
        /// Order matters: references and layout must exist before spawning, and spawned copies must
        /// exist before they are parented.
        /// </summary>
        public void Initialize()
        {
            InitializeReferences();
            SpawnObjects();
            ParentObjects();
            m_initialized = true;
        }

        private void InitializeReferences()
        {
            m_automat = GetComponent<Automat>();
            // Initialized here so its Item and ItemCount are ready to read.
            m_automat.Initialize();
            m_item = m_automat.Item;
            m_itemSprite = m_item.Renderer.sprite;
            m_itemMaterial = m_item.Renderer.sharedMaterial;

            Transform liquidChild = m_item.transform.Find("Liquid");
            m_itemLiquidChild = liquidChild != null ? liquidChild.gameObject : null;
            Transform spriteChild = m_item.transform.Find("Sprite");
            m_itemSpriteChild = spriteChild != null ? spriteChild.gameObject : null;
            // Random sprites are used only when the Sprite child exists, is itself active and
            // carries a SpriteRandomizer.
            m_usingRandomSprites = m_itemSpriteChild != null && m_itemSpriteChild.activeSelf && m_itemSpriteChild.GetComponent<SpriteRandomizer>() != null;

            if (m_usingRandomSprites)
            {
                m_itemSpriteOptions = m_itemSpriteChild.GetComponent<SpriteRandomizer>().SpriteOptions;
            }

            DeterminePositions();
            // Reference comparison, so the shelf shows for the tiny and flat tables whichever rule
            // picked them.
            if (m_positions == c_tinyItemPositions || m_positions == c_flatItemPositions)
            {
                m_windowShelf.SetActive(true);
            }
            else
            {
                m_windowShelf.SetActive(false);
            }

            // Needs m_positions, so it must follow DeterminePositions.
            DetermineItemCount();

            // One list per layout column, gap columns included, so m_objects and m_positions share
            // indices.
            for (int i = 0; i < m_positions.Length; i++)
            {
                m_objects.Add(new List<GameObject>());
            }
        }

        /// <summary>
        /// Picks the layout from the item's size, with name lists that override the size default;
        /// any size not listed falls to the single humongous slot. For example a Small Leek gets
        /// the flat table and a Medium Helmet the bulky one.
        /// </summary>
        private void DeterminePositions()
        {
            switch (m_item.Size)
            {
                case (int)PickupItem.SizeSteps.Tiny:
                    switch (m_item.ItemName)
                    {
                        case "BananaPeel":
                        case "HonkHorn":
                        case "ConductorsBone":
                            m_positions = c_flatItemPositions;
                            break;
                        default:
                            m_positions = c_tinyItemPositions;
                            break;
                    }
                    break;
                case (int)PickupItem.SizeSteps.Small:
                    switch (m_item.ItemName)
                    {
                        case "Leek":
                        case "MagicWand":
                        case "MagicArchWand":
                        case "Plate":
                            m_positions = c_flatItemPositions;
                            break;
                        case "Shuriken":
                        case "Hook":
                        case "Hood":
                        case "PeasantCap":
                        case "PeasantCap2":
                        case "PeasantCap3":
                        case "PeasantCap4":
                        case "PeasantCap5":
                        case "PeasantCap6":
                        case "PeasantCap7":
                        case "PeasantCap8":
                        case "PeasantCap9":
                        case "PeasantCap10":
                        case "PeasantCap11":
                            m_positions = c_bulkyItemPositions;
                            break;
                        default:
                            m_positions = c_smallItemPositions;
                            break;
                    }
                    break;
                case (int)PickupItem.SizeSteps.Medium:
                    switch (m_item.ItemName)
                    {
                        case "Key":
                        case "ThrowAxe":
                        case "Sickle":
                        case "SickleGold":
                        case "Hammer":
                        case "KoboldHelmet":
                        case "KoboldHelmetGold":
                        case "Helmet":
                        case "TurbotsHelmet":
                        case "StrawHat":
                        case "BeeHive":
                        case "BeeHiveNoBees":
                        case "ArchWizardsHat":
                        case "WizardsHat":
                        case "Pumpkin":
                        case "PeasantArmor":
                        case "PeasantArmor2":
                        case "PeasantArmor3":
                        case "PeasantArmor4":
                        case "PeasantArmor5":
                        case "PeasantArmor6":
                        case "PeasantArmor7":
                        case "PeasantArmor8":
                        case "PeasantArmor9":
                        case "PeasantArmor10":
                        case "PeasantArmor11":
                        case "PeasantArmor12":
                        case "SackArmor":
                        case "SackArmor2":
                            m_positions = c_bulkyItemPositions;
                            break;
                        default:
                            m_positions = c_flatItemPositions;
                            break;
                    }
                    break;
                default:
                    m_positions = c_humongousItemPositions;
                    break;
            }
        }

        /// <summary>
        /// Caps the stock at the layout's total slots and writes it back so the Automat agrees. For
        /// example a tiny layout has 32 slots, so a stock of 40 becomes 32 while 6 stays 6.
        /// </summary>
        private void DetermineItemCount()
        {
            int maxCount = 0;
            foreach (Vector3[] column in m_positions)
            {
                maxCount += column.Length;
            }

            m_itemCount = Mathf.Min(m_automat.ItemCount, maxCount);
            m_automat.ItemCount = m_itemCount;
        }

        private void SpawnObjects()
        {
            // Fills column by column, row by row, and stops at m_itemCount, leaving
            // m_currentColumn on the column that got the last copy. For example 6 tiny items fill
            // column 0 with 4 and column 1 with 2, so m_currentColumn is 1.
            int spawnedObjects = 0;
            for (int i = 0; i < m_positions.Length; i++)
            {
                for (int j = 0; j < m_positions[i].Length; j++)
                {
                    m_objects[i].Add(InstantiateObject(m_positions[i][j]));
                    spawnedObjects++;
                    if (spawnedObjects >= m_itemCount)
                    {
                        m_currentColumn = i;

                        return;
                    }
                }
            }
        }

        private GameObject InstantiateObject(Vector3 positionOffset)
        {
            // Spawned at the parent's world position plus the offset; ParentObjects later
            // reapplies the offset as a local position.
            GameObject spawnedObject = Instantiate(m_objectPrefab, m_objectParent.transform.position + positionOffset, Quaternion.identity);
            if (m_usingRandomSprites)
            {
                // Each copy draws its own random sprite, so copies can differ.
                spawnedObject.GetComponent<SpriteRenderer>().sprite = m_itemSpriteOptions[Random.Range(0, m_itemSpriteOptions.Length)];
            }
            else
            {
                spawnedObject.GetComponent<SpriteRenderer>().sprite = m_itemSprite;
            }

            spawnedObject.GetComponent<SpriteRenderer>().sharedMaterial = m_itemMaterial;

            // A potion with an active Liquid child gets a second clone showing the liquid sprite
            // and colour, with the bottle as its child; that wrapper is what is stored, moved and
            // destroyed.
            if (m_item.ItemName.ToLower().Contains("potion") && m_itemLiquidChild != null && m_itemLiquidChild.activeSelf)
            {
                GameObject parent = Instantiate(m_objectPrefab, spawnedObject.transform.position, Quaternion.identity);
                parent.GetComponent<SpriteRenderer>().sprite = m_itemLiquidChild.GetComponent<SpriteRenderer>().sprite;
                parent.GetComponent<SpriteRenderer>().color = m_itemLiquidChild.GetComponent<SpriteRenderer>().color;
                spawnedObject.transform.SetParent(parent.transform);

                return parent;
            }

            return spawnedObject;
        }

        private void ParentObjects()
        {
            // Each gap column lowers the sorting order of all later columns by one; in the tiny
            // table columns 5 to 8 get -1.
            int orderAddition = 0;
            for (int i = 0; i < m_objects.Count; i++)
            {
                if (m_positions[i].Length == 0)
                {
                    orderAddition -= 1;
                    continue;
                }

                // Walks rows back to front and stops at the first missing object.
                for (int j = m_objects[i].Count - 1; j >= 0; j--)
                {
                    if (m_objects[i][j] == null)
                    {
                        break;
                    }

                    m_objects[i][j].transform.SetParent(m_objectParent.transform);
                    // Reapplied after parenting so offset and unit scale are relative to
                    // m_objectParent.
                    m_objects[i][j].transform.localPosition = m_positions[i][j];
                    m_objects[i][j].transform.localScale = Vector3.one;
                    SpriteRenderer renderer = m_objects[i][j].transform.GetComponent<SpriteRenderer>();
                    // For potions this changes only the wrapper, not the bottle child.
                    renderer.sortingOrder += orderAddition;
                }
            }
        }

        /// <summary>
        /// The front copy drops and is removed first, then the column is checked for emptiness, and
        /// only then do the rest slide; since removal shifted the list, copy i now slides to slot
        /// i.
        /// </summary>
        public void GiveOutItem()
        {
            if (!m_initialized)
            {
                return;
            }

            StartCoroutine(DropItemCoroutine(m_objects[m_currentColumn][0]));
            // Read before removal; reported later only on the random-sprite path.
            m_currentSprite = m_objects[m_currentColumn][0].GetComponent<SpriteRenderer>().sprite;
            m_objects[m_currentColumn].RemoveAt(0);
            // If the column just emptied this steps back, so the loop below runs over the earlier
            // column, whose copies already sit at their slots and stop at once.
            TryReducingCurrentColumn();

            for (int i = 0; i < m_objects[m_currentColumn].Count; i++)
            {
                if (m_objects[m_currentColumn][i] == null)
                {
                    break;
                }

                StartCoroutine(MoveUpItemCoroutine(m_currentColumn, i));
            }
        }

        /// <summary>
        /// Recursive so gap columns are skipped as well; it never goes below column 0.
        /// </summary>
        private void TryReducingCurrentColumn()
        {
            if (m_currentColumn > 0 && m_objects[m_currentColumn].Count <= 0)
            {
                m_currentColumn -= 1;
                TryReducingCurrentColumn();
            }
        }

        /// <summary>
        /// Moves in world space but checks the cutoff in local space. From a local y of -0.075
        /// under an unscaled parent the copy travels 0.925 units, about 0.31 s at 3 per second,
        /// before it is destroyed.
        /// </summary>
        private IEnumerator DropItemCoroutine(GameObject droppingObject)
        {
            while (droppingObject.transform.localPosition.y > c_cutoffHeight)
            {
                droppingObject.transform.position += new Vector3(0.0f, -m_droppingSpeed * Time.deltaTime, 0.0f);
                yield return null;
            }

            Destroy(droppingObject);
        }

        /// <summary>
        /// Looks the copy up by column and row every frame instead of holding it, with the
        /// direction fixed at the start. For example sliding from tiny slot (-0.143, -0.035) to
        /// (-0.229, -0.075) is about 0.095 units, so at 0.3 per second it stops after about 0.25 s,
        /// 0.02 short.
        /// </summary>
        private IEnumerator MoveUpItemCoroutine(int column, int row)
        {
            Vector3 goal = m_positions[column][row];
            Vector3 direction = (goal - m_objects[column][row].transform.localPosition).normalized;
            while (Vector3.Distance(goal, m_objects[column][row].transform.localPosition) > c_epsilon)
            {
                m_objects[column][row].transform.localPosition += direction * m_movingUpSpeed * Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Returns the last given-out sprite only with random sprites; otherwise null, as every
        /// copy then shares the item's sprite.
        /// </summary>
        public Sprite GetCurrentItemSprite()
        {
            if (m_usingRandomSprites)
            {
                return m_currentSprite;
            }
            return null;
        }
    }
}
