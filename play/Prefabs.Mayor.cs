// The mayor's animator and his bounty: the Reward trigger plays his reward clip, whose GiveReward event puts a gold sack
// with the bounty (20 gold for each monster killed in the cave) down before him. The reward sacks are the item library's
// gold sack without the gold a new sack starts with (the bounty is all they hold): the small one for up to 20 gold, the
// big one for up to 100. His voucher for the new citizen: the Voucher trigger (at the end of his new-citizen lines) plays
// his voucher clip, whose GiveVoucher event puts the item library's Coupon down before him; the barber takes it for a
// haircut instead of gold (Barber reads the item named "Coupon"; its tag lets it into his coin bowl). Blank art.
using LuckyTower.Items;
using LuckyTower.Village;
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The mayor's Animator (idle; Reward: mayor_reward with GiveReward, Voucher: mayor_voucher with GiveVoucher,
        /// each back to idle), his reward sacks, the voucher and the spots before him where they are put down.</summary>
        public static void MayorBountyIn(Mayor mayor, Transform hallInside, ItemLibrary items)
        {
            // The default state is set to idle explicitly, so the mayor rests until the Reward or
            // Voucher trigger leads into one of the two handout clips added below.
            RuntimeAnimatorController controller = Controller("Mayor", "mayor_idle");
            controller.defaultState = "mayor_idle";
            // The handout event sits at 0.5 s of the 1 s clip, so the sack appears halfway through
            // his gesture; the exit transition then brings him back to idle once the clip has
            // played.
            controller.AddClip(Clip("mayor_reward", 1f, ("GiveReward", 0.5f)));
            controller.AddTransition("Reward", "mayor_reward", 0);
            controller.AddExitTransition("mayor_reward", "mayor_idle");
            controller.AddClip(Clip("mayor_voucher", 1f, ("GiveVoucher", 0.5f)));
            controller.AddTransition("Voucher", "mayor_voucher", 0);
            controller.AddExitTransition("mayor_voucher", "mayor_idle");
            // The Animator goes on the mayor's own game object, because Unity sends the clip
            // events GiveReward and GiveVoucher to the components on the object that carries the
            // Animator.
            Animator animator = mayor.gameObject.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            Kit.Set(mayor, "m_animator", animator);
            // One library gold sack is the template for both reward sacks.
            GoldSack sack = items.GetItem("GoldSack01").GetComponent<GoldSack>();
            Kit.Set(mayor, "m_reward", RewardSack(sack, "RewardSack", 20));
            // Capacities at 20 gold a kill: a single kill fits the small sack, while three kills
            // (60 gold) need the big one, which holds up to five kills.
            Kit.Set(mayor, "m_rewardBig", RewardSack(sack, "RewardSackBig", 100));
            // The spot is a child of hallInside, placed at the mayor's local position plus 1.5
            // units to the left and 0.5 up; that sum only lands before him while he too is a
            // direct child of hallInside.
            Kit.Set(mayor, "m_rewardPos", KitArt.Child("RewardPosition", hallInside, mayor.transform.localPosition + new Vector3(-1.5f, 0.5f, 0f)));
            // The voucher is the library's Coupon item itself, the one the barber also looks up by
            // that name.
            Kit.Set(mayor, "m_voucher", items.GetItem("Coupon"));
            // Half a unit nearer him than the reward spot, so a sack and a coupon put down one
            // after the other lie apart.
            Kit.Set(mayor, "m_voucherPos", KitArt.Child("VoucherPosition", hallInside, mayor.transform.localPosition + new Vector3(-1f, 0.5f, 0f)));
        }

        /// <summary>The mayor's voucher: a light paper item named Coupon, tagged so that the barber's coin bowl takes it, and
        /// falling as a coin does, so that the barber's throw to the bowl lands in it.</summary>
        static PickupItem CouponPrefab()
        {
            PickupItem coupon = PlainItem("Coupon", (int)PickupItem.WeightSteps.Light, SoundMaterials.CLOTH);
            coupon.gameObject.tag = "Coupon";
            // 1.75 squared gives a gravity scale of 3.0625.
            coupon.GetComponent<Rigidbody2D>().gravityScale = 1.75f * 1.75f;   // thrown into the bowl as the coins are (Prefabs.Items.cs)
            return coupon;
        }

        /// <summary>A variant of the gold sack that starts empty and holds up to maxCoin.</summary>
        static GoldSack RewardSack(GoldSack sack, string name, int maxCoin)
        {
            // Returning from inside the using block still disposes the BuildingAssets scope, so
            // the scope is closed on every way out.
            using (EngineLoop.BuildingAssets())
            {
                // Instantiate copies the library sack, so the name, start gold and capacity set
                // below change only this copy.
                GoldSack reward = Object.Instantiate(sack);
                reward.name = name;
                Kit.Set(reward, "m_startGold", Vector2.zero);
                Kit.Set(reward, "m_maxCoin", maxCoin);
                return reward;
            }
        }
    }
}
