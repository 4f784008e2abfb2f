/*
 * Confirms the achievement once the player has killed three different kinds of victim, each with a
 * weapon item whose name equals the victim's own item name. A character victim gets that name from
 * its PickupItem. A Sleeper or Bat damagable with no character uses a fixed name instead. Distinct
 * names collect in a list that is emptied on escape and at each new run.
 */
using System.Collections.Generic;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using static LuckyTower.LocaDatabase;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class SendingAMessageAchievementTracker : AchievementTracker
{
    /// <summary>
    /// Distinct matching item names collected so far; killing the same kind again adds nothing.
    /// </summary>
    private List<string> m_corpseKills = new List<string>();

    private const int c_requiredCorpseKills = 3;
    private const string c_sleeperItemName = "SleeperCorpse";
    private const string c_batItemName = "Bat";

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void TrackDeath(Character character, Damagable damagable, IDamageSource damageSource)
    {
        if (damageSource == null)
            return;

        if (!KilledByCharacterType(damageSource, CharacterTypes.Player))
            return;

        // The weapon is whatever PickupItem sits under the damage source's object; kills without
        // one are ignored.
        PickupItem weaponItem = damageSource.GameObject.GetComponentInChildren<PickupItem>();
        if (weaponItem != null)
            if (character != null || IsDamagableEnemy(damagable))
            {
                if (character != null)
                {
                    PickupItem enemyItem = character.gameObject.GetComponentInChildren<PickupItem>();
                    if (enemyItem != null)
                        RegisterKill(weaponItem.ItemName, enemyItem.ItemName);
                }
                else
                {
                    // A victim with no Character is identified by its damagable type; any other
                    // type ends here without being registered.
                    switch (damagable.DamagableType)
                    {
                        case Damagable.DamagableTypes.Sleeper:
                            RegisterKill(weaponItem.ItemName, c_sleeperItemName);
                            break;

                        case Damagable.DamagableTypes.Bat:
                            RegisterKill(weaponItem.ItemName, c_batItemName);
                            break;

                        default:
                            return;
                    }
                }
            }
    }

    public override void TrackEscape(float time, Characters playerCharacterName, List<Characters> companions, CharacterStats.Equipment currentEquipment)
    {
        m_corpseKills.Clear();
    }

    public override void TrackNewRun(int runCounter, int seed)
    {
        m_corpseKills.Clear();
    }

    private void RegisterKill(string weaponItemName, string requiredKillName)
    {
        // Example: a "Bat" weapon killing a Bat registers "Bat"; a second such kill finds it
        // already listed and changes nothing.
        if (weaponItemName == requiredKillName && !m_corpseKills.Contains(weaponItemName))
        {
            m_corpseKills.Add(weaponItemName);

            if (m_corpseKills.Count >= c_requiredCorpseKills)
                ConfirmAchievementProgress();
        }
    }
}
