/*
 * Gives other code one shared entry point to the item hit, impact and drop effect components that
 * sit on the same GameObject. Instance reuses an existing FXManager from the scene and creates a
 * new GameObject only when none is found. Start then caches the three sibling components, so each
 * property stays null before Start runs, or when that component is missing.
 */
using UnityEngine;

public class FXManager : MonoBehaviour
{
    private static FXManager m_instance;
    public static FXManager Instance
    {
        get
        {
            // Unity's bool check on an object also fails for a destroyed one, so a stale reference
            // is looked up again rather than returned.
            if(m_instance)
                return m_instance;

            m_instance = FindObjectOfType<FXManager>();
            if (m_instance == null)
            {
                m_instance = new GameObject("FXManager").AddComponent<FXManager>();
            }
            return m_instance;
        }
        private set { m_instance = value; }
    }

    #region ItemHitFX object
    ///<summary>This variable contains the ItemHitFX
    ///and is populated by ItemHitFX on awake</summary>
    public ItemHitFX ItemHitFX { get; private set; }
    #endregion
    #region ItemImpactFX object
    ///<summary>This variable contains the ItemImpactFX
    ///and is populated by ItemImpactFX on awake</summary>
    public ItemImpactFX ItemImpactFX { get; private set; }
    #endregion

    #region ItemDropFX object
    ///<summary>This variable contains the ItemDropFX
    ///and is populated by ItemDropFX on awake</summary>
    public ItemDropFX ItemDropFX { get; private set; }
    #endregion
    void Start()
    {
        ItemHitFX = GetComponent<ItemHitFX>();
        ItemImpactFX = GetComponent<ItemImpactFX>();
        ItemDropFX = GetComponent<ItemDropFX>();
    }
}
