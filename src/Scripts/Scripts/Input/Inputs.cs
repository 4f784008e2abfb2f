/// <summary>
/// The game actions of the commands, as Rewired action ids (RewiredConsts.InputActions): used as (int)Inputs.X.
/// </summary>
public enum Inputs
{
    /// <summary>
    /// Each value is the Rewired id itself, so the cast needs no lookup table, and member order
    /// carries no meaning.
    /// </summary>
    Jump = RewiredConsts.InputActions.Jump,
    WalkDown = RewiredConsts.InputActions.Down,
    WalkUp = RewiredConsts.InputActions.Up,
    WalkLeft = RewiredConsts.InputActions.MoveLeft,
    WalkRight = RewiredConsts.InputActions.MoveRight,
    Action = RewiredConsts.InputActions.Attack,
    Throw = RewiredConsts.InputActions.Throw,
    /// <summary>
    /// Member and action names differ here: UnequipItem is the PickUp action, EquipItem is Use and
    /// Action is Attack.
    /// </summary>
    UnequipItem = RewiredConsts.InputActions.PickUp,
    EquipItem = RewiredConsts.InputActions.Use,
    SwapeItem = RewiredConsts.InputActions.Swap,
    FirstOption = RewiredConsts.InputActions.FirstOption,
    SecondOption = RewiredConsts.InputActions.SecondOption,
    ThirdOption = RewiredConsts.InputActions.ThirdOption
}
