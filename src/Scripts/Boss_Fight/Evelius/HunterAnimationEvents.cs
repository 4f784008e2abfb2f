/*
 * Receives animator events on the hunter's graphic and turns them into state changes on the parent
 * hunter. Ending bites, scratches, bats and puke returns the hunter to Follow or idle, and the
 * death, eating and transform events forward to the hunter's actions. Start caches the parent
 * hunter and the local Animator, which the handlers rely on. The class also spawns bats and burp
 * effects, and swaps the animated graphic for a ragdoll.
 */
using System;
using UnityEngine;

namespace LuckyTower.Evelius
{
    public class HunterAnimationEvents : MonoBehaviour
    {
        public Ragdoll hunterRagdoll;
        public GameObject hunterGraphic;
        private Animator m_animator;

        private EveliusHunter m_hunter;

        /// <summary>
        /// Bats spawned and spawn attempts in the current bat attack; EndBats resets both.
        /// </summary>
        private int m_batCount = 0;
        private int m_spawnTries = 0;

        private void Start()
        {
            m_hunter = GetComponentInParent<EveliusHunter>();
            m_animator = GetComponent<Animator>();
        }

        /// <summary>
        /// During a dash, the bite hands back to the attack clip; otherwise the flying timer
        /// restarts and the hunter idles.
        /// </summary>
        public void BiteEnd()
        {
            if (m_hunter.State != FlyingBehaviour.FlyingState.Dash)
            {
                m_hunter.Movement.ResetElapsedFlyingTime();
                m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_idle.ToString(), 0f);
            }
            else
            {
                m_hunter.Movement.ResetBite();
                m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_attack.ToString(), 0f);
            }
        }

        /// <summary>
        /// Releases the destroyed armor pieces that Eat pinned to the bite point.
        /// </summary>
        public void BiteArmorEnd()
        {
            m_hunter.Movement.ResetBite();
            m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_idle.ToString(), 0f);

            m_hunter.Actions.DropDestroyedArmor();
        }

        public void TurnEnd()
        {
            m_hunter.State = FlyingBehaviour.FlyingState.Follow;
        }

        public void StartGetUp()
        {
            m_hunter.Movement.Stunned = false;
        }

        public void GetUpEnd()
        {
            Debug.Log("trigger get up animation event");
            m_hunter.Movement.ResetGetUp();
            m_hunter.Actions.ResetGetUpPushback();
        }

        public void TransformEnd()
        {
            m_hunter.Actions.ResetTransformPushback();
        }

        public void AnticipationEnd()
        {
            m_hunter.Movement.AnticipationEnd();
        }

        public void DeathEnd()
        {
            m_hunter.Actions.DeathEnd();
        }

        public void ReleasePlayerEat()
        {
            m_hunter.Actions.Eat();
        }

        /// <summary>
        /// Every state change here also restarts the flying timer.
        /// </summary>
        public void SetState(FlyingBehaviour.FlyingState state)
        {
            m_hunter.State = state;
            m_hunter.Movement.ResetElapsedFlyingTime();
        }

        /// <summary>
        /// The nose pinch collider is switched off while scratching.
        /// </summary>
        public void StartScratch()
        {
            m_hunter.Movement.ScratchCollider.enabled = true;
            m_hunter.Movement.NosePinchCollider.enabled = false;
        }

        public void EndScratch()
        {
            m_hunter.Movement.ScratchCollider.enabled = false;
            m_hunter.State = FlyingBehaviour.FlyingState.Follow;
            m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_idle.ToString(), 0f);
        }

        /// <summary>
        /// Each call is one spawn try, and it succeeds with a chance of the stage's integer value
        /// times 0.25. Any try after the second always succeeds while no bat has spawned yet, so an
        /// attack without luck still gets a bat on its third try.
        /// </summary>
        public void SpawnBatAttack()
        {
            m_spawnTries++;

            if (UtilityFunctions.RollChance((int)m_hunter.CurrentStage * 0.25f) || (m_spawnTries > 2 && m_batCount == 0))
            {
                ++m_batCount;

                // Spawn point within 2 units on x and y around this object, at z 1.
                var randomPos = transform.position + new Vector3(
                    UnityEngine.Random.Range(-2f, 2f),
                    UnityEngine.Random.Range(-2f, 2f),
                    1f);

                var cloud = Instantiate(m_hunter.AppearCloud, randomPos, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);

                // The bat appears when the cloud fires its event, faces the hunter's direction and
                // follows the player for good.
                cloud.OnEventFired += () => 
                {
                    var bat = Instantiate(m_hunter.BatPrefab, randomPos, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                    bat.transform.localScale = new Vector3(m_hunter.transform.localScale.x, 1, 1);
                    bat.Initialize();
                    bat.ForceIdle();

                    bat.FollowForever = true;
                    bat.FollowPlayer = true;
                };

                // Declared as null first so the handler can unsubscribe itself. Capturing the room
                // makes it leave the same room's event even if the current room has changed since.
                System.Action PlayerExits = null;
                var cloudRoom = GameManager.Instance.CurrentRoom;

                PlayerExits = () =>
                {
                    if (cloud != null && cloud.gameObject != null)
                        Destroy(cloud.gameObject);

                    cloudRoom.OnPlayerExits -= PlayerExits;
                };

                cloudRoom.OnPlayerExits += PlayerExits;
            }
        }

        /// <summary>
        /// The burp effect appears at the mouth, mirrored with the hunter, and is destroyed once
        /// its particle system stops playing.
        /// </summary>
        public void PukeAttack()
        {
            var fx = Instantiate(m_hunter.BurpFX, m_hunter.MouthPosition.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            fx.transform.localScale = new Vector3(m_hunter.transform.localScale.x, 1, 1);

            ParticleSystem ps = fx.GetComponentInChildren<ParticleSystem>();
            Action DestroyMe = () => Destroy(fx.gameObject);

            UtilityFunctions.WaitUntil(() => !ps.isPlaying, DestroyMe);
        }

        public void EndBats()
        {
            m_hunter.Movement.ScratchCollider.enabled = false;
            m_hunter.State = FlyingBehaviour.FlyingState.Follow;
            m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_idle.ToString(), 0f);
            // Resetting both counters lets the next bat attack start its tries and its guaranteed
            // bat afresh.
            m_batCount = 0;
            m_spawnTries = 0;
        }

        public void EndPuke()
        {
            m_hunter.Movement.ScratchCollider.enabled = false;
            m_hunter.State = FlyingBehaviour.FlyingState.Follow;
            m_hunter.Movement.PlayAnimation(EveliusAnimations.ev_flying_idle.ToString(), 0f);
        }

        public void PlayFX()
        {
            m_hunter.PlayShellFX();
        }

        /// <summary>
        /// The animator is disabled so it stops driving the transforms once the ragdoll takes over.
        /// </summary>
        public void ActivateRagdoll()
        {
            hunterGraphic.SetActive(false);
            m_animator.enabled = false;
            hunterRagdoll.TryAndFindPickupItem();
            hunterRagdoll.EnableRagdoll();
            hunterRagdoll.DeathKnockBack();
        }
    }
}
