/*
 * Drives a trail's material colour. Once FadeOut is called, it blends from the material's starting
 * colour to m_endColor over five seconds and then destroys the parent. Once OnStairs is called, it
 * mirrors itself to follow the parent's facing.
 */
using UnityEngine;

/// <summary>
/// a trail that mirrors itself on stairs and fades out before destroying its parent
/// </summary>
public class SnailTrailFX : MonoBehaviour
{
    private TrailRenderer m_trailRenderer;
    private Color m_startColor;
    [SerializeField]
    private Color m_endColor;

    [SerializeField]
    private Material m_mat;

    private float m_time;

    bool fadeOut = false;

    bool onStairs = false;


    // Start is called before the first frame update
    void Start()
    {
        m_trailRenderer = GetComponent<TrailRenderer>();

        m_trailRenderer.material = m_mat;

        m_startColor = m_trailRenderer.material.color;

    }

    // Update is called once per frame
    void Update()
    {
        if (onStairs)
        {
            // Any parent x scale below 1 mirrors the trail, exactly 1 restores it, and larger
            // values leave it as it is.
            if (transform.parent.transform.localScale.x < 1f)
            {
                transform.localScale = new Vector3(-1,1,1);
            }
            if (transform.parent.transform.localScale.x == 1f)
            {
                transform.localScale = new Vector3(1, 1, 1);
            }
        }

        if (fadeOut)
        {
            m_time += Time.deltaTime;

            // The blend factor is elapsed seconds over 5, and Lerp clamps it to 1, so after 2.5 s
            // the colour is halfway and from 5 s on it equals m_endColor.
            var color = Color.Lerp(m_startColor, m_endColor, m_time / 5);

            m_trailRenderer.material.color = color;

            // The parent is destroyed only if m_endColor has zero alpha; otherwise the trail stays
            // at the end colour.
            if (m_trailRenderer.material.color.a == 0)
            {
                Destroy(gameObject.transform.parent.gameObject);
            }
        }


    }

    

    public void FadeOut() {
        fadeOut = true;
    }

    public void OnStairs() {
        onStairs = true;
    }

}
