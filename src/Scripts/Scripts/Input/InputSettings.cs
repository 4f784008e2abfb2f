/*
 * Stores one whole key layout as plain public fields so JsonUtility can write and read it. Each
 * direction has a single KeyCode, each axis has one invert flag, and each action has an array of
 * Key entries, so an action can have several bindings.
 */
using System;
using UnityEngine;

/// <summary>
/// One input setup (keys of every command), as saved with JsonUtility and as read from an InputPreset.
/// </summary>
[Serializable]
public struct InputSettings
{
    public bool IsKeyboard;
    public InputPreset.ControllerTypes ControllerType;

    public KeyCode LeftKey;
    public KeyCode RightKey;
    public bool InvertXAxis;
    public KeyCode UpKey;
    public KeyCode DownKey;
    public bool InvertYAxis;

    public Key[] JumpKeys;
    public Key[] JumpDownKeys;
    public Key[] AttackKeys;
    public Key[] ThrowKeys;
    public Key[] LootKeys;
    public Key[] PickupKeys;
    public Key[] DropKeys;
    public Key[] EquipKeys;
    public Key[] SwapKeys;
    public Key[] TalkKeys;
    public Key[] CommentKeys;
    public Key[] EnterDoorKeys;
    public Key[] OpenMenuKeys;
    public Key[] FirstOptionKeys;
    public Key[] SecondOptionKeys;
    public Key[] ThirdOptionKeys;
}
