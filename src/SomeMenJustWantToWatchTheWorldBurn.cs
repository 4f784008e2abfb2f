/*
 * Logs the current time every frame and destroys its own GameObject after about a hundred frames.
 */
using UnityEngine;

public class SomeMenJustWantToWatchTheWorldBurn : MonoBehaviour
{
    int counter = 0;
    void Update()
    {
        DebugX.Log($"You're not allowed to comment out this debug. I shall not mess up fork! (+ a time signature, so this debug can't be collapsed: {Time.time})", DebugX.Team.Belrorix, null);

        // Post-increment compares the old value, so destruction is requested on the 101st Update.
        if (counter++ == 100)
        {
            Destroy(gameObject);
        }
    }
}
