/*
 * When the key weapon hits a damageable inside a locked chest from the scene the key started in,
 * opens that chest and hands the key over to be destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using LuckyTower;
using LuckyTower.CharacterSystem;

public class TreasureKey : MonoBehaviour
{
    [SerializeField] Weapon m_keyWeapon;

    string m_sceneName;

    void Start()
    {
        if (m_sceneName == null)
        {
            m_sceneName = SceneManager.GetActiveScene().name;
        }

        if (m_keyWeapon == null)
            m_keyWeapon = GetComponent<Weapon>();

        if (m_keyWeapon != null)
            m_keyWeapon.OnDamagableHit += x => { UnlockChest(x); };
    }

    public void UnlockChest(Damagable item)
    {
        TreasureChest chest = item.GetComponentInParent<TreasureChest>();
        if (chest != null && chest.HasLock && chest.SceneNameEqual(m_sceneName))
            chest.OpenChest(gameObject);
    }
}
