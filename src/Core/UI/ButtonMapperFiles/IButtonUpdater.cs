/*
 * Declares the input button kinds and a contract for on-screen button prompts. A prompt holds a
 * sprite resolver and a text label, registers with and leaves a UI manager, and is updated by
 * sprite category, sprite name and button name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.U2D.Animation;


namespace LuckyTower.UI
{
    /// <summary>
    /// Values are implicit from 0 to 15 in declaration order, so inserting or reordering entries
    /// changes any stored numbers.
    /// </summary>
    public enum InputButtonTypes
    {
        Jump,
        PickUp,
        Attack,
        Use,
        Swap,
        Talk,
        EnterDoor,
        Left,
        Right,
        Up,
        Down,
        Dialogue1,
        Dialogue2,
        Dialogue3,
        Throw,
        OpenMenu
    }

    public interface IButtonUpdater  
    {
        public RewiredInputHandler.ButtonMapperActions ButtonType { get; set; }
        public SpriteResolver ButtonSprite { get; set; }
        public TMP_Text ButtonText { get; set; }
        public void RegisterToUIManager();
        public void RemoveFromUIManager();
        public void SetButton(string spriteCategory, string spriteName, string buttonName);
    }

}
