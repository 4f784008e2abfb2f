/*
 * Holds one armor instance's state for its ArmorItem asset. Initialize runs once, from Awake or
 * any earlier caller. It copies the item's armorValue, finds a sprite renderer and wires the child
 * ArmorSpecialItem's events. Setting CurrentArmorValue swaps the damage sprite, forwards the
 * damage to the owner's animator for some owners, and on a real change raises OnDetoriationChange
 * and plays particles.
 */
using System;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using static LuckyTower.LocaDatabase;
using UnityEngine;

public class Armor : MonoBehaviour
{
    public ArmorItem ArmorItem;
    [SerializeField] private SpriteRenderer m_spriteRenderer;
    [SerializeField] private ParticleSystem m_debrisParticles;
    [SerializeField] private Color m_armorColor;

    [SerializeField, ReadOnly] private int currentArmorValue;
    private bool m_initialized;
    
    public Character Owner { get; set; }
    public SpriteRenderer Renderer => this.m_spriteRenderer;
    public Action<bool> OnDestroyEvent;
    public Action OnEquipEvent;
    public Action OnUnequipEvent;
    public Action<int> OnDetoriationChange;

    public int CurrentArmorValue
    {
        get => currentArmorValue;
        set
        {
            if (this.m_spriteRenderer)
            {
                // A negative value is looked up as 0. A null sprite keeps the current one.
                this.m_spriteRenderer.sprite = this.ArmorItem.GetCurrentDamageSprite(value < 0 ? 0 : value) ??
                                               this.m_spriteRenderer.sprite;
            }

            if (this.Owner != null && Owner.Stats.CurrentArmorInstance == this)
            {
                // The animator is updated only when this is the owner's current armor and the
                // owner is Wanst, a companion or an enemy.
                if (this.Owner.CharacterName == Characters.Wanst || this.Owner.Stats.CharacterType == CharacterTypes.Companion || this.Owner.Stats.CharacterType == CharacterTypes.Enemy) 
                {
                    this.Owner.Components.Animator.ChangeArmorDamage(this.ArmorItem, value < 0 ? 0 : value);
                    
                }
            }
            
            //this is just because local multi (shared splitscreen display) does not have a character, but the same armor anim triggers
            if (currentArmorValue != value)
            {
                OnDetoriationChange?.Invoke(value);
                // Unowned armor whose value rises spawns the current player's equip particles as a
                // child of this object.
                if (this.Owner == null && value > currentArmorValue)
                {
                    Instantiate(Player.CurrentPlayer.Components.EquipArmorParticles, (Vector2)gameObject.transform.position, Quaternion.identity,
                    gameObject.transform);
                }
                
                // An owned armor with debris particles tints them m_armorColor and plays them on
                // any change, up or down.
                if (this.Owner != null && this.Owner.Components.ArmorDebris != null)
                {
                    var main = this.Owner.Components.ArmorDebris.main;
                    main.startColor = new ParticleSystem.MinMaxGradient(this.m_armorColor);
                    this.Owner.Components.ArmorDebris.Play();
                }
            }
            // The value is stored unclamped, so negatives persist even though the lookups above
            // clamp to 0.
            currentArmorValue = value;
        }
    }
    
    void Awake()
    {
        this.Initialize();
    }

    public void Initialize()
    {
        // This guard makes repeated calls harmless, so callers may initialize before Awake.
        if (this.m_initialized)
        {
            return;
        }
        
        this.currentArmorValue = this.ArmorItem.armorValue;

        if (this.m_spriteRenderer == null)
        {
            this.m_spriteRenderer = this.GetComponentInChildren<SpriteRenderer>();
        }

        this.GetComponentInChildren<LuckyTower.Items.ArmorSpecialItem>().InitializeEvents(this);
        this.m_initialized = true;
    }
}
