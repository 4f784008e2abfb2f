/*
 * Fills a box area with copies of a stair prefab at start, one per row, stacked upward at a fixed
 * vertical spacing. Each copy is placed at a randomly picked column across the box width. The row
 * count comes from the box height and the spacing, and the stair width keeps every copy inside the
 * box edges.
 */
using UnityEngine;

public class PathGenerator : MonoBehaviour
{
    [Header("Required Components")]
    [SerializeField] private GameObject m_stairsPrefab;
    [SerializeField] private BoxCollider2D m_spawnArea;

    [Header("Customizable")]
    [SerializeField] private float m_stairsOffsetY;
    [SerializeField] private int m_columns = 3;

    private float m_width;
    private float m_height;

    private float m_stairsWidth;
    private int m_rows;

    private void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        m_width = m_spawnArea.bounds.size.x;
        m_height = m_spawnArea.bounds.size.y;

        m_stairsWidth = m_stairsPrefab.GetComponentInChildren<SpriteRenderer>().bounds.size.x;

        // Divides the height by the spacing, subtracts a half and rounds: a height of 10 and a
        // spacing of 3 give round(2.83) = 3 rows.
        m_rows = (int)Mathf.Round(m_height / m_stairsOffsetY - 0.5f);

        GeneratePath();
    }

    private void GeneratePath()
    {
        Vector2 bottomLeft = new Vector2(m_spawnArea.transform.position.x - m_spawnArea.bounds.size.x / 2, m_spawnArea.transform.position.y - m_spawnArea.bounds.size.y / 2);
        Vector2 bottomRight = new Vector2(m_spawnArea.transform.position.x + m_spawnArea.bounds.size.x / 2, m_spawnArea.transform.position.y - m_spawnArea.bounds.size.y / 2);

        for (int i = 0; i < m_rows; i++)
        {
            GameObject stairs = Instantiate(m_stairsPrefab);
            stairs.transform.SetParent(m_spawnArea.transform);
            // Each row is centred in its band: with a spacing of 3, the copies sit 1.5, 4.5 and
            // 7.5 above the bottom edge.
            stairs.transform.position = new Vector3(CalcRandomXPos(bottomLeft.x + m_stairsWidth / 2, bottomRight.x - m_stairsWidth / 2, m_columns), (m_stairsOffsetY / 2) + bottomLeft.y + i * m_stairsOffsetY, 0);
        }
    }

    private float CalcRandomXPos(float startPos, float endPos, int amountofPositions)
    {
        int randomPos = Random.Range(0, amountofPositions);

        if (randomPos == 0)
        {
            return startPos;
        }
        else if (randomPos == amountofPositions)
        {
            return endPos;
        }

        // Columns are spaced evenly from startPos to endPos: 3 columns between 0 and 4 put index 1
        // at 0 + 4 / 2 * 1 = 2.
        return (startPos + (endPos - startPos) / (amountofPositions - 1) * randomPos);
    }
}
