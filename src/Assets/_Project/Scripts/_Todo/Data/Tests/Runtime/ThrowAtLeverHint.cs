/*
 * Triggers when the player enters the waypoint named m_hintTriggerName. It then moves onto that
 * waypoint's LevelElement and finishes when the player throws their held item. The pickup and swap
 * lambdas keep m_currentHeldItem pointing at the current weapon's item, with drop and throw
 * listeners on that item only. A drop normally clears the tracked item. When Actions.ThrowItem is
 * set and the hint is Triggered, the throw listener is kept so PlayerThrow still runs.
 */
using System;
using UnityEngine;

using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;

namespace LuckyTower.UI
{
    public class ThrowAtLeverHint : HintObject
    {
        [SerializeField]
        private string m_hintTriggerName;

        private Action<string, GameObject> enterGapAction;
        private Action playerThrowAction;
        private Action<bool> dropAction;
        private Action pickupAction;
        private Action swapAction;
        private LevelElement m_standingOn;

        private PickupItem m_currentHeldItem;

        // Start is called before the first frame update
        void Start()
        {
            enterGapAction = (x, y) => EnterGap(x, y);
            playerThrowAction = () => PlayerThrow();
            // The drop listener always removes itself. The throw listener and the tracked item are
            // kept only while ThrowItem is set and the hint is Triggered.
            dropAction = (x) => { m_currentHeldItem.OnDropEvent -= dropAction; if (!Player.CurrentPlayer.Actions.ThrowItem || !Triggered) { m_currentHeldItem.OnThrowEvent -= playerThrowAction; m_currentHeldItem = null; } };
            // Unhooks the previously tracked item before switching to the new weapon's item, so
            // the listeners stay on a single item.
            pickupAction = () => { if (m_currentHeldItem != null) { m_currentHeldItem.OnDropEvent -= dropAction; m_currentHeldItem.OnThrowEvent -= playerThrowAction; } m_currentHeldItem = Player.CurrentPlayer.Stats.CurrentWeapon.Item; m_currentHeldItem.OnDropEvent += dropAction; m_currentHeldItem.OnThrowEvent += playerThrowAction; };
            // Works like pickup, but allows an empty hand: if HasWeapon is false after the switch,
            // no item is tracked.
            swapAction = () => { if (m_currentHeldItem != null) { m_currentHeldItem.OnDropEvent -= dropAction; m_currentHeldItem.OnThrowEvent -= playerThrowAction; m_currentHeldItem = null; } if (Player.CurrentPlayer.Stats.HasWeapon) { m_currentHeldItem = Player.CurrentPlayer.Stats.CurrentWeapon.Item; m_currentHeldItem.OnDropEvent += dropAction; m_currentHeldItem.OnThrowEvent += playerThrowAction; } };
            Player.CurrentPlayer.Actions.OnEnterWaypoint += enterGapAction;
            Player.CurrentPlayer.Actions.OnPickup += pickupAction;
            Player.CurrentPlayer.Actions.OnSwitchHands += swapAction;
        }

        protected override void RemoveEvents()
        {
            base.RemoveEvents();

            if (Player.CurrentPlayer == null)
                return;

            Player.CurrentPlayer.Actions.OnEnterWaypoint -= enterGapAction;
            Player.CurrentPlayer.Actions.OnPickup -= pickupAction;
            Player.CurrentPlayer.Actions.OnSwitchHands -= swapAction;
        }

        private void EnterGap(string enterName, GameObject gap)
        {
            if (enterName != m_hintTriggerName)
                return;

            // Unsubscribes so that entering the same waypoint again does not repeat the placement.
            Player.CurrentPlayer.Actions.OnEnterWaypoint -= enterGapAction;

            ConditionMet();

            // Parents the hint to the LevelElement above the gap, zeroes its position, then adds
            // m_spriteOffset. For example, an offset of (0.5, 1) gives a local position of (0.5,
            // 1).
            m_standingOn = gap.GetComponentInParent<LevelElement>();
            gameObject.transform.SetParent(m_standingOn.transform);
            gameObject.transform.localPosition = Vector2.zero;

            Vector2 offset = gameObject.transform.localPosition;
            offset.x += m_spriteOffset.x;
            offset.y += m_spriteOffset.y;
            gameObject.transform.localPosition = offset;

            gameObject.transform.localScale = Vector3.one;

            // A negative x scale means the level element is mirrored, so the sprites are flipped
            // to match it.
            if (m_standingOn.transform.localScale.x < 0.0f)
                FlipSprites(true);
            else
                FlipSprites(false);
        }

        private void PlayerThrow()
        {
            // Throws made before the hint triggers are ignored, and the listener stays attached.
            if (!Triggered)
                return;

            m_currentHeldItem.OnThrowEvent -= playerThrowAction;
            m_currentHeldItem = null;

            ConditionDone();
        }
    }
}
