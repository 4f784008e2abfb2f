/*
 * Swaps the post-processing profile on the CinemachineVolumeSettings of the virtual camera found
 * on the CameraManager instance. SetPP picks one of four profiles from a room name, and the four
 * setters can also be run from the component's context menu. Each setter looks the camera up again
 * rather than reusing m_vCam.
 */
using Cinemachine.PostFX;
using UnityEngine;
using UnityEngine.Rendering;

namespace LuckyTower.RoomGeneration
{
    public class PostProcessingSwitch : MonoBehaviour
    {
        [SerializeField] private VolumeProfile m_standardProfile, m_headroomProfile, m_segment2Profile, m_segment3Profile;
        Cinemachine.CinemachineVirtualCamera m_vCam;

        [ContextMenu("SetHeadroomProfile")]
        void SetHeadroomProfile()
        {
            m_vCam = CameraManager.Instance.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            m_vCam.GetComponent<CinemachineVolumeSettings>().m_Profile = m_headroomProfile;
        }

        [ContextMenu("SetSegment2Profile")]
        void SetSegment2Profile()
        {
            m_vCam = CameraManager.Instance.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            m_vCam.GetComponent<CinemachineVolumeSettings>().m_Profile = m_segment2Profile;
        }

        [ContextMenu("SetSegment3Profile")]
        void SetSegment3Profile()
        {
            m_vCam = CameraManager.Instance.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            m_vCam.GetComponent<CinemachineVolumeSettings>().m_Profile = m_segment3Profile;
        }

        [ContextMenu("SetStandardProfile")]
        void SetStandardProfile()
        {
            m_vCam = CameraManager.Instance.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            m_vCam.GetComponent<CinemachineVolumeSettings>().m_Profile = m_standardProfile;
        }

        public void SetPP(string m_room)
        {
            Debug.Log("Changing PP Volumes to " + m_room + "-Profile");

            // Checks run in order and the first match wins, so "Segment_02_headroom" gets the
            // segment 2 profile. Contains is case-sensitive, so a name with "HeadRoom" falls
            // through to the standard profile.
            if (m_room.Contains("Segment_02"))
            {
                SetSegment2Profile();
                return;
            }

            if (m_room.Contains("Segment_03"))
            {
                SetSegment3Profile();
                return;
            }
            
            if(m_room.Contains("headroom"))
            {
                SetHeadroomProfile();
                return;
            }

            // Any name matching none of the substrings gets the standard profile.
            SetStandardProfile();  
        }
    }
}
