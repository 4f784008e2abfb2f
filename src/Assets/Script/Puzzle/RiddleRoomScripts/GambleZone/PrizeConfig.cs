/*
 * Asset created from the editor menu that holds three weighted prize tables for the gamble puzzle:
 * easy, medium and hard.
 */
using LuckyTower;
using LuckyTower.Utilities;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Prize Config", menuName = "Lucky Tower/Prize Configuration", order = 0)]
public class PrizeConfig : ScriptableObject
{
    [SerializeField]List<WeightedElement<PickupItem>> m_easyPrize = new List<WeightedElement<PickupItem>>();
    [SerializeField]List<WeightedElement<PickupItem>> m_mediumPrize = new List<WeightedElement<PickupItem>>();
    [SerializeField]List<WeightedElement<PickupItem>> m_hardPrize = new List<WeightedElement<PickupItem>>();

    /// <summary>
    /// The properties return the serialized lists themselves, so changes made through them alter
    /// the asset's lists.
    /// </summary>
    public List<WeightedElement<PickupItem>> EasyPrize => m_easyPrize;
    public List<WeightedElement<PickupItem>> MediumPrize => m_mediumPrize;
    public List<WeightedElement<PickupItem>> HardPrize => m_hardPrize;
}
