/*
 * Base for traps. It holds shared state such as room, layer, trap spot and cleared flag, and
 * offers empty virtual hooks for subclasses to override.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine.Events;

public class Trap : MonoBehaviour
{
    public UnityEvent OnDismantle;
    public Room parentRoom;
    private bool m_cleared;
    public int LevelLayer { get; set; }
    public bool WalkNow { get; set; }
    public bool Cleared { get => m_cleared; set => m_cleared = value; }
    public bool Active { get; set; }
    public UseTrapSpot TrapSpot { get; set; }

    public bool activateOnStart = true;
    public FacingDirections InteractionDirection;


    public virtual void Awake()
    {
        // With activateOnStart left true, Activate runs during Awake, before any Start.
        if (activateOnStart)
        {
            Activate();
        }
    }

    public virtual void Dismantle()
    {
        Debug.Log(gameObject.name + " dismantled!");
        // Listeners run before m_cleared is set, so they still see Cleared as false.
        OnDismantle.Invoke();
        m_cleared = true;
    }

    public virtual void KillCompanion(Character _character, LevelElement _deathElement)
    {

    }

    public virtual void ToggleLayer(bool on)
    {

    }

    public virtual void Activate() { }

    public virtual void Deactivate() { }

    public virtual void AddPotionEffect(Status effect, float effectTime) { }
}
