/*
 * Plays a drop effect by reusing the first inspector-assigned particle system that is not already
 * playing, and moves it to the requested position. The return value is true when nothing was
 * played, either because every system is busy or because the array is unset. Callers can use that
 * to spawn a new effect instead.
 */
using UnityEngine;

public class ItemDropFX : MonoBehaviour
{
    #region Item drop FX
    ///<summary>This variable contains a reference to the item particle system
    /// these are populated in the inspector can be multple Particlesystems
    /// an array will allow multple particle systems to be used at once</summary>
    [SerializeField]
    private ParticleSystem[] m_itemDropFX;

    /// <summary>This function gets called when the FX should be played</summary>
    /// <param name="fxPosition">The position of the FX</param>
    public bool PlayDropFXAt(Vector3 fxPosition)
    {
        bool needToInstantiateNew = true;
        if(m_itemDropFX != null)
        {
            foreach (ParticleSystem itemHitFX in m_itemDropFX)
            {
                if (!itemHitFX.isPlaying)
                {
                    itemHitFX.transform.position = fxPosition;
                    itemHitFX.Play();
                    needToInstantiateNew = false;
                    break;
                }

            }
        }
        return needToInstantiateNew;
    }
    #endregion
}
