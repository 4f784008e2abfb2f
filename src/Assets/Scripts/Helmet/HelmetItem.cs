/*
 * Asset holding a helmet type's prefab, sprites, flags and maximum armor. It also maps a current
 * armor value to a damage sprite.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewHelmet", menuName = "Lucky Tower/Helmet", order = 1)]
public class HelmetItem : ScriptableObject
{
    public GameObject HelmetObject;
    public bool CanBeHammered { get => m_canBeHammered; }
    [SerializeField] private bool m_canBeHammered;
    [HideInInspector] public int HealthWhenDropped;
    [HideInInspector] public float MovementMultiplier;
    [Header("Animation related")]
    [SerializeField] private string hatSpriteName;
    public Sprite HelmetMonsterSpriteMask;
    public string HatSprite => hatSpriteName;
    [SerializeField] private Sprite[] damageSprites;
    public int HelmetDamageStates
    {
        get
        {
            return damageSprites != null ? damageSprites.Length : 0;
        }
    }
    [SerializeField] private List<GameObject> m_destroyedHelmets;
    public List<GameObject> DestroyedHelmet => m_destroyedHelmets;

    [Header("Other")]
    [SerializeField] private bool m_fullCover;
    public bool FullCover => m_fullCover;
    [SerializeField] private bool m_prio;
    public bool Prio { get => m_prio; set => m_prio = value; }

    [Header("Settings")]
    public int armorValue = 1;

    public Sprite GetCurrentDamageSprite(int currentArmorValue)
    {
        if (damageSprites == null || damageSprites?.Length == 0)
        {
            return null;
        }
        // Maps the armor fraction to a 0-based sprite index clamped to the array. Example:
        // armorValue 4 with 3 sprites; armor 3 gives round(2.25)−1 = 1, armor 4 gives 2, and armor
        // 0 gives −1, clamped to 0.
        var i = Mathf.RoundToInt((float)currentArmorValue / armorValue * damageSprites.Length) - 1;
        i = i < 0 ? 0 : i;
        return damageSprites[i > damageSprites.Length - 1 ? damageSprites.Length - 1 : i];
    }

    public int GetCurrentDamageSpriteIndex(int currentArmorValue)
    {
        if (damageSprites == null || damageSprites?.Length == 0)
        {
            return 0;
        }
        // Same mapping as a 1-based index clamped to 1..length. It returns 0 only when there are
        // no sprites.
        var i = Mathf.RoundToInt((float)currentArmorValue / armorValue * damageSprites.Length);
        i = i < 1 ? 1 : i;
        return i <= damageSprites.Length ? i : damageSprites.Length;
    }
}
