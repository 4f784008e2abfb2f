/*
 * Runtime helmet that tracks its current armor. Each change of armor updates the damage sprite,
 * the owner's animator for some character types and listeners of the deterioration event.
 * Initialize runs once, from Awake or earlier by a caller. It loads full armor from HelmetItem and
 * hands itself to the child HelmetSpecialItem.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using System;
using UnityEngine;

public class Helmet : MonoBehaviour
{
    public HelmetItem HelmetItem;

    public Character Owner { get; set; }
    public SpriteRenderer Renderer => m_spriteRenderer;
    public int CurrentArmorValue
    {
        get => currentArmorValue;
        set
        {
            if (m_spriteRenderer)
            {
                // Negative armor is shown as 0. When no damage sprite exists, the current sprite
                // is kept.
                m_spriteRenderer.sprite = HelmetItem.GetCurrentDamageSprite(value < 0 ? 0 : value) ?? m_spriteRenderer.sprite;
            }

            if (Owner != null && Owner.Stats.CurrentHelmetInstance == this)
            {
                if (Owner.CharacterName == LocaDatabase.Characters.Wanst || Owner.Stats.CharacterType == CharacterTypes.Companion || Owner.Stats.CharacterType == CharacterTypes.Enemy)
                {
                    Owner.Components.Animator.ChangeHelmetDamage(HelmetItem, value < 0 ? 0 : value);
                }
            }

            if (currentArmorValue != value)
            {
                OnDetoriationChange?.Invoke(value);
                // Particles only appear for an unowned helmet gaining armor, e.g. 1 to 2 while
                // lying on the ground.
                if (Owner == null && value > currentArmorValue)
                {
                    Instantiate(Player.CurrentPlayer.Components.EquipArmorParticles, (Vector2)gameObject.transform.position, Quaternion.identity, gameObject.transform);
                }
            }

            // The raw value is stored, including negatives; only the sprite and animator see it
            // clamped.
            currentArmorValue = value;
        }
    }

    [SerializeField] private SpriteRenderer m_spriteRenderer;

    private int currentArmorValue;
    private bool m_initialized;

    public Action OnDestroyEvent;
    public Action OnEquipEvent;
    public Action OnUnequipEvent;
    public Action<int> OnDetoriationChange;

    private void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (m_initialized)
        {
            return;
        }

        // Sets the field directly, so this first fill raises no event and swaps no sprite.
        currentArmorValue = HelmetItem.armorValue;
        if (m_spriteRenderer == null)
        {
            m_spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }
        // Expects a HelmetSpecialItem somewhere among the children.
        GetComponentInChildren<HelmetSpecialItem>().InitializeEvents(this);
        m_initialized = true;
    }

    public void DestoryHelmet()
    {
        // Listeners run before Destroy, while the helmet still exists.
        OnDestroyEvent?.Invoke();
        Destroy(gameObject);
    }
}
