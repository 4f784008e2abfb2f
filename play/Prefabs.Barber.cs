// The barber in his shop (VillageScene): his talk area on the NPC layer, his voice, the step inside the door that starts
// his greeting, the chair the player walks to, the bowl that takes the coins, and his animator, whose cut clip pays
// (Pay), walks the player to the chair (StartWalking), cuts (ChangeHair) and talks on (ContinueTalking).
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The barber standing in his shop's room.</summary>
        public static Barber BarberIn(Room room)
        {
            // Everything the barber uses goes under the room's level-element parent: the chair at
            // x 1, the barber at 4, the bowl at 6 and the greeting step at -4.
            Transform inside = (Transform)Kit.Get(room, "m_levelElementParent");
            GameObject barberObject = KitArt.Child("Barber", inside, new Vector3(4f, 0f, 0f)).gameObject;
            // With a 3x3 size and a -1 offset, the talk box centres at x 3 in the room, on the
            // chair's side of the barber, and reaches from the floor up to 3.
            TalkArea(barberObject, new Vector2(3f, 3f), new Vector2(-1f, 1.5f));
            Barber barber = barberObject.AddComponent<Barber>();
            Kit.Set(barber, "m_room", room);
            // The dialogue options start as a fresh, empty DialoguePriorityOptions.
            Kit.Set(barber, "m_dialogueOptions", new DialoguePriorityOptions());
            Kit.Set(barber, "m_audioComponents", NpcVoice(barberObject.transform));
            Kit.Set(barber, "m_chairPosition", KitArt.Child("Chair", inside, new Vector3(1f, 0f, 0f)));

            // The controller is built here in code and starts in the looping idle state.
            var clips = new RuntimeAnimatorController { name = "BarberController", defaultState = "idle" };
            clips.AddClip(new AnimationClip { name = "idle", isLooping = true });
            var cut = new AnimationClip { name = "barber_cut", length = 4f };
            // The four events fall within the 4-second clip in a fixed order: Pay at 0.3,
            // StartWalking at 1.5, ChangeHair at 3, ContinueTalking at 3.8. Payment therefore
            // always comes before the walk, the walk before the cut, and the cut before the talk
            // resumes.
            cut.AddEvent(new AnimationEvent { time = 0.3f, functionName = "Pay" });
            cut.AddEvent(new AnimationEvent { time = 1.5f, functionName = "StartWalking" });
            cut.AddEvent(new AnimationEvent { time = 3f, functionName = "ChangeHair" });
            cut.AddEvent(new AnimationEvent { time = 3.8f, functionName = "ContinueTalking" });
            clips.AddClip(cut);
            clips.AddClip(new AnimationClip { name = "barber_walk_back", length = 1f });
            clips.AddParameter("TakeMoney", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("WalkBack", AnimatorControllerParameterType.Trigger);
            // The TakeMoney trigger starts the cut, and the cut ends back in idle. WalkBack plays
            // the one-second walk back, which also ends in idle.
            clips.AddTransition("TakeMoney", "barber_cut");
            clips.AddExitTransition("barber_cut", "idle");
            clips.AddTransition("WalkBack", "barber_walk_back");
            clips.AddExitTransition("barber_walk_back", "idle");
            Animator animator = barberObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = clips;
            Kit.Set(barber, "m_animator", animator);

            // The bowl on his counter: the coins paid (or the mayor's coupon) fly into it and go.
            GameObject bowl = KitArt.Child("CoinBowl", inside, new Vector3(6f, 1f, 0f)).gameObject;
            // The bowl is a 1x1 trigger centred one unit above the floor.
            var bowlBox = bowl.AddComponent<BoxCollider2D>();
            bowlBox.isTrigger = true;
            bowlBox.size = new Vector2(1f, 1f);
            TriggerTagEvents coins = bowl.AddComponent<TriggerTagEvents>();
            // Only objects tagged Coin or Coupon set off the bowl's events; the barber keeps the
            // component as m_destroyCoins.
            coins.Tags.Add("Coin");
            coins.Tags.Add("Coupon");
            Kit.Set(barber, "m_destroyCoins", coins);

            // A step inside the door: the barber greets the player who comes in.
            GameObject step = KitArt.Child("GreetingStep", inside, new Vector3(-4f, 0f, 0f)).gameObject;
            var stepBox = step.AddComponent<BoxCollider2D>();
            stepBox.isTrigger = true;
            // The step is a 1x3 trigger lifted by 1.5, so it covers from the floor to a height of
            // 3.
            stepBox.size = new Vector2(1f, 3f);
            stepBox.offset = new Vector2(0f, 1.5f);
            TriggerTagEvents greeting = step.AddComponent<TriggerTagEvents>();
            greeting.Tags.Add("Player");
            // TriggerOnce makes the greeting fire on the player's first entry only. The listener
            // captures barber, so it turns on that barber's dialogue trigger.
            greeting.TriggerOnce = true;
            greeting.OnTriggerEnterEvent.AddListener(x => barber.EnableDialogueTrigger());
            return barber;
        }
    }
}
