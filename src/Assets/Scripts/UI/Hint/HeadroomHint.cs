/*
 * Shows a hint only while the player is inside a headroom whose HeadroomType is PillarWalk. It is
 * driven by VonWanstHeadManager's enter and exit events rather than by Update. While shown, it
 * replaces HintManager's HintDisappearTime with the room's TimeInRoom. It restores the saved value
 * when the hint ends through ConditionNot or ConditionDone.
 */
using System;
using LuckyTower.RoomGeneration;

namespace LuckyTower.UI
{
    public class HeadroomHint : HintObject
    {
        private float m_originalHintDisappearTime;
        private bool m_inPillarWalkHeadroom;
        
        private Action enterHeadroomAction;
        private Action<int> exitHeadroomAction;

        private void Start() {
            enterHeadroomAction = () => EnteringHeadroom();
            // The int passed with the exit event is ignored.
            exitHeadroomAction = (value) => ExitingHeadroom();

            VonWanstHeadManager.Instance.OnEnterHead += enterHeadroomAction;
            VonWanstHeadManager.Instance.OnExitHead += exitHeadroomAction;
        }

        protected override void RemoveEvents() {
            base.RemoveEvents();
            VonWanstHeadManager.Instance.OnEnterHead -= enterHeadroomAction;
            VonWanstHeadManager.Instance.OnExitHead -= exitHeadroomAction;
        }

        private void EnteringHeadroom()
        {
            if(VonWanstHeadManager.Instance.InstantiatedRoom.HeadroomType != HeadroomType.PillarWalk) return;
            // This flag lets ExitingHeadroom complete the hint only for an exit that follows a
            // PillarWalk entry; any other exit returns early.
            m_inPillarWalkHeadroom = true;
            ConditionMet();
        }

        private void ExitingHeadroom()
        {
            if(!m_inPillarWalkHeadroom) return;
            m_inPillarWalkHeadroom = false;
            ConditionDone();
        }

        public override void ConditionMet()
        {
            // Saved before being overwritten so both ending paths can put it back.
            m_originalHintDisappearTime = HintManager.Instance.HintDisappearTime;
            HintManager.Instance.HintDisappearTime = VonWanstHeadManager.Instance.InstantiatedRoom.TimeInRoom;

            base.ConditionMet();
        }
        
        public override void ConditionNot()
        {
            HintManager.Instance.HintDisappearTime = m_originalHintDisappearTime;
            base.ConditionNot();
        }

        protected override void ConditionDone()
        {
            HintManager.Instance.HintDisappearTime = m_originalHintDisappearTime;
            base.ConditionDone();
        }
    }
}
