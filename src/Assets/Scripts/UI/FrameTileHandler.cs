/*
 * Unity component whose width-and-height method leaves all state unchanged.
 */
using UnityEngine;

namespace LuckyTower.UI
{
    public class FrameTileHandler : MonoBehaviour
    {
        public void SetFrameForResolution(int width, int height)
        {
        }
    }
}
