/*
 * Holds four video clips assigned in the inspector: the exploding tower and its loop, a bubble
 * transition and the attract mode. Each is returned through a read-only property.
 */
using UnityEngine;
using UnityEngine.Video;

[CreateAssetMenu(fileName = "VideoLibrary", menuName = "Lucky Tower/Libraries/Video Library")]
public class VideoLibrary : ScriptableObject
{
    #region Variables
    [SerializeField]
    private VideoClip m_explodingTower;
    [SerializeField]
    private VideoClip m_explodingTowerLoop;
    [SerializeField]
    private VideoClip m_bubbleTransition;
    [SerializeField]
    private VideoClip m_attractMode;
    #endregion

    #region Properties
    public VideoClip ExplodingTower => m_explodingTower;
    public VideoClip ExplodingTowerLoop => m_explodingTowerLoop;
    public VideoClip BubbleTransition => m_bubbleTransition;
    public VideoClip AttractMode => m_attractMode;
    #endregion
}
