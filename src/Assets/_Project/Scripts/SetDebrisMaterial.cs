/*
 * In a balcony room, gives the listed sprite and particle renderers the given material and passes
 * the balcony generator's projection amount into it. The amount is read once in Start, so later
 * changes on the generator are not picked up, and other room types leave the renderers untouched.
 */
using LuckyTower;
using LuckyTower.RoomGeneration;
using UnityEngine;

/// <summary>
/// sets the projection distance of the debris in the balcony room bigger than everything else
/// </summary>
public class SetDebrisMaterial : MonoBehaviour
{
    [SerializeField] private Material m_material;
    [SerializeField] private SpriteRenderer[] m_sprites = new SpriteRenderer[0];
    [SerializeField] private ParticleSystemRenderer[] m_particles = new ParticleSystemRenderer[0];
    private void Start()
    {
        if (GameManager.Instance.CurrentRoom.RoomType == RoomType.Balcony)
        {
            // The balcony segment must carry a BalconyGenerator for this lookup to succeed.
            float projection = SegmentManager.Instance.Balcony.GetComponent<BalconyGenerator>().ProjectionAmount;

            foreach (SpriteRenderer sprite in m_sprites)
            {
                sprite.material = m_material;

                // The shader needs a property named Balcony_Projection_Amount; otherwise SetFloat
                // has no visible effect.
                sprite.material.SetFloat("Balcony_Projection_Amount", projection);
            }

            foreach(ParticleSystemRenderer particleSystemRenderer in m_particles)
            {
                particleSystemRenderer.material = m_material;

                particleSystemRenderer.material.SetFloat("Balcony_Projection_Amount", projection);
            }
        }
    }
}
