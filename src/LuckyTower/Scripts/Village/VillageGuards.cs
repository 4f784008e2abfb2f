/*
 * Controls a village guard that blocks or lets the player pass, and picks its dialogue key from
 * saved village progress. SetColliders reads the save data and the player's character and armor,
 * and enables the blocker collider according to the guard type. It also drives the Block, Unblock
 * and Monster animator parameters and reports whether the guard still blocks. DialogueLogic reruns
 * it on every talk, so progress made since Start is applied, then voices the line from a randomly
 * chosen side.
 */
using CrazyMinnow.SALSA;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace LuckyTower.Village
{
    public class VillageGuards : DialogueTrigger
    {
        public enum GuardTypes
        {
            None,
            VillageGuard,
            CastleGuard,
            ThroneGuard,
        }

        [SerializeField] private GuardTypes m_guardType;
        [SerializeField] private Collider2D m_blocker;
        [SerializeField] private Animator m_animator;
        [Space]
        [SerializeField] private Salsa m_salsaFront;
        [SerializeField] private Salsa m_salsaBack;
        [SerializeField] private AudioMixerGroup m_lowPitchGroup;
        [SerializeField] private AudioMixerGroup m_highPitchGroup;

        /// <summary>
        /// Set by the first dialogue; SetColliders records FirstVillage only once this is true, so
        /// loading the scene alone does not mark the first visit.
        /// </summary>
        private bool m_triggered;
        private string m_suffix = string.Empty;
        private float m_distanceThres = 15f;

        private readonly int m_block = Animator.StringToHash("Block");
        private readonly int m_unblock = Animator.StringToHash("Unblock");
        private readonly int m_monster = Animator.StringToHash("Monster");

        private void Start()
        {
            SetColliders();
        }

        private bool SetColliders()
        {
            UtilityFunctions.ResetAllAnimatorTriggers(m_animator);

            // For throne guards, King is taken from VillageManager.ProphecyCheck on each call
            // until it becomes true; after that the check is skipped.
            if(m_guardType == GuardTypes.ThroneGuard && !DataManager.Instance.VillageData.King)
            {
                DataManager.Instance.VillageData.King = VillageManager.Instance.ProphecyCheck();
            }

            bool firstVillage = DataManager.Instance.VillageData.FirstVillage;
            bool citizen = DataManager.Instance.VillageData.Citizen;
            bool sobu = DataManager.Instance.VillageData.Sobu;
            bool king = DataManager.Instance.VillageData.King;
            bool monster = GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Monster;
            bool nude = !GameManager.Instance.Player.Stats.HasArmor;

            if (king)
            {
                VillageManager.Instance.ConnectDoors();
            }

            if (!firstVillage && m_triggered)
            {
                DataManager.Instance.VillageData.FirstVillage = true;
                DataManager.Instance.VillageData.Save();
            }

            // The dialogue NPC name is the lower-case enum name; for example, VillageGuard gives
            // villageguard.
            m_npcName = m_guardType.ToString().ToLower();
            switch (m_guardType)
            {
                case GuardTypes.VillageGuard:
                    if (DataManager.Instance.GameData.DestroyedTower)
                    {
                        Destroy(gameObject);
                        return false;
                    }
                    if (m_blocker)
                    {
                        m_blocker.enabled = monster;
                    }
                    // Priority runs left to right: a monster player gets monster even when king,
                    // and an armorless citizen gets citizen before nude is considered.
                    m_suffix = monster ? "monster" : king ? "king" : citizen ? "citizen" : !firstVillage ? "first" : nude ? "nude" : "regular";
                    break;
                case GuardTypes.CastleGuard:
                    if (m_blocker)
                    {
                        m_blocker.enabled = !citizen;
                    }
                    m_suffix = king ? "king" : citizen ? "citizen" : "regular";
                    break;
                case GuardTypes.ThroneGuard:
                    if (m_blocker)
                    {
                        // Throne guards block until both King and Sobu are set.
                        m_blocker.enabled = !king || !sobu;
                    }
                    m_suffix = king ? "king" : !sobu ? "sobu" : "prophecy";
                    // These checks override the ternary above. The result is sobu when Sobu is
                    // unset, prophecy when only King is unset, and king only when both are set.
                    if(sobu == false)
                    {
                        m_suffix = "sobu";
                    }
                    else if(king == false)
                    {
                        m_suffix = "prophecy";
                    }

                    break;
            }
            // Guards of type None skip the switch, so they keep the blocker's current state and
            // the previous suffix.
            if (m_blocker && m_blocker.enabled)
            {
                m_animator.SetBool(m_block, true);
            }
            else
            {
                m_animator.SetBool(m_block, false);
                m_animator.SetTrigger(m_unblock);
            }

            if (monster)
            {
                m_animator.SetTrigger(m_monster);
            }

            // After the tower is destroyed, the collider is disabled only after the animator has
            // been set, so the method returns false for every guard.
            if (DataManager.Instance.GameData.DestroyedTower && m_blocker)
            {
                m_blocker.enabled = false;
            }

            return m_blocker && m_blocker.enabled;
        }

        protected override IEnumerator DialogueLogic()
        {
            m_triggered = true;

            bool blockStatus = SetColliders();

            // A player standing to the left of the guard gets no dialogue; the routine ends
            // through CancelThis.
            if (GameManager.Instance.Player.transform.position.x < transform.position.x)
            {
                CancelThis();
                yield break;
            }

            // When the guard is not blocking, m_cooldown is set to 10; a blocking guard keeps its
            // current cooldown.
            if (!blockStatus)
            {
                m_cooldown = 10f;
            }

            StartCoroutine(UtilityFunctions.DistanceEvent(transform,
                GameManager.Instance.Player.transform, m_distanceThres,
                () =>
                {
                    m_animator.SetTrigger(m_unblock);
                }, true));

            Action endAction = () =>
            {
                CancelThis();
            };

            // A coin flip picks one face: the front Salsa with the low-pitch mixer group, or the
            // back Salsa with the high-pitch group. Only the chosen Salsa is enabled.
            bool side = UtilityFunctions.CoinFlip();
            m_salsaFront.enabled = side;
            m_salsaBack.enabled = !side;
            m_audioComponents.Animator.Salsa = side ? m_salsaFront : m_salsaBack;
            m_audioComponents.AudioSource.outputAudioMixerGroup = side ? m_lowPitchGroup : m_highPitchGroup;

            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(endAction, 
                m_audioComponents, GetKeys(m_suffix)));
        }
    }
}
