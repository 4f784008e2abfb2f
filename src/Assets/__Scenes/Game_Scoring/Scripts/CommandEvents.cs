/*
 * Freezes the player on start and links the player's pickup, loot, equip, unequip and switch-hands
 * actions to inspector events. Each handler is gated on its TutorialEvelius having Appeared, and
 * each event fires at most once, because the handler nulls its field after invoking it. Unequip is
 * gated on the equip Evelius, and the switch-hands event waits for five qualifying switches.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class CommandEvents : MonoBehaviour
{
    [SerializeField] private UnityEvent m_pickupEvent;
    [SerializeField] private UnityEvent m_equipEvent;
    [SerializeField] private UnityEvent m_unequipEvent;
    [SerializeField] private UnityEvent m_lootEvent;
    [SerializeField] private UnityEvent m_switchHandsEvent;

    [SerializeField] private TutorialEvelius m_pickupEvelius;
    [SerializeField] private TutorialEvelius m_equipEvelius;
    [SerializeField] private TutorialEvelius m_lootEvelius;
    [SerializeField] private TutorialEvelius m_switchHandsEvelius;

    private Player m_player;
    private int m_juggleCount;

    private void Start()
    {
        // Every subscription below goes through m_player.Actions, so GameManager must already hold
        // a Player when Start runs.
        m_player = GameManager.Instance.Player;
        m_player.Utilities.Freeze();
        InitializeEvents();
    }

    private void InitializeEvents()
    {
        m_player.Actions.OnPickup += () =>
        {
            if (m_pickupEvelius != null && m_pickupEvelius.Appeared)
            {
                m_pickupEvent?.Invoke();
                // The handler stays subscribed, but with the field cleared, later pickups reach
                // only a null-conditional call that does nothing.
                m_pickupEvent = null;
            }
        };

        m_player.Actions.OnLoot += () =>
        {
            DebugX.Log($"OnLoot");
            if (m_lootEvelius != null && m_lootEvelius.Appeared)
            {
                m_lootEvent?.Invoke();
                m_lootEvent = null;
            }
        };

        m_player.Actions.OnEquip += () =>
        {
            if (m_equipEvelius != null && m_equipEvelius.Appeared)
            {
                m_equipEvent?.Invoke();
                m_equipEvent = null;
            }
        };
        m_player.Actions.OnUnequip += () =>
        {
            if (m_equipEvelius != null && m_equipEvelius.Appeared)
            {
                m_unequipEvent?.Invoke();
                m_unequipEvent = null;
            }
        };

        m_player.Actions.OnSwitchHands += () =>
        {
            if (m_switchHandsEvelius != null && m_switchHandsEvelius.Appeared)
            {
                m_juggleCount++;
                // The counter grows only while the switch-hands Evelius has appeared. The fifth
                // such switch fires the event, and later switches keep counting with no effect.
                if (m_juggleCount >= 5)
                {
                    m_switchHandsEvent?.Invoke();
                    m_switchHandsEvent = null;
                }
            }
        };
    }

}
