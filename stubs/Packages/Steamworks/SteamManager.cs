// Stand-in for SteamManager, the Steamworks.NET sample MonoBehaviour (global namespace). Steam is a sign-in/platform
// service that is not running here, so Steam never initializes: Initialized is always false.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
