/*
 * Sorts trigger entries into wall hits and player hits and raises the matching UnityEvent. Walls
 * are checked first, so a collider that matches both masks only counts as a wall.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A trigger area that reports what enters it: a character on the player layers (DetectPlayerEvent, with the
/// character's collider) or a wall (DetectWall). With no player layers set, any character counts.
/// </summary>
public class DetectPlayer : MonoBehaviour
{
    #region Serialized Fields
    [SerializeField] private LayerMask m_playerLayers;
    [SerializeField] private LayerMask m_wallLayers;
    [SerializeField] private UnityEvent<Collider2D> m_detectPlayerEvent = new UnityEvent<Collider2D>();
    [SerializeField] private UnityEvent m_detectWall = new UnityEvent();
    #endregion

    #region Properties
    public UnityEvent<Collider2D> DetectPlayerEvent => m_detectPlayerEvent;
    public UnityEvent DetectWall => m_detectWall;
    #endregion

    #region Unity Methods
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision == null)
        {
            return;
        }

        int layer = collision.gameObject.layer;

        // Layer test by bitmask: a collider on layer 8 matches when bit 1 << 8 = 256 is set in the
        // mask.
        if (m_wallLayers.value != 0 && (m_wallLayers.value & (1 << layer)) != 0)
        {
            m_detectWall?.Invoke();
            return;
        }

        bool isCharacter = collision.GetComponent<Character>() != null;
        bool onPlayerLayer = m_playerLayers.value != 0 && (m_playerLayers.value & (1 << layer)) != 0;
        // With a non-zero player mask the layer alone decides, whether or not a Character is
        // present. With an empty mask, only a Character on the collider's own GameObject counts.
        if (onPlayerLayer || (m_playerLayers.value == 0 && isCharacter))
        {
            m_detectPlayerEvent?.Invoke(collision);
        }
    }
    #endregion
}
