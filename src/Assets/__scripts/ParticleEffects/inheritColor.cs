/*
 * Once, in Start, sets the start color of each listed particle system to this object's
 * SpriteRenderer color, so the particles match the sprite.
 */
using UnityEngine;

public class inheritColor : MonoBehaviour
{
    [SerializeField]
    ParticleSystem[] toRecolor;

    ParticleSystem ps;
    // Start is called before the first frame update
    void Start()
    {
        foreach (ParticleSystem part in toRecolor)
        {
            ps = part.GetComponent<ParticleSystem>();
            var main = ps.main;
            main.startColor = GetComponent<SpriteRenderer>().color;
        }
    }
}
