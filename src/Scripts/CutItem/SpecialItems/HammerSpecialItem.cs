/*
 * A hammer item that repairs what it hits by one point, trying armor first, then a helmet, then a
 * shield among the hit item's children. It stops after the first repair. Each repair spawns a
 * particle effect attached to the hit item, scaled to its size and kept upright until it finishes,
 * then destroyed.
 */
using LuckyTower;
using LuckyTower.Items;
using UnityEngine;

public class HammerSpecialItem : SpecialItem
{
    [SerializeField] private ParticleSystem m_repairEffectParticles = null;

    protected override void ItemHit(PickupItem item)
    {
        // armor
        if (item.TryGetComponent(out Armor armor))
        {
            // Repairs only items flagged as hammerable and below their full armorValue; a full or
            // unhammerable armor falls through to the helmet and shield checks. For example, armor
            // at 2 of 3 goes to 3 and the method returns.
            if (armor.ArmorItem.CanBeHammered && armor.CurrentArmorValue < armor.ArmorItem.armorValue)
            {
                armor.CurrentArmorValue += 1;
                PlayRepairEffects(item);
                return;
            }
        }
        // helmet
        if (item.TryGetComponent(out Helmet helmet))
        {
            if (helmet.HelmetItem.CanBeHammered && helmet.CurrentArmorValue < helmet.HelmetItem.armorValue)
            {
                helmet.CurrentArmorValue += 1;
                PlayRepairEffects(item);
                return;
            }
        }
        // shield
        var shield = item.GetComponentInChildren<ShieldSpecialItem>();
        // Shields need no hammerable flag and are capped at StartValue instead.
        if (shield != null && shield.Value < shield.StartValue)
        {
            shield.Value += 1;
            PlayRepairEffects(item);
        }
    }

    private void PlayRepairEffects(PickupItem item)
    {
        if (m_repairEffectParticles == null)
        {
            return;
        }

        ParticleSystem repairParticleSystem = Instantiate(m_repairEffectParticles, item.ImpactFxTarget.position, Quaternion.identity);

        // Parented to the hit item so the effect follows it.
        repairParticleSystem.transform.SetParent(item.transform);

        // A size with no case here keeps the prefab's scale.
        switch ((PickupItem.SizeSteps)item.Size)
        {
            case PickupItem.SizeSteps.Tiny:
                {
                    repairParticleSystem.transform.localScale *= 0.4f;
                    break;
                }
            case PickupItem.SizeSteps.Small:
                {
                    repairParticleSystem.transform.localScale *= 0.6f;
                    break;
                }
            case PickupItem.SizeSteps.Medium:
                {
                    repairParticleSystem.transform.localScale *= 0.8f;
                    break;
                }
            case PickupItem.SizeSteps.Big:
                {
                    repairParticleSystem.transform.localScale *= 1f;
                    break;
                }
            case PickupItem.SizeSteps.SuperBig:
                {
                    repairParticleSystem.transform.localScale *= 1.2f;
                    break;
                }
            case PickupItem.SizeSteps.UltraCrazyMegaBig:
                {
                    repairParticleSystem.transform.localScale *= 1.3f;
                    break;
                }
        }

        repairParticleSystem.Play();

        StartCoroutine(UpdateRepairEffects(repairParticleSystem));
    }

    private System.Collections.IEnumerator UpdateRepairEffects(ParticleSystem repairParticleSystem)
    {
        while (repairParticleSystem.isPlaying)
        {
            // Resets the rotation every frame so the effect stays upright while the parent item
            // rotates.
            repairParticleSystem.transform.rotation = Quaternion.identity;

            yield return null;
        }

        Destroy(repairParticleSystem.gameObject);
    }
}
