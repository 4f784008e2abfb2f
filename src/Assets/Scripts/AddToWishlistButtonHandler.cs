/*
 * Makes its own Button open the Steam store overlay for the running app. If the object has no
 * Button, it hides the configured object instead. After a successful open it saves a "Wishlisted"
 * flag.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.UI;

public class AddToWishlistButtonHandler : MonoBehaviour
{
    [SerializeField] private GameObject m_objectToDeactivate;

    private Button m_wishlistButton;

    private void Start()
    {
        m_wishlistButton = GetComponent<Button>();
        if (m_wishlistButton != null)
        {
            m_wishlistButton.onClick.AddListener(AddToWishlist);
        }
        else
        {
            if(m_objectToDeactivate != null)
            {
                m_objectToDeactivate.SetActive(false);
            }
        }
    }

    private void AddToWishlist()
    {
        if (SteamManager.Initialized)
        {
            SteamFriends.ActivateGameOverlayToStore(SteamUtils.GetAppID(), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
            // Removing every listener means later clicks do nothing until Start runs again.
            m_wishlistButton.onClick.RemoveAllListeners();
            PlayerPrefs.SetInt("Wishlisted", 1);
        }
    }
}
