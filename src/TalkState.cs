/*
 * Declares the modes an interaction window can be put in. Values are numbered from 0 in
 * declaration order, so inserting a member shifts every later value, including any stored as an
 * int.
 */
namespace LuckyTower
{
    /// <summary>
    /// What the interaction window offers (InteractionWindow.OpenWindow / State): which icons and choices are shown.
    /// </summary>
    public enum TalkState
    {
        /// <summary>
        /// As value 0, None is what an unset TalkState field holds.
        /// </summary>
        None,
        TalkPrompt,
        Interact,
        Dialogue,
        StopDialogue,
        YesNo,
        YesNoShrug,
        ThumbsUp,
        All,
        SingleHub,
        SingleRegular,
        StayFollowOnly,
        AddParty,
        SendIn,
        EnterDoor,
        CorrectDoor,
        Balcony,
        Potion,
        SelectPotion,
        CupGambler,
        CardGambler,
        Djinn,
        MayorBase,
        MayorCitizen,
        MayorMonster,
        MonsterEndscreen,
        House,
        Banker15,
        Banker30,
        Banker60,
        Banker150,
        Alva,
        Alva70,
        AlvaIngredients
    }
}
