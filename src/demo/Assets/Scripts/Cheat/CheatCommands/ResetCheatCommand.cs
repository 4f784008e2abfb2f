/*
 * Restores the player through the shared GameManager instance: Process matches each argument,
 * case-insensitively, to one of three private resets (health and status, armor, movement and
 * position). It returns true and logs the arguments on success, or false on an unknown word.
 */
using LuckyTower;
using UnityEngine;
using System.Linq;


[CreateAssetMenu(
    fileName = "New Reset Cheat",
    menuName = "Lucky Tower/Cheat Commands/Reset Cheat"
)]
public class ResetCheatCommand : CheatCommand
{
    public override bool Process(string[] args)
    {
        // Any "all" argument takes priority over the rest, so "health all foo" runs every reset
        // and never rejects foo.
        if (args.Any( s => s.ToLower() == "all" ))
        {
            ResetHealth();
            ResetArmor();
            ResetInput();
        }
        else
        {
            foreach (var command in args)
            {
                switch(command.ToLower())
                {
                    case "health":
                        ResetHealth();
                        break;
                    case "armor":
                        ResetArmor();
                        break;
                    case "input":
                        ResetInput();
                        break;
                    default:
                        // An unknown word ends the loop at once with no log, but resets for
                        // earlier words stay applied: "health foo" restores health and still
                        // returns false.
                        return false;
                }
            }
        }
        // With no arguments nothing resets, yet it still logs and returns true.
        Debug.Log("resetting " + string.Join(" ", args));
        return true;
    }

    void ResetHealth()
    {
        GameManager.Instance.Player.Stats.Health = GameManager.Instance.Player.Stats.MaximumHealth;
        GameManager.Instance.Player.Stats.ResetCurrentTeeth();

        // Only Poisoned and Drunk are cleared, and each only when it is currently present.
        if (GameManager.Instance.Player.StatusEffects.CurrentStatus.Contains(LuckyTower.CharacterSystem.Status.Poisoned))
            GameManager.Instance.Player.StatusEffects.RemoveStatusEffect(LuckyTower.CharacterSystem.Status.Poisoned);
        if (GameManager.Instance.Player.StatusEffects.CurrentStatus.Contains(LuckyTower.CharacterSystem.Status.Drunk))
            GameManager.Instance.Player.StatusEffects.RemoveStatusEffect(LuckyTower.CharacterSystem.Status.Drunk);
    }

    void ResetArmor()
    {
        // Each equipped piece gets back the armorValue of its item, and a missing helmet or armor
        // is skipped.
        if (GameManager.Instance.Player.Stats.HasArmor)
            GameManager.Instance.Player.Stats.CurrentArmorInstance.CurrentArmorValue = GameManager.Instance.Player.Stats.CurrentArmor.armorValue;
        if (GameManager.Instance.Player.Stats.HasHelmet)
            GameManager.Instance.Player.Stats.CurrentHelmetInstance.CurrentArmorValue = GameManager.Instance.Player.Stats.CurrentHelmet.armorValue;
    }

    void ResetInput()
    {
        GameManager.Instance.Player.Stats.InputAllowed = true;
        GameManager.Instance.Player.Stats.AllowMovement = true;

        // A Dynamic body is moved by physics again, and zeroing both velocities stops any leftover
        // push.
        GameManager.Instance.Player.Components.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
        GameManager.Instance.Player.Components.Rigidbody.velocity = Vector2.zero;
        GameManager.Instance.Player.Stats.MovementSpeedMultiplier = 1;
        GameManager.Instance.Player.Stats.AreaTrapVelocity = Vector2.zero;

        // reset player position 
        if (GameManager.Instance.CurrentRoom.EntranceDoor != null)
            GameManager.Instance.Player.transform.position = GameManager.Instance.CurrentRoom.EntranceDoor.transform.position;

        // Detaches the player from its current trap, which is cast to a wind area.
        if (GameManager.Instance.Player.Components.CurrentTrap != null)
            (GameManager.Instance.Player.Components.CurrentTrap as LuckyTower.Traps.TrapWindArea).RemoveCharacter(GameManager.Instance.Player);
    }
}
