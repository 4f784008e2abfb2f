/*
 * Keeps the game's respawn point bound to this bottle while the bottle exists. Start registers the
 * bottle at once and then refreshes the settings on every drop and pickup. It also moves the
 * respawn position to wherever the bottle lands. Destroying the bottle clears the respawn
 * settings.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Items
{
    public class RespawnBottleSpecialItem : SpecialItem
    {
        protected override void Start()
        {
            base.Start();

            // Registration happens in Start, so the bottle sets the respawn point as soon as it
            // appears, with inHand false.
            GameManager.Instance.RespawnSettings = new RespawnSettings(true, false, GameManager.Instance.Player.Stats.SegmentID, m_parentItem.gameObject, m_parentItem.transform.position, GameManager.Instance.CurrentRoom);

            DropEvent.AddListener(() => { SetRespawnValues(false); });

            HitGroundEvent.AddListener(() => { GameManager.Instance.RespawnSettings.SetRespawnPosition(m_parentItem.transform.position); });

            ParentItem.OnPickupEvent += (Character x) => {};

            PickUpEvent.AddListener(() => { SetRespawnValues(true); });
        }

        protected void SetRespawnValues(bool inHand)
        {
            DebugX.Log("SET RESPAWN VALUES", DebugX.Team.All, null);
            Vector3 position = m_parentItem.transform.position;

            GameManager.Instance.RespawnSettings = new RespawnSettings(true, inHand, GameManager.Instance.Player.Stats.SegmentID, m_parentItem.gameObject, position, GameManager.Instance.CurrentRoom);
        }

        void OnDestroy()
        {
            RemoveAllListeners();
            if(GameManager.Instance)
            {
                // The Instance check covers teardown after the GameManager is already gone, such
                // as when the scene unloads.
                GameManager.Instance.RespawnSettings = new RespawnSettings(false, false, 0, null, Vector3.zero, null);
            }
        }

        public void RemoveAllListeners()
        {
            DropEvent.RemoveAllListeners();
            HitGroundEvent.RemoveAllListeners();
            PickUpEvent.RemoveAllListeners();
        }
    }
}
