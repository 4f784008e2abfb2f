/*
 * Gives each pillar trigger a listener that acts on the first entry: it shakes the camera, freezes
 * the player and leaves the head room with that trigger's index. Reaching the last trigger also
 * tracks an achievement.
 */
namespace LuckyTower.RoomGeneration
{
    using LuckyTower.CharacterSystem;
    using UnityEngine;

    /// <summary>
    /// A class that controls a walk over pillars, where reaching a pillar's trigger freezes the player and leaves the head room with that pillar's index.
    /// </summary>
    public class PillarWalk : HeadRoom
    {
        [Header("PillarWalk")]
        [SerializeField]
        private TriggerTagEvents[] m_triggers;

        /// <summary>
        /// What is happening when the player is entering the PillarWalkRoom.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < m_triggers.Length; i++)
            {
                // Copied per iteration so each lambda keeps its own index. Capturing i directly
                // would make every listener see m_triggers.Length after the loop.
                int index = i;

                // Add trigger events during runtime.
                m_triggers[index].OnTriggerEnterEvent.AddListener((GameObject x) =>
                {
                    CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeSuperHeavyDamage, 0f, 0f, 0f, GameManager.Instance.Player.gameObject);
                    GameManager.Instance.Player.Utilities.Freeze();

                    if (index == m_triggers.Length - 1)
                    {
                        AchievementManager.Instance.TrackBestMonkey();
                    }

                    VonWanstHeadManager.Instance.LeaveHeadRoom(index);

                    // Clearing every trigger's listeners makes the first trigger entered the only
                    // one that counts.
                    foreach (var item in m_triggers)
                    {
                        item.OnTriggerEnterEvent.RemoveAllListeners();
                    }
                });
            }
        }
    }
}
