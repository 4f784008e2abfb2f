/*
 * Fades the trail's material colour from its starting colour to the serialized end colour over the
 * trail's own time, then destroys the object.
 */
using UnityEngine;

public class BananaFXTrail : MonoBehaviour
{
    TrailRenderer m_trailRenderer;
    Color m_startColor;
    [SerializeField] Color m_endColor;
    [SerializeField] Material m_mat;
    float m_time;

    void Start()
    {
        m_trailRenderer = GetComponent<TrailRenderer>();
        m_trailRenderer.material = m_mat;
        m_startColor = m_trailRenderer.material.color;
    }

    void Update()
    {
        m_time += Time.deltaTime;
        Color r = Color.Lerp(m_startColor, m_endColor, m_time / m_trailRenderer.time);
        m_trailRenderer.material.color = r;

        // Lerp clamps at 1, so with a trail time of 0.5 s the exact end colour is reached after
        // 0.5 s; only an end colour with alpha 0 leads here.
        if (m_trailRenderer.material.color.a == 0)
        {
            Destroy(gameObject);
        }
    }
}
