/*
 * A weighted step wired to a spike trap: reaching the weight blocks the step and fires the spike,
 * and the spikes going down unblock it. A kill blocks the step for good as an impaled corpse.
 */
using LuckyTower.Traps;
using UnityEngine;

public class ContactSpikesWeightedStep : WeightedStepParent
{
    [SerializeField] private TrapSpikeConnector m_spikeConnector;
    [SerializeField] private TrapSpike m_spike;

    private bool m_impaledCorpse;
    private System.Action m_onSpikesDown;
    private System.Action m_onCharacterKilled;

    protected override void Start()
    {
        base.Start();
        // The delegates are kept in fields so OnDestroy can remove the same instances.
        m_onSpikesDown = () => { UnblockWeightedStep(); };
        m_onCharacterKilled = () => { ImpaleCorpse(); };
        m_spike.OnSpikesDown += m_onSpikesDown;
        m_spike.OnCharacterKilled += m_onCharacterKilled;
        m_spike.WalkNow = true;
    }

    protected void OnDestroy()
    {
        m_spike.OnSpikesDown -= m_onSpikesDown;
        m_spike.OnCharacterKilled -= m_onCharacterKilled;
    }

    /// <summary>
    /// Does not call the base, so enabling never unblocks; an impaled step stays blocked across
    /// re-enables.
    /// </summary>
    protected override void OnEnable()
    {
        if (m_impaledCorpse)
        {
            BlockWeightedStep();
        }
        else
        {
            m_enabled = true;
            m_spike.WalkNow = true;
        }
    }

    protected override void OnWeightReached()
    {
        BlockWeightedStep();
        m_spikeConnector.ActivateSpike(m_spike);
    }

    void ImpaleCorpse()
    {
        BlockWeightedStep();
        m_impaledCorpse = true;
    }

    /// <summary>
    /// Unlike the base, the callbacks run on every update. OnWeightReached blocks the step, though,
    /// so further updates return early until the spikes go down.
    /// </summary>
    public override void StartAnimation(int weight = -1)
    {
        if (m_blocked)
            return;

        int intendedWeightState = (weight == -1) ? (int)((5f / m_activationWeight) * m_currentWeight) : weight;

        Animator.SetInteger(m_weightParam, intendedWeightState);
        if (IsWeightReached())
        {
            OnWeightReached();
            m_active = true;
        }
        else
        {
            OnWeightNotReached();
            m_active = false;
        }
    }
}
