// The mayor's animator and his bounty: the Reward trigger plays his reward clip, whose GiveReward event puts a gold sack
// with the bounty (20 gold for each monster killed in the cave) down before him. The reward sacks are the item library's
// gold sack without the gold a new sack starts with (the bounty is all they hold): the small one for up to 20 gold, the
// big one for up to 100. Blank art.
using LuckyTower.Items;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The mayor's Animator (idle; Reward: mayor_reward with GiveReward, back to idle), his reward sacks and
        /// the spot before him where they are put down.</summary>
        public static void MayorBountyIn(Mayor mayor, Transform hallInside, ItemLibrary items)
        {
            RuntimeAnimatorController controller = Controller("Mayor", "mayor_idle");
            controller.defaultState = "mayor_idle";
            controller.AddClip(Clip("mayor_reward", 1f, ("GiveReward", 0.5f)));
            controller.AddTransition("Reward", "mayor_reward", 0);
            controller.AddExitTransition("mayor_reward", "mayor_idle");
            Animator animator = mayor.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            Kit.Set(mayor, "m_animator", animator);
            GoldSack sack = items.GetItem("GoldSack01").GetComponent<GoldSack>();
            Kit.Set(mayor, "m_reward", RewardSack(sack, "RewardSack", 20));
            Kit.Set(mayor, "m_rewardBig", RewardSack(sack, "RewardSackBig", 100));
            Kit.Set(mayor, "m_rewardPos", KitArt.Child("RewardPosition", hallInside, mayor.transform.localPosition + new Vector3(-1.5f, 0.5f, 0f)));
        }

        /// <summary>A variant of the gold sack that starts empty and holds up to maxCoin.</summary>
        static GoldSack RewardSack(GoldSack sack, string name, int maxCoin)
        {
            using (EngineLoop.BuildingAssets())
            {
                GoldSack reward = Object.Instantiate(sack);
                reward.name = name;
                Kit.Set(reward, "m_startGold", Vector2.zero);
                Kit.Set(reward, "m_maxCoin", maxCoin);
                return reward;
            }
        }
    }
}
