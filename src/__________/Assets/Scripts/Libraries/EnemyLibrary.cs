/*
 * Supplies the Character references for the monster, the cave monster and several named
 * characters. It also holds one EquipmentConfig per dungeon segment and one for the cave.
 * GetMonsterBySegment links the two by choosing a monster and writing the matching equipment into
 * its stats before returning it.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyLibrary", menuName = "Lucky Tower/Libraries/EnemyLibrary")]
public class EnemyLibrary : ScriptableObject
{
    [SerializeField]
    private Character m_monster;

    [SerializeField]
    private Character m_monsterCave;

    [SerializeField]
    private Character m_gambler;

    [SerializeField]
    private Character m_goozzerella;

    [SerializeField]
    private Character m_witch;

    [SerializeField]
    private Character m_wizard;

    [SerializeField]
    private Character m_ginger;

    [Space]
    [SerializeField]
    private EquipmentConfig m_segmentOneEquipment;
    [SerializeField]
    private EquipmentConfig m_segmentTwoEquipment;
    [SerializeField]
    private EquipmentConfig m_segmentThreeEquipment;
    [SerializeField]
    private EquipmentConfig m_segmentFourEquipment;
    [SerializeField]
    private EquipmentConfig m_caveEquipment;

    public Character Monster => m_monster;
    public Character MonsterCave => m_monsterCave;
    public Character Gambler => m_gambler;
    public Character Goozzerella => m_goozzerella;
    public Character Witch => m_witch;
    public Character Wizard => m_wizard;
    public Character Ginger => m_ginger;

    /// <summary>
    /// DungeonOne to DungeonFour all return m_monster and differ only in the EquipmentConfig
    /// written to it; for example, DungeonThree gives m_monster with m_segmentThreeEquipment. Cave
    /// returns m_monsterCave with m_caveEquipment. Any other segment returns m_monster without
    /// writing a config, so it carries whichever one it already holds.
    /// </summary>
    public Character GetMonsterBySegment(SegmentManager.TowerSegment segment)
    {
        Character character;
        switch (segment)
        {
            case SegmentManager.TowerSegment.DungeonOne:
                character = m_monster;
                character.Stats.EquipmentConfig = m_segmentOneEquipment;
                break;
            case SegmentManager.TowerSegment.DungeonTwo:
                character = m_monster;
                character.Stats.EquipmentConfig = m_segmentTwoEquipment;
                break;
            case SegmentManager.TowerSegment.DungeonThree:
                character = m_monster;
                character.Stats.EquipmentConfig = m_segmentThreeEquipment;
                break;
            case SegmentManager.TowerSegment.DungeonFour:
                character = m_monster;
                character.Stats.EquipmentConfig = m_segmentFourEquipment;
                break;
            case SegmentManager.TowerSegment.Cave:
                character = m_monsterCave;
                character.Stats.EquipmentConfig = m_caveEquipment;
                break;
            default:
                character = m_monster;
                break;
        }
        return character;
    }
}
