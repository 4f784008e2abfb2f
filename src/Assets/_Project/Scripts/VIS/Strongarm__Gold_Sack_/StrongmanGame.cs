/*
 * Awards a prize once the child Damagable is hit or killed. The last damage amount picks one of
 * five prize prefabs, which is spawned in the current room and pushed sideways. Then this
 * component and the damageable object are destroyed.
 */
using LuckyTower;
using UnityEngine;
using UnityEngine.Events;

public class StrongmanGame : MonoBehaviour
{
    [SerializeField] private PickupItem m_priceLight;
    [SerializeField] private PickupItem m_priceMedium;
    [SerializeField] private PickupItem m_priceHeavy;
    [SerializeField] private PickupItem m_priceSuperHeavy;
    [SerializeField] private PickupItem m_priceUltraMegaCrazy;
    [SerializeField] private Transform m_itemSpawnPoint;
    private bool m_activated;
    private Damagable m_damagable;

    private void Start()
    {
        m_damagable = GetComponentInChildren<Damagable>();
        UnityAction action = () =>
        {
            // The same handler listens to both the damage and the death event, and this flag lets
            // it run only once.
            if (m_activated)
                return;

            m_activated = true;
            PickupItem item;
            switch (m_damagable.LastDamageAmount)
            {
                case 1:
                    item = m_priceLight;
                    break;
                case 2:
                    item = m_priceMedium;
                    break;
                case 3:
                    item = m_priceHeavy;
                    break;
                case 5:
                    item = m_priceSuperHeavy;
                    break;
                // Any amount other than 1, 2, 3 or 5, including 4, gives the top prize.
                default:
                    item = m_priceUltraMegaCrazy;
                    break;
            }
            GameObject newObject = Instantiate(item, m_itemSpawnPoint.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).gameObject;
            // The parent's x scale sets the direction: a scale of -1 pushes with (-3, 1).
            newObject.GetComponent<Rigidbody2D>().AddForce(new Vector2(transform.parent.localScale.x * 3, 1));
            Destroy(this);
            Destroy(m_damagable.gameObject);
        };
        m_damagable.DamageEvent.AddListener(action);
        m_damagable.DeadEvent.AddListener(action);
    }
}
