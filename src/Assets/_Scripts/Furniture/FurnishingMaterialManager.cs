/*
 * When it starts, picks a material from the game manager's monster colour library and hands it to
 * a ReplaceColor component on the same object as its only variant, then has ReplaceColor apply it.
 * Laurin-flagged objects get a Laurin material regardless of location. Every other object needs an
 * enclosing Room, whose SegmentID selects a band, band-member default or random monster material.
 * If either ReplaceColor or the Room is missing, the material is left untouched.
 */
using LuckyTower.RoomGeneration;
using UnityEngine;

public class MonsterColorManager : MonoBehaviour
{
    [SerializeField] bool m_laurin;
    [SerializeField] bool m_monsterBand;
    [SerializeField] bool m_monsterBandMember;

    void Start()
    {
        ReplaceColor replaceColorScript = GetComponent<ReplaceColor>();

        if (replaceColorScript == null)
            return;
        //Laurin teal color
        if(m_laurin)
        {
            replaceColorScript.MaterialVariants = new Material[] { LuckyTower.GameManager.Instance.MonsterColorLibrary.GetRandomLaurinMaterial() };
        }
        //all other monsters
        else
        {
            Room parentRoom = GetParentRoom(this.gameObject);

            if (parentRoom == null)
                return;

            // The band flag is checked before the band-member flag, so band wins when both are
            // set. With neither set, the object gets a random monster material.
            if(m_monsterBand)
                replaceColorScript.MaterialVariants = new Material[] { LuckyTower.GameManager.Instance.MonsterColorLibrary.GetRandomMonsterBandMaterialBySegment(parentRoom.SegmentID) };
            else if(m_monsterBandMember)
                replaceColorScript.MaterialVariants = new Material[] { LuckyTower.GameManager.Instance.MonsterColorLibrary.GetDefaultMonsterMaterialBySegment(parentRoom.SegmentID) };
            else
                replaceColorScript.MaterialVariants = new Material[] { LuckyTower.GameManager.Instance.MonsterColorLibrary.GetRandomMonsterMaterialBySegment(parentRoom.SegmentID) };
        }

        replaceColorScript.RandomizeMaterial(-1);
    }

    /// <summary>
    /// The search begins at the object itself and walks up the hierarchy. It returns the nearest
    /// Room found, or null after the root.
    /// </summary>
    Room GetParentRoom(GameObject gameObject)
    {
        // Check if current object has the Room component
        if (gameObject.GetComponent<Room>())
        {
            return gameObject.GetComponent<Room>();
        }
        // If this is not the end of the recursion call upwards and see if the next parent has the Room component
        else if (gameObject.transform.parent != null)
        {
            return GetParentRoom(gameObject.transform.parent.gameObject);
        }

        // No parent holds a Room component
        return null;
    }
}
