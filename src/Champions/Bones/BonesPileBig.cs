/*
 * Toggles the "HitPile" bool on the pile's Animator. OnEnable caches the Animator, PlayAnimation
 * sets the bool true and ResetAnimation sets it false, so the bool stays set until ResetAnimation
 * runs.
 */
using LuckyTower.Combat;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [RequireComponent(typeof(Animator))]
    public class BonesPileBig : MonoBehaviour
    {
        private Animator m_animator;

        /// <summary>
        /// Must match a bool parameter name in the Animator controller.
        /// </summary>
        string m_animatorParameter = "HitPile";

        private void OnEnable()
        {
            DebugX.Log("BONES PILE BIG IS HEREEEEEEE!", DebugX.Team.Bene, null);

            if (!m_animator) m_animator = GetComponent<Animator>();
        }

        public void PlayAnimation()
        {
            DebugX.Log("Playing the animotion lololol!", DebugX.Team.Bene, null);

            m_animator.SetBool(m_animatorParameter, true);
        }

        public void ResetAnimation()
        {
            DebugX.Log("Playing the animotion lololol!", DebugX.Team.Bene, null);

            m_animator.SetBool(m_animatorParameter, false);
        }
    }
}
