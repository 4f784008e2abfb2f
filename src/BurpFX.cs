/*
 * Drives a burp effect. StartBurpFX shakes the camera on the player and enables the effects
 * object. An instance with no effects object and no poison ends its animation after a set
 * lifetime. A poison instance registers the player's collider with its child particle trigger, and
 * the first fresh particle to enter poisons the player once, then unregisters the collider.
 * ResetBurp hides the object and clears the animator flag so the object can be shown again.
 */
using System.Collections;
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;

public class BurpFX : MonoBehaviour
{
    [SerializeField] GameObject m_burpEffects;
    [SerializeField] float m_burpLifetime;
    Animator m_animator;
    [SerializeField] bool m_poison;
    ParticleSystem ps;

    public void StartBurpFX()
    {
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeUltraCrazyDamage, 0, 0, 0, GameManager.Instance.Player.gameObject);
        m_burpEffects.SetActive(true);
    }

    void Start()
    {
        m_animator = GetComponent<Animator>();
        if (!m_burpEffects && !m_poison)
        {
            StartCoroutine(DissolveBurp());
        }

        if (m_poison)
        {
            ps = GetComponentInChildren<ParticleSystem>();
            ps.trigger.AddCollider(GameManager.Instance.Player.GetComponent<Collider2D>());
        }
    }

    private void OnParticleTrigger()
    {
        if (m_poison)
        {
            var enterList = new System.Collections.Generic.List<ParticleSystem.Particle>();
            int triggerParticles = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enterList);

            if (triggerParticles > 0)
            {
                foreach (var p in enterList)
                {
                    // Only particles in the first half of their life count: 3 s left of a 4 s
                    // lifetime gives 0.75 and poisons, while 1 s left gives 0.25 and is skipped.
                    if (p.remainingLifetime / p.startLifetime > 0.5f)
                    {
                        m_poison = false;
                        GameManager.Instance.Player.StatusEffects.AddStatusEffect(Status.Poisoned, 20);
                        ps.trigger.RemoveCollider(0);
                        return;
                    }
                }
            }
        }
    }

    public void ResetBurp()
    {
        gameObject.SetActive(false);
        if(m_animator)
            m_animator.SetBool("endBurpFX", false);
    }

    IEnumerator DissolveBurp()
    {
        yield return new WaitForSeconds(m_burpLifetime);
        m_animator.SetBool("endBurpFX", true);
    }
}
