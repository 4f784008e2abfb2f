// A hideout in the hubs' back wall (HideOut, as the alcoves of the game's rooms): Up at it hides the player and the
// companions following near him (EnterDoorCommand finds it on the player's hideout layer by its tag); Up again brings
// them out. The enter-alcove hint stands in it.
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.UI;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The layer of the hideouts (the player's CharacterComponents.HideOutLayer).</summary>
        public const int HideOutLayer = 24;

        /// <summary>
        /// A hideout standing on the floor at localPosition: its trigger on the hideout layer, tagged "HideOut", where the
        /// hidden stand (m_targetPosition), the closed curtain it shows while someone hides, and the Damagable that
        /// takes the blows meant for the hidden player (off until he hides).
        /// </summary>
        static HideOut HideOutObject(Transform parent, Vector3 localPosition)
        {
            LayerMask.SetLayerName(HideOutLayer, "HideOut");
            Transform t = KitArt.Child("HideOut", parent, localPosition);
            t.gameObject.layer = HideOutLayer;
            t.gameObject.tag = "HideOut";
            var trigger = t.gameObject.AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            // Sized 1.5 by 2.5 with its offset at half the height (1.25), the box runs from the
            // floor point up to 2.5, so the hideout stands on localPosition instead of sinking
            // half into the floor.
            trigger.size = new Vector2(1.5f, 2.5f);
            trigger.offset = new Vector2(0f, 1.25f);
            KitArt.SpriteChild("HideOutArt", t, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.25f, 0.1f));
            // At z -0.1 the curtain sits in front of the art at z 0.1, so once shown it covers the
            // alcove and whoever is in it; it starts hidden and comes on through the
            // objects-to-activate list set below.
            GameObject curtain = KitArt.SpriteChild("Curtain", t, new Vector2(1.5f, 2.5f), new Vector3(0f, 1.25f, -0.1f)).gameObject;
            curtain.SetActive(false);

            GameObject hit = KitArt.Child("Damagable", t).gameObject;
            var hitBox = hit.AddComponent<BoxCollider2D>();
            hitBox.isTrigger = true;
            // The hitbox copies the trigger's size and offset after they are set, so the blows
            // land on exactly the alcove's area.
            hitBox.size = trigger.size;
            hitBox.offset = trigger.offset;
            Damagable damagable = hit.AddComponent<Damagable>();
            damagable.DamageEvent = new UnityEvent();
            // An inactive object's collider takes part in nothing, so an empty hideout takes no
            // blows.
            hit.SetActive(false);

            // The hint that shows while the player stands before it, until he hides (the alcove a level element, whose facing it keeps).
            t.gameObject.AddComponent<LevelElement>();
            EnterAlcoveHint hint = EnterAlcoveHintPrefab(t);   // Prefabs.Ui.cs
            hint.transform.localPosition = new Vector3(0f, 3f, 0f);
            Kit.Set(hint, "m_reparent", false);
            var area = hint.gameObject.AddComponent<BoxCollider2D>();
            area.isTrigger = true;
            // With the hint at height 3, an offset of -1.75 and a height of 2.5 put its area from
            // 0 to 2.5 above the floor, the alcove's own height, but 2.5 wide against the alcove's
            // 1.5, so the hint shows from half a unit to either side.
            area.size = new Vector2(2.5f, 2.5f);
            area.offset = new Vector2(0f, -1.75f);

            HideOut hideOut = t.gameObject.AddComponent<HideOut>();
            // The stand sits 0.1 above the floor point, inside the trigger's box.
            Kit.Set(hideOut, "m_targetPosition", KitArt.Child("HidePosition", t, new Vector3(0f, 0.1f, 0f)));
            Kit.Set(hideOut, "m_objectsToActivate", new List<GameObject> { curtain });
            Kit.Set(hideOut, "m_damagable", damagable);
            return hideOut;
        }
    }
}
