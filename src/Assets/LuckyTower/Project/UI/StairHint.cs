/*
 * Teaches stair use through LayerManager.OnPlayerLayerChanged. Going up a layer completes the hint
 * and ends listening. Going down shows it, unless the last layer switch's name contains "Up". A
 * shown hint is anchored to that switch's parent, offset by the level element's facing, and shows
 * the arrow for the exit direction. Leaving that same switch withdraws the hint.
 */
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.UI
{
    /// <summary>
    /// Tells the player how to enter and leave stairs
    /// </summary>
    public class StairHint : HintObject
    {
        /// <summary>
        /// Shown when the stairs face right.
        /// </summary>
        [SerializeField] private GameObject m_leftButton;
        /// <summary>
        /// Shown when the stairs are mirrored.
        /// </summary>
        [SerializeField] private GameObject m_rightButton;

        /// <summary>
        /// The layer switch the hint watches for exit; it also anchors the hint.
        /// </summary>
        private LayerSwitch m_switchToLeave;

        private System.Action exitAction;
        /// <summary>
        /// Stored so the same instances can be unsubscribed.
        /// </summary>
        private System.Action<bool> checkAction;

        private void Start()
        {
            checkAction = new((bool x) => { CheckLayerSwitch(x); });
            exitAction = new(() => { ExitSwitch(); });

            LayerManager.OnPlayerLayerChanged += checkAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            // Unsubscribes from the static LayerManager event, which would otherwise keep calling
            // into this hint.
            LayerManager.OnPlayerLayerChanged -= checkAction;

            if (m_switchToLeave != null)
                m_switchToLeave.OnPlayerExitSwitch -= exitAction;
        }


        private void CheckLayerSwitch(bool up)
        {
            //if the player is going down, check if the current stairs are going up, no hint
            if (up)
            {
                // A layer change upwards finishes the tutorial, so layer changes are no longer
                // watched.
                LayerManager.OnPlayerLayerChanged -= checkAction;
                ConditionDone();
                return;
            }
            // The last switch entered counts as up-stairs when its object name contains "Up";
            // those show no hint.
            if ((Player.CurrentPlayer.Stats.LayerSwitches.Count > 0 && Player.CurrentPlayer.Stats.LayerSwitches.Last().gameObject.name.Contains("Up")))
            {
                return;
            }

            ConditionMet();
            // With no recorded switch the hint is shown where it is, without anchoring.
            if (Player.CurrentPlayer.Stats.LayerSwitches.Count > 0)
            {
                m_switchToLeave = Player.CurrentPlayer.Stats.LayerSwitches.Last();
                m_switchToLeave.OnPlayerExitSwitch += exitAction;
                this.gameObject.transform.SetParent(m_switchToLeave.transform.parent);

                //Set local, to prohibit changing the position on the x axis, because the object is scaled by -1
                this.gameObject.transform.localPosition = Vector2.zero;

                //Set the position according to the x- and y-offset
                Vector2 lo = this.gameObject.transform.position;
                // The x offset takes the sign of the enclosing level element's scale: an offset of
                // 2 under a scale x of -1 moves the hint 2 units left of the switch's parent.
                lo.x += m_spriteOffset.x * Mathf.Sign(this.gameObject.GetComponentInParent<LevelElement>().transform.localScale.x);
                lo.y += m_spriteOffset.y;
                this.gameObject.transform.position = lo;
                // Resets any scale inherited from the new parent.
                this.gameObject.transform.localScale = Vector3.one;
                // Mirrored stairs flip the sprites and show the right button instead of the left.
                if (m_switchToLeave.GetComponentInParent<LevelElement>().transform.localScale.x < 0)
                {
                    FlipSprites(true);
                    m_leftButton.SetActive(false);
                    m_rightButton.SetActive(true);
                }
                else
                {
                    FlipSprites(false);
                    m_leftButton.SetActive(true);
                    m_rightButton.SetActive(false);
                }
            }
        }

        private void ExitSwitch()
        {
            // Only an exit from the switch this hint is anchored to withdraws it.
            if (Player.CurrentPlayer.Stats.LayerSwitches.Count > 0 && Player.CurrentPlayer.Stats.LayerSwitches.Last() == m_switchToLeave)
            {
                m_switchToLeave.OnPlayerExitSwitch -= exitAction;
                ConditionNot();
            }
        }
    }
}
