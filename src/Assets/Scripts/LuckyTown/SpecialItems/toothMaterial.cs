/*
 * Passes the balcony's projection amount to the materials of the tooth sprites; it is called from
 * an animation event.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using UnityEngine;

/// <summary>
/// Sets the material of the tooth via call of animation event.
/// </summary>
public class toothMaterial : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer[] toothSprites = null;

    public void SetToothMaterial()
    {
        // In rooms other than the balcony, nothing changes.
        if(GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
        {
            float balconyProgress = SegmentManager.Instance.Balcony.GetComponent<BalconyGenerator>().ProjectionAmount;

            foreach(SpriteRenderer t in toothSprites)
            {
                // Reading material gives each renderer its own material instance, and renderers
                // whose material lacks the property are skipped.
                if(t.material.HasProperty("Balcony_Projection_Amount"))
                {
                    t.material.SetFloat("Balcony_Projection_Amount", balconyProgress);
                }
               
            }
        }
    }
}
