/*
 * On Start, gives the PivotParallaxElement on the same object random horizontal and vertical
 * speeds within the configured ranges. It then scales the object by how far those speeds fall from
 * the average of the ranges. Nothing happens if no such element exists.
 */
using UnityEngine;

public class PivotParallaxRandomizer : MonoBehaviour
{
    [SerializeField][MinMaxSlider(0.0f, 10.0f)] private Vector2 m_horizontalSpeedRange;
    [SerializeField][MinMaxSlider(0.0f, 10.0f)] private Vector2 m_verticalSpeedRange;

    [SerializeField] private float m_sizeParallaxDependency;
    private PivotParallaxElement m_parallax;


    protected virtual void Start()
    {
        DetermineParallaxSpeed();
        // Reads m_parallax, which DetermineParallaxSpeed sets, so it must run second.
        DetermineScale();
    }

    private void DetermineParallaxSpeed()
    {
        m_parallax = GetComponent<PivotParallaxElement>();
        
        if (m_parallax == null) return;

        m_parallax.HorizontalSpeed = Random.Range(m_horizontalSpeedRange.x, m_horizontalSpeedRange.y);
        m_parallax.VerticalSpeed = Random.Range(m_verticalSpeedRange.x, m_verticalSpeedRange.y);
    }

    private void DetermineScale()
    {
        if (m_parallax == null) return;

        Vector3 scale = gameObject.transform.localScale;
        
        // Average of all four range bounds. With ranges [1,3] and [1,3] this gives 2, so speeds of
        // 2.5 and 3 give an individual value of 0.75, and a dependency of 0.2 adds 0.15 to each
        // scale axis.
        float total = (m_horizontalSpeedRange.x + m_horizontalSpeedRange.y + m_verticalSpeedRange.x + m_verticalSpeedRange.y) / 4;
        float individual = (m_parallax.HorizontalSpeed + m_parallax.VerticalSpeed) / 2 - total;

        float sizeTorque = individual * m_sizeParallaxDependency;

        gameObject.transform.localScale = scale + new Vector3(sizeTorque, sizeTorque, sizeTorque);
    }
}
