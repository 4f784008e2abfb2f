/*
 * Asset holding weighted pools of armors, helmets, easy weapons and tough weapons, plus roll
 * chances between 0 and 1 for each category. The list properties strip the weights and build a new
 * list on each read, while the GetRandom methods pick from the raw weighted pools. The
 * probabilities are only stored and exposed here; none of the random methods reads them.
 */
using LuckyTower.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Equipment Configuration", menuName = "Lucky Tower/Equipment Configuration", order = 0)]
public class EquipmentConfig : ScriptableObject
{

    /// <summary>
    /// Each entry wraps an item in WeightedElement, and the GetRandom methods choose from these
    /// wrapped lists.
    /// </summary>
    [SerializeField] private List<WeightedElement<ArmorItem>> m_armors = new List<WeightedElement<ArmorItem>>();
    [SerializeField] private List<WeightedElement<HelmetItem>> m_helmets = new List<WeightedElement<HelmetItem>>();
    [SerializeField] private List<WeightedElement<Weapon>> m_easyWeapons = new List<WeightedElement<Weapon>>();
    [SerializeField] private List<WeightedElement<Weapon>> m_toughWeapons = new List<WeightedElement<Weapon>>();
    [Range(0f, 1f)] [SerializeField] private float m_armorProbability;
    [Range(0f, 1f)] [SerializeField] private float m_helmetProbability;
    [Range(0f, 1f)] [SerializeField] private float m_easyWeaponsProbability;
    [Range(0f, 1f)] [SerializeField] private float m_toughWeaponsProbability;
    /// <summary>
    /// The evade chance has no pool; it is only exposed through EvadeProbability.
    /// </summary>
    [Range(0f, 1f)] [SerializeField] private float m_evadeProbability;

    /// <summary>
    /// Builds a fresh list on every read, so editing the result leaves the asset unchanged, and
    /// each read allocates.
    /// </summary>
    public List<ArmorItem> Armors { get => m_armors.Select(a => a.Element).ToList(); }
    public List<HelmetItem> Helmets { get => m_helmets.Select(h => h.Element).ToList(); }
    public List<Weapon> EasyWeapons { get => m_easyWeapons.Select(w => w.Element).ToList(); }
    public List<Weapon> ToughWeapons { get => m_toughWeapons.Select(w => w.Element).ToList(); }
    public float ArmorProbability => m_armorProbability;
    public float HelmetProbability => m_helmetProbability;
    public float EasyWeaponsProbability => m_easyWeaponsProbability;
    public float ToughWeaponsProbability => m_toughWeaponsProbability;
    public float EvadeProbability => m_evadeProbability;

    public ArmorItem GetRandomArmor()
    {
        return WeightedElement<ArmorItem>.GetRandomElement(m_armors, false);
    }

    public HelmetItem GetRandomHelmet()
    {
        return WeightedElement<HelmetItem>.GetRandomElement(m_helmets, false);
    }

    public Weapon GetRandomEasyWeapon()
    {
        return WeightedElement<Weapon>.GetRandomElement(m_easyWeapons, false);
    }

    public Weapon GetRandomToughWeapon()
    {
        return WeightedElement<Weapon>.GetRandomElement(m_toughWeapons, false);
    }

}
