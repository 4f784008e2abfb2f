/*
 * OnTongueRetracted starts a half-second wait. After it, the pedestal is marked as no longer
 * retracting and fully retracted, which lets ItemVault.Update extend the next pedestal's tongue.
 */
namespace LuckyTower.RoomGeneration
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Class Used to activate the tongue animation events.
    /// </summary>
    public class Tongue : MonoBehaviour
    {
        [SerializeField]
        private HeadRoomPedestal m_pedestal;

        /// <summary>
        /// Wait until the tongue is Retracted
        /// </summary>
        private const float c_waitUntilTongueIsRetracted = 0.5f;

        public void OnTongueRetracted()
        {
            StartCoroutine(SetDelayedTongueRetracted());
        }

        private IEnumerator SetDelayedTongueRetracted()
        {
            yield return new WaitForSeconds(c_waitUntilTongueIsRetracted);
            // Allow Activation of Tongues again
            m_pedestal.RetractingTongue = false;
            m_pedestal.TongueRetracted = true;
        }
    }
}
