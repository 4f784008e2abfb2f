/*
 * Names the dialogue child objects that can be toggled; Thanks is the only one.
 */
namespace LuckyTower
{
    /// <summary>
    /// Dialogue child objects of a character's DialogueManager that can be switched on and off (DialogueManager.SetChildObject).
    /// </summary>
    public enum Dialogues
    {
        Thanks
    }
}
