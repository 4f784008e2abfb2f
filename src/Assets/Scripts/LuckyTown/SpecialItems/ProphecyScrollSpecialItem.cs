/*
 * Rolls a new prophecy into the village data as soon as the scroll starts, and saves it at once.
 */
using UnityEngine;

/// <summary>
/// Item script for the prophecy scroll.
/// </summary>
public class ProphecyScrollSpecialItem : MonoBehaviour
{
    #region Start initialization method

    private void Start()
	{
		DataManager.Instance.VillageData.Prophecy = DataManager.Instance.ProphecyLibrary.InitializeProphecy();
        DataManager.Instance.VillageData.Save();
    }

	#endregion
}
