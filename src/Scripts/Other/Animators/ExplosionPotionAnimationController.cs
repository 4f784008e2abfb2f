/*
 * Assigns m_animatorController to the animator only in the Village scene; elsewhere the animator
 * keeps its own controller.
 */
using LuckyTower;
using UnityEngine;

public class ExplosionPotionAnimationController : MonoBehaviour
{
    [SerializeField] private Animator m_animator;
    [SerializeField] private RuntimeAnimatorController m_animatorController;
    
    void Start()
    {
        if (GameManager.Instance.SceneName != GameData.SceneName.Village)
        {
            return;
        }

        m_animator.runtimeAnimatorController = m_animatorController;
    }
}
