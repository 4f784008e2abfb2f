// Combat as play joins it in MasterScene: the monsters that RoomGenerator places on enemy platforms, the player's
// attack (Attack action → AttackCommand → CharacterAction.Attack), an enemy's death, an enemy noticing and hitting the
// player (EnemyDetectionRange → CombatManager → HandleAI), companions paired with enemies, a freed companion carried and
// let go, a companion following the player through a door, the player's death and respawn.
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.Play;
using LuckyTower.RoomGeneration;
using LuckyTower.Traps;
using LuckyTower.UI;
using UnityEngine;
using Xunit;

namespace LuckyTower.Tests
{
    /// <summary>
    /// Runs combat checks in the master scene: the player's blows on a monster, an armed monster in
    /// a cap on a fixed seed, a monster noticing him and hitting his body rather than his talk
    /// range, and a companion recruited from its cage and then set on an enemy, carried and let go,
    /// or followed through a door. It also covers the player's death with the game over screen and
    /// a new run, and the generator keeping monsters out of the start hub. Shared helpers walk the
    /// player, strike levers, pick up under the loot hint and recruit the companion. Each check
    /// starts from a freshly loaded scene with the static combat roster emptied.
    /// </summary>
    public class CombatTests : SceneTest
    {
        public CombatTests()
        {
            LoadMasterScene("the player lands");
            // The combat roster is static: nothing left over from an earlier run.
            CombatManager.ClearEnemies();
            CombatManager.RemoveAllCompanions();
        }

        /// <summary>The player walks up to the character (MoveRight) and attacks it (Attack) as it comes within his reach
        /// (a monster in the fight comes at him: his blow lands before its own).</summary>
        void WalkUpAndAttack(Character target)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The direction comes from the target's side of the player; a target at exactly the
            // same x counts as on the left.
            int action = target.transform.position.x > m_player.transform.position.x ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            input.Hold(action);
            EngineLoop.Run(1);   // he turns to it
            // The result of this wait isn't asserted: a target not reached within 300 frames still
            // gets the attack, and the caller's checks fail instead.
            EngineLoop.RunUntil(() => Mathf.Abs(target.transform.position.x - m_player.transform.position.x) < 1.5f, 300);
            input.Release(action);
            Type("Attack");
            // Thirty frames let the blow play out before the caller reads health or death.
            Type("wait 30");
        }

        [Fact]
        public void ThePlayersAttackHurtsAMonsterUntilItDies()
        {
            Enemy monster = Monster(0.9f);
            int health = monster.Stats.Health;
            WalkUpAndAttack(monster);
            // One blow takes one point: a monster at 2 is left at 1 and still alive.
            Assert.Equal(health - 1, monster.Stats.Health);
            Assert.False(monster.Stats.Dead);

            Type("wait 30");
            // The thirty frames before this let its hit reaction pass, so the second blow counts
            // too.
            WalkUpAndAttack(monster);
            Assert.True(monster.Stats.Dead);
            Assert.Equal(0, monster.Stats.Health);
            Assert.True(monster.GetComponent<PickupItem>().DroppedAsLoot);   // the corpse is loot
            // A dead monster leaves the fight's roster.
            Assert.False(CombatManager.ContainsEnemy(monster));
            AssertNoExceptions();
        }

        /// <summary>On Dungeon 1's platforms a monster of a high draw of its segment's EnemyDifficulty is armed and wears a cap
        /// (the tower of seed 78, its first room: the hammer and the peasant cap, whose hit adds to its two): the hero's blow
        /// knocks the cap off and leaves it its own two hits.</summary>
        [Fact]
        public void AnArmedMonsterInACapLosesTheCapToTheHerosBlow()
        {
            Type("hold MoveRight 20");   // the move hint is done
            // Seed 78 fixes the generation, so the first room with a helmeted monster holds the
            // hammer-armed one checked below.
            RestartWithSeed(78);
            Room room = EnterRoomWith<Enemy>(e => e.Stats.HasHelmet);
            Enemy monster = room.GetComponentsInChildren<Enemy>().First(e => e.Stats.HasHelmet);
            Assert.Equal("Hammer", monster.Stats.CurrentWeapon.GetComponent<PickupItem>().ItemName);
            // Its two hits plus one for the cap.
            Assert.Equal(3, monster.Stats.Health);
            WalkUpAndAttack(monster);
            Assert.False(monster.Stats.HasHelmet);
            // The blow takes the cap and its point: 3 becomes 2, and the cap is off.
            Assert.Equal(2, monster.Stats.Health);
            AssertNoExceptions();
        }

        [Fact]
        public void AMonsterThatSeesThePlayerJoinsTheFightAndHitsHim()
        {
            int teeth = m_player.Stats.TeethCount;
            Enemy monster = Monster(-2.5f);   // behind the player, looking at him
            float start = monster.transform.position.x;
            // Noticing must put it on the roster within 60 frames; that alone makes InCombat true
            // and puts it among the player's fight enemies.
            Assert.True(EngineLoop.RunUntil(() => CombatManager.ContainsEnemy(monster), 60));
            Assert.True(CombatManager.InCombat);
            Assert.Contains(monster, m_player.Stats.GetCurrentFightEnemies());

            // Up to 600 frames for it to reach him and cost him a tooth.
            Assert.True(EngineLoop.RunUntil(() => m_player.Stats.TeethCount < teeth, 600));
            Assert.True(monster.transform.position.x > start + 1f);   // it came at him
            AssertNoExceptions();
        }

        /// <summary>A swung weapon hits the player through his body, not through the trigger ranges he senses with: the hero
        /// stepping away from a monster's swing (its attack clip's events turn the blow's damage on and off) has his talk
        /// range (a unit around him, on his layer) within its reach as the blow lands, not his body, and is not hurt.</summary>
        [Fact]
        public void AnEnemysBlowHitsThePlayersBodyNotHisTalkRange()
        {
            int teeth = m_player.Stats.TeethCount;
            Enemy monster = Monster(-2.5f);   // behind the player, looking at him: it comes at him and swings
            Weapon blow = monster.Stats.CurrentWeapon;
            Collider2D talkRange = m_player.GetComponentsInChildren<Collider2D>().First(c => c.name == "TalkRange");
            // The monster's swing has begun; the player starts stepping away only now, so the blow
            // is already on its way.
            RunUntil(() => blow.WeaponState == Weapon.WeaponStates.WeaponStart, 300, "the monster swings at the player");
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.MoveRight);
            RunUntil(() => blow.WeaponState == Weapon.WeaponStates.WeaponUse, 60, "the blow lands");
            // The monster stands behind him on the left and faces +x, so its blow reaches from its
            // weapon range start to that plus the weapon's length: a start of 1.0 and a length of
            // 0.8 give a reach of 1.8.
            float reach = monster.Components.WeaponRangeStart.position.x + blow.WeaponLength;
            // With that reach of 1.8, the talk range's left edge must lie below 1.8 and his body's
            // left edge above it.
            Assert.True(talkRange.bounds.min.x < reach && m_player.GetComponent<Collider2D>().bounds.min.x > reach, "the blow reaches his talk range, not his body");
            RunUntil(() => blow.WeaponState != Weapon.WeaponStates.WeaponUse, 60, "the blow ends");
            input.Release(RewiredConsts.InputActions.MoveRight);
            // Not one tooth lost through the whole blow, although the blow's reach overlapped his
            // talk range.
            Assert.Equal(teeth, m_player.Stats.TeethCount);

            // Standing still after the release, he is caught by a later swing within 600 frames.
            RunUntil(() => m_player.Stats.TeethCount < teeth, 600, "standing, the monster's next blow hits his body");
            AssertNoExceptions();
        }

        /// <summary>Holds MoveRight or MoveLeft until the player stands within 0.3 of x.</summary>
        void WalkTo(float x)
        {
            var input = Rewired.ReInput.players.GetPlayer(0);
            int action = x > m_player.transform.position.x ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
            input.Hold(action);
            // The test fails if he isn't within 0.3 of x after 600 frames.
            RunUntil(() => Mathf.Abs(m_player.transform.position.x - x) < 0.3f, 600, "the player walks to " + x);
            input.Release(action);
            // Ten frames let him come to rest after the release.
            EngineLoop.Run(10);
        }

        /// <summary>The player walks up to the lever and strikes it with his fist (Attack).</summary>
        void Strike(Lever lever)
        {
            // He stops 0.8 short of the lever on his own side: with the lever at 10 and the player
            // at 4 he walks to 9.2, facing it.
            WalkTo(lever.transform.position.x - Mathf.Sign(lever.transform.position.x - m_player.transform.position.x) * 0.8f);
            Type("Attack");
        }

        /// <summary>
        /// The companion that the generator caged in the companion room (CompanionSettings, the companion element): the
        /// player goes through the hub door into that room, kills its monster, strikes the lever puzzle's lever that opens
        /// the portcullis, hits the lever that opens the cage and walks up to the companion, who addresses him and joins
        /// him (CompanionDialogueTrigger); he orders it to follow (SecondOption, FirstOption).
        /// </summary>
        Character RecruitCompanion()
        {
            // First throws if no door of this hub leads to a companion room.
            Door door = GameManager.Instance.CurrentRoom.ExitDoors.First(d => d.TargetRoom.RoomType.HasFlag(RoomType.Companion));
            Room room = door.TargetRoom;
            WalkTo(door.transform.position.x);
            Type("Up");
            // Waiting out the door transition as well, so he is free to move when the loop below
            // starts.
            RunUntil(() => GameManager.Instance.CurrentRoom == room && !GameManager.Instance.InEnterDoor, 600, "the player enters the companion room");
            EngineLoop.Run(30);
            NPC companion = room.GetComponentInChildren<NPC>();
            // A companion the generator placed is caged.
            Assert.True(companion.Stats.Captive);

            // The room's monsters come at him: two blows kill each. The corpse of one lies in the way to the next: he goes
            // round to its far side.
            foreach (Enemy monster in room.GetComponentsInChildren<Enemy>().OrderBy(e => Mathf.Abs(e.transform.position.x - m_player.transform.position.x)))
            {
                // From the second monster on, a corpse lies between them: he is put 2.5 beyond the
                // next monster, away from where he stands, and 0.1 up. With him at 0 and the
                // monster at 6, he lands at 8.5.
                if (room.GetComponentsInChildren<Enemy>().Any(e => e.Stats.Dead))
                {
                    float beyond = Mathf.Sign(monster.transform.position.x - m_player.transform.position.x);
                    m_player.transform.position = monster.transform.position + new Vector3(beyond * 2.5f, 0.1f, 0f);
                    RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands beyond the monster");
                }
                WalkUpAndAttack(monster);
                WalkUpAndAttack(monster);
                // Two blows must have killed each monster.
                Assert.True(monster.Stats.Dead);
            }

            // Further in, the lever of the room's lever puzzle: a blow of the fist opens the portcullis on the way to the cage.
            Lever lever = room.GetComponentInChildren<CompanionSpawnSpot>().GetComponentInParent<LevelElement>().GetComponentInChildren<Lever>();
            PuzzlePortculis gate = room.GetComponentInChildren<PuzzlePortculis>();
            // Any other lever in the room is taken as the puzzle's; First throws if the room holds
            // only the cage's lever.
            Strike(room.GetComponentsInChildren<Lever>().First(l => l != lever));
            RunUntil(() => gate.Open, 120, "the puzzle lever opens the portcullis");

            // Past the spikes, before the cage: the lever of the companion element.
            float side = Mathf.Sign(lever.transform.position.x - m_player.transform.position.x);
            // He is dropped 2.5 short of the cage lever on his own side, past the spikes, so
            // Strike only has a short walk.
            m_player.transform.position = new Vector3(lever.transform.position.x - side * 2.5f, lever.transform.position.y + 0.1f, m_player.transform.position.z);
            RunUntil(() => m_player.Utilities.IsGrounded(), 60, "the player lands before the cage");
            Strike(lever);
            RunUntil(() => !companion.Stats.Captive, 120, "the lever opens the cage");

            // He stops 1.2 short of the freed companion, on the side he came from.
            WalkTo(companion.transform.position.x - side * 1.2f);
            TMPro.TMP_Text line = companion.Components.AudioComponents.TextBox;
            RunUntil(() => line.gameObject.activeInHierarchy, 120, "the companion addresses the player");
            // The exact first line, compared as text.
            Assert.Equal("Free at last! Hubert is the name. Mind if I come along?", line.text);
            RunUntil(() => line.gameObject.activeInHierarchy && line.text == "Lead the way.", 900, "the companion joins the player");
            RunUntil(() => !m_player.Components.DialogueManager.InDialogue, 900, "the line ends");
            Assert.True(companion.Stats.InPlayerGroup);

            // Beside a companion of his group the talk prompt opens; talking offers Follow first.
            InteractionWindow window = m_player.Components.InteractionWindow;
            // The prompt must offer a second action before SecondOption is held, or the press
            // would be lost.
            RunUntil(() => window.IsOpen && window.State == TalkState.TalkPrompt && window.IsVisible && window.SecondAction != null, 300, "the talk prompt opens beside the companion");
            Type("hold SecondOption 3");
            RunUntil(() => window.IsOpen && window.State == TalkState.Interact && window.IsVisible && window.FirstAction != null, 120, "the companion's menu opens");
            Type("hold FirstOption 3");
            RunUntil(() => line.gameObject.activeInHierarchy && line.text == "Right behind you.", 120, "the companion answers the order");
            // Following must hold and the answer's dialogue must have ended, so the next input
            // isn't eaten by it.
            RunUntil(() => companion.Stats.Following && !m_player.Components.DialogueManager.InDialogue, 900, "the companion follows");
            EngineLoop.Run(30);
            return companion;
        }

        [Fact]
        public void TheCombatManagerSetsACompanionOnTheEnemy()
        {
            Character companion = RecruitCompanion();
            Assert.Contains(companion, m_player.Stats.GetCurrentPlayerGroup());
            // The sign points from the player towards the room's entrance door.
            float side = Mathf.Sign(GameManager.Instance.CurrentRoom.EntranceDoor.transform.position.x - m_player.transform.position.x);
            WalkTo(m_player.transform.position.x + side * 5f);   // back from the cage (towards the entrance), the companion behind him
            EngineLoop.Run(60);
            // The offset's sign is the opposite of the walk's, so the monster appears on the side
            // he walked away from.
            Enemy monster = Monster(-side * 3.5f);
            Assert.True(EngineLoop.RunUntil(() => CombatManager.ContainsEnemy(monster), 60));
            Assert.True(CombatManager.ContainsCompanion(companion));
            // The combat manager paired the companion with that monster and set the companion to
            // follow it.
            Assert.Same(monster, companion.Stats.TargetCharacter);
            Assert.True(companion.Stats.FollowTargetCharacter);   // an aggressive companion goes for it
            AssertNoExceptions();
        }

        /// <summary>The player picks up what lies before him; the loot hint, if it comes up, stops the game until he shakes it
        /// (three quick swings).</summary>
        void PickUpAndShakeUnderTheLootHint()
        {
            Type("PickUp");
            EngineLoop.Run(5);
            // Only a loot hint is shaken off; with any other hint, or none, nothing more is typed.
            if (HintManager.Instance.CurrentHint is LootHint)
            {
                Type("Attack");
                Type("Attack");
                // Three quick Attacks shake the hint off so play goes on.
                Type("Attack");
            }
        }

        [Fact]
        public void AFreedCompanionCarriedAndLetGoSpeaksAboveHimselfAgain()
        {
            Character companion = RecruitCompanion();
            // Read before the pickup, so after the drop it can be compared with where the text box
            // hangs then.
            Transform speech = companion.Components.TextBox.transform.parent;
            WalkTo(companion.transform.position.x - 0.5f);
            PickUpAndShakeUnderTheLootHint();
            // A carried companion becomes the player's weapon item.
            RunUntil(() => m_player.Stats.WeaponItem == companion.GetComponent<PickupItem>(), 120, "the player takes up the companion");
            EngineLoop.Run(60);
            var input = Rewired.ReInput.players.GetPlayer(0);
            input.Hold(RewiredConsts.InputActions.Down);
            Type("PickUp");
            // Down held while PickUp is pressed lets the companion go instead of picking something
            // else up.
            input.Release(RewiredConsts.InputActions.Down);
            RunUntil(() => m_player.Stats.CurrentWeaponType == WeaponType.None, 120, "the player lets him go");
            Assert.Same(companion.transform, speech.parent);   // his words above him again
            // Once let go, he takes input again.
            Assert.True(companion.Stats.InputAllowed);
            AssertNoExceptions();
        }

        [Fact]
        public void AFollowingCompanionGoesThroughTheDoorWithThePlayer()
        {
            Character companion = RecruitCompanion();
            Room room = GameManager.Instance.CurrentRoom;
            Door door = room.EntranceDoor;
            Room hub = door.TargetRoom;

            // Back through the open portcullis towards the entrance, the companion behind him. He jumps over the spikes from
            // just before the first of them, and over the corpse of one monster onto the corpse of the other, which lies
            // before the door (corpses are solid; on one he is not grounded). He picks that one up (the corpse is loot) and
            // comes down at the door.
            var input = Rewired.ReInput.players.GetPlayer(0);
            // The sign points from the player towards the entrance door.
            float side = Mathf.Sign(door.transform.position.x - m_player.transform.position.x);
            void JumpFrom(float edge, System.Func<bool> landed, string what)
            {
                // He takes the jump from 0.6 short of the edge, on his side of it.
                WalkTo(edge - side * 0.6f);
                int towardsDoor = side > 0f ? RewiredConsts.InputActions.MoveRight : RewiredConsts.InputActions.MoveLeft;
                input.Hold(towardsDoor);
                Type("Jump");
                RunUntil(landed, 120, what);
                input.Release(towardsDoor);
            }
            // The edge nearer to the player: with the door to the right it is the left side of the
            // bounds, with it to the left the right side.
            float Near(Bounds b) => side > 0f ? b.min.x : b.max.x;
            // Nearest spike first, so spikes[0] is where the jump starts and the last spike is the
            // one to clear.
            Bounds[] spikes = room.GetComponentInChildren<TrapSpikeConnector>().Spikes.Select(t => t.GetComponent<Collider2D>().bounds)
                .OrderBy(b => Mathf.Abs(b.center.x - m_player.transform.position.x)).ToArray();
            // Landed means grounded and past the far edge of the last spike: with its centre at
            // 10, half width 0.5 and the door to the right, he must stand beyond 10.5.
            JumpFrom(Near(spikes[0]), () => m_player.Utilities.IsGrounded() && (m_player.transform.position.x - spikes.Last().center.x) * side > spikes.Last().extents.x, "the player jumps over the spikes");
            // Ordered by distance to the door, so corpses[0] lies at the door and corpses[1] is
            // the one jumped over.
            Enemy[] corpses = room.GetComponentsInChildren<Enemy>().OrderBy(e => Mathf.Abs(e.transform.position.x - door.transform.position.x)).ToArray();
            PickupItem atDoor = corpses[0].GetComponent<PickupItem>();
            // On a corpse he isn't grounded, so landing is read as that corpse offered for pickup
            // and no vertical speed.
            JumpFrom(Near(corpses[1].Components.Collider.bounds), () => m_player.Stats.ItemToPickUp == atDoor && m_player.Components.Rigidbody.velocity.y == 0f, "the player jumps onto the corpse at the door");
            PickUpAndShakeUnderTheLootHint();
            // Carrying the corpse and grounded again, within 300 frames.
            RunUntil(() => m_player.Stats.CurrentWeapon.GetComponent<PickupItem>() == atDoor && m_player.Utilities.IsGrounded(), 300, "the player picks up the corpse and comes down at the door");
            Assert.True(Mathf.Abs(companion.transform.position.x - m_player.transform.position.x) < 3f);   // it followed him to the door

            Type("Up");
            // The room must have changed to the hub and the door transition ended.
            Assert.True(EngineLoop.RunUntil(() => GameManager.Instance.CurrentRoom == hub && !GameManager.Instance.InEnterDoor, 600));
            EngineLoop.Run(30);
            Assert.True(companion.gameObject.activeInHierarchy);
            // The companion's position with z set to 0, so only x and y are tested against the
            // hub's room collider.
            Assert.True(hub.RoomCollider.bounds.Contains(new Vector3(companion.transform.position.x, companion.transform.position.y, 0f)));
            Assert.True(Mathf.Abs(companion.transform.position.x - m_player.transform.position.x) < 2f);
            // In the hub it keeps walking after the player.
            Assert.Equal(WalkBehaviours.MoveToPlayer, companion.Stats.WalkBehaviour);
            AssertNoExceptions();
        }

        /// <summary>Killed, the player gets the game over screen, his corpse lying on the floor; Submit on its restart button
        /// starts a new run.</summary>
        [Fact]
        public void KilledByAMonsterThePlayerGetsTheGameOverScreenAndRestarts()
        {
            GameManager run = GameManager.Instance;
            // The game over screen is read from the UI manager's private field.
            GameObject gameOver = (GameObject)Kit.Get(UIManager.Instance, "m_GameOverScreen");
            float floor = m_player.transform.position.y;
            Enemy monster = Monster(-2.5f);
            Assert.True(EngineLoop.RunUntil(() => m_player.Stats.Dead, 1200));
            Assert.False(gameOver.activeSelf);   // not at once: after the death animation
            // The screen must come within 120 frames after death.
            Assert.True(EngineLoop.RunUntil(() => gameOver.activeSelf, 120));
            Assert.False(CombatManager.ContainsEnemy(monster));   // the fight is over
            // Within 0.5 of the height he stood at before the fight.
            Assert.True(Mathf.Abs(m_player.transform.position.y - floor) < 0.5f);   // his ragdoll lies on the floor
            AssertNoExceptions();

            // The restart button holds the selection, so Submit presses it.
            Assert.Equal("RestartButton", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            Type("Submit");
            // A new run shows as a GameManager instance other than the old one, in the tower, with
            // the player landed.
            RunUntil(() => InTower() && GameManager.Instance != run && PlayerLanded(), 600, "a new run starts");
            // The counter is one more than the old run's.
            Assert.Equal(run.RunCounter + 1, GameManager.Instance.RunCounter);
            // The new run begins in its segment's start hub.
            Assert.Equal(GameManager.Instance.SegmentStartHub, GameManager.Instance.CurrentRoom);
            Assert.False(Player.CurrentPlayer.Stats.Dead);
            // In the frames between the old run's managers going (SceneLoader.LoadMasterScene: DestroyAll) and the new
            // scene, the monster still moving, its dialogue manager and the scene's fade-out ending ask for them.
            Assert.All(m_exceptions, e => Assert.True(e.Contains("CharacterAction.Move") || e.Contains("DialogueManager.Update") || e.Contains("SceneFadeManager.Fade"), e));
        }

        [Fact]
        public void TheGeneratorPlacesMonstersOutsideTheStartHub()
        {
            // Inactive monsters are included, so rooms not yet entered are searched too.
            List<Enemy> enemies = Object.FindObjectsOfType<Enemy>(true).ToList();
            Assert.NotEmpty(enemies);
            // No monster's parent room is the start hub.
            Assert.DoesNotContain(enemies, e => e.GetComponentInParent<Room>() == GameManager.Instance.SegmentStartHub);
            AssertNoExceptions();
        }
    }
}
