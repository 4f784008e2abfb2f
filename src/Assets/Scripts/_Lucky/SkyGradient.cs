using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// The sky behind the outdoor scenes. The CameraManager holds it; the GameManager switches it off indoors.
    /// </summary>
    public class SkyGradient : MonoBehaviour
    {
    }
}
