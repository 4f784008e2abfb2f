/*
 * Describes an armor as an asset: its type, whether it can be hammered, its full armorValue, the
 * sprites and names used for animation, the damage sprites and the destroyed variants. The two
 * methods map a current armor value onto the damage sprites in proportion to armorValue.
 */
using System.Collections.Generic;
using LuckyTower.Items;
using UnityEngine;

[CreateAssetMenu(fileName = "NewArmor", menuName = "Lucky Tower/Armor", order = 1)]
public class ArmorItem : ScriptableObject
{
    public enum ArmorTypes
    {
        NonSolid,
        Solid,
        Nude
    }

    public GameObject ArmorObject;

    [SerializeField] private ArmorTypes m_armorType;
    [SerializeField] private bool m_canBeHammered;
    [Header("Settings")] 
    public int armorValue = 1;
    /// <summary>
    /// Hidden from the Inspector, so these are set only from code.
    /// </summary>
    [HideInInspector] public int HealthWhenDropped = 0;
    [HideInInspector] public float MovementMultiplier = 0;

    [Header("Animation related")]
    [SerializeField] private string bodySpriteName;
    [SerializeField] private string shoulderPieceName;
    [SerializeField] private bool wearTrousers = true;
    [SerializeField] private bool armorOverFace = false;
    [SerializeField] private Sprite m_bodySkinSprite;
    [SerializeField] private Sprite m_neckSprite;
    [SerializeField] private Sprite[] damageSprites;    
    [SerializeField] private List<GameObject> m_destroyedArmors;
    [SerializeField] private bool m_prio = false;

    public ArmorTypes ArmorType => this.m_armorType;
    public bool CanBeHammered => this.m_canBeHammered;
    public string BodySprite => this.bodySpriteName;
    public string ShoulderPiece => this.shoulderPieceName;
    public bool WearTrousers => this.wearTrousers;
    public bool ArmorOverFace => this.armorOverFace;
    public Sprite BodySkinSprite => m_bodySkinSprite;
    public Sprite NeckSprite => m_neckSprite;

    /// <summary>
    /// Counts 0 when no damage sprites are assigned.
    /// </summary>
    public int ArmorDamageStates => damageSprites?.Length ?? 0;

    public List<GameObject> DestroyedArmors => m_destroyedArmors;

    public bool Prio
    {
        get => m_prio;
        set => m_prio = value;
    }

    /// <summary>
    /// The index is round(current / armorValue × count) − 1, clamped to the array. With armorValue
    /// 4 and 3 sprites, 3 gives round(2.25) − 1 = 1, 1 gives round(0.75) − 1 = 0, and 0 clamps up
    /// to 0.
    /// </summary>
    public Sprite GetCurrentDamageSprite(int currentArmorValue)
    {
        if (damageSprites == null || damageSprites?.Length == 0)
        {
            return null;
        }
        
        var index = Mathf.RoundToInt((float) currentArmorValue / this.armorValue * damageSprites.Length) - 1;
        index = index < 0 ? 0 : index;
        return damageSprites[(index > damageSprites.Length - 1 ? damageSprites.Length - 1 : index)];
    }

    /// <summary>
    /// Uses the same ratio without the −1 and clamps it to 1..count, giving a 1-based state. With
    /// armorValue 4 and 3 sprites, 3 gives 2 and 1 gives 1. It returns 0 only when there are no
    /// sprites.
    /// </summary>
    public int GetCurrentDamageSpriteIndex(int currentArmorValue)
    {
        if (damageSprites == null || damageSprites?.Length == 0)
        {
            return 0;
        }
        var index = Mathf.RoundToInt((float) currentArmorValue / this.armorValue * damageSprites.Length);

        index = index < 1 ? 1 : index;
        return index <= damageSprites.Length ? index : damageSprites.Length;
    }
}
