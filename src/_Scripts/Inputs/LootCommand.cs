/*
 * Loots the character's CurrentWeapon target after a chain of quick key presses, outside combat.
 * Each press refreshes the cached Damagable and DropItem of the target, then updates lastDown and
 * keyCount. A press within 0.33 seconds of the previous one extends the chain, and a slower press
 * starts it over. When the target fits one of several lootable cases, Character.Actions.Loot runs
 * and the count resets.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Items;

/// <summary>
/// Implementation of the Command base class with the loot-Action interface.
/// </summary>
public class LootCommand : Command
{
    /// <summary>
    /// Holds the reference to the character.
    /// </summary>
    Character character;
    /// <summary>
    /// Used to measure the time the key was last pressed.
    /// </summary>
    private float lastDown;
    /// <summary>
    /// Used to count the key button is pressed.
    /// </summary>
    private int keyCount;

    // Variables to hold the components from the opened chest. For further references.
    Damagable damagableHold; 
    DropItem dropItemHold;
    
    /// <summary>
    /// Constructor that initializes a loot command.
    /// </summary>
    /// <param name="character">The character the command appiles to.</param>
    /// <param name="key">Id of the corresponding key.</param>
    /// <param name="modifierId">Id of the corresponding key that acts like a modifier key.</param>
    public LootCommand(Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        this.character = character;
        CommandCooldownTime = 0;
    }
    /// <summary>
    /// Used to describe the actions that are to be atken when the key is pressed down once.
    /// </summary>
    public override void GetKeyDown()
    {
        // Presses during combat return before lastDown is touched, so they neither start nor
        // extend a chain.
        if (CombatManager.InCombat)
            return;

        if (!character.Components.DialogueManager.DialogueRework)
        {
            character.Components.DialogueManager.RestartIdleRoutine(true);
        }


        // Both caches end up as the current target's components or null, so switching targets
        // between presses never leaves the previous target's components in place.
        if (character.Stats.CurrentWeapon.GetComponent<Damagable>() != null)
        {
            if (damagableHold == null || (damagableHold != null && damagableHold != character.Stats.CurrentWeapon.GetComponent<Damagable>()))
                damagableHold = character.Stats.CurrentWeapon.GetComponent<Damagable>();
        }
        else
            damagableHold = null;

        if (character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>() != null)
        {
            if (dropItemHold == null || (dropItemHold != null && dropItemHold != character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>()))
                dropItemHold = character.Stats.CurrentWeapon.GetComponentInChildren<DropItem>();
        }
        else
            dropItemHold = null;

        // Checks if the loot key was pressed down twice within 0.33 seconds. Otherwise resets count and time.
        if (lastDown + 0.33f >= UnityEngine.Time.time)
        {
            // Trace with lastDown 0: a press at 5.0 s fails the test and resets, one at 5.2 s
            // makes keyCount 1, and a third at 5.4 s makes it 2. The third press is the first
            // where the keyCount >= 2 cases can pass. The Gold and NPC cases have no count check,
            // so they loot on the second press.
            keyCount++;
            lastDown = UnityEngine.Time.time;

            // Checks a lot of conditions to determine when the loot command shall be executed.
            if (damagableHold == null && dropItemHold == null && character.Stats.CurrentWeapon.TryGetComponent(out CorpseGraphicsHandler handler) && !handler.Looted && keyCount >= 2
                || (damagableHold == null && dropItemHold != null && !dropItemHold.Looted && dropItemHold.Lootable && keyCount >= 2)
                || (damagableHold != null && dropItemHold != null && (damagableHold.Health <= 0 || dropItemHold.LootWhenAlive) && !dropItemHold.Looted && keyCount >= 2)
                || (character.Stats.CurrentWeaponType == WeaponType.Enemy && (character.Stats.CurrentWeapon.GetComponent<Character>().Stats.Health <= 0 || (dropItemHold != null && dropItemHold.LootWhenAlive)) && keyCount >= 2 && !character.Stats.CurrentWeapon.GetComponent<Character>().Components.Loot.Looted)
                || (character.Stats.CurrentWeaponType == WeaponType.Gold && character.Stats.CurrentWeapon.GetComponent<GoldSack>() != null && !CombatManager.InCombat)
                || (character.Stats.CurrentWeaponType == WeaponType.NPC &&
                           character.Stats.CurrentWeapon.TryGetComponent<Character>(out Character ch) &&
                           (ch.Stats.Health > 0 || ch.Stats.CharacterName == "Rando")))
            {
                // keyCount resets but lastDown keeps this press's time, so another press within
                // 0.33 s raises the count to 1 instead of restarting the chain at 0.
                AllActionsDone = true;
                character.Actions.Loot();
                keyCount = 0;
            }
        }
        else
        {
            // A slow press becomes the new start of a chain with keyCount 0.
            lastDown = UnityEngine.Time.time;
            keyCount = 0;
        }
    }
}
