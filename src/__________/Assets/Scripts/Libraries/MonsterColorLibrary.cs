/*
 * Picks monster materials by tower segment id from weighted lists filled in the inspector. There
 * is one body list and one band list for each dungeon segment and for the cave, plus a separate
 * list for Laurin. The random getters pass the chosen list to
 * WeightedElement<Material>.GetRandomElement, while the default getter takes the first entry of a
 * body list. Every segment switch uses the same mapping: ids 1 to 4 select their own segment, 7
 * selects the cave, and any other id, such as 0 or 5, falls back to segment one.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;
using LuckyTower.Utilities;

[CreateAssetMenu(fileName = "MonsterColorLibrary", menuName = "Lucky Tower/Libraries/MonsterColorLibrary")]
public class MonsterColorLibrary : ScriptableObject
{
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterSegOneMaterials = new List<WeightedElement<Material>>();
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterBandSegOneMaterials = new List<WeightedElement<Material>>();

    [Space]
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterSegTwoMaterials = new List<WeightedElement<Material>>();
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterBandSegTwoMaterials = new List<WeightedElement<Material>>();

    [Space]
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterSegThreeMaterials = new List<WeightedElement<Material>>();
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterBandSegThreeMaterials = new List<WeightedElement<Material>>();

    [Space]
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterSegFourMaterials = new List<WeightedElement<Material>>();
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterBandSegFourMaterials = new List<WeightedElement<Material>>();

    [Space]
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterCaveMaterials = new List<WeightedElement<Material>>();

    [SerializeField]
    private List<WeightedElement<Material>> m_monsterBandCaveMaterials = new List<WeightedElement<Material>>();

    [Space]
    [SerializeField]
    private List<WeightedElement<Material>> m_monsterLaurinMaterials = new List<WeightedElement<Material>>();

    /// <summary>
    /// When SegmentManager.Instance.OverrideSegmentTwo is set, id 2 draws from the segment three
    /// list instead of its own, so SegmentManager.Instance must exist whenever this runs with id 2.
    /// </summary>
    public Material GetRandomMonsterMaterialBySegment(int segmentId)
    {
        switch (segmentId)
        {
            case 1:
                return WeightedElement<Material>.GetRandomElement(m_monsterSegOneMaterials, false);
            case 2:
                if (SegmentManager.Instance.OverrideSegmentTwo)
                {
                    return WeightedElement<Material>.GetRandomElement(m_monsterSegThreeMaterials, false);
                }
                return WeightedElement<Material>.GetRandomElement(m_monsterSegTwoMaterials, false);
            case 3:
                return WeightedElement<Material>.GetRandomElement(m_monsterSegThreeMaterials, false);
            case 4:
                return WeightedElement<Material>.GetRandomElement(m_monsterSegFourMaterials, false);
            case 7:
                return WeightedElement<Material>.GetRandomElement(m_monsterCaveMaterials, false);
            default:
                return WeightedElement<Material>.GetRandomElement(m_monsterSegOneMaterials, false);
        }
    }

    /// <summary>
    /// Returns the first entry's Element regardless of weight, so the order of each body list in
    /// the inspector decides the default. An empty list makes the indexer throw.
    /// </summary>
    public Material GetDefaultMonsterMaterialBySegment(int segmentId)
    {
        switch (segmentId)
        {
            case 1:
                return m_monsterSegOneMaterials[0].Element;
            case 2:
                if (SegmentManager.Instance.OverrideSegmentTwo)
                {
                    return m_monsterSegThreeMaterials[0].Element;
                }
                return m_monsterSegTwoMaterials[0].Element;
            case 3:
                return m_monsterSegThreeMaterials[0].Element;
            case 4:
                return m_monsterSegFourMaterials[0].Element;
            case 7:
                return m_monsterCaveMaterials[0].Element;
            default:
                return m_monsterSegOneMaterials[0].Element;
        }
    }

    /// <summary>
    /// Mirrors GetRandomMonsterMaterialBySegment on the band lists, including the segment two
    /// override. As a result, a body and a band picked for the same id and override state come from
    /// the same segment.
    /// </summary>
    public Material GetRandomMonsterBandMaterialBySegment(int segmentId)
    {
        switch (segmentId)
        {
            case 1:
                return WeightedElement<Material>.GetRandomElement(m_monsterBandSegOneMaterials, false);
            case 2:
                if (SegmentManager.Instance.OverrideSegmentTwo)
                {
                    return WeightedElement<Material>.GetRandomElement(m_monsterBandSegThreeMaterials, false);
                }
                return WeightedElement<Material>.GetRandomElement(m_monsterBandSegTwoMaterials, false);
            case 3:
                return WeightedElement<Material>.GetRandomElement(m_monsterBandSegThreeMaterials, false);
            case 4:
                return WeightedElement<Material>.GetRandomElement(m_monsterBandSegFourMaterials, false);
            case 7:
                return WeightedElement<Material>.GetRandomElement(m_monsterBandCaveMaterials, false);
            default:
                return WeightedElement<Material>.GetRandomElement(m_monsterBandSegOneMaterials, false);
        }
    }

    /// <summary>
    /// Ignores the segment entirely; Laurin always draws from its single list.
    /// </summary>
    public Material GetRandomLaurinMaterial()
    {
        return WeightedElement<Material>.GetRandomElement(m_monsterLaurinMaterials, false);
    }
}
