// The strongman's test of strength, a trap element of Dungeon 2's rooms (Prefabs.Segments): StrongmanGame on its
// post, with the pad to strike at its foot (a Damagable where the fist strikes, on the damagables layer). The first blow
// pays the prize by its damage (light 1, medium 2, heavy 3, super heavy 5, anything else the ultra mega crazy prize),
// thrown out at the prize spot, and the pad is gone. Blank placeholder art.
using LuckyTower.RoomGeneration;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>A trap element of Dungeon 2: the strongman's test of strength on its floor.</summary>
        static LevelElement StrongmanElement(ItemLibrary items)
        {
            LevelElement element = TrapElement("StrongmanGame");   // Prefabs.Traps.cs
            // The post stands 1 unit right of the element's origin.
            Strongman(element.transform, new Vector3(1f, 0f, 0f), items);
            return element;
        }

        /// <summary>The test of strength at localPosition under parent: its post (the prize spot at its top) and the pad to strike.</summary>
        static StrongmanGame Strongman(Transform parent, Vector3 localPosition, ItemLibrary items)
        {
            Transform post = KitArt.Child("Strongman", parent, localPosition);
            // The art is centred 1.5 up, so it spans from the foot to 3, at z 0.2.
            KitArt.SpriteChild("PostArt", post, new Vector2(0.3f, 3f), new Vector3(0f, 1.5f, 0.2f));
            StrongmanGame game = post.gameObject.AddComponent<StrongmanGame>();
            // The five prizes are looked up by item name in the library, so each name must be one
            // the library holds.
            Kit.Set(game, "m_priceLight", items.GetItem("Cup"));
            Kit.Set(game, "m_priceMedium", items.GetItem("Bone"));
            Kit.Set(game, "m_priceHeavy", items.GetItem("Shield"));
            Kit.Set(game, "m_priceSuperHeavy", items.GetItem("GoldSack01"));
            Kit.Set(game, "m_priceUltraMegaCrazy", items.GetItem("PeasantArmor"));
            // The prize spot is 0.5 right of the post and 2.5 up, near the top of the 3-high post
            // art.
            Kit.Set(game, "m_itemSpawnPoint", KitArt.Child("PrizeSpot", post, new Vector3(0.5f, 2.5f, 0f)));

            // The pad is a child of the post, at its foot.
            Transform pad = KitArt.Child("Pad", post);
            pad.gameObject.layer = DamagablesLayer;   // where the player's fist strikes
            var box = pad.gameObject.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.6f, 1.2f);
            // Worked: 1.2 high with its middle 0.6 up, the box spans from the post's foot to 1.2
            // above it. The pad art has the same size and place.
            box.offset = new Vector2(0f, 0.6f);
            Damagable damagable = pad.gameObject.AddComponent<Damagable>();
            Kit.Set(damagable, "_health", 99);
            Kit.Set(damagable, "m_camShake", false);
            // Fresh, empty events for the Damagable to invoke.
            damagable.DamageEvent = new UnityEvent();
            damagable.PushedEvent = new UnityEvent();
            damagable.DeadEvent = new UnityEvent();
            KitArt.SpriteChild("PadArt", pad, new Vector2(0.6f, 1.2f), new Vector3(0f, 0.6f, 0.1f));
            return game;
        }
    }
}
