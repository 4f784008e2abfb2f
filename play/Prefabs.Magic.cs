// The magic items of the item library: the magic lamp and its Djinn, and the magic wand with its spells; both lie in the
// riddle master's room (Prefabs.Riddle.cs), Dungeon 2's unique room.
// - The magic lamp (MagicLampSpecialItem on the item itself, where the Djinn and the saves look it up): used, it is let
//   go, and where it lands the Djinn comes out. He speaks up, and once the player talks to him he grants one of three
//   wishes (the interaction window's three options): a respawn bottle, his return into the lamp for a new wish (the
//   third time a fish), or an item the player picks in Von Wanst's head (VonWanstHeadManager's item vault). His animator:
//   "wish" plays the grant (SpawnItem 0 lays the item, CommentLeaving 0 his goodbye) and goes on into "return", whose
//   clip puts the lamp back down (SpawnItem 1) and sends him off. His looks: sprite and colour randomizers.
// - The magic wand (MagicWandSpecialItem, a ranged weapon): Attack with it in Von Wanst's hand picks a spell of its
//   list, and he says it; the arms' "RangedAttackWait" clip casts it (CharacterAnimator.CastSpell, as the wizard casts).
//   The spells (the wizard's too) are damage potions whose graphics hold their coloured flame.
// Blank placeholder art.
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        #region Spells and the wand
        /// <summary>A spell: a thrown damage potion that strikes what the fist strikes; its graphics (the first child) hold
        /// its glow and its flame of the spell's colour, and its SpellHelper, which turns it along its flight, leaves its
        /// trail behind where it ends and keeps it out of what an offering place (EveliusDropArea) takes.</summary>
        static PickupItem SpellPrefab(string name, Color color)
        {
            // The target mask is replaced, not extended: whatever mask ThrownPotion gave the
            // weapon is discarded. From here it holds just the Enemy and Damagables bits.
            PickupItem spell = ThrownPotion(name);
            spell.GetComponent<Weapon>().TargetLayerMask = (1 << CharacterLayers.Enemy) | (1 << DamagablesLayer);
            // This relies on ThrownPotion making the graphics object the first child. Otherwise
            // the glow, flame, helper and trail would hang on a different object.
            Transform graphics = spell.transform.GetChild(0);
            KitArt.SpriteChild("Glow", graphics, new Vector2(0.4f, 0.4f));
            // Only the flame takes the spell's colour; the glow keeps the sprite's default colour.
            KitArt.SpriteChild("Flame", graphics, new Vector2(0.3f, 0.3f)).color = color;
            // The helper and the trail sit on the graphics child, not on the potion's root, so
            // they turn and move with the graphics.
            SpellHelper helper = graphics.gameObject.AddComponent<SpellHelper>();
            helper.Type = SpellHelper.SpellType.Potion;
            Kit.Set(helper, "m_trail", KitArt.Child("Trail", graphics).gameObject.AddComponent<TrailRenderer>());
            return spell;
        }

        /// <summary>The magic wand: a ranged weapon whose special casts a spell of its list (in the village, its joke spell),
        /// with the sparkles it gives off in the spell's colour.</summary>
        static PickupItem MagicWandPrefab()
        {
            PickupItem wand = ItemPrefab("MagicWand", 1, SoundMaterials.WOOD_SOLID_SMALL);
            wand.GetComponent<Weapon>().RangedWeapon = true;
            MagicWandSpecialItem special = Special<MagicWandSpecialItem>(wand);
            // The list holds one element, FireSpell (orange: full red, 0.4 green). Whatever weight
            // it carries, a weighted draw from a one-element list can only return it. Adding
            // spells means adding WeightedElements here.
            Kit.Set(special, "m_spells", new List<WeightedElement<PickupItem>> { new WeightedElement<PickupItem>(SpellPrefab("FireSpell", new Color(1f, 0.4f, 0f, 1f))) });
            // The joke spell is a separate prefab (pink: full red, 0.5 green, 0.8 blue) built by
            // the same SpellPrefab. It isn't in m_spells, so the ordinary draw never returns it.
            Kit.Set(special, "m_villageJokeSpell", SpellPrefab("JokeSpell", new Color(1f, 0.5f, 0.8f, 1f)));
            // The sparkle particle system sits 0.6 units above the wand's origin, as a child of
            // the wand.
            Kit.Set(special, "m_spellFX", KitArt.Child("SpellFX", wand.transform, new Vector3(0f, 0.6f, 0f)).gameObject.AddComponent<ParticleSystem>());
            return wand;
        }
        #endregion

        #region Lamp and Djinn
        /// <summary>The magic lamp, its sparkles, its used look, and the Djinn who comes out of it (he grants the bottle or the fish).</summary>
        static PickupItem MagicLampPrefab(PickupItem bottle, PickupItem fish)
        {
            PickupItem lamp = ItemPrefab("MagicLamp", 1, SoundMaterials.METAL_HOLLOW_SMALL);
            // The special goes straight onto the lamp's own object, unlike the wand's, which is
            // added through Special<>.
            MagicLampSpecialItem special = lamp.gameObject.AddComponent<MagicLampSpecialItem>();
            // HitGroundEvent gets an empty UnityEvent, so listeners can be added to it and it can
            // be invoked even when nothing listens.
            special.HitGroundEvent = new UnityEvent();
            // The array holds a single sparkle object, 0.6 units above the lamp.
            Kit.Set(special, "m_bottleFX", new[] { KitArt.Child("Sparkles", lamp.transform, new Vector3(0f, 0.6f, 0f)).gameObject });
            // Transform.Find looks only among direct children and returns null when there is no
            // match. ItemPrefab must therefore give the lamp a direct child named "Sprite", or
            // reading .gameObject here throws.
            Kit.Set(special, "m_bottleSprite", lamp.transform.Find("Sprite").gameObject);
            // The used effect is created inactive, so it stays hidden until the lamp's special
            // turns it on.
            GameObject used = KitArt.Child("UsedFX", lamp.transform).gameObject;
            used.SetActive(false);
            Kit.Set(special, "m_usedFX", used);
            // The used look is a new material on Unity's built-in Sprites/Default shader, named
            // UsedLamp.
            Kit.Set(special, "m_usedBottleMaterial", new Material(Shader.Find("Sprites/Default")) { name = "UsedLamp" });
            // The lamp is handed to DjinnPrefab before its own m_djinn is set. The Djinn keeps the
            // lamp as m_magicLamp and the lamp keeps the Djinn, so each object refers to the
            // other.
            Kit.Set(special, "m_djinn", DjinnPrefab(lamp, bottle, fish));
            return lamp;
        }

        /// <summary>
        /// The Djinn: floating above where the lamp landed, his talk area reaching down to the floor on the NPC layer, his
        /// voice, the wishes he grants, his looks and his animator ("wish" grants and goes on into "return"; "return" puts the
        /// lamp back).
        /// </summary>
        static Djinn DjinnPrefab(PickupItem lamp, PickupItem bottle, PickupItem fish)
        {
            GameObject root = Kit.Prefab("Djinn");
            // The talk area is 4 by 4 units, shifted half a unit down from the Djinn's root.
            TalkArea(root, new Vector2(4f, 4f), new Vector2(0f, -0.5f));
            Djinn djinn = root.AddComponent<Djinn>();
            // He talks the moment he is out (no cooldown): his first line makes him the player's current dialogue, whose end
            // frees him to be talked to.
            var options = new DialoguePriorityOptions { CooldownTime = 0f };
            // The trigger type is written by field name into the options object, which is then
            // stored whole in the Djinn.
            Kit.Set(options, "m_type", DialoguePriorityOptions.TriggerTypes.Djinn);
            Kit.Set(djinn, "m_dialogueOptions", options);
            Kit.Set(djinn, "m_audioComponents", NpcVoice(root.transform));
            Kit.Set(djinn, "m_magicLamp", lamp);
            Kit.Set(djinn, "m_respawnBottle", bottle);
            Kit.Set(djinn, "m_fish", fish);
            // The list of weird items to comment on starts empty.
            Kit.Set(djinn, "m_weirdItemsToComment", new List<PickupItem>());
            // Each name is both the Djinn's field and the source of the child's name. The
            // substring drops the leading "m_" and the trailing "Random" (8 characters in all):
            // "m_hornRandom" has 12 characters, so Substring(2, 4) gives "horn".
            // "m_eyeballsRandom" has 16, so Substring(2, 8) gives "eyeballs".
            foreach (string part in new[] { "m_eyeballsRandom", "m_hornRandom", "m_foreheadRandom", "m_moustacheRandom", "m_noseRandom", "m_earFrontRandom", "m_earBackRandom" })
            {
                SpriteRandomizer randomizer = KitArt.SpriteChild(part.Substring(2, part.Length - 8), root.transform, new Vector2(0.3f, 0.3f), new Vector3(0f, 1.5f, 0f)).gameObject.AddComponent<SpriteRandomizer>();
                // Each part gets two options, both blank sprites, so whichever one the randomizer
                // picks, the part looks the same.
                randomizer.SkipSprite = true;
                randomizer.SpriteOptions = new[] { KitArt.Blank, KitArt.Blank };
                // The randomizer is stored in the field whose name produced its child, so a field
                // name and its child's name always match.
                Kit.Set(djinn, part, randomizer);
            }
            Kit.Set(djinn, "m_eyesRandom", DjinnColors("Eyes", root.transform));
            Kit.Set(djinn, "m_vestColorRandom", DjinnColors("VestColor", root.transform));
            Kit.Set(djinn, "m_vestFrontRandom", DjinnVests("VestFront", root.transform));
            Kit.Set(djinn, "m_vestBackRandom", DjinnVests("VestBack", root.transform));

            // The default state "appear" loops, so the Djinn stays in it until a trigger moves him
            // on.
            var clips = new RuntimeAnimatorController { name = "DjinnController", defaultState = "appear" };
            clips.AddClip(new AnimationClip { name = "appear", isLooping = true });
            // The wish clip is 1.5 seconds long. SpawnItem(0) fires at 0.8 s and CommentLeaving(0)
            // at 1 s, so the item is laid 0.2 s before the goodbye.
            var wish = new AnimationClip { name = "wish", length = 1.5f };
            wish.AddEvent(new AnimationEvent { time = 0.8f, functionName = "SpawnItem", intParameter = 0 });
            wish.AddEvent(new AnimationEvent { time = 1f, functionName = "CommentLeaving", intParameter = 0 });
            clips.AddClip(wish);
            // The return clip is 4 seconds long. SpawnItem(1) fires at 3.9 s, 0.1 s before the
            // clip ends.
            var back = new AnimationClip { name = "return", length = 4f };
            back.AddEvent(new AnimationEvent { time = 3.9f, functionName = "SpawnItem", intParameter = 1 });
            clips.AddClip(back);
            clips.AddParameter("wish", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("return", AnimatorControllerParameterType.Trigger);
            // Each trigger leads to the state of the same name. The exit transition chains wish
            // into return, so after a grant, return plays without the return trigger being set.
            clips.AddTransition("wish", "wish");
            clips.AddExitTransition("wish", "return");
            clips.AddTransition("return", "return");
            // The Animator is added last, after the controller already holds all its clips,
            // parameters and transitions.
            root.AddComponent<Animator>().runtimeAnimatorController = clips;
            return djinn;
        }

        /// <summary>A colour the Djinn's looks draw, on a sprite part.</summary>
        static ColorRandomizer DjinnColors(string name, Transform djinn)
        {
            // Each part gets a new material of its own, so the parts never share a material
            // instance.
            SpriteRenderer part = KitArt.SpriteChild(name, djinn, new Vector2(0.4f, 0.4f), new Vector3(0f, 1f, 0f));
            part.sharedMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprite-Unlit-Default" };
            ColorRandomizer colors = part.gameObject.AddComponent<ColorRandomizer>();
            // Automatic randomizing is off, so the colour is drawn only when another component
            // asks for it. The draw picks from red, blue and green, and it tints this one
            // renderer.
            Kit.Set(colors, "m_randomize", false);
            Kit.Set(colors, "m_colors", new List<Color> { Color.red, Color.blue, Color.green });
            Kit.Set(colors, "m_renderers", new List<SpriteRenderer> { part });
            return colors;
        }

        /// <summary>The Djinn's vests, one of which his looks show.</summary>
        static EnableRandomObject DjinnVests(string name, Transform djinn)
        {
            // The vest container sits 0.8 units above the Djinn's root. Its children are the vests
            // to choose from.
            Transform vests = KitArt.Child(name, djinn, new Vector3(0f, 0.8f, 0f));
            EnableRandomObject random = vests.gameObject.AddComponent<EnableRandomObject>();
            // Randomizing on start is off. When one vest is enabled, the other is disabled.
            Kit.Set(random, "m_randomizeOnStart", false);
            Kit.Set(random, "m_disableOthers", true);
            var objects = new List<WeightedElement<GameObject>>();
            // The loop makes two children, "Vest0" and "Vest1", each 0.6 by 0.6 units. Each is
            // wrapped in a WeightedElement.
            for (int i = 0; i < 2; i++) objects.Add(new WeightedElement<GameObject>(KitArt.SpriteChild("Vest" + i, vests, new Vector2(0.6f, 0.6f)).gameObject));
            Kit.Set(random, "m_objects", objects);
            return random;
        }
        #endregion
    }
}
