/*
 * Holds the player's input setup as an editable asset and turns it into the list of Command
 * objects a character runs. GetCommands reads the Can* flags on every call. It builds each enabled
 * command only once and caches it in a private field, then wires cancel keys between commands that
 * share an input. Key arrays come from an InputPreset asset or from InputSettings read as JSON
 * from disk. Whenever a key array is replaced, the matching cached command is set to null, so the
 * next GetCommands call rebuilds it. ActivateInput and DeactivateInput only flip flags, so they
 * take effect at the next GetCommands call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using LuckyTower.CharacterSystem;

/// <summary>
/// Being a ScriptableObject, one instance is shared by everything that references it, so flags and
/// caches changed at runtime are seen by all of them.
/// </summary>
[CreateAssetMenu (fileName = "New Command Pattern", menuName = "Lucky Tower/Input/Command Pattern", order = 1)]
public class CommandPattern : ScriptableObject
{
    [Header("Load Input")]
    public InputPreset StandardKeyboardPreset;
    public InputPreset StandardControllerPreset;

    [Header("Command Handle Section")]
    public bool IsKeyboard = true;
    [Header("Input Device Seleciton")]
    public InputPreset Preset;
    [HideInInspector]
    public bool PresetOverriden;
    public InputPreset.ControllerTypes ControllerType;

    public KeyCode WalkLeftKey;
    public KeyCode WalkRightKey;
    /// <summary>
    /// Copied by SetPreset() only; GetHorizontalAxis does not read it.
    /// </summary>
    public bool InvertXAxis;

    public KeyCode WalkUpKey;
    public KeyCode WalkDownKey;
    public bool InvertYAxis;

    [Space]
    public bool CanJump;
    public Key[] JumpKeys;
    public CommandProperties JumpProperties;
    /// <summary>
    /// Each private command field caches the instance GetCommands built. It keeps the character and
    /// the hold and cooldown times it was built with until Reset or a key-array change sets it to
    /// null.
    /// </summary>
    private JumpCommand jumpCommand;

    [Space]
    public bool CanJumpDown;
    public Key[] JumpDownKeys;
    public CommandProperties JumpDownProperties;
    private JumpDownCommand jumpDownCommand;

    [Space]
    public bool CanAttack;
    public Key[] AttackKeys;
    public CommandProperties AttackProperties;
    private AttackCommand attackCommand;

    [Space]
    public bool CanThrow;
    public Key[] ThrowKeys;
    public CommandProperties ThrowProperties;
    private ThrowCommand throwCommand;

    [Space]
    public bool CanLoot;
    public Key[] LootKeys;
    public CommandProperties LootProperties;
    private LootCommand lootCommand;

    [Space]
    public bool CanPickUp;
    public Key[] PickUpKeys;
    /// <summary>
    /// Pickup and drop use PickupComandProperties because their constructors also take
    /// HoldToUnequipTime.
    /// </summary>
    public PickupComandProperties PickupProperties;
    private PickUpCommand pickUpCommand;

    [Space]
    public bool CanDrop;
    public Key[] DropKeys;
    public PickupComandProperties DropProperties;
    private DropCommand dropCommand;

    [Space]
    public bool CanEquip;
    public Key[] EquipKeys;
    public CommandProperties EquipProperties;
    private EquipCommand equipCommand;

    [Space]
    public bool CanSwapItems;
    public Key[] SwapKeys;
    public CommandProperties SwapProperties;
    private SwapHandCommand swapCommand;

    [Space]
    public bool CanTalk;
    public Key[] TalkKeys;
    public CommandProperties TalkProperties;
    private TalkCommand talkCommand;

    [Space]
    public bool CanComment;
    public Key[] CommentKeys;
    public CommandProperties CommentProperties;
    private CommentCommand commentCommand;

    [Space]
    public bool CanEnterDoor;
    public Key[] EnterDoorKeys;
    public CommandProperties EnterDoorProperties;
    private EnterDoorCommand enterDoorCommand;

    [Space]
    public Key[] OpenMenuKeys;
    [Header("Menu Commands")]
    public bool OpenMenu;
    public Key[] FirstOptionKeys;
    private FirstOptionCommand firstOptionCommand;
    public Key[] SecondOptionKeys;
    private SecondOptionCommand secondOptionCommand;
    public Key[] ThirdOptionKeys;
    private ThirdOptionCommand thirdOptionCommand;

    public KeyCode[] RestartGameKeys;

    /// <summary>
    /// Scratch value shared by both axis methods; each one sets it to zero before counting.
    /// </summary>
    private float axis;
    /// <summary>
    /// The list is new on every call but the command objects are reused, so the character argument
    /// only matters when a command is first created after a reset. Example: GetCommands(a) followed
    /// by GetCommands(b) returns commands still bound to a.
    /// </summary>
    public List<Command> GetCommands(Character character)
    {
        List<Command> l_commands = new List<Command>();
        if (CanJump)
        {
            if (jumpCommand == null)
            {
                // Hold time and cooldown are copied only at creation, so later edits to
                // JumpProperties reach the command only after it has been nulled and rebuilt.
                jumpCommand = new JumpCommand(character, (int)Inputs.Jump);
                jumpCommand.TimeHoldToActivate = JumpProperties.TimeHoldToActivate;
                jumpCommand.CommandCooldownTime = JumpProperties.CommandCooldownTime;
            }

            l_commands.Add(jumpCommand);
        }

        if (CanJumpDown)
        {
            if (jumpDownCommand == null)
            {
                // Built from the jump input plus the walk-down input. FindCancleKeys for the jump
                // input therefore returns this command's ModifierId next to the jump command's.
                jumpDownCommand = new JumpDownCommand(character, (int)Inputs.Jump, (int)Inputs.WalkDown);
                jumpDownCommand.TimeHoldToActivate = JumpDownProperties.TimeHoldToActivate;
                jumpDownCommand.CommandCooldownTime = JumpDownProperties.CommandCooldownTime;
            }

            l_commands.Add(jumpDownCommand);
        }

        // Attack and loot share the Action input, so loot takes its place. With CanAttack and
        // CanLoot both true, only the loot command is added.
        if (CanAttack && !CanLoot)
        {
            if (attackCommand == null)
            {
                attackCommand = new AttackCommand(character, (int)Inputs.Action);
                attackCommand.TimeHoldToActivate = AttackProperties.TimeHoldToActivate;
                attackCommand.CommandCooldownTime = AttackProperties.CommandCooldownTime;
            }

            l_commands.Add(attackCommand);
        }

        if (CanThrow)
        {
            if (throwCommand == null)
            {
                throwCommand = new ThrowCommand(character, (int)Inputs.Throw);
                throwCommand.TimeHoldToActivate = ThrowProperties.TimeHoldToActivate;
                throwCommand.CommandCooldownTime = ThrowProperties.CommandCooldownTime;
            }

            l_commands.Add(throwCommand);
        }

        if (CanLoot)
        {
            if (lootCommand == null)
            {
                lootCommand = new LootCommand(character, (int)Inputs.Action);
                lootCommand.TimeHoldToActivate = LootProperties.TimeHoldToActivate;
                lootCommand.CommandCooldownTime = LootProperties.CommandCooldownTime;
            }

            l_commands.Add(lootCommand);
        }

        if (CanPickUp)
        {
            if (pickUpCommand == null)
            {
                // Pickup also receives the unequip-hold time and the UnequipItem input. Drop
                // receives the same plus WalkDown, so both match UnequipItem in FindCancleKeys.
                pickUpCommand = new PickUpCommand(character, (float)PickupProperties.HoldToUnequipTime, (int)Inputs.UnequipItem);
                pickUpCommand.TimeHoldToActivate = PickupProperties.TimeHoldToActivate;
                pickUpCommand.CommandCooldownTime = PickupProperties.CommandCooldownTime;
            }

            l_commands.Add(pickUpCommand);
        }

        if (CanDrop)
        {
            if (dropCommand == null)
            {
                dropCommand = new DropCommand(character, (float)DropProperties.HoldToUnequipTime, (int)Inputs.UnequipItem, (int)Inputs.WalkDown);
                dropCommand.TimeHoldToActivate = DropProperties.TimeHoldToActivate;
                dropCommand.CommandCooldownTime = DropProperties.CommandCooldownTime;
            }

            l_commands.Add(dropCommand);
        }

        if (CanEquip)
        {
            if (equipCommand == null)
            {
                equipCommand = new EquipCommand(character, (int)Inputs.EquipItem);
                equipCommand.TimeHoldToActivate = EquipProperties.TimeHoldToActivate;
                equipCommand.CommandCooldownTime = EquipProperties.CommandCooldownTime;
            }

            l_commands.Add(equipCommand);
        }

        if (CanSwapItems)
        {
            if (swapCommand == null)
            {
                swapCommand = new SwapHandCommand(character, (int)Inputs.SwapeItem);
                swapCommand.TimeHoldToActivate = SwapProperties.TimeHoldToActivate;
                swapCommand.CommandCooldownTime = SwapProperties.CommandCooldownTime;
            }

            l_commands.Add(swapCommand);
        }

        if (CanTalk)
        {
            if (talkCommand == null)
            {
                // Talk alone takes its action id from RewiredConsts.InputActions rather than from
                // the Inputs enum.
                talkCommand = new TalkCommand(character, RewiredConsts.InputActions.Talk);
                talkCommand.TimeHoldToActivate = TalkProperties.TimeHoldToActivate;
                talkCommand.CommandCooldownTime = TalkProperties.CommandCooldownTime;
            }

            l_commands.Add(talkCommand);
        }

        if (CanEnterDoor)
        {
            if(enterDoorCommand == null)
            {
                enterDoorCommand = new EnterDoorCommand(character, (int)Inputs.WalkUp);
                enterDoorCommand.TimeHoldToActivate = EnterDoorProperties.TimeHoldToActivate;
                enterDoorCommand.CommandCooldownTime = EnterDoorProperties.CommandCooldownTime;
            }

            l_commands.Add(enterDoorCommand);
        }

        // Comment mode and menu mode share the three option command objects.
        if (CanComment)
        {
            if (firstOptionCommand == null)
            {
                firstOptionCommand = new FirstOptionCommand(character, (int)Inputs.FirstOption);
            }
            if (secondOptionCommand == null)
            {
                secondOptionCommand = new SecondOptionCommand(character, (int)Inputs.SecondOption);
            }
            if (thirdOptionCommand == null)
            {
                thirdOptionCommand = new ThirdOptionCommand(character, (int)Inputs.ThirdOption);
            }
            l_commands.Add(firstOptionCommand);
            l_commands.Add(secondOptionCommand);
            l_commands.Add(thirdOptionCommand);

            // These calls run after all three commands are added. FindCancleKeys checks none of
            // the option inputs, so they receive an empty array unless an option id equals one of
            // the ids it does check.
            firstOptionCommand.SetCancelKeys(FindCancleKeys((int)Inputs.FirstOption));
            secondOptionCommand.SetCancelKeys(FindCancleKeys((int)Inputs.SecondOption));
            thirdOptionCommand.SetCancelKeys(FindCancleKeys((int)Inputs.ThirdOption));
        }

        // The !CanComment guard keeps the option commands from being added a second time when
        // comment mode and menu mode are both on.
        if (OpenMenu && !CanComment)
        {
            if (firstOptionCommand == null)
            {
                firstOptionCommand = new FirstOptionCommand(character, (int)Inputs.FirstOption);
            }
            if (secondOptionCommand == null)
            {
                secondOptionCommand = new SecondOptionCommand(character, (int)Inputs.SecondOption);
            }
            if (thirdOptionCommand == null)
            {
                thirdOptionCommand = new ThirdOptionCommand(character, (int)Inputs.ThirdOption);
            }
            l_commands.Add(firstOptionCommand);
            l_commands.Add(secondOptionCommand);
            l_commands.Add(thirdOptionCommand);

            firstOptionCommand.SetCancelKeys(FindCancleKeys((int)Inputs.FirstOption));
            secondOptionCommand.SetCancelKeys(FindCancleKeys((int)Inputs.SecondOption));
            thirdOptionCommand.SetCancelKeys(FindCancleKeys((int)Inputs.ThirdOption));
        }

        // Cancel keys are wired only after every enabled command exists, because FindCancleKeys
        // reads the cached fields and skips nulls. Doing this inside the blocks above would miss
        // commands built later in the same call. While the menu is open this step is skipped, and
        // each command keeps the cancel keys it was last given.
        if (!OpenMenu)
        {
            if (CanJump) jumpCommand.SetCancelKeys(FindCancleKeys((int)Inputs.Jump));
            if (CanAttack && !CanLoot) attackCommand.SetCancelKeys(FindCancleKeys((int)Inputs.Action));
            if (CanThrow) throwCommand.SetCancelKeys(FindCancleKeys((int)Inputs.Throw));
            if (CanLoot) lootCommand.SetCancelKeys(FindCancleKeys((int)Inputs.Action));
            if (CanPickUp) pickUpCommand.SetCancelKeys(FindCancleKeys((int)Inputs.UnequipItem));
            if (CanEquip) equipCommand.SetCancelKeys(FindCancleKeys((int)Inputs.EquipItem));
            if (CanSwapItems) swapCommand.SetCancelKeys(FindCancleKeys((int)Inputs.SwapeItem));
        }

        return l_commands;
    }

    /// <summary>
    /// Returns -1, 0 or 1 from the current player's WalkLeft and WalkRight buttons; holding both
    /// cancels to 0. The KeyCode fields play no part here.
    /// </summary>
    public float GetHorizontalAxis()
    {
        axis = 0;
        if (Player.CurrentPlayer.PlayerInput.GetButton((int)Inputs.WalkLeft)) axis--;
        if (Player.CurrentPlayer.PlayerInput.GetButton((int)Inputs.WalkRight)) axis++;

        return axis;
    }

    /// <summary>
    /// Up counts +1 and down counts -1, so holding both also gives 0.
    /// </summary>
    public float GetVerticalAxis()
    {
        axis = 0;
        if (Player.CurrentPlayer.PlayerInput.GetButton((int)Inputs.WalkUp)) axis++;
        if (Player.CurrentPlayer.PlayerInput.GetButton((int)Inputs.WalkDown)) axis--;

        return axis;
    }

    /// <summary>
    /// Clears the gameplay flags only. CanComment and OpenMenu are left as they are, and the cached
    /// commands stay, so ActivateInput brings back the same instances.
    /// </summary>
    public void DeactivateInput()
    {
        CanJump = false;
        CanJumpDown = false;
        CanAttack = false;
        CanThrow = false;
        CanPickUp = false;
        CanDrop = false;
        CanTalk = false;
        CanEnterDoor = false;

        CanLoot = false;
        CanEquip = false;
        CanSwapItems = false;
    }

    public void ActivateInput()
    {
        // Turns every gameplay flag except CanLoot back on. The character sees the change at the
        // next GetCommands call.
        CanJump = true;
        CanJumpDown = true;
        CanAttack = true;
        CanThrow = true;
        CanPickUp = true;
        CanDrop = true;
        CanTalk = true;
        CanEnterDoor = true;

        // CanLoot stays as the held item left it (CharacterAction.EquipWeapon): with it Action loots instead of attacking
        CanEquip = true;
        CanSwapItems = true;
    }

    /// <summary>
    /// Drops every cached command, so the next GetCommands builds fresh ones with the current
    /// properties for whatever character it is given. Flags and key arrays are kept.
    /// </summary>
    public void Reset()
    {
        PresetOverriden = false;

        jumpCommand = null;
        jumpDownCommand = null;
        attackCommand = null;
        throwCommand = null;
        pickUpCommand = null;
        dropCommand = null;
        enterDoorCommand = null;

        lootCommand = null;
        equipCommand = null;
        swapCommand = null;
        talkCommand = null;

        firstOptionCommand = null;
        secondOptionCommand = null;
        thirdOptionCommand = null;
    }

    /// <summary>
    /// With load true, the saved settings for the current IsKeyboard device, or that device's
    /// standard preset, are applied before the caches are cleared. Preset is then set to null.
    /// PresetOverriden is set to false first and SetValues then sets it to true, so it ends true.
    /// </summary>
    public void Reset(bool load)
    {
        PresetOverriden = false;
        if (load)
        {
            InputSettings l_input = LoadInput(IsKeyboard);
            SetValues(l_input);
            Preset = null;
        }

        jumpCommand = null;
        jumpDownCommand = null;
        attackCommand = null;
        pickUpCommand = null;
        dropCommand = null;
        enterDoorCommand = null;
        throwCommand = null;

        lootCommand = null;
        equipCommand = null;
        swapCommand = null;
        talkCommand = null;

        firstOptionCommand = null;
        secondOptionCommand = null;
        thirdOptionCommand = null;
    }

    /// <summary>
    /// Reads the JSON file for the chosen device if it exists. Otherwise it returns the standard
    /// preset's values without touching disk. Only the file's existence is checked; errors from
    /// reading it are not caught here.
    /// </summary>
    public InputSettings LoadInput(bool keyboard)
    {
        string l_input;
        
        if(keyboard)
        {
            if (File.Exists(FilePaths.InputKeyboard))
            {
                l_input = File.ReadAllText(FilePaths.InputKeyboard);
            }
            else
            {
                Debug.LogError("Loading standard input");

                return StandardKeyboardPreset.GetValues();
            }
        }
        else 
        {
            if (File.Exists(FilePaths.InputController))
            {
                l_input = File.ReadAllText(FilePaths.InputController);
            }
            else
            {
                return StandardControllerPreset.GetValues();
            }
        }

        return JsonUtility.FromJson<InputSettings>(l_input);
    }

    public void SaveInput(InputSettings input)
    {
        // The file is chosen by the settings' own IsKeyboard, not by this asset's field, and any
        // existing file is overwritten whole.
        string l_input = JsonUtility.ToJson(input);
        
        if(input.IsKeyboard)
        {
            File.WriteAllText(FilePaths.InputKeyboard, l_input);
        }
        else
        {
            File.WriteAllText(FilePaths.InputController, l_input);
        }
    }

    /// <summary>
    /// Copies everything from Preset, including ControllerType and both invert flags.
    /// </summary>
    public void SetPreset()
    {
        if(Preset.IsKeyboard != IsKeyboard)
        {
            IsKeyboard = Preset.IsKeyboard;
        }
        if(Preset.ControllerType != ControllerType)
        {
            ControllerType = Preset.ControllerType;
        }
        if(Preset.LeftKey != WalkLeftKey)
        {
            WalkLeftKey = Preset.LeftKey;
        }
        if(Preset.RightKey != WalkRightKey)
        {
            WalkRightKey = Preset.RightKey;
        }
        InvertXAxis = Preset.InvertXAxis;

        if(Preset.UpKey != WalkUpKey)
        {
            WalkUpKey = Preset.UpKey;
        }
        if(Preset.DownKey != WalkDownKey)
        {
            WalkDownKey = Preset.DownKey;
        }
        InvertYAxis = Preset.InvertYAxis;

        // Arrays are compared by reference. A preset holding a different array with the same keys
        // still counts as a change and drops the cached command, which GetCommands then rebuilds.
        if(Preset.JumpKeys != JumpKeys)
        {
            JumpKeys = Preset.JumpKeys;
            jumpCommand = null;
        }

        if (Preset.JumpDownKeys != JumpDownKeys)
        {
            JumpDownKeys = Preset.JumpDownKeys;
            jumpDownCommand = null;
        }

        if (Preset.AttackKeys != AttackKeys)
        {
            AttackKeys = Preset.AttackKeys;
            attackCommand = null;
        }

        if (Preset.ThrowKeys != ThrowKeys)
        {
            ThrowKeys = Preset.ThrowKeys;
            throwCommand = null;
        }

        if (Preset.LootKeys != LootKeys)
        {
            LootKeys = Preset.LootKeys;
            lootCommand = null;
        }

        if(Preset.PickupKeys != PickUpKeys)
        {
            PickUpKeys = Preset.PickupKeys;
            pickUpCommand = null;
        }

        if (Preset.DropKeys != DropKeys)
        {
            DropKeys = Preset.DropKeys;
            dropCommand = null;
        }

        if (Preset.EquipKeys != EquipKeys)
        {
            EquipKeys = Preset.EquipKeys;
            equipCommand = null;
        }

        if (Preset.SwapKeys != SwapKeys)
        {
            SwapKeys = Preset.SwapKeys;
            swapCommand = null;
        }

        if (Preset.TalkKeys != TalkKeys)
        {
            TalkKeys = Preset.TalkKeys;
            talkCommand = null;
        }

        if (Preset.EnterDoorKeys != EnterDoorKeys)
        {
            EnterDoorKeys = Preset.EnterDoorKeys;
            enterDoorCommand = null;
        }

        if (Preset.FirstOptionKeys != FirstOptionKeys)
        {
            FirstOptionKeys = Preset.FirstOptionKeys;
            firstOptionCommand = null;
        }

        if (Preset.SecondOptionKeys != SecondOptionKeys)
        {
            SecondOptionKeys = Preset.SecondOptionKeys;
            secondOptionCommand = null;
        }

        if (Preset.ThirdOptionKeys != ThirdOptionKeys)
        {
            ThirdOptionKeys = Preset.ThirdOptionKeys;
            thirdOptionCommand = null;
        }

        if (Preset.OpenMenuKeys != OpenMenuKeys)
        {
            OpenMenuKeys = Preset.OpenMenuKeys;
        }
    }

    /// <summary>
    /// Unlike SetValues, this leaves PresetOverriden false after the copy.
    /// </summary>
    public void SetPreset(InputPreset preset)
    {
        Preset = preset;
        SetPreset();
        PresetOverriden = false;
    }

    /// <summary>
    /// Copies the device and key fields but not ControllerType or the invert flags, then sets
    /// PresetOverriden. Key arrays are compared by reference as in SetPreset, so every replaced
    /// array nulls its cached command.
    /// </summary>
    public void SetValues(InputPreset preset)
    {
        if (preset.IsKeyboard != IsKeyboard)
        {
            IsKeyboard = preset.IsKeyboard;
        }
        if (preset.LeftKey != WalkLeftKey)
        {
            WalkLeftKey = preset.LeftKey;
        }
        if (preset.RightKey != WalkRightKey)
        {
            WalkRightKey = preset.RightKey;
        }
        if (preset.UpKey != WalkUpKey)
        {
            WalkUpKey = preset.UpKey;
        }
        if (preset.DownKey != WalkDownKey)
        {
            WalkDownKey = preset.DownKey;
        }
        if (preset.JumpKeys != JumpKeys)
        {
            JumpKeys = preset.JumpKeys;
            jumpCommand = null;
        }

        if (preset.JumpDownKeys != JumpDownKeys)
        {
            JumpDownKeys = preset.JumpDownKeys;
            jumpDownCommand = null;
        }

        if (preset.AttackKeys != AttackKeys)
        {
            AttackKeys = preset.AttackKeys;
            attackCommand = null;
        }

        if (preset.ThrowKeys != ThrowKeys)
        {
            ThrowKeys = preset.ThrowKeys;
            throwCommand = null;
        }

        if (preset.LootKeys != LootKeys)
        {
            LootKeys = preset.LootKeys;
            lootCommand = null;
        }

        if (preset.PickupKeys != PickUpKeys)
        {
            PickUpKeys = preset.PickupKeys;
            pickUpCommand = null;
        }

        if (preset.DropKeys != DropKeys)
        {
            DropKeys = preset.DropKeys;
            dropCommand = null;
        }

        if (preset.EquipKeys != EquipKeys)
        {
            EquipKeys = preset.EquipKeys;
            equipCommand = null;
        }

        if (preset.SwapKeys != SwapKeys)
        {
            SwapKeys = preset.SwapKeys;
            swapCommand = null;
        }

        if (preset.TalkKeys != TalkKeys)
        {
            TalkKeys = preset.TalkKeys;
            talkCommand = null;
        }

        if (preset.EnterDoorKeys != EnterDoorKeys)
        {
            EnterDoorKeys = preset.EnterDoorKeys;
            enterDoorCommand = null;
        }

        if (preset.FirstOptionKeys != FirstOptionKeys)
        {
            FirstOptionKeys = preset.FirstOptionKeys;
            firstOptionCommand = null;
        }

        if (preset.SecondOptionKeys != SecondOptionKeys)
        {
            SecondOptionKeys = preset.SecondOptionKeys;
            secondOptionCommand = null;
        }

        if (preset.ThirdOptionKeys != ThirdOptionKeys)
        {
            ThirdOptionKeys = preset.ThirdOptionKeys;
            thirdOptionCommand = null;
        }

        if (preset.OpenMenuKeys != OpenMenuKeys)
        {
            OpenMenuKeys = preset.OpenMenuKeys;
        }

        PresetOverriden = true;
    }
    
    /// <summary>
    /// Works like the preset overload but also copies ControllerType. Reset(true) calls it with the
    /// settings returned by LoadInput.
    /// </summary>
    public void SetValues(InputSettings preset)
    {
        if (preset.IsKeyboard != IsKeyboard)
        {
            IsKeyboard = preset.IsKeyboard;
        }
        if (preset.ControllerType != ControllerType)
        {
            ControllerType = preset.ControllerType;
        }
        if (preset.LeftKey != WalkLeftKey)
        {
            WalkLeftKey = preset.LeftKey;
        }
        if (preset.RightKey != WalkRightKey)
        {
            WalkRightKey = preset.RightKey;
        }
        if (preset.UpKey != WalkUpKey)
        {
            WalkUpKey = preset.UpKey;
        }
        if (preset.DownKey != WalkDownKey)
        {
            WalkDownKey = preset.DownKey;
        }
        if (preset.JumpKeys != JumpKeys)
        {
            JumpKeys = preset.JumpKeys;
            jumpCommand = null;
        }

        if (preset.JumpDownKeys != JumpDownKeys)
        {
            JumpDownKeys = preset.JumpDownKeys;
            jumpDownCommand = null;
        }

        if (preset.AttackKeys != AttackKeys)
        {
            AttackKeys = preset.AttackKeys;
            attackCommand = null;
        }

        if (preset.ThrowKeys != ThrowKeys)
        {
            ThrowKeys = preset.ThrowKeys;
            throwCommand = null;
        }

        if (preset.LootKeys != LootKeys)
        {
            LootKeys = preset.LootKeys;
            lootCommand = null;
        }

        if (preset.PickupKeys != PickUpKeys)
        {
            PickUpKeys = preset.PickupKeys;
            pickUpCommand = null;
        }

        if (preset.DropKeys != DropKeys)
        {
            DropKeys = preset.DropKeys;
            dropCommand = null;
        }

        if (preset.EquipKeys != EquipKeys)
        {
            EquipKeys = preset.EquipKeys;
            equipCommand = null;
        }

        if (preset.SwapKeys != SwapKeys)
        {
            SwapKeys = preset.SwapKeys;
            swapCommand = null;
        }

        if (preset.TalkKeys != TalkKeys)
        {
            TalkKeys = preset.TalkKeys;
            talkCommand = null;
        }

        if (preset.EnterDoorKeys != EnterDoorKeys)
        {
            EnterDoorKeys = preset.EnterDoorKeys;
            enterDoorCommand = null;
        }

        if (preset.FirstOptionKeys != FirstOptionKeys)
        {
            FirstOptionKeys = preset.FirstOptionKeys;
            firstOptionCommand = null;
        }

        if (preset.SecondOptionKeys != SecondOptionKeys)
        {
            SecondOptionKeys = preset.SecondOptionKeys;
            secondOptionCommand = null;
        }

        if (preset.ThirdOptionKeys != ThirdOptionKeys)
        {
            ThirdOptionKeys = preset.ThirdOptionKeys;
            thirdOptionCommand = null;
        }

        if (preset.OpenMenuKeys != OpenMenuKeys)
        {
            OpenMenuKeys = preset.OpenMenuKeys;
        }

        PresetOverriden = true;
    }

    /// <summary>
    /// Takes one input id and collects the ModifierId of every enabled, already built command bound
    /// to that input; the result is passed to SetCancelKeys. Example: for the jump input, with jump
    /// and jump-down built and ids -1 and 5, the list becomes [-1, 5] and then [5].
    /// </summary>
    private int[] FindCancleKeys(int key)
    {
        List<int> cancelKeys = new List<int>();

        // Each check skips a null command, so calling this before a command is built leaves its id
        // out. The Contains test keeps the ids unique.
        if (CanJump && (int)Inputs.Jump == key && jumpCommand != null && !cancelKeys.Contains(jumpCommand.ModifierId))
        {
            cancelKeys.Add(jumpCommand.ModifierId);
        }

        if (CanJumpDown && (int)Inputs.Jump == key && jumpDownCommand != null && !cancelKeys.Contains(jumpDownCommand.ModifierId))
        {
            cancelKeys.Add(jumpDownCommand.ModifierId);
        }

        if (CanAttack && (int)Inputs.Action == key && attackCommand != null && !cancelKeys.Contains(attackCommand.ModifierId))
        {
            cancelKeys.Add(attackCommand.ModifierId);
        }

        if(CanThrow && (int)Inputs.Throw == key && throwCommand != null && !cancelKeys.Contains(throwCommand.ModifierId))
        {
            cancelKeys.Add(throwCommand.ModifierId);
        }

        if (CanPickUp && (int)Inputs.UnequipItem == key && pickUpCommand != null && !cancelKeys.Contains(pickUpCommand.ModifierId))
        {
            cancelKeys.Add(pickUpCommand.ModifierId);
        }

        if (CanDrop && (int)Inputs.UnequipItem == key && dropCommand != null && !cancelKeys.Contains(dropCommand.ModifierId))
        {
            cancelKeys.Add(dropCommand.ModifierId);
        }

        if (CanEquip && (int)Inputs.EquipItem == key && equipCommand != null && !cancelKeys.Contains(equipCommand.ModifierId))
        {
            cancelKeys.Add(equipCommand.ModifierId);
        }

        if (CanSwapItems && (int)Inputs.SwapeItem == key && swapCommand != null && !cancelKeys.Contains(swapCommand.ModifierId))
        {
            cancelKeys.Add(swapCommand.ModifierId);
        }

        // -1 is the default modifierId in command constructors such as CommentCommand's. The ids
        // are unique, so a single Remove takes it out completely.
        cancelKeys.Remove(-1);
        return cancelKeys.ToArray();
    }    
}
