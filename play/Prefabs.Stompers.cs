// The stomper traps of Dungeon 2 to 4 (their SegmentConfiguration.m_trapElements, which RoomGenerator draws from with the
// trap chance): a floor with a Stomper over it. The stomper rests on the floor at its start place (m_forcedStartPos), rises
// by its travel height along its keyed m_movementCurve, waits, then after its anticipation comes down with its damage
// trigger on (a DamageOnTouch child) and sets off the "Dust" child's animator and its own "Stomped" state. Blank art.
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        #region Configuration
        /// <summary>Adds the stomper to a dungeon's trap elements.</summary>
        static void AddStompers(SegmentConfiguration config)
        {
            config.TrapElements.Add(new WeightedElement<LevelElement>(StomperElement(), 3f));
        }
        #endregion

        #region Stomper
        /// <summary>A trap floor with a stomper whose start place is on the floor in its middle.</summary>
        static LevelElement StomperElement()
        {
            LevelElement element = TrapElement("StomperTrap");
            Transform start = KitArt.Child("StomperPos", element.transform);
            Stomper stomper = StomperObject(element.transform);
            Kit.Set(stomper, "m_forcedStartPos", start);
            return element;
        }

        /// <summary>
        /// The stomper: a block 1.5 wide and 2 high over its pivot, its own animator (anticipation and stomped states),
        /// the damage trigger at its foot and the dust child with its animator.
        /// </summary>
        static Stomper StomperObject(Transform parent)
        {
            Transform t = KitArt.Child("Stomper", parent);
            RuntimeAnimatorController controller = Controller("Stomper", "stomper_idle", "stomper_anticipation", "stomper_stomped");
            controller.defaultState = "stomper_idle";
            controller.AddParameter("isAnticipation", AnimatorControllerParameterType.Bool);
            controller.AddParameter("Stomped", AnimatorControllerParameterType.Trigger);
            controller.AddTransition("isAnticipation", true, "stomper_anticipation", 0);
            controller.AddTransition("Stomped", "stomper_stomped");
            controller.AddExitTransition("stomper_stomped", "stomper_idle");
            t.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
            KitArt.SpriteChild("StomperArt", t, new Vector2(1.5f, 2f), new Vector3(0f, 1f, 0f));

            Transform foot = KitArt.Child("Damage", t);
            var trigger = foot.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.size = new Vector2(1.4f, 0.5f);
            trigger.offset = new Vector2(0f, 0.25f);
            trigger.enabled = false;
            DamageOnTouch damage = foot.gameObject.AddComponent<DamageOnTouch>();
            damage.DamageCaused = 1;
            damage.TargetLayerMask = TrapTargets;
            damage.DamageCausedKnockbackForce = new Vector2(0f, 2f);

            Transform dust = KitArt.Child("Dust", t);
            RuntimeAnimatorController dustController = Controller("StomperDust", "dust_idle", "dust");
            dustController.defaultState = "dust_idle";
            dustController.AddParameter("Dust", AnimatorControllerParameterType.Trigger);
            dustController.AddTransition("Dust", "dust");
            dustController.AddExitTransition("dust", "dust_idle");
            dust.gameObject.AddComponent<Animator>().runtimeAnimatorController = dustController;

            Stomper stomper = t.gameObject.AddComponent<Stomper>();
            stomper.OnDismantle = new UnityEvent();
            Kit.Set(stomper, "m_pauseDuration", new Vector2(0.5f, 1f));
            Kit.Set(stomper, "m_delayTime", new Vector2(0f, 0.5f));
            Kit.Set(stomper, "m_anticipationDuration", 0.3f);
            Kit.Set(stomper, "m_travelHeightRange", new Vector2(2.5f, 3f));
            Kit.Set(stomper, "m_timeUntilUp", new Vector2(0.8f, 1.2f));
            Kit.Set(stomper, "m_timeUntilDown", new Vector2(0.2f, 0.3f));
            Kit.Set(stomper, "m_movementCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            return stomper;
        }
        #endregion
    }
}
