/*
 * On its first frame the component registers itself with CameraManager.Instance, so it needs that
 * manager to exist once the scene starts.
 */
using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// The sky behind the outdoor scenes. The CameraManager holds it (it hands itself over as the scene starts); the
    /// GameManager switches it off indoors.
    /// </summary>
    public class SkyGradient : MonoBehaviour
    {
        private void Start()
        {
            CameraManager.Instance.SkyGradient = this;
        }
    }
}
