/*
 * Turns a list of LightsOutMonster components on or off depending on whether the current player is
 * within m_maxEyetrackingRange of this object. GameManager's PlayerUpdateAction keeps the player
 * reference current. FixedUpdate acts only when the in-range result differs from the previous
 * step.
 */
using LuckyTower.CharacterSystem;
using System.Collections.Generic;
using UnityEngine;

public class EyeTrackingRangeLimiter : MonoBehaviour
{
    [SerializeField]
    private List<LightsOutMonster> m_eyetrackers = new List<LightsOutMonster>();
    public List<LightsOutMonster> Eyetrackers { get => m_eyetrackers; set => m_eyetrackers = value; }
    [SerializeField]
    private float m_maxEyetrackingRange = 10;
    public float MaxEyetrackingRange { get => m_maxEyetrackingRange; set => m_maxEyetrackingRange = value; }


    private bool m_inRange = false;
    private bool m_inRangeLastUpdate = false;
    private Player m_currentPlayer;


    void Start()
    {
        m_currentPlayer = Player.CurrentPlayer;
        LuckyTower.GameManager.Instance.PlayerUpdateAction += (Player x) => m_currentPlayer = x;

        // Start assumes a current player already exists. Here it only deactivates, leaving
        // in-range eyes in whatever state they already have.
        m_inRange = Vector3.Distance(m_currentPlayer.transform.position, gameObject.transform.position) <= m_maxEyetrackingRange;
        if (!m_inRange)
            DeactivateEyetracking();

        m_inRangeLastUpdate = m_inRange;
    }

    void FixedUpdate()
    {
        if (m_currentPlayer == null)
        {
            // Only this component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }

        m_inRange = Vector3.Distance(m_currentPlayer.transform.position, gameObject.transform.position) <= m_maxEyetrackingRange;

        // Example: with range 10, a player moving from 9 to 11 units away flips the result from
        // true to false, which triggers one deactivation.
        if (m_inRange != m_inRangeLastUpdate)
        {
            if (m_inRange)
                ActivateEyetracking();
            else
                DeactivateEyetracking();
        }

        m_inRangeLastUpdate = m_inRange;
    }

    private void ActivateEyetracking()
    {
        foreach (LightsOutMonster monsterEye in m_eyetrackers)
        {
            monsterEye.enabled = true;
        }
    }

    private void DeactivateEyetracking()
    {
        foreach (LightsOutMonster monsterEye in m_eyetrackers)
        {
            monsterEye.enabled = false;
            // Deactivating also snaps each eye back to its default local position, so it does not
            // stay frozen mid-look.
            monsterEye.EyeContainer.transform.localPosition = monsterEye.DefaultPosition;
        }
    }
}
