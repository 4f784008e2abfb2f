/*
 * Breaks a pickup item when it lands after being thrown, when it hits something on m_destoryLayer
 * fast enough, or when it is hit hard enough. It listens to the PickupItem's ground, drop and hit
 * events through delegates cached in Start, so the Active setter removes the same instances it
 * added. Breaking plays the Break animation, stops the body, spawns the m_instantiate objects and
 * raises OnBreak. Animation events later call DestroyPotionEvent, which raises OnDestroy and
 * freezes the body, and then DestroyPotion, which keeps dontDestroyObjects and destroys this
 * object.
 */
using UnityEngine;
using UnityEngine.Events;
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using LuckyTower.CharacterSystem;

namespace LuckyTower.Items
{
    public class BreakFromFall : MonoBehaviour
    {
        #region Variables

        [SerializeField]
        private bool m_active = true;
        [SerializeField]
        private LayerMask m_destoryLayer;

        [Tooltip("Velocity at which the object breaks.(animator must have Trigger 'Break'.")]
        [SerializeField]
        private float breakVelocity = 6f;
        /// <summary>
        /// If the object has been in the air for this amount of time its thrown
        /// </summary>
        [SerializeField]
        private float breakTime = 2f;
        [SerializeField]
        private GameObject[] dontDestroyObjects;
        [SerializeField]
        private Material ProjectionMaterial;
        [SerializeField]
        private Weapon.DamageSteps m_breakFromDamage;

        [SerializeField]
        private List<GameObject> m_instantiate;

        public UnityEvent OnBreak;
        public UnityEvent OnDestroy;

        bool m_inAir;
        /// <summary>
        /// Frames spent in the air since StartThrow. Collisions break the item only from the second
        /// frame on, so the contact at release does not.
        /// </summary>
        int m_breakGracePeriod;
        /// <summary>
        /// Set to 1 on breaking; any positive value turns later breaks into no-ops.
        /// </summary>
        float breakCount;
        Coroutine m_airTimeCheck;
        Animator m_animator;
        PickupItem m_item;
        System.Action m_dropAction;
        System.Action<bool> m_throwAction;
        System.Action<PickupItem> m_pushAction;
        System.Action<PickupItem> m_hitAction;

        #endregion Variables

        #region Properties

        public bool Active
        {
            get
            {
                return m_active;
            }
            set
            {
                // Subscriptions change only on a real transition, so setting the same value twice
                // never adds handlers twice. Before Start, m_item is null and only the flag
                // changes, and Start then follows that flag.
                if (m_item != null && !value && m_active)
                {
                    m_item.OnGroundEvent -= m_dropAction;
                    m_item.OnDropEvent -= m_throwAction;
                    m_item.OnGetHitEvent -= m_pushAction;
                    m_item.OnGetHitEvent -= m_hitAction;
                }
                else if (m_item != null && value && !m_active)
                {
                    m_item.OnGroundEvent += m_dropAction;
                    m_item.OnDropEvent += m_throwAction;
                    m_item.OnGetHitEvent += m_pushAction;
                    m_item.OnGetHitEvent += m_hitAction;
                }
                m_active = value;
            }
        }

        public bool Thrown { get; set; }

        public LayerMask DestoryLayer { get => m_destoryLayer; set => m_destoryLayer = value; }
        public float XVelocityBeforeBreak { get; private set; }
        #endregion Properties

        void Start()
        {
            m_animator = GetComponent<Animator>();
            m_item = GetComponent<PickupItem>();
            m_dropAction = () => HandleDrop();
            m_throwAction = (bool x) => StartThrow(x);
            // A hit counts as a throw only when its damage ranks above m_breakFromDamage; a null
            // hitter counts as Light. Both this delegate and m_hitAction listen to OnGetHitEvent.
            m_pushAction = (PickupItem x) => StartThrow((m_breakFromDamage < (x?.Damage ?? Weapon.DamageSteps.Light)));
            m_hitAction = (PickupItem x) => HandleHit(x);
            if (m_item && m_active)
            {
                m_item.OnGroundEvent += m_dropAction;
                m_item.OnDropEvent += m_throwAction;
                m_item.OnGetHitEvent += m_pushAction;
                m_item.OnGetHitEvent += m_hitAction;
            }
        }

        void Update()
        {
            // Counts frames rather than seconds, so the grace period is two frames at any frame
            // rate.
            if (!m_inAir)
            {
                return;
            }
            m_breakGracePeriod++;
        }

        public void ObjectBreak()
        {
            // Returns before changing anything if the item is already broken or while
            // VonWanstHeadManager.Instance.InHead is set.
            if(breakCount > 0f)
            {
                return;
            }
            if (VonWanstHeadManager.Instance.InHead)
            {
                return;
            }
            if (m_airTimeCheck != null)
            {
                StopCoroutine(m_airTimeCheck);
                m_airTimeCheck = null;
            }


            if (m_animator)
            {
                m_animator.SetTrigger("Break");
                m_animator.SetBool("Broken", true);
            }
            // The horizontal speed is stored before the velocity is zeroed, so listeners can still
            // read it.
            XVelocityBeforeBreak = m_item.Rigidbody.velocity.x;
            m_item.Rigidbody.velocity = Vector2.zero;
            m_item.Collider.enabled = false;
            m_item.EnablePickup = false;
            breakCount = 1f;
            for (int i = 0; i < m_instantiate.Count; i++)
            {
                // Spawned as a child so it starts at this position, then moved to the parent so it
                // outlives this object.
                GameObject tmp = Instantiate(m_instantiate[i], this.gameObject.transform.position, Quaternion.identity, transform);
                tmp.transform.SetParent(transform.parent);
                if (tmp.GetComponent<AddForceOnEnable>() != null)
                {
                    tmp.GetComponent<AddForceOnEnable>().enabled = true;
                }
            }
            OnBreak?.Invoke();
        }

        public void BreakAndDrop()
        {
            // The owner lets go of the item first, so it is not broken while still equipped.
            if (m_item.ItemWeapon.Owner != null)
            {
                m_item.ItemWeapon.Owner.Actions.ThrowItem = false;
                m_item.ItemWeapon.Owner.Actions.EquipWeapon(null, false, true);
            }
            ObjectBreak();
        }

        /// <summary>
        /// Call when item is dropped. The item counts as thrown if it is still moving over a certain speed after the break time.
        /// </summary>
        public void StartThrow(bool randomDrop)
        {
            // False returns at once, leaving Thrown, the air flag and the grace counter unchanged.
            if(!randomDrop)
            {
                return;
            }
            m_breakGracePeriod = 0;
            m_inAir = true;
            m_airTimeCheck = StartCoroutine(CheckAirTime());
            // In balcony rooms, child sprites of the kept objects whose names contain "leftover"
            // get ProjectionMaterial.
            if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
            {
                foreach (GameObject obj in dontDestroyObjects)
                {
                    if (obj.GetComponentsInChildren<SpriteRenderer>() != null)
                    {
                        foreach (SpriteRenderer rend in obj.GetComponentsInChildren<SpriteRenderer>())
                        {
                            if (rend.gameObject.name.Contains("leftover"))
                            {
                                rend.material = ProjectionMaterial;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Animation events function -> Called in the animation clip.
        /// </summary>
        public void DestroyPotion()
        {
            foreach (GameObject obj in dontDestroyObjects)
            {
                // Each kept object is moved to the parent and survives. The exception is the
                // owner's held weapon object, or the player's second-hand item when there is no
                // owner; that one stays a child and is destroyed with this object.
                if ((m_item.ItemWeapon.Owner != null && m_item.ItemWeapon.gameObject != obj) ||
                    (m_item.ItemWeapon.Owner == null && Player.CurrentPlayer?.Stats.ItemInSecondHand?.gameObject != obj))
                {
                    obj.transform.SetParent(transform.parent);
                }
                
            }
            Destroy(gameObject);
        }
        /// <summary>
        /// Animation events function -> Called in the animation clip.
        /// </summary>
        public void DestroyPotionEvent()
        {
            // Listeners are removed after firing, so a repeated animation event calls them only
            // once.
            OnDestroy?.Invoke();
            OnDestroy.RemoveAllListeners();
            m_item.Rigidbody.constraints = RigidbodyConstraints2D.FreezeAll;
            m_item.Collider.enabled = false;
        }

        void HandleDrop()
        {
            if (m_airTimeCheck != null)
            {
                StopCoroutine(m_airTimeCheck);
                m_airTimeCheck = null;
            }
            m_inAir = false;
            // Landing breaks the item only if CheckAirTime has marked it as thrown.
            if (!Thrown)
            {
                return;
            }
            ObjectBreak();
        }

        void HandleHit(PickupItem i)
        {
            if(m_breakFromDamage == Weapon.DamageSteps.None)
            {
                return;
            }
            // && binds before ||. A null hitter uses the player's unarmed damage, and only when
            // the player has no weapon type; a real hitter uses its own damage. Either one breaks
            // the item at or above m_breakFromDamage.
            if (i == null && Player.CurrentPlayer.Stats.CurrentWeaponType == WeaponType.None && Player.CurrentPlayer.Stats.CurrentWeapon.DamageCaused >= m_breakFromDamage || i != null && i.Damage >= m_breakFromDamage)
            {
                ObjectBreak();
            }
        }

        IEnumerator CheckAirTime()
        {
            yield return new WaitForSeconds(breakTime);

            // With breakTime 2 and breakVelocity 6, an item still moving at 7 two seconds after
            // release becomes thrown and breaks on landing, while one moving at 5 does not.
            if (Mathf.Abs(GetComponent<Rigidbody2D>().velocity.magnitude) >= breakVelocity)
            {
                Thrown = true;
            }
            m_airTimeCheck = null;
        }

        void OnCollisionEnter2D(Collision2D collision)
        {
            // The mask test holds when OR-ing in the layer's bit leaves the mask unchanged,
            // meaning the layer is already in it: layer 8 passes against a mask that contains bit
            // 8.
            if (breakCount < 1f && m_breakGracePeriod >= 2 && ((int)m_destoryLayer | (1 << collision.gameObject.layer)) == (int)m_destoryLayer)
            {
                if (m_item.Rigidbody.velocity.magnitude >= breakVelocity || Thrown)
                {
                    m_item.Rigidbody.velocity = Vector2.zero;
                    m_item.Rigidbody.angularVelocity = 0f;
                    ObjectBreak();
                }
            }
        }
    }
}
