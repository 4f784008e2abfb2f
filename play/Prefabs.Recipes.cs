// The recipe on the wall of Dungeon 3's hidden room, right of the hidden door (away from the cauldron's puzzle): a
// RecipeTalk on the NPC layer (where TalkCommand looks) with its talk area; walked up to, it offers the talk prompt,
// and talking to it Von Wanst reads out the recipe of the room's cauldron, the transformation potion
// (`wanst_decoration_recipe_transformation`). Blank art.
using UnityEngine;

namespace LuckyTower.Play
{
    public static partial class Prefabs
    {
        /// <summary>The transformation potion's recipe among the hidden room's elements.</summary>
        static void RecipeBoard(Transform elements)
        {
            // Adds the transformation-recipe board to the given element parent, 8.5 units right of
            // its origin, with a talk area, placeholder art and a RecipeTalk set to the
            // transformation recipe.
            GameObject board = KitArt.Child("Recipe", elements, new Vector3(8.5f, 0f, 0f)).gameObject;
            // The talk area is 3 units high and offset 1.5 up, so it spans from the floor to y 3.
            TalkArea(board, new Vector2(1.5f, 3f), new Vector2(0f, 1.5f));   // Scenes.VillageScene.cs
            KitArt.SpriteChild("RecipeArt", board.transform, new Vector2(0.8f, 1f), new Vector3(0f, 2f, 0.1f));
            RecipeTalk recipe = board.AddComponent<RecipeTalk>();
            Kit.Set(recipe, "m_recipeType", RecipeTalk.RecipeTypes.transformation);
            // A fresh DialoguePriorityOptions with no trigger type set, unlike the riddle master's
            // below.
            Kit.Set(recipe, "m_dialogueOptions", new DialoguePriorityOptions());
        }
    }
}
