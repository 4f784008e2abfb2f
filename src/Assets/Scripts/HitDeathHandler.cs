/*
 * Links the Damagable's hit and death events to animator triggers. On death it also removes the
 * Damagable and moves the object to the Items layer.
 */
using UnityEngine;

public class HitDeathHandler : MonoBehaviour
{
    private Animator m_animator;
    private Damagable m_damagable;
    private const string m_itemLayerName = "Items";
    private const string m_hitParameter = "hit";
    private const string m_deathParameter = "death";

    // Start is called before the first frame update
    private void Start()
    {
        m_animator = GetComponent<Animator>();
        m_damagable = GetComponent<Damagable>();
        m_damagable.DamageEvent.AddListener(() => HitEvent());
        m_damagable.DeadEvent.AddListener(() => DeathEvent());
    }

    public void HitEvent()
    {
        m_animator.SetTrigger(m_hitParameter);
    }

    public void DeathEvent()
    {
        m_animator.SetTrigger(m_deathParameter);
        // With the Damagable removed, neither of its events can fire again.
        Destroy(m_damagable);
        gameObject.layer = LayerMask.NameToLayer(m_itemLayerName);
    }
}
