/*
 * Waits for the player to enter a waypoint whose name matches m_hintTriggerName, then shows the
 * hint anchored to the level element that holds the gap. From then on it listens for a jump
 * instead of further waypoints, and the jump completes the hint.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

namespace LuckyTower.UI
{
    /// <summary>
    /// Is called on jumpable gaps
    /// </summary>
    public class JumpHint : HintObject
    {
        /// <summary>
        /// Compared with the name passed by OnEnterWaypoint.
        /// </summary>
        [SerializeField] private string m_hintTriggerName;
        LevelElement m_standingOn;

        private System.Action<string, GameObject> enterGapAction;
        private System.Action playerJumpAction;

        private void Start()
        {
            // Stored so the same instances can be unsubscribed later.
            enterGapAction = new((string x, GameObject y) => { EnterGap(x, y); });
            playerJumpAction = new(() => { PlayerJump(); });

            // Start needs Player.CurrentPlayer to exist.
            Player.CurrentPlayer.Actions.OnEnterWaypoint += enterGapAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();
            // With no player left there is nothing to unsubscribe from.
            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnEnterWaypoint -= enterGapAction;
            Player.CurrentPlayer.Actions.OnJump -= playerJumpAction;
        }

        private void EnterGap(string enterName, GameObject gap)
        {
            if (enterName != m_hintTriggerName)
                return;

            // Swaps listeners: no more gap checks, and the next jump finishes the hint.
            Player.CurrentPlayer.Actions.OnEnterWaypoint -= enterGapAction;
            Player.CurrentPlayer.Actions.OnJump += playerJumpAction;

            // ConditionMet may reject the hint, but the anchoring below runs anyway.
            ConditionMet();

            //This section of the method is executed if the player is at a jumpable gap

            m_standingOn = gap.GetComponentInParent<LevelElement>();

            //Put the marker on the same level as the gap
            this.gameObject.transform.SetParent(m_standingOn.transform);
            // Resets to the level element's origin so the offset is measured from it, not from a
            // previous position.
            this.gameObject.transform.localPosition = Vector2.zero;

            //Set the position according to the x- and y-offset
            Vector2 lo = this.gameObject.transform.localPosition;
            lo.x += m_spriteOffset.x;
            lo.y += m_spriteOffset.y;
            this.gameObject.transform.localPosition = lo;
            // Resets any scale inherited from earlier parenting.
            this.gameObject.transform.localScale = Vector3.one;

            // A mirrored level element means the gap faces left, so the sprites flip to match.
            if (m_standingOn.transform.localScale.x < 0)
            {
                FlipSprites(true);
            }
            else
            {
                FlipSprites(false);
            }

        }

        private void LeaveGap(string leaveName)
        {
            Player.CurrentPlayer.Actions.OnEnterWaypoint += enterGapAction;
            Player.CurrentPlayer.Actions.OnJump -= playerJumpAction;
            ConditionNot();
        }

        /// <summary>
        /// Unsubscribes first so a second jump cannot call ConditionDone again.
        /// </summary>
        private void PlayerJump()
        {
            Player.CurrentPlayer.Actions.OnJump -= playerJumpAction;
            ConditionDone();
        }
    }
}
