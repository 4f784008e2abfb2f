/*
 * Tracks the current fight in shared static lists: the enemies engaged, the subset of them busy
 * with some other living target, and the companions fighting with the player. AddEnemy and
 * RemoveEnemy drive the fight's lifetime. OnCombatStart fires when the first enemy joins, and
 * OnCombatEnd fires when the last one leaves, after which its subscribers are dropped. After each
 * change, AssignEnemies sorts the enemies and rebuilds the player's own enemy list and spacing
 * offsets, and AssignCompanions gives free companions targets by weighing their FightValue against
 * each enemy's Danger. Companions still walking waypoints are queued and join later only if the
 * fight is still running. Player.CurrentPlayer must be set before any add or remove call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LuckyTower.CharacterSystem;

using UnityEngine;

namespace LuckyTower.Combat{
    /// <summary>
    /// helps to manage the behaviour of enemies during combat
    /// </summary>
    public static class CombatManager {
        #region constants
        #endregion //constants

        #region variables
        /// <summary>
        /// Order matters: AssignEnemies re-sorts it by CombatStyle descending, then by distance to
        /// the player ascending, and RemoveFurthestEnemy takes the last entry.
        /// </summary>
        private static List<Character> m_currentFightEnemies = new List<Character>(); // enemy list for the current fight
        /// <summary>
        /// Filled by AssignEnemies with enemies that have a living TargetCharacter; these are kept
        /// off the player's enemy list, and RemoveFurthestEnemy never drops them.
        /// </summary>
        private static List<Character> m_currentNPCEnemies   = new List<Character>(); // the enemies currently fighting the npc
        /// <summary>
        /// Each companion added here also raises the player's MaxFightDangerLevel by its
        /// FightValue; RemoveAllCompanions resets that level to StartFightDangerLevel.
        /// </summary>
        private static List<Character> m_currentFightCompanions = new List<Character>();   // companion list for the current fight
        /// <summary>
        /// Companions waiting for their waypoints to empty; the deferred WaitUntil callback either
        /// adds them, if the fight is still running, or removes them from this list.
        /// </summary>
        private static List<Character> m_companiosToBeAdded = new List<Character>();
        public static Action OnCombatStart; // Event used for starting things
        /// <summary>
        /// Handlers are one-shot per fight, because RemoveEnemy sets this to null after invoking
        /// it; AssignCompanions subscribes WaitForPlayerUntil handlers here.
        /// </summary>
        public static Action OnCombatEnd;   // Event used for ending things
        public static Action OnPlayerGetsCompanion; // Event used when rescued companions join the player
        /// <summary>
        /// Read when the last enemy is removed to choose the end-of-fight oneliner, then reset;
        /// ClearEnemies also resets it.
        /// </summary>
        public static bool FightBigBand { get; set; }       // the player is fighting the bigband
        #endregion //variables

        #region properties
        #region public properties
        /// <summary>
        /// Combat exists exactly while at least one enemy is registered, so deferred companions
        /// check this to decide whether to still join.
        /// </summary>
        public static bool InCombat{
            get{
                return m_currentFightEnemies.Count > 0;
            }
        }
        #endregion //public properties

        #region private properties
        #endregion //private properties
        #endregion //properties

        #region static methods
        /// <summary>
        /// checks if the combat manager contains this enemy
        /// </summary>
        /// <param name="enemy">enemy</param>
        /// <returns>is part of combat</returns>
        public static bool ContainsEnemy(Character enemy){
            return m_currentFightEnemies.Contains(enemy);
        }

        /// <summary>
        /// shortcut to get the number of enemies
        /// </summary>
        /// <returns>number of enemies</returns>
        public static int EnemiesCount(){
            return m_currentFightEnemies.Count;
        }

        /// <summary>
        /// shortcut to get the number of enemies
        /// </summary>
        /// <returns>number of enemies</returns>
        public static int NPCEnemiesCount(){
            return m_currentNPCEnemies.Count;
        }

        /// <summary>
        /// shortcut to get the number of companions
        /// </summary>
        /// <returns>number of companions</returns>
        public static int CompanionsCount(){
            return m_currentFightCompanions.Count;
        }


        /// <summary>
        /// getter for the list of enemies
        /// </summary>
        /// <returns>list of enemies</returns>
        public static List<Character> GetEnemies(){
            // Returns the live list, not a copy; AssignEnemies replaces the list instance when it
            // sorts, so a reference held across a reassignment goes stale.
            return m_currentFightEnemies;
        }

        /// <summary>
        /// Registers a new enemy, starts combat on the first one, then rebuilds the player's
        /// enemies and pulls the player's group in as companions.
        /// </summary>
        public static void AddEnemy(Character enemy, bool playAnimation = false, bool addedByCompanion = false){
            // Enemies are ignored entirely while the player is dead or while the enemy is
            // UsingSomething.
            if(Player.CurrentPlayer.Stats.Health <=0 || enemy.Stats.UsingSomething) {return;}
            // Duplicates and WaitForPlayer enemies are skipped, and none of the reassignment below
            // runs for them.
            if(!m_currentFightEnemies.Contains(enemy) && enemy.Stats.WalkBehaviour != WalkBehaviours.WaitForPlayer){
                m_currentFightEnemies.Add(enemy);
                // The start event fires before any assignment, so handlers see exactly one enemy
                // and no companions yet.
                if(m_currentFightEnemies.Count == 1){
                    OnCombatStart?.Invoke();
                }

                if(playAnimation){
                    if(enemy.Stats.Waypoints == null || enemy.Stats.Waypoints.Count == 0){
                        enemy.Components.Animator.ActivateAlertBool();
                        // Only reached when the enemy has no waypoints, so the null/empty checks
                        // make this condition true and input is always disabled here.
                        if(enemy.Components.Rigidbody.velocity.x == 0 || enemy.Stats.Waypoints == null || enemy.Stats.Waypoints.Count < 1 || enemy.Stats.Waypoints.Peek().WaypointType != Waypoint.WaypointTypes.TrapAhead || enemy.Components.Collider.IsTouching(enemy.Stats.Waypoints.Peek().Collider)){
                            enemy.Stats.InputAllowed = false;
                        }
                    }
                }

                // An exact type comparison, so subclasses of PatrolingEnemy still get the angry
                // eyes.
                if(enemy.GetType() != typeof(PatrolingEnemy)){
                    enemy.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Angry);
                }
                DebugX.Log($"assigning enemies for {enemy.name}(input allowed = {enemy.Stats.InputAllowed}); addedByCompanion: {addedByCompanion} with {Player.CurrentPlayer.Stats.GetCurrentFightEnemies().Count} player enemies", DebugX.Team.Braretra);

                // When true, AssignEnemies does nothing, so the player's enemy list and spacing
                // stay as they are; this happens for companion-triggered adds when the player has
                // no enemies yet or is the Monster character.
                bool onlyAssignCompanions = (addedByCompanion && (Player.CurrentPlayer.Stats.GetCurrentFightEnemies().Count == 0 || Player.CurrentPlayer.CharacterName == LocaDatabase.Characters.Monster)) ? true : false;

                AssignEnemies(onlyAssignCompanions);
                // Every group member not DisengagedCombat is offered; AddCompanions skips those
                // already fighting and those being fought.
                AddCompanions(Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().Where(c => !c.Stats.DisengagedCombat).ToList());
            }
        }

        /// <summary>
        /// Removes an enemy, ends combat when it was the last one, frees companions that targeted
        /// it and rebalances both sides.
        /// </summary>
        public static void RemoveEnemy(Character enemy){
            if(m_currentFightEnemies.Contains(enemy)){

                DebugX.Log($"removing {enemy.name} from combat, Player null? {Player.CurrentPlayer == null}, GameManager null? {GameManager.Instance == null}", DebugX.Team.Braretra);
                m_currentFightEnemies.Remove(enemy);
                m_currentNPCEnemies.Remove(enemy);

                if(enemy.GetType() != typeof(PatrolingEnemy)){
                    enemy.Components.Animator.EnemyAnimator.SetEyes(EnemyAnimator.EyeTypes.Angry);
                }

                // A living Evil enemy loses the flag on leaving combat; dead ones keep it.
                if(enemy.Stats.Evil && enemy.Stats.Health > 0){
                    enemy.Stats.Evil = false;
                }
                Player.CurrentPlayer.Stats.RemoveEnemyFromFightEnemies(enemy);
                if(m_currentFightEnemies.Count == 0){
                    OnCombatEnd?.Invoke();
                    // Cleared so the next fight starts with no subscribers, including the
                    // WaitForPlayerUntil handlers added by AssignCompanions.
                    OnCombatEnd = null;

                    // True only when CurrentDamage is exactly 1 and differs from MaximumHealth;
                    // e.g. MaximumHealth 3 with CurrentDamage 1 plays the survived line,
                    // CurrentDamage 2 does not, and MaximumHealth 1 never does.
                    if(Player.CurrentPlayer.Stats.Health > 0 && Player.CurrentPlayer.Stats.CurrentDamage != Player.CurrentPlayer.Stats.MaximumHealth && (Player.CurrentPlayer.Stats.CurrentDamage - 1) == 0){

                        // In a FightBigBand fight, both its own oneliner and the survived oneliner
                        // are requested.
                        if(FightBigBand){
                            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("bigband_almostkilled");
                            DebugX.LogWarning("Von Wanst says something about a close fight against the bigband", DebugX.Team.Braretra);
                            FightBigBand = false;
                        }
                        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Survived, enemy.gameObject);
                        DebugX.LogWarning($"Von Wanst says something about a really close combat (with {Player.CurrentPlayer.Stats.CurrentDamage} hp left and {Player.CurrentPlayer.Stats.MaximumHealth} max hp)", DebugX.Team.Braretra);
                    }else{
                        if(FightBigBand){
                            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("bigband_beat");
                            DebugX.LogWarning("Von Wanst says something about beating the bigband", DebugX.Team.Braretra);
                            FightBigBand = false;
                        }
                    }

                    // Runs while the enemy list is empty, so companions that WasFollowing resume
                    // following.
                    RemoveAllCompanions();

                    DebugX.Log("combat ended", DebugX.Team.All);

                }
                // Companions on the removed enemy are freed so AssignCompanions below can retarget
                // them; after combat ends the companion list is already empty.
                foreach(Character c in m_currentFightCompanions.Where(a => a.Stats.TargetCharacter == enemy)){
                    c.Stats.TargetCharacter = null;
                    c.Stats.FollowTargetCharacter = false;
                }
                // Passes true when the player has no fight enemies left, which makes AssignEnemies
                // a no-op; the same pattern is used in RemoveFurthestEnemy and ReassignEnemies.
                AssignEnemies(Player.CurrentPlayer.Stats.GetCurrentFightEnemies().Count > 0 ? false : true);
                AssignCompanions();
            }else{
                // The enemy may still sit in the NPC list or the player's list, so those are
                // cleaned; a null enemy only logs and returns.
                if(enemy != null){
                    DebugX.LogError($"attempted to remove {enemy.name} from combat, but it isn't part of it anyway", DebugX.Team.All);
                }else{
                    DebugX.LogError($"attempted to remove deleted enemy from combat", DebugX.Team.All);
                    return;
                }
                m_currentNPCEnemies.Remove(enemy);
                Player.CurrentPlayer.Stats.RemoveEnemyFromFightEnemies(enemy);
            }
        }

        /// <summary>
        /// Drops the last entry, which is the furthest one within the lowest CombatStyle group;
        /// unlike RemoveEnemy it never fires OnCombatEnd or releases companions.
        /// </summary>
        public static void RemoveFurthestEnemy(){
            // Last() throws on an empty list, so call this only while InCombat.
            Character furthestEnemy = m_currentFightEnemies.Last();
            // Enemies busy with another target are kept, and nothing is removed in that case.
            if(m_currentNPCEnemies.Contains(furthestEnemy)){
                return;
            }
            m_currentFightEnemies.Remove(furthestEnemy);
            Player.CurrentPlayer.Stats.RemoveEnemyFromFightEnemies(furthestEnemy);
            AssignEnemies(Player.CurrentPlayer.Stats.GetCurrentFightEnemies().Count > 0 ? false : true);
        }

        /// <summary>
        /// Resets the fight silently: OnCombatEnd is not fired and the companion list is left as it
        /// is.
        /// </summary>
        public static void ClearEnemies(){
            foreach(Character c in m_currentFightEnemies){
                // Enemies of companion type are switched to Supporting before the list is emptied.
                if(c.Stats.CharacterType == CharacterTypes.Companion){
                    c.Stats.CombatStyle = CombatStyles.Supporting;
                }
            }
            m_currentFightEnemies.Clear();
            m_currentNPCEnemies.Clear();
            FightBigBand = false;
            Player.CurrentPlayer.Stats.ClearFightEnemies();
        }

        public static void ReassignEnemies(){
            AssignEnemies((Player.CurrentPlayer.Stats.GetCurrentFightEnemies().Count > 0 ? false : true));
        }

        public static void AddCompanions(List<Character> companions){
            foreach(Character c in companions){
                // A character being fought cannot also join as a companion.
                if(m_currentFightEnemies.Contains(c)){
                    DebugX.Log($"tried to add {c.Stats.CharacterName} as companion, while also fighting said companion", DebugX.Team.All);
                    continue;
                }
                // Companions still walking waypoints are deferred: WaitUntil waits for the
                // waypoints to empty, then calls AddCompanion only if combat is still running.
                if(c.Stats.Waypoints.Count > 0){
                    UtilityFunctions.WaitUntil(() => {return c.Stats.Waypoints.Count == 0;}, () => { if(InCombat){ AddCompanion(c); } else { m_companiosToBeAdded.Remove(c); } });
                    m_companiosToBeAdded.Add(c);
                }else{
                    if(!m_currentFightCompanions.Contains(c)){
                        m_currentFightCompanions.Add(c);
                        // The danger level rises only on the first add, so offering the same
                        // companion again does not count it twice.
                        Player.CurrentPlayer.Stats.MaxFightDangerLevel += c.Stats.FightValue;
                    }
                }
            }
            // One assignment pass after the whole batch, instead of one per companion.
            AssignCompanions();
        }

        /// <summary>
        /// Single-companion version of AddCompanions; it also removes the companion from the
        /// pending list once it joins.
        /// </summary>
        public static void AddCompanion(Character companion){
            if(m_currentFightEnemies.Contains(companion)){
                DebugX.Log($"tried to add {companion.Stats.CharacterName} as companion, while also fighting said companion", DebugX.Team.All);
                return;
            }
            if(companion.Stats.Waypoints.Count > 0){
                UtilityFunctions.WaitUntil(() => {return companion.Stats.Waypoints.Count == 0;}, () => { if(InCombat){ AddCompanion(companion); } else { m_companiosToBeAdded.Remove(companion); } });
                m_companiosToBeAdded.Add(companion);
                return;
            }
            if(!m_currentFightCompanions.Contains(companion)){
                m_currentFightCompanions.Add(companion);
                Player.CurrentPlayer.Stats.MaxFightDangerLevel += companion.Stats.FightValue;
                if(m_companiosToBeAdded.Contains(companion)){
                    m_companiosToBeAdded.Remove(companion);
                }
                // Outside combat the companion is only recorded; targets are given out on the next
                // assignment.
                if(m_currentFightEnemies.Count > 0){
                    AssignCompanions();
                }

            }
        }

        /// <summary>
        /// Ignored outside combat.
        /// </summary>
        public static void RegisterCompanion(Character companion){
            if(InCombat){ AddCompanion(companion); }
        }

        /// <summary>
        /// Clears this companion's targeting, retargets the rest, then frees enemies that were
        /// targeting it so AssignEnemies can give them back to the player.
        /// </summary>
        public static void RemoveCompanion(Character companion){
            if(m_currentFightCompanions.Contains(companion)){
                companion.Stats.TargetCharacter = null;
                companion.Stats.FollowTargetCharacter = false;
                companion.Stats.HasMovementTarget = false;
                m_currentFightCompanions.Remove(companion);
                AssignCompanions();
                foreach(Character c in m_currentFightEnemies.Where(c => c.Stats.TargetCharacter == companion)){
                    DebugX.Log($"resetting target of {c.Stats.CharacterName}", DebugX.Team.All);
                    c.Stats.TargetCharacter = null;
                    c.Stats.FollowTargetCharacter = false;
                }
            }
        }

        public static void RemoveAllCompanions(){
            foreach(Character c in m_currentFightCompanions){
                c.Stats.TargetCharacter = null;
                c.Stats.FollowTargetCharacter = false;
                c.Stats.HasMovementTarget = false;
                // Only when no enemies remain do companions that WasFollowing resume following;
                // during a fight they just stop.
                if(m_currentFightEnemies.Count == 0 && c.Stats.WasFollowing){
                    c.Actions.Follow();
                }
            }
            m_currentFightCompanions.Clear();
            // Reverts all FightValue additions made when companions joined.
            Player.CurrentPlayer.Stats.MaxFightDangerLevel = Player.CurrentPlayer.Stats.StartFightDangerLevel;
            // Rebuilds the player's list from the remaining enemies; this does nothing when no
            // enemies remain.
            AssignEnemies(false);
        }

        /// <summary>
        /// Clears only TargetCharacter, so the next AssignCompanions treats every companion as
        /// free.
        /// </summary>
        public static void ClearCompanionTargets(){
            foreach(Character companion in m_currentFightCompanions){
                companion.Stats.TargetCharacter = null;
            }
        }

        public static bool ContainsCompanion(Character companion){
            return m_currentFightCompanions.Contains(companion);
        }

        /// <summary>
        /// Does nothing when the flag is true or there are no enemies; otherwise it removes null
        /// entries, sorts, and rebuilds the player's enemy list together with each enemy's
        /// DistanceModifier.
        /// </summary>
        private static void AssignEnemies(bool justAssignToCompanions){
            if(m_currentFightEnemies.Count > 0){
                if(!justAssignToCompanions){
                    // Iterates backwards so that removing an entry does not skip the one after it.
                    for(int i = m_currentFightEnemies.Count - 1; i > -1; i--){
                        if(m_currentFightEnemies[i] == null){
                            DebugX.LogError("CurrentFightEnemies contain a null ref", DebugX.Team.All);
                            m_currentFightEnemies.Remove(m_currentFightEnemies[i]);
                        }
                    }
                    m_currentFightEnemies.TrimExcess();
                    //sort by combat style, then by distance to the player
                    m_currentFightEnemies = m_currentFightEnemies.OrderByDescending(a => a.Stats.CombatStyle).ThenBy(a => Mathf.Abs(Vector2.Distance(a.transform.position, Player.CurrentPlayer.transform.position))).ToList();
                    // The player's list is rebuilt from scratch on each call.
                    Player.CurrentPlayer.Stats.ClearFightEnemies();

                    for(int i = 0; i < m_currentFightEnemies.Count; i++){
                        // An enemy with a living target stays off the player's list and is
                        // recorded as busy instead.
                        if(m_currentFightEnemies[i].Stats.TargetCharacter != null && !m_currentFightEnemies[i].Stats.TargetCharacter.Stats.Dead){

                            m_currentFightEnemies[i].Stats.DistanceModifier = 0;
                            // Supporting enemies whose StopDistance is below MinThrowDistance get
                            // MinThrowDistance added to their offset.
                            if(m_currentFightEnemies[i].Stats.CombatStyle == CombatStyles.Supporting && m_currentFightEnemies[i].Stats.StopDistance < m_currentFightEnemies[i].Stats.MinThrowDistance){
                                m_currentFightEnemies[i].Stats.DistanceModifier += m_currentFightEnemies[i].Stats.MinThrowDistance;
                            }

                            if(!m_currentNPCEnemies.Contains(m_currentFightEnemies[i])){
                                m_currentNPCEnemies.Add(m_currentFightEnemies[i]);
                            }
                        }else{
                            // Any other enemy loses its target and is given to the player.
                            m_currentFightEnemies[i].Stats.DistanceModifier = 0;
                            m_currentFightEnemies[i].Stats.TargetCharacter = null;

                            Player.CurrentPlayer.Stats.AddEnemyToFightEnemies(m_currentFightEnemies[i]);
                            // An enemy with the same OriginalStopDistance as the previous entry
                            // inherits its offset, so Supporting offsets stack; e.g. three such
                            // enemies passing the check with MinThrowDistance 3 get 3, 6 and 9.
                            if(i > 0 && m_currentFightEnemies[i].Stats.OriginalStopDistance == m_currentFightEnemies[i-1].Stats.OriginalStopDistance){
                                m_currentFightEnemies[i].Stats.DistanceModifier = m_currentFightEnemies[i-1].Stats.DistanceModifier;
                            }

                            if(m_currentFightEnemies[i].Stats.CombatStyle == CombatStyles.Supporting && m_currentFightEnemies[i].Stats.StopDistance < m_currentFightEnemies[i].Stats.MinThrowDistance){
                                m_currentFightEnemies[i].Stats.DistanceModifier += m_currentFightEnemies[i].Stats.MinThrowDistance;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First tries to spread companions that are crowded on one enemy over uncovered enemies;
        /// otherwise gives untargeted companions targets by FightValue against Danger.
        /// </summary>
        private static void AssignCompanions(){

            // Rebalancing runs only if every non-Supporting companion has a target, some enemy has
            // more than one companion, and some enemy has none.
            if(!m_currentFightCompanions.Where(a => a.Stats.CombatStyle != CombatStyles.Supporting).Any(c => c.Stats.TargetCharacter == null)){
                if(m_currentFightEnemies.Any(e => m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == e).Count() > 1)){
                    if(m_currentFightEnemies.Any(e => m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == e).Count() == 0)){

                        List<Character> requiredCompanions = new List<Character>(); //companions left on enemies that have more than one


                        foreach(Character enemy in m_currentFightEnemies.Where(e => m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == e).Count() > 1).ToList()){
                            // From each crowded enemy, the first companion that this enemy is not
                            // itself targeting is chosen to move.
                            requiredCompanions.Add(m_currentFightCompanions.First(c => c.Stats.TargetCharacter == enemy && enemy.Stats.TargetCharacter != c));
                        }

                        List<Character> leftEnemies = m_currentFightEnemies.Where(e => !m_currentFightCompanions.Any(c => c.Stats.TargetCharacter == e)).ToList();
                        
                        // Pairs by index; any extra movers or uncovered enemies stay as they are,
                        // e.g. A and B on X with Y uncovered moves one of them to Y.
                        for(int i = 0; i < leftEnemies.Count && i < requiredCompanions.Count; i++){
                            requiredCompanions[i].Stats.TargetCharacter = leftEnemies[i];
                        }
                        // A rebalance skips the second stage for this call.
                        return;
                    }
                }
            }

            if(m_currentFightCompanions.Any(c => c.Stats.TargetCharacter == null)){
                List<Character> companionsOhneTarget = m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == null).ToList();
                // The strongest companions pick first.
                companionsOhneTarget = companionsOhneTarget.OrderByDescending(a => a.Stats.FightValue).ToList();

                // Candidates have no target of their own or are under-covered, meaning their
                // companions' FightValue sum is below their Danger; if none qualify, all enemies
                // are used.
                List<Character> enemies = m_currentFightEnemies.Where(e => e.Stats.TargetCharacter == null || m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == e).Select(c => c.Stats.FightValue).Sum() < e.Stats.Danger).ToList();

                if(enemies.Count == 0){
                    enemies.Clear();
                    enemies.AddRange(m_currentFightEnemies);
                }
                enemies = enemies.OrderByDescending(a => a.Stats.Danger).ToList();

                while(companionsOhneTarget.Count > 0){
                    // Following Supporting companions do not fight; WaitForPlayerUntil's returned
                    // action is subscribed to OnCombatEnd, and they are skipped.
                    if(companionsOhneTarget[0].Stats.CombatStyle == CombatStyles.Supporting && companionsOhneTarget[0].Stats.Following){
                        OnCombatEnd += companionsOhneTarget[0].Actions.WaitForPlayerUntil();
                        companionsOhneTarget.RemoveAt(0);
                        continue;
                    }
                    // Sums are recomputed on each pass; e.g. X Danger 5 and Y Danger 2 with
                    // FightValues 4, 3 and 1 send the first two to X (0<5, then 4<5) and the third
                    // to Y.
                    if(enemies.Any(e => m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == e).Select(c => c.Stats.FightValue).Sum() < e.Stats.Danger)){
                        companionsOhneTarget[0].Stats.TargetCharacter = enemies.First(e => m_currentFightCompanions.Where(c => c.Stats.TargetCharacter == e).Select(c => c.Stats.FightValue).Sum() < e.Stats.Danger);
                    }else if(enemies.Any(e => !m_currentFightCompanions.Any(c => c.Stats.TargetCharacter == e))){
                        companionsOhneTarget[0].Stats.TargetCharacter = enemies.First(e => !m_currentFightCompanions.Any(c => c.Stats.TargetCharacter == e));
                    }else if(enemies.Count > 0){
                        companionsOhneTarget[0].Stats.TargetCharacter = enemies.First();
                    }else{
                        companionsOhneTarget[0].Stats.TargetCharacter = null;
                        companionsOhneTarget[0].Stats.FollowTargetCharacter = false;
                    }
                    // Runs after every branch, overriding the false set above; only Aggressive
                    // companions chase their target.
                    companionsOhneTarget[0].Stats.FollowTargetCharacter = (companionsOhneTarget[0].Stats.CombatStyle == CombatStyles.Aggressive) ? true : false;
                    companionsOhneTarget.RemoveAt(0);
                }
            }
        }

        public static void ReassignCompanions(){
            AssignCompanions();
        }
        #endregion // static methods
    }
}
