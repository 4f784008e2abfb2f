/*
 * Turns an NPC talk trigger into a recipe hint: opening its menu shows an interaction prompt, and
 * every choice plays a random one-liner for the recipe type chosen in the Inspector. Once that
 * dialogue finishes, the trigger records that it was played and cancels itself, so later prompts
 * open after a delay.
 */
using UnityEngine;
using LuckyTower;

public class RecipeTalk : DialogueTrigger
{
    public RecipeTypes RecipeType => m_recipeType;

    public enum RecipeTypes
    {
        strength,
        speed,
        transformation,
        death,
        poison,
        antipotion,
        two,
        eat
    }

    // For Inspector
    [SerializeField] private RecipeTypes m_recipeType;

    private bool m_played;
    [SerializeField] private float m_menuDelayWhenPlayed = 2f;

    protected override bool OpenMenu()
    {
        // The same action is passed for all three prompt callbacks, so any choice starts the talk
        // and sets the shared talking flag.
        System.Action action = () =>
        {
            Talk();
            DialogueOptions.Talking = true;
        };

        LuckyTower.GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(action, action, action, TalkState.TalkPrompt,  m_played ? m_menuDelayWhenPlayed : 0, true, false, true, transform, Vector2.up * 2.5f);

        return true;
    }

    private void Talk()
    {
        // The enum member's name builds the key, e.g. poison gives recipe_poison.
        string recipeString = string.Format("recipe_{0}", m_recipeType);
        var dialog = LuckyTower.GameManager.Instance.LocaDatabase.GetRandomOnelinerKeys(LuckyTower.GameManager.Instance.Player.CharacterName, recipeString, LuckyTower.LocaDatabase.ActionType.Decoration, LuckyTower.LocaDatabase.ObjectType.None);
        System.Action onDialogueFinished = () =>
        {
            DebugX.Log("reached target", DebugX.Team.Braretra);
            m_played = true;
            CancelThis(true);
        };
        StartCoroutine(LuckyTower.GameManager.Instance.Player.Components.DialogueManager.PlayDialogueRoutine(onDialogueFinished, null, dialog));
    }
}
