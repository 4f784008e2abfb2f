/*
 * Runs a vending machine that sells pickup items for gold coins. Initialize sets up the item,
 * price, stock and sign display. It runs from Start when m_singleAutomat is set, or from
 * AutomatenManager after that has set Sale, OutOfOrder, Mystery and ItemList. A lever pull goes to
 * LeverHit, which charges the player and spawns coins toward the magnet point. EnableTrigger then
 * counts and destroys those coins as they reach m_destroyCoins. SpawnItem drops one item and
 * lowers the stock, and AnimationEnd unlocks the lever for the next purchase.
 */
using System;
using System.Collections.Generic;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.Universal;
using Object = UnityEngine.Object;

namespace LuckyTower.RoomGeneration
{
    public class Automat : MonoBehaviour
    {
        // Animation parameters
        private readonly int c_buy = Animator.StringToHash("Buy");
        private readonly int c_noMoney = Animator.StringToHash("NoMoney");
        private readonly int c_empty = Animator.StringToHash("Empty");
        /// <summary>
        /// This hashes a state name rather than a parameter; Animator.Play uses it to jump straight
        /// to the final empty pose.
        /// </summary>
        private readonly int c_emptyEnd = Animator.StringToHash("automat_empty_end");
        
        /// <summary>
        /// When set, the machine initializes itself in Start; otherwise it waits for
        /// AutomatenManager to call Initialize.
        /// </summary>
        [SerializeField] private bool m_singleAutomat;
        
        /// <summary>
        /// Initialize overwrites the serialized value with the computed stock, and SpawnItem counts
        /// it down.
        /// </summary>
        [SerializeField] private int m_itemCount;
        [SerializeField] private PickupItem m_overrideItem;
        /// <summary>
        /// This is used as stock only when m_overrideItem is set and the value is above zero;
        /// otherwise stock is c_maxPrice divided by the price.
        /// </summary>
        [SerializeField] private int m_overrideItemCount;
        [SerializeField] private List<WeightedElement<PickupItem>> m_itemList = new List<WeightedElement<PickupItem>>();
        
        [SerializeField] private bool m_mysteryAutomat;
        [SerializeField] private Sprite m_mysterySprite;
        
        [SerializeField] private Lever m_lever;
        
        [SerializeField] private Transform m_magnetPosition;
        [SerializeField] private Transform m_itemSpawnPosition;
        [SerializeField] private TriggerTagEvents m_destroyCoins;
        
        [SerializeField] private TMP_Text m_priceTag;
        [SerializeField] private TMP_Text m_saleText;
        [SerializeField] private TMP_Text m_outOfOrderText;

        [Space]
        [SerializeField] private SpriteRenderer m_signImage;
        [SerializeField] private Animator m_signAnimator;
        
        [Space]
        [SerializeField] private GameObject m_saleObject;
        [SerializeField] private GameObject m_outOfOrderObject;
        
        [Space]
        [SerializeField] private List<SerializableKeyValuePair<PickupItem, RuntimeAnimatorController>> m_animators = new List<SerializableKeyValuePair<PickupItem, RuntimeAnimatorController>>();
        [SerializeField] private List<SerializableKeyValuePair<PickupItem, Sprite>> m_sprites = new List<SerializableKeyValuePair<PickupItem, Sprite>>();
        
        private int m_price;
        /// <summary>
        /// Counts the coins destroyed so far in the current purchase; it resets to zero once it
        /// reaches m_price.
        /// </summary>
        private int m_coinCount;
        private bool m_initialized;
        private bool m_outOfOrder;
        private bool m_sale;
        private bool m_empty;
        private bool m_usingWindowAnimation;
        /// <summary>
        /// Holds the Time.time of the last counted coin, so trigger callbacks in the same frame
        /// count only once.
        /// </summary>
        private float m_lastTrigger;
        /// <summary>
        /// LeverHit divides this by the price before passing it to SpawnCoins.
        /// </summary>
        private float m_animationDuration = 1f;
        private Vector3 m_coinTarget;
        
        /// <summary>
        /// These are the discount fractions for a sale, and one is drawn at random; e.g. 0.25 turns
        /// a GoldValue of 6 into ceil(4.5) = 5.
        /// </summary>
        private readonly List<float> m_saleRange = new List<float>() { 0.1f, 0.25f, 0.5f };

        /// <summary>
        /// Stock is this value divided by the price, truncated toward zero.
        /// </summary>
        private const int c_maxPrice = 25;
        private const int c_mysteryPrice = 4;
        private const int c_mysteryCount = 5;
        
        private Animator m_baseAnimator;
        private PickupItem m_item;
        private PickupItem m_coin;

        /// <summary>
        /// This listener is attached to m_destroyCoins for one purchase and detaches itself after
        /// m_price coins.
        /// </summary>
        private UnityAction<GameObject> EnableTrigger;
        
        private AutomatWindowAnimation m_automatWindowAnimation;
        private AutomatenManager.AutomatTypes m_type;

        /// <summary>
        /// Items with these ItemName values use the window animation even though their Size is
        /// above 2.
        /// </summary>
        private readonly List<string> c_biggerCodeAnimatedItems = new List<string>
        {
            "IronArmor",
            "GoldArmor"
        };

        public bool Sale
        {
            set { m_sale = value; }
        }
        
        public bool OutOfOrder
        {
            set { m_outOfOrder = value; }
        }
        
        public bool Mystery
        {
            set { m_mysteryAutomat = value; }
        }
        
        public TMP_Text PriceTag => m_priceTag;
        public TMP_Text SaleText => m_saleText;
        public TMP_Text OutOfOrderText => m_outOfOrderText;
        public AutomatenManager.AutomatTypes Type
        {
            set { m_type = value; }
        }
        
        public List<WeightedElement<PickupItem>> ItemList
        {
            set { m_itemList = value; }
        }

        public PickupItem Item
        {
            get { return m_item; } 
            set { m_item = value; }
        }
        
        public int ItemCount
        {
            get { return m_itemCount; } 
            set { m_itemCount = value; }
        }

        public SpriteRenderer SignImage
        {
            get { return m_signImage; }
            set { m_signImage = value; }
        }
        
        /// <summary>
        /// Raised after a successful purchase has charged the player and before the lever is
        /// locked.
        /// </summary>
        public System.Action OnBuyAction;

        private void Start()
        {
            if (m_singleAutomat)
            {
                Initialize();
            }
        }

        private void OnEnable()
        {
            // By default an Animator restarts from its default state when re-enabled, so an
            // emptied machine is put back on its final empty pose. m_empty only becomes true after
            // Initialize has set m_baseAnimator.
            if (m_empty)
            {
                m_baseAnimator.Play(c_emptyEnd);
                m_signAnimator.Play(c_emptyEnd);
            }
            
            // Coins fly to this cached point, so it is refreshed here as well as in Initialize.
            m_coinTarget = m_magnetPosition.position;
        }

        /// <summary>
        /// Setup runs only once, and it must come after the manager's setters, because Sale,
        /// OutOfOrder, Mystery and ItemList are only read here.
        /// </summary>
        public void Initialize()
        {
            if (m_initialized) return;
            m_initialized = true;
            
            m_automatWindowAnimation = GetComponent<AutomatWindowAnimation>();
            m_baseAnimator = GetComponentInChildren<Animator>();
            
            m_coinTarget = m_magnetPosition.position;

            m_coin = GameManager.Instance.ItemLibrary.GetItem("GoldCoin");
            
            // A fixed override item wins over the weighted draw; for mystery machines, SpawnItem
            // replaces this draw on every spawn.
            m_item = m_overrideItem == null ? WeightedElement<PickupItem>.GetRandomElement(m_itemList) : m_overrideItem;

            // An out-of-order machine shows as empty at once and LeverHit ignores it, but its
            // price and sign are still set up below.
            if (m_outOfOrder)
            {
                m_outOfOrderObject.SetActive(true);
                m_baseAnimator.Play(c_emptyEnd);
                m_signAnimator.Play(c_emptyEnd);
                m_empty = true;
            }

            if (m_sale) m_saleObject.SetActive(true);
            
            // Mystery pricing applies only without an override: a flat price of 4 and a stock of
            // 5, with the mystery sprite fitted to the sign.
            if (m_overrideItem == null && m_mysteryAutomat)
            {
                m_price = c_mysteryPrice;
                m_priceTag.text = $"{m_price}";
                m_itemCount = c_mysteryCount;
                
                m_signAnimator.gameObject.SetActive(false);
                ReplaceSprite(m_mysterySprite, false, false);
            }
            else
            {
                // GoldValue is raised to at least 1 and the discounted price is rounded up, so the
                // price is never below 1 and the stock division cannot divide by zero. For
                // example, GoldValue 6 with no sale gives price 6 and stock 25 / 6 = 4, while any
                // price above 25 gives stock 0.
                m_price = Mathf.CeilToInt(Mathf.Max(1, m_item.GoldValue) * (m_sale ? 1f - m_saleRange.GetRandomElement() : 1f));
                m_priceTag.text = $"{m_price}";
                m_itemCount = m_overrideItem != null && m_overrideItemCount > 0 ? m_overrideItemCount : c_maxPrice / m_price;

                // Items of Size 2 or less and the listed items use AutomatWindowAnimation and hide
                // the sign image; everything else goes through the sign lookups below.
                if (m_item.Size <= 2 || c_biggerCodeAnimatedItems.Contains(m_item.ItemName))
                {
                    m_usingWindowAnimation = true;
                    m_automatWindowAnimation.Initialize();
                    m_signImage.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    // The lookup is rebuilt by ItemID on every call, and Dictionary.Add throws if
                    // two entries share an ItemID; the same holds for the sprite table.
                    Dictionary<int, RuntimeAnimatorController> animators = new Dictionary<int, RuntimeAnimatorController>();
                    foreach (var kvp in m_animators)
                    {
                        animators.Add(kvp.key.ItemID, kvp.value);
                    }

                    // A per-item animator controller takes over the sign and hides the still
                    // image.
                    if (animators.TryGetValue(m_item.ItemID, out var customAnimator))
                    {
                        m_signAnimator.runtimeAnimatorController = customAnimator;
                        m_signImage.transform.parent.gameObject.SetActive(false);
                    }
                    else
                    {
                        // Without a custom animator, the sign shows a still sprite: a configured
                        // one matched by ItemID, or else the item's own sprite scaled to fit.
                        m_signAnimator.gameObject.SetActive(false);
                        Dictionary<int, Sprite> sprites = new Dictionary<int, Sprite>();
                        foreach (var kvp in m_sprites)
                        {
                            sprites.Add(kvp.key.ItemID, kvp.value);
                        }
                        if (sprites.TryGetValue(m_item.ItemID, out var customSprite))
                        {
                            m_signImage.sprite = customSprite;
                        }
                        else
                        {
                            ReplaceSprite(m_item.Renderer.sprite, false, true);
                        }
                    }
                }
            }

            m_lever.TriggerElements += x => LeverHit(x);
            EnableTrigger = x =>
            {
                // A second callback with the same Time.time is ignored, and its coin is not
                // destroyed.
                if (Time.time == m_lastTrigger)
                {
                    return;
                }

                m_lastTrigger = Time.time;
                
                m_coinCount++;
                // The PickupItem is found on the triggering object or one of its parents, and that
                // whole object is destroyed.
                Destroy(m_destroyCoins.TriggeringObject.GetComponentInParent<PickupItem>().gameObject);
                // After m_price coins the counter resets and the listener removes itself, so no
                // more coins are consumed until the next purchase adds it again.
                if (m_coinCount >= m_price)
                {
                    m_coinCount = 0;
                    m_destroyCoins.OnTriggerEnterEvent.RemoveListener(EnableTrigger);
                }
            };
        }
        
        /// <summary>
        /// A release resets the lever. A pull is refused when the machine is out of order or the
        /// player lacks gold. With no stock it only plays the buy animation; otherwise it charges
        /// the player and locks the lever.
        /// </summary>
        private void LeverHit(bool down)
        {
            if (m_outOfOrder) return;
            
            if (!down)
            {
                ResetLever();
                return;
            }

            if (GameManager.Instance.Player.Stats.CurrentGoldCount() < m_price)
            {
                m_baseAnimator.SetTrigger(c_noMoney);
                m_signAnimator.SetTrigger(c_noMoney);
                return;
            }
            
            // With zero stock the buy animation still plays, but no coins are taken and the lever
            // stays pullable.
            if (m_itemCount <= 0)
            {
                m_baseAnimator.SetTrigger(c_buy);
                m_signAnimator.SetTrigger(c_buy);
                return;
            }

            m_baseAnimator.SetTrigger(c_buy);
            m_signAnimator.SetTrigger(c_buy);
            m_destroyCoins.OnTriggerEnterEvent.AddListener(EnableTrigger);
            
            // The duration is spread over the coins: a price of 5 passes 0.2 to SpawnCoins.
            float duration = m_animationDuration / m_price;
            GameManager.Instance.Player.Utilities.RemoveCoins(m_price);
            GameManager.Instance.Player.Utilities.SpawnCoins(m_price, m_coinTarget, duration, -1f);

            OnBuyAction?.Invoke();
            // The lever stays locked until ResetLever runs, either through AnimationEnd or through
            // a release.
            m_lever.SetLeverPullable(false);
        }

        public void ResetLever()
        {
            m_lever.SetLeverPullable(true);
            m_lever.ResetTriggers();
            m_lever.m_active = false;
        }
        
        public void AnimationEnd()
        {
            ResetLever();
        }

        /// <summary>
        /// Mystery machines draw a fresh random item on every spawn; the item is created under the
        /// current room and tagged with this machine's price.
        /// </summary>
        public void SpawnItem()
        {
            if (m_overrideItem == null && m_mysteryAutomat)
            {
                m_item = WeightedElement<PickupItem>.GetRandomElement(m_itemList);
            }
            var spawnedItem = Instantiate(m_item, m_itemSpawnPosition.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            spawnedItem.Init();
            spawnedItem.AddPriceTag(m_price);

            // When the window animation shows random sprites, the spawned item takes the sprite
            // currently shown, with SkipSprite set on its SpriteRandomizer first.
            if (m_usingWindowAnimation && m_automatWindowAnimation != null && m_automatWindowAnimation.UsingRandomSprites)
            {
                Sprite sprite = m_automatWindowAnimation.GetCurrentItemSprite();
                if (sprite != null)
                {
                    GameObject spriteObj = spawnedItem.transform.Find("Sprite").gameObject;
                    SpriteRandomizer spriteRandomizer = spriteObj.GetComponent<SpriteRandomizer>();
                    spriteRandomizer.SkipSprite = true;
                    spriteObj.GetComponent<SpriteRenderer>().sprite = sprite;
                }
            }
            
            // Scaling the impulse by mass gives every item the same velocity change: 2 upward and
            // the CoinFlipInt value sideways.
            spawnedItem.Rigidbody.AddForce(new Vector2(UtilityFunctions.CoinFlipInt(), 2) * spawnedItem.Rigidbody.mass, ForceMode2D.Impulse);
            spawnedItem.Rigidbody.AddTorque(10);

            m_itemCount--;
            // Only the step down to exactly zero marks the machine empty and sets the Empty bool
            // on both animators.
            if (m_itemCount != 0) return;

            m_empty = true;
            m_baseAnimator.SetBool(c_empty, true);
            m_signAnimator.SetBool(c_empty, true);
        }

        /// <summary>
        /// Swaps the sign sprite and scales it uniformly to 90% of the largest size that fits the
        /// old sign bounds. For example, old bounds of 1 x 1 and a 2 x 0.5 sprite give scales of
        /// 0.5 and 2, so the scale is 0.5 * 0.9 = 0.45.
        /// </summary>
        private void ReplaceSprite(Sprite sprite, bool bottle = false, bool flippable = true)
        {
            
            float originalWidth = m_signImage.bounds.size.x;
            float originalHeight = m_signImage.bounds.size.y;
            Vector3 originalCenter = m_signImage.bounds.center;
            
            m_signImage.sprite = sprite;
            
            float spriteWidth = sprite.bounds.size.x;
            float spriteHeight = sprite.bounds.size.y;
            
            float widthScale = originalWidth / spriteWidth;
            float heightScale = originalHeight / spriteHeight;
            
            float scale = Mathf.Min(widthScale, heightScale) * 0.9f;
            m_signImage.transform.localScale = new Vector3(scale, scale, 1f);
            
            // A flippable sign is moved so its new bounds center sits where the old one did. Any
            // other sign has its world scale set to its absolute value, which removes any negative
            // axis.
            if (flippable)
            {
                Vector3 newCenter = m_signImage.bounds.center;
                Vector3 centerOffset = originalCenter - newCenter;

                m_signImage.transform.position += centerOffset;
            }
            else
            {
                var wantedLossyScale = m_signImage.gameObject.transform.lossyScale;
                var desiredLossyScale = new Vector3(Mathf.Abs(wantedLossyScale.x), Mathf.Abs(wantedLossyScale.y), Mathf.Abs(wantedLossyScale.z));
                SetWorldScale(m_signImage.gameObject.transform, desiredLossyScale);
            }
        }
        
        /// <summary>
        /// Divides the target by the parent's world scale on each axis; an axis whose parent scale
        /// is zero keeps its current local value. For example, a target x of 0.45 under a parent
        /// with world x of -1 gives a local x of -0.45.
        /// </summary>
        private void SetWorldScale(Transform obj, Vector3 targetWorldScale)
        {
            Vector3 parentLossyScale = obj.parent.lossyScale;
            Vector3 newLocalScale = obj.localScale;

            if (parentLossyScale.x != 0f)
            {
                newLocalScale.x = targetWorldScale.x / parentLossyScale.x;
            }

            if (parentLossyScale.y != 0f)
            {
                newLocalScale.y = targetWorldScale.y / parentLossyScale.y;
            }

            if (parentLossyScale.z != 0f)
            {
                newLocalScale.z = targetWorldScale.z / parentLossyScale.z;
            }

            obj.localScale = newLocalScale;
        }
    }
}
