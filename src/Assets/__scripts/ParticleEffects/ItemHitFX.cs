/*
 * Plays hit effects at a target point for an attacking Character. PlayHitFXAt fires every
 * configured hit system at once. PlaySplashHitFXAt picks one splash system at random on each call.
 * Both move the chosen systems to the target and copy the owner's scale, negated when flip is set,
 * so the effect faces the same way as the owner.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;

public class ItemHitFX : MonoBehaviour
{
    #region Item hit FX
    ///<summary>This variable contains a reference to the item particle system
    /// these are populated in the inspector can be multple Particlesystems
    /// an array will allow multple particle systems to be used at once</summary>
    [SerializeField]
    private ParticleSystem[] m_itemHitFX;
    #endregion

    #region Item hit Splash FX
    ///<summary>This variable contains references to the item splash
    /// particle system these are populated in the inspector, there
    /// are multple Particlesystems which are play in a random order
    /// at every call</summary>
    [SerializeField]
    private ParticleSystem[] m_itemSplashHitFX;
    #endregion

    #region Play normal item hit FX
    /// <summary>This function gets called when the FX should be played</summary>
    /// <param name="fxTarget">The position of the FX</param>
    /// <param name="Owner">The Owner of the Attack/Hit</param>
    /// <param name="flip">Flips the FX Horizontally</param>
    public void PlayHitFXAt(Vector3 fxTarget, Character Owner, bool flip = false)
    {
        if (m_itemHitFX != null)
        {
            foreach (ParticleSystem itemHitFX in m_itemHitFX)
            {
                // Players and all other enemy types pass this check; only an enemy whose EnemyType
                // is Blob gets no hit effect, and then none of the systems play.
                if (Owner.Stats.CharacterType != CharacterTypes.Enemy
                    || Owner.Stats.EnemyType != LuckyTower.CharacterSystem.CharacterStats.EnemyTypes.Blob)
                {
                    itemHitFX.transform.position = fxTarget;
                    // Negating the vector flips every axis; an owner scale of (1, 1, 1) with flip
                    // set gives the effect (-1, -1, -1).
                    itemHitFX.transform.localScale = flip ? -Owner.transform.localScale : Owner.transform.localScale;
                    itemHitFX.Play();
                }
            }
        }
    }
    #endregion

    #region Play item hit Splash FX
    /// <summary>This function gets called when the FX should be played</summary>
    /// <param name="fxTarget">The position of the FX</param>
    /// <param name="Owner">The Owner of the Attack/Hit</param>
    /// <param name="flip">Flips the FX Horizontally</param>
    public void PlaySplashHitFXAt(Vector3 fxTarget, Character Owner, bool flip = false)
    {
        if (m_itemSplashHitFX != null)
        {
            // The int overload of Random.Range excludes its upper bound, so with three splash
            // systems the index is 0, 1 or 2.
            ParticleSystem itemSplashHitFX = m_itemSplashHitFX[Random.Range(0, m_itemSplashHitFX.Length)];
            itemSplashHitFX.transform.position = fxTarget;
            itemSplashHitFX.transform.localScale = flip ? -Owner.transform.localScale : Owner.transform.localScale;
            itemSplashHitFX.Play();
        }
    }
    #endregion
}
