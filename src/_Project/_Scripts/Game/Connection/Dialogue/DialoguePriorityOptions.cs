/*
 * Holds the per-trigger dialogue settings that DialogueTrigger reads: whether starting a dialogue
 * may talk over the current one, whether the trigger may be talked to during dialogue, the look-at
 * requirement, the cooldown length, and a flag type. It also holds a runtime Talking flag.
 * StartDialogue sets that flag, ResetRoutine can clear it, and DialogueTrigger.Update reads it to
 * decide whether the cooldown is held or counts down.
 */
using UnityEngine;

[System.Serializable]
public class DialoguePriorityOptions
{
    /// <summary>
    /// Each member except None is a single bit, so several types can be combined in one field.
    /// </summary>
    [System.Flags]
    [System.Serializable]
    public enum TriggerTypes
    {
        None = 0,
        Evelius = (1 << 1),
        Companion = (1 << 2),
        NPC = (1 << 3),
        SpecialTrigger = (1 << 4),
        Gambler = (1 << 5),
        RiddleMaster = (1 << 6),
        Djinn = (1 << 7),
        Hubert = (1 << 8),
        Alva = (1 << 9),
        Sobu = (1 << 10),
        Mayor = (1 << 11),
        Banker = (1 << 12),
        Shopkeeper = (1 << 13),
        Barber = (1 << 14),
        Guards = (1 << 15),
        Barkeeper = (1 << 16)
    }

    [SerializeField]
    bool m_talkOverCurrent;
    [SerializeField]
    bool m_canTalkToDuringDialogue;
    [SerializeField]
    bool m_mustLookAtTrigger = true;
    [SerializeField]
    float m_cooldownTime = 1f;
    [SerializeField]
    TriggerTypes m_type;
    /// <summary>
    /// Runtime state shown read-only in the inspector rather than a setting, so it starts false.
    /// </summary>
    [SerializeField, ReadOnly]
    bool m_talking = false;

    public bool TalkOverCurrent 
    {
        get { return m_talkOverCurrent; }
        set { m_talkOverCurrent = value; }
    }
    public bool CanTalkToDuringDialogue
    {
        get { return m_canTalkToDuringDialogue; }
        set { m_canTalkToDuringDialogue = value; }
    }
    public bool MustLookAtTrigger
    {
        get { return m_mustLookAtTrigger; }
        set { m_mustLookAtTrigger = value; }
    }
    public float CooldownTime
    {
        get { return m_cooldownTime; }
        set { m_cooldownTime = value; }
    }
    public TriggerTypes Type
    {
        get { return m_type; }
    }
    public bool Talking 
    {
        get { return m_talking; }
        set { m_talking = value; }
    }
}
