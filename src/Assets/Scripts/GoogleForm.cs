using UnityEngine;

namespace LuckyTower
{
    /// <summary>
    /// The feedback form of the main menu; the MainMenuController looks it up on its object.
    /// </summary>
    public class GoogleForm : MonoBehaviour
    {
    }
}
