/*
 * Drives two trail particle systems so that a character's weapon swing trail matches the weapon
 * being held. Start finds the Character if none is assigned, then hooks one handler to both the
 * pickup and switch-hands actions. When the current weapon has an FxTrail, that handler calls
 * SetTrailLength after a delay. SetTrailLength sets both systems' trail width and local positions,
 * using GetCorrectOffset to pick a hand offset from the item's animation type.
 */
using LuckyTower;
using System;
using UnityEngine;
using UnityEngine.UI;
using LuckyTower.CharacterSystem;


public class TrailFX : MonoBehaviour
{


    [SerializeField] private ParticleSystem m_ps1;
    [SerializeField] private ParticleSystem m_ps2;

    public ParticleSystem Ps1
    {
        get { return m_ps1; }
    }
    public ParticleSystem Ps2
    {
        get { return m_ps2; }
    }


    [SerializeField]
    private Character m_character;

    /// <summary>
    /// Kept in a field so the same delegate instance is added to both action events.
    /// </summary>
    private Action m_pickupAction;

    private const float STANDARD_ATTACK_HAND_OFFSET = 0.831f;
    private const float POTION_ATTACK_STANDARD_OFFSET = 0.4f;
    private const float BULK_ATTACK_STANDARD_OFFSET = 0.451f;
    private const float TWOHANDED_ATTACK_STANDARD_OFFSET = 0.38f;

    private void Start()
    {
        if (m_character == null)
        {
            m_character = GetComponent<Character>();
        }

        m_pickupAction = () => 
        {
            if (m_character.Stats.CurrentWeapon.FxTrail != null)
            {
                // The delay reuses the potion offset constant, so the trail is resized 0.4 after
                // the pickup or hand switch is raised, not at once.
                StartCoroutine(UtilityFunctions.Wait(POTION_ATTACK_STANDARD_OFFSET,
                    () =>
                    {
                        SetTrailLength(m_character.Stats.CurrentWeapon);
                    }
                ));
            }
        };

         m_character.Actions.OnPickup        += m_pickupAction;
         m_character.Actions.OnSwitchHands   += m_pickupAction;
    }

    //sets the trail's length based on the weapons length
    public void SetTrailLength(Weapon weapon)
    {
        // Some logic for special trails
        if (weapon.FxTrail != null)
        {
            var trailModule1                = m_ps1.trails;
            trailModule1.widthOverTrail     = weapon.FxTrail.TrailSize;

            var trailModule2                = m_ps2.trails;
            trailModule2.widthOverTrail     = weapon.FxTrail.TrailSize;

            // Subtracting x times -1 adds the attachment offset, so with TrailLocalStart.x 0.5,
            // WeaponAttachmentOffset.x 0.2 and a Bulk item this gives 0.5 + 0.2 + 0.451 = 1.151.
            float offsetX                   = weapon.FxTrail.TrailLocalStart.x - weapon.WeaponAttachmentOffset.x * -1 + GetCorrectOffset(weapon.Item);
            // Only the parent of m_ps1 is shifted along x; both systems are then placed relative
            // to their own parents below.
            m_ps1.transform.parent.localPosition  = Vector3.right * offsetX;

            // the position of the weapon's tip + the correct offset for the hand holding the weapon
            float correctedPosX             = weapon.FxTrail.TrailSize / 2;
            // Half the trail width, so a TrailSize of 1.2 puts both systems at x 0.6.
            m_ps1.transform.localPosition   = new Vector3(correctedPosX, 0f, 0f);
            m_ps2.transform.localPosition   = new Vector3(correctedPosX, 0f, 0f);
            // Returning here keeps the weapon-length fallback below from overwriting the FxTrail
            // settings.
            return;
        }

        // Fallback to natural trail
        var trailModule3                = m_ps1.trails;
        // Without an FxTrail the weapon length itself becomes the trail width.
        trailModule3.widthOverTrail     = weapon.WeaponLength;

        var trailModule4                = m_ps2.trails;
        trailModule4.widthOverTrail     = weapon.WeaponLength;

        // the the weapons position + the correct offset for the hand holding the weapon
        m_ps1.transform.localPosition   = new Vector3( weapon.WeaponLength / 4f, -(weapon.WeaponLength / 4f), 0f);
        m_ps2.transform.localPosition   = new Vector3( weapon.WeaponLength / 4f, -(weapon.WeaponLength / 4f), 0f);
    }

    // gets the correct offset based on item type
    private float GetCorrectOffset(PickupItem item)
    {
        // Items with no animation sheet use the standard one-handed offset.
        if (item.AnimationSheet == null)
        {
            return STANDARD_ATTACK_HAND_OFFSET;
        }

        switch (item.AnimationSheet.AnimationType)
        {
            case ItemAnimationSheet.AnimationSheetType.None:
                return STANDARD_ATTACK_HAND_OFFSET;

            case ItemAnimationSheet.AnimationSheetType.Bulk:
                return BULK_ATTACK_STANDARD_OFFSET;

            case ItemAnimationSheet.AnimationSheetType.Potion:
                return POTION_ATTACK_STANDARD_OFFSET;

            case ItemAnimationSheet.AnimationSheetType.TwoHanded:
                return TWOHANDED_ATTACK_STANDARD_OFFSET;

            // Any animation type not listed here also falls back to the standard offset.
            default:
                return STANDARD_ATTACK_HAND_OFFSET;
        }
    }

    
}
