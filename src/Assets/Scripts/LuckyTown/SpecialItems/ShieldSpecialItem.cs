/*
 * Tracks a shield's durability and keeps the player's current-shield reference in step with where
 * the shield is held. When Value drops, the sprite changes through m_damageSteps, and at zero the
 * shield breaks into debris pieces. Picking it up registers for hand switches unless
 * m_blockBackHand is set, so a shield moved to the second hand stops counting as the current
 * shield.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script for shields items.
/// </summary>

public class ShieldSpecialItem : SpecialItem
{
    [SerializeField]
    private bool        m_blockBackHand     = false;
    [SerializeField]
    private int     m_startValue;
    [SerializeField]
    private Sprite[]    m_damageSteps;

    [SerializeField]
    private List<GameObject>    m_destroyedShield;

    [SerializeField]
    private ParticleSystem      m_debris;

    /// <summary>
    /// Wraps SwitchHands in one delegate instance so the same handler can be both added to and
    /// removed from the player's event.
    /// </summary>
    private System.Action OnSwitchHands;
    private int m_curValue = 0;
    public int Value
    {
        get 
        {
            return m_curValue;
        }  
        set
        {
            // Debris plays only when the value drops but the shield survives; a hit that takes it
            // to zero or below goes straight to DestroyShield.
            if(value < m_curValue && value > 0)
            {
                m_debris.Play();
            }
            m_curValue = value;
            if(m_curValue <= 0)
            {
                DestroyShield();
            }
            else
            {

                // The index is round(cur / start * length) - 1, clamped to the array. For example,
                // a start of 10 with 4 sprites gives index 3 at 10, index 1 at 5 and index 0 at 1,
                // where 0.4 rounds to 0 and the result of -1 is clamped up.
                ParentItem.Renderer.sprite = m_damageSteps[Mathf.Clamp(Mathf.RoundToInt(((float)m_curValue / (float)m_startValue) * m_damageSteps.Length) - 1, 0, m_damageSteps.Length - 1)];
            }
        }
    }

    public int StartValue
    {
        get
        { return m_startValue; }
        set
        { m_startValue = value; }
    }

    /// <summary>
    /// Register to event that disables blocking when it is in the second hand.
    /// </summary>
    public override void InitializeSpecialItem()
    {
        base.InitializeSpecialItem();

        // Durability starts full whenever the item is initialized.
        m_curValue = m_startValue;

        OnSwitchHands += (() => { SwitchHands(); });
    }

    protected override void Pickup()
    {
        base.Pickup();

        Player.CurrentPlayer.Stats.CurrentShield = this;

        if(!m_blockBackHand)
        {
            Player.CurrentPlayer.Actions.OnSwitchHands += OnSwitchHands;        
        }
    }

    protected override void Drop(bool addRandomVector)
    {       
        base.Drop(addRandomVector);

        // The shield state is cleared only when the item actually dropped is this shield.
        if(Player.CurrentPlayer.Stats.LastDroppedItem != ParentItem)
        {
            return;
        }

        Player.CurrentPlayer.Stats.CurrentShield =  null;

        if (!m_blockBackHand)
        {
            Player.CurrentPlayer.Actions.OnSwitchHands -= OnSwitchHands;
        }        
    }
    /// <summary>
    /// Swith between shield sides - left and right.
    /// </summary>
    protected void SwitchHands()
    {
        // Moved to the second hand, the shield is no longer the active shield; back in the weapon
        // slot, it becomes active again.
        if (Player.CurrentPlayer.Stats.ItemInSecondHand != null &&
            Player.CurrentPlayer.Stats.ItemInSecondHand == ParentItem)
        {
			Player.CurrentPlayer.Stats.CurrentShield =  null;
		} 

        else if (Player.CurrentPlayer.Stats.WeaponItem != null &&
			Player.CurrentPlayer.Stats.WeaponItem == ParentItem)
        {
            Player.CurrentPlayer.Stats.CurrentShield = this;
        }

	}

    /// <summary>
    /// Destroy the shield instantiate broken earts.
    /// </summary>
    private void DestroyShield()
    {
        DebugX.Log($"Destroy {m_destroyedShield.Count}", DebugX.Team.All);
        Vector3 startPos = transform.position;

        Vector2 direction = Vector2.zero;

        int axis          = 0;

        foreach(GameObject g in m_destroyedShield)
        {
            Rigidbody2D spawn = Instantiate(g, startPos, Quaternion.identity, GameManager.Instance.CurrentRoom.transform ).GetComponent<Rigidbody2D>();
            spawn.AddForce(direction * spawn.mass * 50);
            spawn.AddTorque(UnityEngine.Random.Range(0.5f, 1f) * axis * spawn.mass);
            DebugX.Log("Spawn",DebugX.Team.All, spawn.gameObject);
        }

        // Empties whichever hand held the shield before the parent item is destroyed.
        if(Player.CurrentPlayer.Stats.ItemInSecondHand == ParentItem)
        {
			Player.CurrentPlayer.Actions.ResetSecondHand();
		}
		else
		{
			Player.CurrentPlayer.Actions.EquipWeapon(null);
		}

		Player.CurrentPlayer.Stats.CurrentShield = null;

        Player.CurrentPlayer.Actions.OnSwitchHands -= OnSwitchHands;

        Destroy(ParentItem.gameObject);
    }

    public void DestroyShieldDestroyed()
    {
        Destroy(this.gameObject);
    }
}
