/*
 * Drives a chest's open state through the animator's OpenChest bool. Locked chests open only
 * through the key overload; unlocked ones open through the parameterless OpenChest, ToggleChest or
 * m_openOnStart. Picking the chest up as an item closes it. Closing restores the child Damagable,
 * and the first close of a locked chest clears the lock for good.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;

public class TreasureChest : MonoBehaviour
{
    public UnityEvent OpenEvent;

    [SerializeField] bool m_hasLock;
    [SerializeField] GameObject m_lock;
    [SerializeField] bool m_openOnStart;

    const string m_openParam = "OpenChest";
    const string m_destroyParam = "DestroyChest";

    string m_sceneName;
    public bool HasLock { get => m_hasLock; }

    Animator m_animator;
    PickupItem m_item;
    int m_originalHealth;

    void Start()
    {
        if (m_sceneName == null)
        {
            // TreasureKey compares its own scene name with this one, so a key opens only chests
            // from the scene where it started.
            m_sceneName = SceneManager.GetActiveScene().name;
        }

        m_animator = GetComponent<Animator>();
        // Keeps the open state when the object is deactivated instead of resetting the bool.
        m_animator.keepAnimatorStateOnDisable = true;

        m_item = GetComponent<PickupItem>();
        m_item.OnPickupEvent += c => { CloseChest(); };

        // Reads with inactive children included, matching CloseChest, which later activates that
        // Damagable on a locked chest.
        m_originalHealth = GetComponentInChildren<Damagable>(true).Health;

        if (m_openOnStart)
        {
            OpenChest();
        }
    }

    public bool SceneNameEqual(string keySceneName)
    {
        return keySceneName.Equals(m_sceneName);
    }

    public void ToggleChest()
    {
        if (m_animator.GetBool(m_openParam))
            CloseChest();
        else
            OpenChest();
    }

    public void OpenChest(GameObject key)
    {
        // This overload does not check HasLock; TreasureKey checks it before calling. While the
        // head manager's InHead is set, both the chest and the key leave its standard item pool.
        if (VonWanstHeadManager.Instance.InHead)
        {
            VonWanstHeadManager.Instance.RemoveItemFromStandardPool(m_item);
            VonWanstHeadManager.Instance.RemoveItemFromStandardPool(key.GetComponent<PickupItem>());
        }

        Destroy(key);

        m_lock.SetActive(false);
        m_animator.SetBool(m_openParam, true);
    }

    public void OpenChest()
    {
        // Does nothing on a locked chest, so ToggleChest cannot open one.
        if (!HasLock)
        {
            if (VonWanstHeadManager.Instance.InHead)
            {
                VonWanstHeadManager.Instance.RemoveItemFromStandardPool(m_item);
            }
            m_animator.SetBool(m_openParam, true);
        }
    }

    public void CloseChest()
    {
        if (!m_animator.GetBool(m_openParam))
        {
            return;
        }
        m_animator.SetBool(m_openParam, false);

        if (!m_hasLock)
        {
            GetComponentInChildren<Damagable>().ReenableDamagable(m_originalHealth);
        }
        else
        {
            // After this the chest counts as unlocked, so later opens go through the parameterless
            // overload.
            m_hasLock = false;
            GetComponentInChildren<Damagable>(true).gameObject.SetActive(true);
        }
    }

    public void DestroyChest()
    {
        AnimatorControllerParameter[] chestParameters = m_animator.parameters;
        // Only controllers with a DestroyChest parameter are triggered and lose their collider,
        // pickup, rigidbody and drop components; other chests are left unchanged.
        foreach (AnimatorControllerParameter p in chestParameters)
        {
            if (p.name == m_destroyParam)
            {
                m_animator.SetTrigger(m_destroyParam);
                Destroy(gameObject.GetComponent<Collider2D>());
                Destroy(gameObject.GetComponent<PickupItem>());
                Destroy(gameObject.GetComponent<Rigidbody2D>());
                Destroy(gameObject.GetComponent<DropItem>());
            }
        }
    }

    public void TriggerChestOpenEvent()
    {
        OpenEvent?.Invoke();
    }
}
