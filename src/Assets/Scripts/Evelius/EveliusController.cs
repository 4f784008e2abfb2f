/*
 * Runs one appearance of the Evelius character in a room. On Start it reads the shared mood and
 * floor from GameManager, then either removes itself, sets up an exit encounter, or picks a
 * behaviour. Touching its trigger plays the appear animation and runs whatever EveliusBehaviour
 * action that behaviour left. Behaviour helpers such as EvGiveItem, EvTasks and EvMediumMood
 * receive this controller and drive it through its dialogue, drop-area, interruption and animation
 * methods. Steps are chained by appending handlers to the Action fields before setting an Animator
 * trigger; the After...Animation relays then fire those fields. A separate interruption collider,
 * or leaving the camera view, runs InterruptionAction, and EndEveliusDialogue writes the clamped
 * mood back to GameManager.
 */
using LuckyTower;
using CrazyMinnow.SALSA;
using LuckyTower.CharacterSystem;
using LuckyTower.Combat;
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using FogSystems;
using LuckyTower.Evelius;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Evelius
{
public class EveliusController : MonoBehaviour
{
    /// <summary>
    /// Used both for tuning values and as encounter state. SkipCount, FreePass, AttackCount,
    /// FirstEncounter, ReturnType and DemandedItem are written here, so anything else holding this
    /// reference sees those writes.
    /// </summary>
    [SerializeField] private EveliusSettings m_eveliusSettings = default;
    /// <summary>
    /// Exit encounters compare the mood before it is zeroed: at 5 or above the door opens, below 5
    /// Evelius becomes a monster.
    /// </summary>
    private int m_exitMoodThreshold = 5;

    [SerializeField] private LevelElement m_parentElement = default;

    [SerializeField] private CharacterAudioComponents m_audioComponents = default;
    [SerializeField] private SnapCameraToCollider m_cameraSnap = default;
    [SerializeField] private Collider2D m_damageCollider = default;
    [SerializeField] private EveliusDropArea m_dropArea = default;
    [SerializeField] private Damagable m_damagable = default;
    [SerializeField] private GameObject m_eveliusFogEffector = default;
    /// <summary>
    /// When true, Start runs SetExitEvelius instead of PickBehaviour, and an active hunt no longer
    /// removes this object at Start.
    /// </summary>
    [SerializeField] private bool m_exitEvelius = false;

    /// <summary>
    /// Its OnTriggerEnterEvent listeners are rebuilt by SetInterruptionEvent. Every self-removal
    /// path destroys its GameObject explicitly alongside this one.
    /// </summary>
    [Space, SerializeField] private TriggerTagEvents m_interruptionCollider = default;
    [SerializeField] private GameObject m_pushbackObject = default;
    [SerializeField] private GameObject m_safetyWall = default;
    [SerializeField] private GameObject m_itemWall = default;
    [SerializeField] private GameObject m_objectInHand = default;
    [SerializeField] private GameObject m_tableEatObject = default;
    [SerializeField] private GameObject m_table = default;
    [SerializeField] private GameObject mouthPosition = default;
    /// <summary>
    /// Starts true; HonkReaction only wakes Evelius when this has been set to false.
    /// </summary>
    private bool m_awake = true;
    [SerializeField] private HunterCloud m_hunterCloud = default;
    [Header("HUB EVENTS"), SerializeField] private EnableRandomObject m_hubEvents = default;
    [Header("Mood Faces")]
    [SerializeField] private List<GameObject> m_moodFaces;
    [SerializeField] private List<GameObject> m_moodMouths;
    [SerializeField] private List<GameObject> m_moodEyes;
    [SerializeField] private List<Salsa> m_moodSalsa;
    /// <summary>
    /// Indexed by the band chosen in SetEveliusFace, from 0 for mood 9–10 to 4 for mood 0–1. Each
    /// entry holds indices into the face, mouth, eye and Salsa lists above, so those lists must be
    /// long enough.
    /// </summary>
    [Tooltip("0 = great, 1 = good etc")]
    [SerializeField] private List<EveliusFace> m_moodIndex;

    /// <summary>
    /// Seconds AppearRoutine waits after starting the appear animation before running the
    /// behaviour.
    /// </summary>
    private float m_startDelay = 0.5f;
    /// <summary>
    /// Seconds before StartInteractiveDialogue gives the shrug answer on its own.
    /// </summary>
    private float m_autoShrugDelay = 7;
    private StartState m_appearState = StartState.Regular;
    /// <summary>
    /// Working mood, seeded from GameManager in Start. It is saved back, clamped to 0–10, only when
    /// EndEveliusDialogue runs with disappear set, so in between it may drop below 0.
    /// </summary>
    private int m_mood;
    private int m_floorNumber;

    /// <summary>
    /// These three triggers are set by parameter name. The ids below are hashed once and exposed as
    /// properties so helper classes can set the same parameters.
    /// </summary>
    private const string m_appearParam = "Appear";
    private const string m_appearCloudParam = "AppearCloud";
    private const string m_disappearParam = "Disappear";

    private int m_appearFromChest = Animator.StringToHash("AppearFromChest");

    private int m_loseFreepass = Animator.StringToHash("LoseFreepass");
    private int m_transformHunter = Animator.StringToHash("TransformHunter");
    private int m_snap = Animator.StringToHash("Snap");
    private int m_giveItem = Animator.StringToHash("GiveItem");
    private int m_dropItem = Animator.StringToHash("DropItem");
    private int m_eatItem = Animator.StringToHash("EatItem");
    private int m_throwBall = Animator.StringToHash("ThrowBall");
    private int m_poison = Animator.StringToHash("Poison");
    private int m_burp = Animator.StringToHash("Burp");
    private int m_laugh = Animator.StringToHash("Laugh");
    private int m_attacked = Animator.StringToHash("Attacked");
    private int m_push = Animator.StringToHash("Push");
    private int m_sleeping = Animator.StringToHash("Sleeping");
    private int m_wakeUp = Animator.StringToHash("WakeUp");
    private int m_openDoor = Animator.StringToHash("OpenDoor");
    private int m_isCloud = Animator.StringToHash("IsCloud");
    private int m_cloudTrigger = Animator.StringToHash("CloudTrigger");
    private int m_atTable = Animator.StringToHash("AtTable");
    private int m_tableTrigger = Animator.StringToHash("TableTrigger");
    private int m_fogOnly = Animator.StringToHash("FogOnly");

    /// <summary>
    /// Hash of an Animator state name, not a parameter. It is compared with layer 0's shortNameHash
    /// to tell whether the eat clip is playing.
    /// </summary>
    private int m_eatAnim = Animator.StringToHash("eat item");

    /// <summary>
    /// Snapshot of the settings' AttackCount taken at Start. GetHit compares the live count with
    /// it: equal means the first hit of this encounter, greater means a later one.
    /// </summary>
    private int m_internalAttackCount = 0;

    /// <summary>
    /// True on the last dungeon floor or when the next floor is a companion floor; it excludes the
    /// PoisonWithAnti option in PickBehaviour.
    /// </summary>
    private bool m_noReturn;
    private bool m_trick02;
    private bool m_attackOnHit;
    /// <summary>
    /// Written only by AppearAnimation. While false, hits are ignored, OnBecameInvisible does
    /// nothing, and a fired interruption destroys Evelius.
    /// </summary>
    private bool m_active;

/// <summary>
/// Entry style read by AppearAnimation. TwoChests and Sleeping do not mark the player's dialogue as
/// Evelius's, and TwoChests appears with the damage collider off.
/// </summary>
public enum StartState
{
    None,
    Regular,
    Cloud,
    GiveItem,
    DiningTable,
    TwoChests,
    FromChest,
    Sleeping
}

/// <summary>
/// The setter only logs the direction of change and stores the value as given, without clamping.
/// </summary>
public int CurrentMood { get => m_mood; set      
    {
        if (m_mood > value)
        {
            DebugX.Log("Mood down!", DebugX.Team.All);
        }
        else if (m_mood < value)
        {
            DebugX.Log("Mood up!", DebugX.Team.All);
        }
        else
        {
            DebugX.Log("Mood stays! Should actually not be a real usecase but hey.", DebugX.Team.All);
        }
        m_mood = value;
    }
}

public int FloorNumber { get => m_floorNumber; set => m_floorNumber = value;
}

public bool Trick02 { get => m_trick02; set => m_trick02 = value; }

public bool SecondTask { get => m_secondTask; set => m_secondTask = value; }

public bool Awake { get => m_awake; set => m_awake = value; }

public bool TransformedPlayer { get => m_transformedPlayer; set => m_transformedPlayer = value; }

public bool AttackOnHit { get => m_attackOnHit; set => m_attackOnHit = value; }

public bool InHead { get => m_inHead; set => m_inHead = value; }

public StartState AppearState { get => m_appearState; set => m_appearState = value; }
public EveliusSettings EveliusSettings { get => m_eveliusSettings; set => m_eveliusSettings = value; }
public CharacterAudioComponents AudioComponents { get => m_audioComponents; set => m_audioComponents = value; }
public Collider2D DamageCollider { get => m_damageCollider; set => m_damageCollider = value; }
public Character PlayerRef { get => m_player; set => m_player = value; }
public Animator Animator { get => m_animator; set => m_animator = value; }
public GameObject Table { get => m_table; set => m_table = value; }
public LevelElement ParentElement { get => m_parentElement; set => m_parentElement = value; }
public PickupItem DroppedTemp { get => m_droppedTemp; set => m_droppedTemp = value; }
public EveliusDropArea DropArea { get => m_dropArea; set => m_dropArea = value; }
public TriggerTagEvents InterruptionCollider { get => m_interruptionCollider; set => m_interruptionCollider = value; }
public GameObject ItemWall { get => m_itemWall; set => m_itemWall = value; }
public SnapCameraToCollider CameraSnap { get => m_cameraSnap; set => m_cameraSnap = value; }
public GameObject EveliusFogEffector { get => m_eveliusFogEffector; set => m_eveliusFogEffector = value; }

public int TransformHunter => m_transformHunter;

public int Snap => m_snap;

public int GiveItemString => m_giveItem;

public int DropItemString => m_dropItem;

public int EatItemString => m_eatItem;

public int ThrowBall => m_throwBall;

public int Poison => m_poison;

public int Burp => m_burp;

public int LoseFreepass => m_loseFreepass;

public int Laugh => m_laugh;

public int Attacked => m_attacked;

public int Push => m_push;

public int Sleeping => m_sleeping;

public int WakeUp => m_wakeUp;

public int OpenDoorParam => m_openDoor;
/// <summary>
/// Left by the chosen behaviour; AppearRoutine invokes it once the player has triggered the
/// appearance.
/// </summary>
public Action EveliusBehaviour;

public int IsCloud => m_isCloud;

public int CloudTrigger => m_cloudTrigger;

public int AtTable => m_atTable;

public int TableTrigger => m_tableTrigger;

public bool NoReturn => m_noReturn;

/// <summary>
/// Continuations fired by the matching relay methods near the end of the class. Handlers are added
/// with += and stay attached unless they remove themselves, as GetHit's handlers do.
/// </summary>
public Action AfterLoseFreepassEvent;
public Action AfterGiftEvent;
public Action AfterAppearEvent;
public Action AfterDropEvent;
public Action AfterThrowEvent;
public Action AfterEatEvent;
public Action AfterPoisonEvent;
public Action AfterBurpEvent;
public Action AfterSnapEvent;
public Action AfterLaughEvent;
public Action AfterAttackedEvent;
public Action AfterWakeUpEvent;
public Action AfterPushEvent;
public Action OpenDoorEvent;
public Action AfterOpenDoorEvent;
public Action SnapEvent;
public Action InterruptionAction;
public Action CleanupEvent;
public Action EatItemEvent;

/// <summary>
/// Set once an interruption has fired, so OnBecameInvisible cannot fire it a second time.
/// </summary>
private bool m_interrupted;
private bool m_inHead;
private bool m_transformedPlayer;
private bool m_secondTask;

private bool m_exitEveliusGood;
/// <summary>
/// Set by SetExitEvelius. It makes touching the trigger spawn Ginger and remove Evelius instead of
/// starting an appearance.
/// </summary>
private bool m_spawnGinger;

    private Animator m_animator = default;
    private const string m_playerLayer = "Player";
    private Coroutine m_currentRoutine;
    private Coroutine m_autoShrug;
    private Coroutine m_cloudFollow;
    private const string m_eveliusKey = "EveliusKey";
    private Character m_player = default;

    /// <summary>
    /// Kept in a field so the same delegate instance can later be removed from OnEnterDoor. Each
    /// new assignment replaces the previous handler.
    /// </summary>
    private Action<Door> PlayerEnterDoorHandler;
    private UnityAction PlayerExitDoorHandler;
    private PickupItem m_droppedTemp;

    void Start()
    {
        DebugX.Log("Evelius Start", DebugX.Team.All);

        // While a hunter is active, through the setting or the static flag, a normal Evelius
        // removes itself and its interruption collider; only the exit variant carries on.
        if (m_eveliusSettings.HuntPlayer || EveliusHunter.OnTheHunt)
        {
            if (!m_exitEvelius)
            {
                Destroy(gameObject);
                Destroy(m_interruptionCollider.gameObject);
                return;
            }
        }

        m_player = GameManager.Instance.Player;

        // Keeps m_player pointing at the current character when GameManager swaps it; the lambda
        // is never unsubscribed.
        GameManager.Instance.PlayerUpdateAction += (x) => m_player = x;
        m_animator = GetComponent<Animator>();
        CurrentMood = GameManager.Instance.EveliusMood;
        m_floorNumber = GameManager.Instance.CurrentRoom.FloorID;

        // Example: on floor 7 with DungeonFloorCount 7, or with 8 listed in CompanionIndices, this
        // is true.
        m_noReturn = (m_floorNumber == SegmentManager.Instance.DungeonFloorCount)
            || SegmentManager.Instance.CompanionIndices.Contains(m_floorNumber + 1);

        m_internalAttackCount = m_eveliusSettings.AttackCount;

        m_damagable.DamageEvent.AddListener(() =>
        {
            GetHit();
        });

        m_cameraSnap.OnExit.AddListener(() =>
        {
            m_cameraSnap.ReleaseCamera(true);
        });

        // Without a free pass, the interruption collider shifts one unit on x: left when the
        // parent's scale.x is positive, right otherwise.
        if(!m_eveliusSettings.FreePass)
        {
            m_interruptionCollider.gameObject.transform.position += Vector3.right * (m_parentElement.gameObject.transform.localScale.x > 0 ? -1 : 1);
        }
        // With a free pass the pushback object is off and the trigger fires once. Without one the
        // pushback is on and the trigger can fire repeatedly.
        m_pushbackObject.SetActive(!m_eveliusSettings.FreePass);
        m_interruptionCollider.GetComponent<TriggerTagEvents>().TriggerOnce = m_eveliusSettings.FreePass;

        // The standard handler is queued first and then wrapped by SetInterruptionEvent.
        // Behaviours usually replace it by calling SetInterruptionEvent again with their own
        // action.
        InterruptionAction += StandardInterruptionHandler;
        SetInterruptionEvent(InterruptionAction);

        // The face shows the mood loaded from GameManager, before PickBehaviour's per-floor drop.
        SetEveliusFace(CurrentMood);

        if (m_exitEvelius)
        {
            SetExitEvelius();
        }
        else
        {
            PickBehaviour();
        }
    }

    /// <summary>
    /// Leaving the camera view while active counts as an interruption, at most once per encounter,
    /// and never while m_inHead is set.
    /// </summary>
    void OnBecameInvisible()
    {
        if (m_interrupted || !m_active || m_inHead)
            return;
        m_interrupted = true;
        InterruptionAction?.Invoke();

    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Only an object that is both on the Player layer and tagged Player starts the encounter.
        if (collision.gameObject.layer == LayerMask.NameToLayer(m_playerLayer)
            && collision.gameObject.CompareTag(m_playerLayer))
        {
            if (m_eveliusSettings.HuntPlayer || EveliusHunter.OnTheHunt || m_spawnGinger)
            {
                // With the Ginger flag, touching the trigger spawns Ginger; in every hunt or
                // Ginger case Evelius and its interruption collider are removed.
                if (m_spawnGinger)
                {
                    SpawnGinger();
                }
                Destroy(m_interruptionCollider.gameObject);
                Destroy(gameObject);
                return;
            }
            else
            {
                // Stops and clears any other dialogue so the dialogue manager is free for Evelius.
                GameManager.Instance.Player.Components.DialogueManager.StopAllAudio();
                Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
                GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
                GameManager.Instance.Player.Components.DialogueManager.DialoguePartner = null;
                // Removing this trigger makes the appearance start only once.
                Destroy(GetComponent<Collider2D>());
                StartCoroutine(AppearRoutine());
            }
        }
    }

    private void SetExitEvelius()
    {
        // The mood is sampled before being zeroed. For example, mood 6 opens the door and mood 4
        // leads to the monster transform; either way the working mood is 0 afterwards.
        var moodCheck = CurrentMood >= m_exitMoodThreshold;
        CurrentMood = 0;
        // If the hunter is dead or the player is the Monster character, holding the item named by
        // m_eveliusKey in either hand removes Evelius. Otherwise a Ginger will spawn when the
        // trigger is touched.
        if (EveliusHunter.HunterDead || m_player.CharacterName == LocaDatabase.Characters.Monster)
        {
            if ((m_player.Stats.HasWeapon && m_player.Stats.WeaponItem.ItemName == m_eveliusKey)
                || (m_player.Stats.HasSecondItem && m_player.Stats.ItemInSecondHand.ItemName == m_eveliusKey))
            {
                Destroy(gameObject);
                Destroy(m_interruptionCollider.gameObject);
                return;
            }
            else
            {
                m_spawnGinger = true;
            }
        }
        else if (moodCheck)
        {
            // The door branch clears InterruptionAction before rewiring, so the standard handler
            // added in Start is dropped.
            InterruptionAction = null;
            SetInterruptionEvent(InterruptionAction);
            EvMediumMood.OpenDoor(this);
        }
        else
        {
            // Below the threshold, any interruption stops the dialogue and starts the attack.
            InterruptionAction = () =>
            {
                StopCurrentDialogue();
                AttackPlayer();
            };

            SetInterruptionEvent(InterruptionAction);
            EvMediumMood.MonsterTransform(this, true);
        }
    }

    /// <summary>
    /// Spawns Ginger at the room's entrance door with Loyality 0 and walks it toward Evelius's x
    /// position. Its death drops the item named by m_eveliusKey, which is the item SetExitEvelius
    /// looks for in the player's hands.
    /// </summary>
    public void SpawnGinger()
    {
        var ginger = Instantiate(GameManager.Instance.EnemyLibrary.Ginger, GameManager.Instance.CurrentRoom.EntranceDoor.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
        ginger.Init(true);
        ginger.Stats.Loyality = 0;

        ginger.Actions.OnDeath += () =>
        {
            Instantiate(GameManager.Instance.ItemLibrary.GetItem(m_eveliusKey), 
                ginger.transform.position, 
                Quaternion.identity,
                GameManager.Instance.CurrentRoom.transform);
        };
        ginger.Actions.MoveTo(transform.position.x, 0, WalkBehaviours.MoveToPlayer);
    }

    /// <summary>
    /// Chooses this floor's encounter in priority order: first-encounter gift, pending return, then
    /// an appearance check, otherwise a skip. An appearance happens for a second task, a successful
    /// EveliusChance roll, SkipCount at MaxSkipFloors, or mood at or below 0. Example: with
    /// MaxSkipFloors 3, three skipped floors leave SkipCount at 3 and the next floor must appear.
    /// </summary>
    public void PickBehaviour()
    {

        // Refreshed because the player character may have changed since Start.
        m_player = GameManager.Instance.Player;
        // With the GiveItem debug toggle off, the first-encounter gift is turned off permanently
        // in the settings.
        if (!m_eveliusSettings.DebugSettings.GiveItem)
        {
            m_eveliusSettings.FirstEncounter = false;
        }

        if (m_eveliusSettings.FirstEncounter)
        {
            EvGiveItem.GiveItem(this);
            m_eveliusSettings.FirstEncounter = false;
        }
        else if (m_eveliusSettings.ReturnType != EveliusSettings.ReturnTypes.None)
        {
            EvReturn.Return(this);
        }
        else if (m_secondTask || (UtilityFunctions.RollChance(m_eveliusSettings.EveliusChance) || m_eveliusSettings.SkipCount >= m_eveliusSettings.MaxSkipFloors || CurrentMood <= 0))
        {
            m_eveliusSettings.SkipCount = 0;
            // AnyMood requires its debug toggle, no second task, Random.value (0 to 1) at or below
            // AnyMoodChance, and a mood that does not map to Bad.
            if (!m_secondTask && m_eveliusSettings.DebugSettings.AnyMood && UnityEngine.Random.value <= m_eveliusSettings.AnyMoodChance
            && GetMood(CurrentMood) != EveliusMood.Bad)
            {
                EvAnyMood.AnyMood(this);
            }
            else
            {
                var mood = GetMood(CurrentMood);

                // Candidate actions with their weights. RandomMethod picks one by weight; if the
                // list stays empty it lowers the mood and runs PickBehaviour again. Example: a
                // Good mood of 6 with no enabled options drops to 5, which is Medium on the retry.
                var acts = new List<WeightedElement<Action>>();

                switch (mood)
                {
                    // Good mood offers up to three weighted options: a gift (only while the free
                    // pass lasts), small talk (not on a second task), and a task.
                    case EveliusMood.Good:
                        if (m_eveliusSettings.FreePass && m_eveliusSettings.DebugSettings.GiveItem)
                        {
                            acts.Add(new WeightedElement<Action>(
                                () => EvGiveItem.GiveItem(this),
                                m_eveliusSettings.GiveItemChance));
                        }
                        if (!m_secondTask)
                        {
                            if (m_eveliusSettings.DebugSettings.UniqueSmallTalk || m_eveliusSettings.DebugSettings.DynamicSmallTalk)
                            {
                                acts.Add(new WeightedElement<Action>(
                                () => EvSmalltalk.Smalltalk(this),
                                m_eveliusSettings.SmalltalkChance));
                            }
                        }
                         
                        if (m_eveliusSettings.DebugSettings.UniqueGiveTask || m_eveliusSettings.DebugSettings.DynamicGiveTask)
                        {
                            acts.Add(new WeightedElement<Action>(
                                () => EvTasks.Task(this),
                                m_eveliusSettings.GiveTaskChance));
                        }
                                
                        RandomMethod(acts);
                        break;
                    case EveliusMood.Medium:
                        // The first Medium encounter with DemandOffering enabled always demands an
                        // offering and ends both FirstBad and the free pass. Later Medium
                        // encounters choose among equally weighted options.
                        if (!m_secondTask && m_eveliusSettings.FirstBad && m_eveliusSettings.DebugSettings.DemandOffering)
                        {
                            EvMediumMood.DemandOffering(this);
                            m_eveliusSettings.FirstBad = false;
                            m_eveliusSettings.FreePass = false;
                        }
                        else
                        {
                            if (!m_secondTask && m_eveliusSettings.DebugSettings.DemandOffering)
                            { 
                                acts.Add(new WeightedElement<Action>(
                                    () => EvMediumMood.DemandOffering(this),
                                    1
                                    ));
                            }
                            if (!m_noReturn && !m_secondTask && m_eveliusSettings.DebugSettings.PoisonWithAnti)
                            {
                                acts.Add(new WeightedElement<Action>(
                                    () => EvMediumMood.PoisonPlayer(this, true),
                                    1
                                    ));
                            }

                            if (!m_secondTask && m_eveliusSettings.DebugSettings.Poison)
                                { 
                                acts.Add(new WeightedElement<Action>(
                                    () => EvMediumMood.PoisonPlayer(this, false),
                                    1
                                    ));
                            }
                            if (m_eveliusSettings.DebugSettings.SpawnMonsters)
                            {
                                acts.Add(new WeightedElement<Action>(
                                    () => EvMediumMood.SpawnMonsterBehaviour(this),
                                    1));
                            }
                            // BadMoodRemoved holds list positions, removed in order. Each RemoveAt
                            // shifts later entries down, so each value refers to the list as left
                            // by the earlier removals.
                            foreach (var act in m_eveliusSettings.BadMoodRemoved)
                            {
                                acts.RemoveAt(act);
                            }

                            RandomMethod(acts);
                        }
                        break;
                    // Bad mood always ends the free pass. Normally Evelius transforms and any
                    // interruption triggers an attack; on a second task it spawns monsters with no
                    // interruption handling.
                    case EveliusMood.Bad:
                        m_eveliusSettings.FreePass = false;
                        if (!m_secondTask)
                        {
                            InterruptionAction = () =>
                            {
                                StopCurrentDialogue();
                                AttackPlayer();
                            };

                            SetInterruptionEvent(InterruptionAction, false, false);
                            EvMediumMood.MonsterTransform(this);
                        }
                        else
                        {
                            SetInterruptionEvent(null, false, false, false);
                            EvMediumMood.SpawnMonsterBehaviour(this);
                        }
                        break;
                    // A mood outside 0–10 maps to None, so nothing is chosen this floor and the
                    // object stays.
                    default:
                        break;
                }
            }
        }
        else
        {
            // Skipped floor: the skip is counted, then Evelius and its interruption collider are
            // removed.
            m_eveliusSettings.SkipCount++;
            Destroy(gameObject);
            Destroy(m_interruptionCollider.gameObject);
            return;
        }
        // The per-floor drop happens after the choice, so the behaviour just chosen and the face
        // both used the mood before the drop.
        if (m_eveliusSettings.DropEachFloor)
        {
            CurrentMood--;
        }
    }

    /// <summary>
    /// Rebuilds the interruption collider's listeners around targetAction. Two handlers are always
    /// appended: destroy everything if Evelius is inactive, and hide the item wall. With
    /// useFreePass false, only an optional cloud listener is added. While a free pass remains, the
    /// action also uses up the pass and hides items held during the eat clip; with addBasic it then
    /// stops the current routine and turns Evelius into a cloud. With the pass gone and Evelius
    /// active, entering the collider plays a push instead.
    /// </summary>
    public void SetInterruptionEvent(Action targetAction, bool cloud = false, bool addBasic = true, bool useFreePass = true)
    {
        // Old listeners are cleared first so repeated calls do not stack handlers on the collider.
        m_interruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
        // Cleared here and set again only in the free-pass branch, so after the other branches
        // InterruptionAction stays null.
        InterruptionAction = null;

        targetAction += () =>
        {
            if (!m_active)
            {
                Destroy(gameObject);
                Destroy(m_interruptionCollider.gameObject);
            }
        };

        targetAction += () =>
        {
            m_itemWall.SetActive(false);
        };

        if (targetAction == null || !useFreePass)
        {
            // A non-interactive encounter that should turn into a cloud when the player walks
            // through the collider.
            if (cloud)
            {
                UnityEngine.Debug.Log("Non-Interactive Task. Evelius talks, Wanst listens... OR Reset.");
                m_interruptionCollider.OnTriggerEnterEvent.AddListener((x) =>
                {
                    TurnToCloud();
                });
            }
            return;
        }
        else if (m_eveliusSettings.FreePass & useFreePass)
        {
            UnityEngine.Debug.Log("Player still has a free pass.");

            if (useFreePass)
            {
                targetAction += () =>
                {
                    m_eveliusSettings.FreePass = false;
                };
                targetAction += () =>
                {
                    m_itemWall.SetActive(false);
                };
                targetAction += () =>
                {
                    // Compares the current layer-0 state with the eat clip, so an item being eaten
                    // disappears when the interruption lands mid-clip.
                    if (m_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == m_eatAnim)
                    {
                        var items = m_objectInHand.GetComponentsInChildren<Transform>();
                        foreach (var item in items)
                        {
                            item.gameObject.SetActive(false);
                        }
                    }
                };
            }
            if (addBasic)
            {
                targetAction += () =>
                {
                    if (m_currentRoutine != null)
                    {
                        StopCoroutine(m_currentRoutine);
                    }
                    // SnapEvent is fired by EveliusSnap. It starts following the player, detaches
                    // Evelius from the room, and makes the text box's DontFlipWithParent track
                    // this transform.
                    SnapEvent = () =>
                    {
                        m_cloudFollow = StartCoroutine(FollowPlayer());
                        transform.SetParent(null);
                        m_audioComponents.TextBox.transform.parent.GetComponent<DontFlipWithParent>().UpdateMode = true;
                        m_audioComponents.TextBox.transform.parent.GetComponent<DontFlipWithParent>().Object = transform;
                    };

                    if (useFreePass)
                    {
                        // The cloud transform waits for the lose-freepass clip to finish, through
                        // AfterLoseFreepassAnimation.
                        m_animator.SetTrigger(m_loseFreepass);
                        AfterLoseFreepassEvent += () => TurnToCloud();
                    }
                    else
                    {
                        TurnToCloud();
                    }
                    StartEveliusDialogue(() => { EndEveliusDialogue(); }, "interrupt");
                };
            }

            InterruptionAction = targetAction;
            // The composed action runs first, then m_interrupted is set so OnBecameInvisible will
            // not fire it again.
            m_interruptionCollider.OnTriggerEnterEvent.AddListener((x) =>
            {
                targetAction?.Invoke();
            });
            m_interruptionCollider.OnTriggerEnterEvent.AddListener((x) =>
            {
                m_interrupted = true;
            });
        }
        else if (!m_eveliusSettings.FreePass && useFreePass && m_active)
        {
            UnityEngine.Debug.Log("Player already used his free pass, so Evelius will push him away.");
            // Each entry sets the Push trigger and appends another reset handler to
            // AfterPushEvent.
            m_interruptionCollider.OnTriggerEnterEvent.AddListener((x) =>
            {
                UnityEngine.Debug.Log("Evelis pushes you back!");
                m_animator.SetTrigger(m_push);
                AfterPushEvent += () => { m_animator.ResetTrigger(m_push); };
            });
        }
        else
        {
            m_interruptionCollider.OnTriggerEnterEvent.AddListener((x) =>
            {
                targetAction?.Invoke();
            });
        }
    }

    /// <summary>
    /// Removes every listener and disables the collider's object. SetInterruptionEvent does not
    /// re-enable it.
    /// </summary>
    public void ClearInterruptionEvents()
    {
        m_interruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
        m_interruptionCollider.gameObject.SetActive(false);
    }

    /// <summary>
    /// Turns Evelius into a cloud that follows the player. If it is not a cloud yet, following is
    /// deferred to AfterSnapEvent so it starts when the snap clip ends; if it already is one,
    /// following starts at once through a throwaway local action.
    /// </summary>
    public void TurnToCloud()
    {
        m_itemWall.SetActive(false);
        m_damageCollider.enabled = false;
        if (!m_animator.GetBool(m_isCloud))
        {
                StartCloudRoutine(ref AfterSnapEvent);
        }
        else
        {
            Action a = () => { };
            StartCloudRoutine(ref a);
            a?.Invoke();
        }

        // The bool and trigger are set only on the first transformation, so repeat calls do not
        // replay the cloud animation.
        if (!m_animator.GetBool(m_isCloud))
        {
            m_animator.SetBool(m_isCloud, true);
            m_animator.SetTrigger(m_cloudTrigger);
        }
    }

    /// <summary>
    /// triggerAction is taken by ref because += creates a new delegate. Writing it back is what
    /// makes the handler land in the caller's field, such as AfterSnapEvent. This method also hooks
    /// door entry so the cloud jumps to the target door and restarts following.
    /// </summary>
    public void StartCloudRoutine(ref Action triggerAction)
    {
        triggerAction += () =>
        {
            m_cloudFollow = StartCoroutine(FollowPlayer());
            transform.SetParent(null);
            m_audioComponents.TextBox.transform.parent.GetComponent<DontFlipWithParent>().UpdateMode = true;
            m_audioComponents.TextBox.transform.parent.GetComponent<DontFlipWithParent>().Object = transform;
            m_animator.SetBool(m_isCloud, true);
        };

        PlayerEnterDoorHandler = (x) =>
        {
            Door enteredDoor = x;
            transform.position = enteredDoor.TargetDoor.transform.position;
            if (m_cloudFollow != null)
            {
                StopCoroutine(m_cloudFollow);
            }
            m_cloudFollow = StartCoroutine(FollowPlayer());
        };
        m_player.Actions.OnEnterDoor += PlayerEnterDoorHandler;

        // The cleanup lambda reads the field when it runs, so it removes whichever door handler is
        // current at that moment.
        CleanupEvent += () =>
        {
            m_player.Actions.OnEnterDoor -= PlayerEnterDoorHandler;
        };
    }

    /// <summary>
    /// Default response to an interruption: clears any pending return or demanded item, lowers the
    /// mood by 2, closes the choice window, stops the running dialogue and plays an "interrupt"
    /// line.
    /// </summary>
    private void StandardInterruptionHandler()
    {
        m_eveliusSettings.ReturnType = EveliusSettings.ReturnTypes.None;
        m_eveliusSettings.DemandedItem = null;
        CurrentMood -= 2;
        m_player.Components.InteractionWindow.CloseWindow();
        if (m_currentRoutine != null)
        {
            StopCoroutine(m_currentRoutine);
        }
        StartEveliusDialogue(() => { EndEveliusDialogue(); }, "interrupt");
    }

    /// <summary>
    /// Switches Evelius to hostile: turns off the walls, pushback, drop area and interruption
    /// handling, then sets the TransformHunter trigger. With startLine, a random
    /// "eveliushunter_attack" line plays before the trigger; without it the trigger fires at once.
    /// </summary>
    public void AttackPlayer(bool startLine = true)
    {
        UnityEngine.Debug.Log("Evelius Behaviour: AttackPlayer");
        m_damageCollider.enabled = false;
        m_itemWall.SetActive(false);
        m_safetyWall.SetActive(false);
        m_pushbackObject.SetActive(false);
        InterruptionAction = null;
        if (m_dropArea != null)
        { 
            m_dropArea.gameObject.SetActive(false);
        }
        m_interruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
        m_player.Components.DialogueManager.StopAllAudio();

        if (startLine)
        {
            StartCoroutine(m_player.Components.DialogueManager.PlayDialogueRoutine(() =>
            {
                EndEveliusDialogue(false, true);
                m_animator.SetTrigger(m_transformHunter);
            },
            m_audioComponents, GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("eveliushunter_attack", int.MaxValue, false), false, null, -1, -1, false));
        }
        else
        {
            EndEveliusDialogue(false, false);
            m_animator.SetTrigger(m_transformHunter);
        }
        // Any cloud-follow door handler is removed first, so only the hunter handler below stays
        // attached.
        m_player.Actions.OnEnterDoor -= PlayerEnterDoorHandler;
        // On the player's next door, a real hunter spawns and this object is destroyed, unless a
        // hunt is already active. The handler unsubscribes itself in both cases.
        PlayerEnterDoorHandler = (x) =>
        {
            if (!m_eveliusSettings.HuntPlayer && !EveliusHunter.OnTheHunt)
            {
                EndEveliusDialogue(false, true);

                SpawnHunter();

                m_player.Actions.OnEnterDoor -= PlayerEnterDoorHandler;
                m_animator.ResetTrigger(m_transformHunter);
                Destroy(gameObject);
            }
            else
            {
                m_player.Actions.OnEnterDoor -= PlayerEnterDoorHandler;
            }
        };
        m_player.Actions.OnEnterDoor += PlayerEnterDoorHandler;
    }

    /// <summary>
    /// Runs at the end of the frame, after DropItem has parented the copy. It switches the item's
    /// animator to its picked-up, off-ground state and fires OnDropEvent with false.
    /// </summary>
    private IEnumerator PickupAnimatorStuff(PickupItem dropped)
    {
        yield return new WaitForEndOfFrame();
        if (dropped.Animator != null)
        {
            var pickupParam = Animator.StringToHash("pickup");
            var groundBool = Animator.StringToHash("groundBool");
            dropped.Animator.SetTrigger(pickupParam);
            // Warnings are muted around SetBool so an item animator without that parameter does
            // not log one.
            dropped.Animator.logWarnings = false;
            dropped.Animator.SetBool(groundBool, false);
            dropped.Animator.logWarnings = true;
        }
        dropped.OnDropEvent?.Invoke(false);
    }

    /// <summary>
    /// Spawns a copy of item in Evelius's hand and plays either the give-item clip (leaving Evelius
    /// a cloud) or the drop clip. The copy is kinematic so it stays in the hand until something
    /// releases it.
    /// </summary>
    public PickupItem DropItem(PickupItem item, bool intoCloud = false)
    {
        if (intoCloud)
        {
            m_animator.SetTrigger(m_giveItem);
            m_animator.SetBool(m_isCloud, true);
        }
        else
        {
            m_animator.SetTrigger(m_dropItem);
        }
        var dropped = Instantiate(item);
        // Offset and rotation are set while the copy has no parent. SetParent with
        // worldPositionStays false then keeps them as local values, so the item's own EveliusDrop
        // settings place it relative to the hand.
        dropped.transform.localPosition = dropped.ItemWeapon.EveliusDropOffset;

        var rot = dropped.transform.localRotation.eulerAngles;
        rot.z = dropped.ItemWeapon.EveliusDropRotation;
        dropped.transform.localRotation = Quaternion.Euler(rot);
        dropped.transform.SetParent(m_objectInHand.transform, false);
        dropped.DroppedAsLoot = true;
        dropped.FirstTimeGrounded = true;
        dropped.Rigidbody.isKinematic = true;
        dropped.SetStartsKinematic(false);
        StartCoroutine(PickupAnimatorStuff(dropped));
        return dropped;
    }

    /// <summary>
    /// Same placement as DropItem but using the throw offset and rotation and the ThrowBall
    /// trigger. ThrowObject later releases and launches it.
    /// </summary>
    public void ThrowItem(PickupItem item)
    {
        m_animator.SetTrigger(m_throwBall);
        var dropped = Instantiate(item);
        dropped.transform.localPosition = dropped.ItemWeapon.EveliusThrowOffset;

        var rot = dropped.transform.localRotation.eulerAngles;
        rot.z = dropped.ItemWeapon.EveliusThrowRotation;
        dropped.transform.localRotation = Quaternion.Euler(rot);
        dropped.transform.SetParent(m_objectInHand.transform, false);
        dropped.DroppedAsLoot = true;
        dropped.FirstTimeGrounded = true;
        dropped.Rigidbody.isKinematic = true;
        dropped.SetStartsKinematic(false);
    }

    /// <summary>
    /// Spawns monsters through hunter clouds; each monster appears when its cloud fires
    /// OnEventFired and is registered with CombatManager. In multiple mode, every non-Gap element
    /// after the first element holding a PuzzlePortculis gets a cloud. If no such element exists,
    /// each element gets one by chance. Otherwise a single cloud appears at Evelius's own element.
    /// </summary>
    public void SpawnMonsters(bool multiple = true)
    {
        var monsterPrefab = GameManager.Instance.EnemyLibrary.GetMonsterBySegment(GameManager.Instance.CurrentRoom.TowerSegment);

        if (multiple)
        {
            var buzzsawFound = false;
            foreach (var element in GameManager.Instance.CurrentRoom.LevelElements)
            {
                if (!buzzsawFound && element.GetComponentInChildren<PuzzlePortculis>() != null)
                {
                    buzzsawFound = true;
                    continue;
                }
                if (buzzsawFound && !element.ElementType.HasFlag(LevelElementType.Gap))
                {
                    var cloud = Instantiate(m_hunterCloud, element.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                    cloud.OnEventFired += () =>
                    {
                        var monster = Instantiate(monsterPrefab, element.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                        CombatManager.AddEnemy(monster, false);
                        monster.Components.ColorReplacer.ClearFX();
                    };
                }

            }
            if (!buzzsawFound)
            {
                foreach (var element in GameManager.Instance.CurrentRoom.LevelElements)
                {
                    // Random.Range with ints excludes the upper bound, so values run 0–100.
                    // Example: MonsterChance 30 accepts 0–30, 31 of 101 values, about 31%.
                    if (UnityEngine.Random.Range(0, 101) <= m_eveliusSettings.MonsterChance)
                    {
                        var cloud = Instantiate(m_hunterCloud, element.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                        cloud.OnEventFired += () =>
                        {
                            var monster = Instantiate(monsterPrefab, element.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                            CombatManager.AddEnemy(monster, false);
                            monster.Components.ColorReplacer.ClearFX();
                        };
                    }
                }
            }
        }
        else
        {
            var cloud = Instantiate(m_hunterCloud, m_parentElement.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
            cloud.OnEventFired += () =>
            {
                var monster = Instantiate(monsterPrefab, m_parentElement.transform.position + Vector3.up, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
                CombatManager.AddEnemy(monster, false);
                monster.Components.ColorReplacer.ClearFX();
            };
        }

    }

    /// <summary>
    /// Replaces the planned behaviour when the player is the Monster character. Evelius only
    /// small-talks, turns into a cloud if the player walks through, and disappears at the end.
    /// </summary>
    private void MonsterDialogue()
    {
        UnityEngine.Debug.Log("Evelius Behaviour: MonsterDialogue");
        AppearState = StartState.Regular;
        EveliusBehaviour = () =>
        {
            SetInterruptionEvent(null,true,true,false);

            StartEveliusDialogue(() => { EndEveliusDialogue(); m_animator.SetTrigger(m_disappearParam); }, "smalltalk");
        };
    }

    /// <summary>
    /// Reaction to damage, ignored while inactive. Example with AttackCount 0 at Start: the first
    /// hit raises it to 1 and runs the full reaction below. Any later hit in this encounter finds 1
    /// &gt; 0 and only plays the attacked clip, then ends the dialogue without leaving.
    /// </summary>
    private void GetHit()
    {
        if (!m_active)
            return;
        m_animator.SetTrigger(m_attacked);

        if (m_eveliusSettings.AttackCount > m_internalAttackCount)
        {
            m_damageCollider.enabled = false;
            // The handler removes itself before running, so it fires only for the next attacked
            // clip.
            Action AfterAttackHandler = null;
            AfterAttackHandler = () =>
            {
                AfterAttackedEvent -= AfterAttackHandler;
                EndEveliusDialogue(true, false);
            };
            AfterAttackedEvent += AfterAttackHandler;
        }
        else
        {
            m_eveliusSettings.AttackCount++;

            // Held or dropped items are frozen in the hand, then EnableRigidbody releases one into
            // the room.
            ReparentObjectInHand();
            var items = m_objectInHand.GetComponentsInChildren<PickupItem>();
            foreach (var item in items)
            {
                item.EnablePickup = true;
                var rb = item.GetComponentInChildren<Rigidbody2D>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                    rb.velocity = Vector2.zero;
                    rb.angularVelocity = 0f;
                }

                item.transform.SetParent(m_objectInHand.transform);
                item.transform.localPosition = Vector3.zero;
            }
            EnableRigidbody();

            m_player.Components.DialogueManager.StopAllAudio();
            Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
            m_eveliusSettings.ReturnType = EveliusSettings.ReturnTypes.None;
            m_eveliusSettings.DemandedItem = null;
            ItemWall.SetActive(false);
            m_damageCollider.enabled = false;

            if (m_dropArea != null)
            {
                Destroy(m_dropArea.gameObject);
            }

            // Stops every coroutine owned by this object, including cloud following and
            // auto-shrug. Dialogue coroutines run on the player and are not affected.
            StopAllCoroutines();
            m_damageCollider.enabled = false;

            // A hit while the free pass remains spends it and removes the interruption collider.
            // After the attacked clip, Evelius attacks if it was already hit before or the
            // lifetime count reached 3; otherwise it scolds the player, lowers the mood by 2 and
            // marks the next hit as an attack.
            if (m_eveliusSettings.FreePass)
            {
                m_eveliusSettings.FreePass = false;

                m_interruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
                Destroy(m_interruptionCollider.gameObject);

                Action AfterAttackHandler = null;
                AfterAttackHandler = () =>
                {
                    AfterAttackedEvent -= AfterAttackHandler;
                    { 
                        m_damageCollider.enabled = true;

                        if (m_attackOnHit || m_eveliusSettings.AttackCount >= 3)
                        { 
                            AttackPlayer();
                        }
                        else
                        {
                            m_attackOnHit = true;

                            CurrentMood -= 2;

                            StartEveliusDialogue(() => { EndEveliusDialogue(); }, "attacked");
                        }
                    }
                };
                AfterAttackedEvent += AfterAttackHandler;
                return;
            }
            // With no free pass left, a first hit turns Evelius hostile straight away.
            AttackPlayer();
        }
    }

    public void ResetItemArea()
    {
        // Clears the drop area's demand, companion list and corpse-eating flag.
        m_dropArea.DemandedItemName = null;
        m_dropArea.OnlyPickCorrect = transform;
        m_dropArea.CompanionList = null;
        m_dropArea.EatCorpses = false;
    }

    /// <summary>
    /// Turns on the drop area to wait for an offering. When the demanded item arrives (or any item,
    /// when neither onlyPickCorrect nor itemList is set), the area closes, onDrop runs, and the key
    /// + "_drop" line plays before the eat clip. Leaving instead plays key + "_leave" and runs
    /// fail. afterEat is appended to AfterEatEvent and stays there.
    /// </summary>
    public void ItemAreaMethod(PickupItem demandedItem, string key, Action onDrop = null, Action afterEat = null, Action fail = null, bool onlyPickCorrect = true, bool enableArea = true, bool generic = false, List<PickupItem> itemList = null, bool eatCorpses = false)
    {
        m_dropArea.DemandedItemName = demandedItem;
        m_dropArea.OnlyPickCorrect = onlyPickCorrect;
        m_dropArea.CompanionList = itemList;
        m_dropArea.EatCorpses = eatCorpses;


        AfterEatEvent += afterEat;
        var OnDroppedCorrect = new Action(() =>
        {
            m_droppedTemp = m_dropArea.DroppedItem;
            m_dropArea.gameObject.SetActive(false);
            onDrop?.Invoke();
            StartEveliusDialogue(() =>
            {
                m_animator.SetTrigger(m_eatItem);
                SetInterruptionEvent(null);
                EndEveliusDialogue(false);
            }, key + "_drop", generic);
        });

        // An item already in the area is accepted at once, so the player does not need to drop it
        // again.
        if (m_dropArea.DroppedItem == demandedItem)
        {
            OnDroppedCorrect?.Invoke();
        }

        m_dropArea.OnCorrectItemDropped.AddListener(() =>
        {
            OnDroppedCorrect?.Invoke();
        });

        if (!onlyPickCorrect && itemList == null)
        {
            var OnDroppedAny = new Action(() =>
            {
                m_droppedTemp = m_dropArea.DroppedItem;
                m_dropArea.gameObject.SetActive(false);
                onDrop?.Invoke();
                StartEveliusDialogue(() =>
                { m_animator.SetTrigger(m_eatItem); EndEveliusDialogue(false); }, key + "_drop", generic);
            });

            // Any item already lying in the area counts immediately; otherwise the wrong-item
            // event is used as the acceptance signal.
            if (m_dropArea.ItemsInArea.Count > 0)
            {
                OnDroppedAny?.Invoke();
            }
            else
            {
                m_dropArea.OnWrongItemDropped.AddListener(() =>
                {
                    OnDroppedAny?.Invoke();
                });
            }
        }
        if (enableArea && m_dropArea != null)
        {
            m_dropArea.gameObject.SetActive(true);
        }

        InterruptionAction = () =>
        {
            m_dropArea.gameObject.SetActive(false);
            StopCurrentDialogue();
            StartEveliusDialogue(() =>
            {
                fail?.Invoke(); EndEveliusDialogue();
            }, key + "_leave", generic);
        };

        // addBasic is false, so an interruption here does not turn Evelius into a cloud; it only
        // plays the leave line.
        SetInterruptionEvent(InterruptionAction, false, false);
    }

    /// <summary>
    /// Moves Evelius toward a point 1.5 units above the player, and only while farther than 2 units
    /// away. It faces the player by setting scale.x to 1 when to the player's right and −1
    /// otherwise. Each frame it starts a fresh copy of itself while the Evelius dialogue is
    /// current; once that ends it calls EndEveliusDialogue without disappearing.
    /// </summary>
    IEnumerator FollowPlayer()
    {
        var cloudPos = m_player.transform.position + Vector3.up * 1.5f;
        if (Vector3.Distance(transform.position, cloudPos) > 2)
        {
            // Example: CloudSpeed 4 at 60 fps moves about 0.067 units per frame.
            transform.position = Vector2.MoveTowards(transform.position, cloudPos, m_eveliusSettings.CloudSpeed * Time.deltaTime);
            transform.localScale = new Vector3(transform.position.x > m_player.transform.position.x ? 1: -1,1,1);
        }
        yield return null;
        if (m_player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Evelius)
        {
            m_cloudFollow = StartCoroutine(FollowPlayer());
        }
        else
        {
            EndEveliusDialogue(false);
        }
    }

    /// <summary>
    /// Marks the dialogue as Evelius's and runs it on the player object. Because of that, stopping
    /// this object's coroutines, or destroying it, does not cut the line short.
    /// </summary>
    public void StartEveliusDialogue(Action targetAction, string suffix = "", bool generic = false, PickupItem item = null, string[] keys = null)
    {
        m_player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Evelius;
        Player.CurrentPlayer.StartCoroutine(EveliusDialogueRoutine(targetAction, m_audioComponents, suffix, generic, item, keys));
    }

    /// <summary>
    /// Plays suffix + startString, then opens a yes/no/shrug window and starts the auto-shrug
    /// timer. The first callback leads to a and the "_negative" line, the shrug to s and
    /// "_neutral", the third callback to d and "_positive". The instant flags run the callback
    /// before the reply line instead of after it. The end and disappear flags decide whether
    /// EndEveliusDialogue runs and whether Evelius leaves.
    /// </summary>
    public void StartInteractiveDialogue(Action a, Action s, Action d, string suffix, string startString = "_start", bool generic = false, PickupItem item = null, bool leaveIsShrug = true
        , bool instantA = false, bool instantS = false, bool instantD = false,
        bool endA = true, bool endS = true, bool endD = true,
        string suffixA = "", string suffixS = "", string suffixD = "",
        string overrideA = "", string overrideS = "", string overrideD = "",
        bool disappearA = true, bool disappearS = true, bool disappearD = true)
    {

        StartEveliusDialogue(() =>
        {
            Action onShrug = () =>
            {
                if (instantS)
                {
                    s?.Invoke();

                }
                // Example: suffix "task" with no override and no suffixS gives "task_neutral";
                // overrideS "alt" with suffixS "_2" gives "alt_neutral_2".
                var neutralSuffix = (string.IsNullOrEmpty(overrideS) ? suffix : overrideS) + "_neutral" + suffixS;
                // Every answer stops the auto-shrug timer, so a manual choice is not followed by a
                // second, automatic one.
                if (m_autoShrug != null)
                {
                    StopCoroutine(m_autoShrug);
                }
                // The neutral answer re-wires the interruption with no action of its own, leaving
                // only the cleanup handlers and any free-pass handling.
                SetInterruptionEvent(null, false, true, true);
                StartEveliusDialogue(() =>
                {
                    if (!instantS)
                        s?.Invoke();
                    if (endS)
                    {
                        EndEveliusDialogue(disappearS);
                    }
                }, neutralSuffix);
            };
            m_autoShrug = StartCoroutine(AutoShrug(m_autoShrugDelay, onShrug));
            GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(() =>
            {
                    if (instantA)
                    {
                        a?.Invoke();
                    }
                    var negativeSuffix = (string.IsNullOrEmpty(overrideA) ? suffix : overrideA) + "_negative" + suffixA;
                    if (m_autoShrug != null)
                    {
                        StopCoroutine(m_autoShrug);
                    }
                    StartEveliusDialogue(() =>
                   {
                       if (!instantA)
                           a?.Invoke();

                       if (endA)
                       {
                           EndEveliusDialogue(disappearA);
                       }
                   }, negativeSuffix);
               }, onShrug, () =>
               {
                    if (instantD)
                   {
                       d?.Invoke();
                   }
                   var positiveSuffix = (string.IsNullOrEmpty(overrideD) ? suffix : overrideD) + "_positive" + suffixD;
                   if (m_autoShrug != null)
                   {
                       StopCoroutine(m_autoShrug);
                   }
                    StartEveliusDialogue(() =>
                   {
                       if (!instantD)
                           d?.Invoke();
                       if (endD)
                       {
                           EndEveliusDialogue(disappearD);
                       }
                   }, positiveSuffix);
               }, TalkState.YesNoShrug);
        }, suffix + startString, generic, item);
    }

    /// <summary>
    /// Cancels the pending auto-shrug and closes the choice window without running any answer.
    /// </summary>
    public void StopInteractiveDialogue()
    {
        if (m_autoShrug != null)
        {
            StopCoroutine(m_autoShrug);
        }

        GameManager.Instance.Player.Components.InteractionWindow.CloseWindow();
    }

    /// <summary>
    /// Finishes the encounter. With disappear, Evelius plays its leave animation, runs cleanup,
    /// makes the eaten or dropped item pickable, resets dialogue state, clears interruption
    /// listeners and saves the mood. The hunter path does the same cleanup without the leave
    /// animation or the mood save.
    /// </summary>
    public void EndEveliusDialogue(bool disappear = true, bool hunter = false)
    {
        // Refreshed because the player character may have changed during the encounter.
        m_player = GameManager.Instance.Player;
        m_player.Stats.ResetFollowAfterDialouge();
        if (disappear)
        {
            AppearAnimation(false);
            CleanupEvent?.Invoke();
            if (m_dropArea != null && m_droppedTemp != null)
            {
                m_droppedTemp.EnablePickup = true;
            }
            m_player.Components.DialogueManager.ResetCurrentDialogue();
            m_player.Components.InteractionWindow.CloseWindow();
            m_animator.SetTrigger(m_disappearParam);
            m_interruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();

            if (GameManager.Instance)
            {
                // Example: a working mood of −3 is saved as 0, and 12 as 10.
                GameManager.Instance.EveliusMood = Mathf.Clamp(CurrentMood, 0, 10);
            }
        }
        if (hunter)
        {
            CleanupEvent?.Invoke();
            if (m_dropArea != null && m_droppedTemp != null)
            {
                m_droppedTemp.EnablePickup = true;
            }
            m_player.Components.DialogueManager.ResetCurrentDialogue();
            m_player.Components.InteractionWindow.CloseWindow();
            m_interruptionCollider.OnTriggerEnterEvent.RemoveAllListeners();
        }
    }

    /// <summary>
    /// Releases the dialogue manager and closes the window without playing the leave animation.
    /// </summary>
    public void StopCurrentDialogue()
    {
        m_player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
        m_player.Components.DialogueManager.DialoguePartner = null;
        m_player.Components.InteractionWindow.CloseWindow();
    }

    /// <summary>
    /// Closes the choice window after the delay and then gives the shrug answer.
    /// </summary>
    private IEnumerator AutoShrug(float delay, Action shrug)
    {
        yield return UtilityFunctions.Wait(delay);
        Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
        shrug?.Invoke();
    }

    /// <summary>
    /// Stops the running Evelius dialogue on the player object, where it was started.
    /// </summary>
    public void EndCurrentDialogueRoutine()
    {
        if (m_currentRoutine != null)
        {
            Player.CurrentPlayer.StopCoroutine(m_currentRoutine);
        }
    }

    /// <summary>
    /// The Dialogue Routine for general Evelius things, in combination with the Dialoguemanager.
    /// </summary>
    private IEnumerator EveliusDialogueRoutine(Action targetAction, CharacterAudioComponents npc, string suffix = "", bool generic = false, PickupItem item = null, string[] keys = null)
    {
        // Any previous Evelius dialogue is stopped first, so only one plays at a time and
        // m_currentRoutine always refers to the latest.
        m_player.Components.DialogueManager.PartnerComponents = npc;
        if (m_currentRoutine != null)
        {
            Player.CurrentPlayer.StopCoroutine(m_currentRoutine);
        }

        if (keys == null)
        {
            // Yielding the started Coroutine makes this routine wait until the dialogue, and its
            // completion callback, have finished.
            yield return m_currentRoutine = Player.CurrentPlayer.StartCoroutine(m_player.Components.DialogueManager.PlayDialogueRoutine(targetAction, npc, GetEveliusKeys(suffix, generic, item), false, null, -1, -1, true));
        }
        else
        {
            yield return m_currentRoutine = Player.CurrentPlayer.StartCoroutine(m_player.Components.DialogueManager.PlayDialogueRoutine(targetAction, npc, keys, false, null, -1, -1, true));
        }
    }

    /// <summary>
    /// Builds the lookup prefix "{player character}_evelius_{suffix}". Example: suffix "interrupt"
    /// becomes "&lt;character&gt;_evelius_interrupt". The dialogue keys come from a random set
    /// under that prefix, narrowed by generic and item.
    /// </summary>
    public static string[] GetEveliusKeys(string suffix = "", bool generic = false, PickupItem item = null)
    {
        var characterName = "evelius";
        var characterKey = GameManager.Instance.Player.CharacterName.ToString();
        return GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"{characterKey}_{characterName}_{suffix}",
                int.MaxValue, generic, item);
    }

    /// <summary>
    /// Hides every face part and Salsa component, then turns on the parts listed for the mood's
    /// band. These bands differ from GetMood's: mood 6 shows band 2 while GetMood calls it Good,
    /// and mood 5 shows band 2 while GetMood calls it Medium.
    /// </summary>
    private void SetEveliusFace(int mood)
    {
        foreach (var face in m_moodFaces)
        {
            face.SetActive(false);
        }

        foreach (var mouth in m_moodMouths)
        {
            mouth.SetActive(false);
        }

        foreach (var eye in m_moodEyes)
        {
            eye.SetActive(false);
        }

        foreach (var salsa in m_moodSalsa)
        {
            salsa.enabled = false;
        }

        // Moods outside 0–10 keep index 0, the band used for 9–10.
        var index = 0;
        switch (mood)
        {
            case 9:
            case 10:
                index = 0;
                break;
            case 7:
            case 8:
                index = 1;
                break;
            case 5:
            case 6:
                index = 2;
                break;
            case 2:
            case 3:
            case 4:
                index = 3;
                break;
            case 0:
            case 1:
                index = 4;
                break;
            default:
                break;
        }
        var currentFace = m_moodIndex[index];

        m_moodFaces[currentFace.FaceIndex].SetActive(true);
        m_moodEyes[currentFace.EyeIndex].SetActive(true);
        m_moodMouths[currentFace.MouthIndex].SetActive(true);
        m_moodSalsa[currentFace.SalsaIndex].enabled = true;
        // The enabled Salsa is also handed to the audio animator so it uses the same one.
        m_audioComponents.Animator.Salsa = m_moodSalsa[currentFace.SalsaIndex];
    }

/// <summary>
/// Uniform pick among plain actions; it returns the chosen index. With no actions it lowers the
/// mood, picks again, and returns −1.
/// </summary>
public int RandomMethod(List<Action> actions)
{
if (actions.Count > 0)
{
    int num = UnityEngine.Random.Range(0, actions.Count);
    actions[num]?.Invoke();
    return num;
}
else
{
    CurrentMood--;
    PickBehaviour();
    return -1;
}
}

    public enum DemandedReturn
    {
        Correct,
        Wrong,
        Better
    }

    /// <summary>
    /// Bands returned by GetMood; None stands for a value outside 0–10.
    /// </summary>
    public enum EveliusMood
    {
        None,
        Good,
        Medium,
        Bad
    }

    /// <summary>
    /// Serialized per-band choice of face, mouth, eye and Salsa indices, stored in m_moodIndex.
    /// </summary>
    [Serializable]
    private struct EveliusFace
{
    [SerializeField] private int m_faceIndex;

    [SerializeField] private int m_mouthIndex;

    [SerializeField] private int m_eyeIndex;

    [SerializeField] private int m_salsaIndex;

    public int FaceIndex { get => m_faceIndex; set => m_faceIndex = value; }
    public int MouthIndex { get => m_mouthIndex; set => m_mouthIndex = value; }
    public int EyeIndex { get => m_eyeIndex; set => m_eyeIndex = value; }
    public int SalsaIndex { get => m_salsaIndex; set => m_salsaIndex = value; }
}

    /// <summary>
    /// Maps mood to behaviour bands: 6–10 Good, 2–5 Medium, 0–1 Bad, anything else None.
    /// </summary>
    public static EveliusMood GetMood(int mood)
    {
        switch (mood)
        {
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
                return EveliusMood.Good;
            case 2:
            case 3:
            case 4:
            case 5:
                return EveliusMood.Medium;
            case 0:
            case 1:
                return EveliusMood.Bad;
            default:
                return EveliusMood.None;
        }
    }
    /// <summary>
    /// Weighted pick used by PickBehaviour. An empty list lowers the mood and runs PickBehaviour
    /// again, which lowers it once more if DropEachFloor is set.
    /// </summary>
    private void RandomMethod(List<WeightedElement<Action>> actions)
    {
        if (actions.Count > 0)
        {
            var index = WeightedElement<Action>.GetRandomElement(actions);
            index?.Invoke();
        }
        else
        {
            CurrentMood--;
            PickBehaviour();
        }
    }

    /// <summary>
    /// Shows or hides Evelius and sets m_active to match. The damage collider is enabled at once
    /// and again after the appear clip. Those handlers pile up on AfterAppearEvent with each call,
    /// and Cloud then turns the collider off. Appearing also enables the fog effector and the
    /// camera snap; hiding disables damage and releases the camera.
    /// </summary>
    public void AppearAnimation(bool appear, bool enableDamage = true)
    {
        m_active = appear;
        m_damageCollider.enabled = enableDamage;
        AfterAppearEvent += () =>
        {
            m_damageCollider.enabled = enableDamage;
        };

        if (appear)
        {
            m_eveliusFogEffector.SetActive(true);
            if (FogSystem.Instance != null)
            {
                FogSystem.Instance.AddEveliusEffector(m_eveliusFogEffector);
            }

            switch (m_appearState)
            {
                case StartState.Regular:
                    m_animator.SetTrigger(m_appearParam);
                    AfterAppearEvent += () =>
                    {
                        m_damageCollider.enabled = enableDamage;
                    };
                    break;
                case StartState.Cloud:
                    m_animator.SetTrigger(m_appearCloudParam);
                    m_animator.SetBool(m_isCloud, true);
                    m_damageCollider.enabled = false;
                    break;
                case StartState.TwoChests:
                    // TwoChests plays only the fog and keeps the drop area hidden.
                    m_animator.SetTrigger(m_fogOnly);
                    DropArea.gameObject.SetActive(false);
                    break;
                case StartState.FromChest:
                    m_animator.SetTrigger(m_appearFromChest);
                    AfterAppearEvent += () =>
                    {
                        m_damageCollider.enabled = enableDamage;
                    };
                    break;
                case StartState.GiveItem: break;
                case StartState.Sleeping: 
                    break;
                default: break;
            }

            // TwoChests and Sleeping leave the player's dialogue state alone, so no Evelius
            // dialogue is marked current yet.
            if (m_appearState != StartState.TwoChests && m_appearState != StartState.Sleeping)
            {
                m_player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Evelius;
            }
            if (m_cameraSnap)
            {
                m_cameraSnap.EnableCamera();
            }
        }
        else
        {
            if (m_damageCollider)
            {
                m_damageCollider.enabled = false;
            }
            if (m_cameraSnap)
            {
                m_cameraSnap.ReleaseCamera(true);
            }
        }
    }

    /// <summary>
    /// Appears, waits m_startDelay, then runs the planned behaviour. For the Monster character that
    /// behaviour is replaced with MonsterDialogue. TwoChests appears with damage off.
    /// </summary>
    private IEnumerator AppearRoutine()
    {
        AppearAnimation(true, m_appearState != StartState.TwoChests);
        yield return StartCoroutine(UtilityFunctions.Wait(m_startDelay, null));
        if (m_player.CharacterName == LocaDatabase.Characters.Monster)
        {
            MonsterDialogue();
        }
        EveliusBehaviour?.Invoke();
    }

    /// <summary>
    /// Seeing the player transform while active plays the "evelius_see_transformation" line and
    /// then attacks without the usual attack line. Nothing happens once m_transformedPlayer is set.
    /// </summary>
    public void TransformReaction(TransformTo character)
    {
        if (m_transformedPlayer || !m_active)
            return;
        m_player = GameManager.Instance.Player;

        var dialogue = m_player.Components.DialogueManager;
        StartCoroutine(dialogue.PlayDialogueRoutine(
            () => { AttackPlayer(false); },
            m_audioComponents,
            GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(new List<string> { "evelius_see_transformation" }, int.MaxValue, false, null),
            false, null, -1, -1, false));
    }

    /// <summary>
    /// Only wakes a sleeping Evelius; when already awake it returns. The position argument is not
    /// read.
    /// </summary>
    public void HonkReaction(Vector3 pos)
    {
        if (m_awake)
        {
            return;
        }
        m_awake = true;
        m_animator.SetTrigger(m_wakeUp);
        UnityEngine.Debug.Log("Evelius wakes up!");
    }

    /// <summary>
    /// The null check uses Unity's overloaded comparison, which is true for a destroyed object, so
    /// StopAllCoroutines is skipped on a destroyed object. Both hunt flags are set so later Evelius
    /// instances remove themselves in Start.
    /// </summary>
    public void SpawnHunter()
    {
        if (this != null)
        { 
        StopAllCoroutines();
        }
        Instantiate(m_eveliusSettings.HunterPrefab, transform.position, Quaternion.identity);
        m_eveliusSettings.HuntPlayer = true;
        EveliusHunter.OnTheHunt = true;
    }

    /// <summary>
    /// Freezes dropped items and moves them into the hand at its origin. With EatMultiple off, only
    /// the area's current DroppedItem is moved, and only if something was dropped; otherwise every
    /// item in the area is moved.
    /// </summary>
    public void ReparentObjectInHand()
    {
        if (!m_dropArea.EatMultiple && m_droppedTemp != null)
        {
            var rbDropped = m_droppedTemp.GetComponentInChildren<Rigidbody2D>();
            if (rbDropped != null)
            {
                rbDropped.isKinematic = true;
                rbDropped.velocity = Vector2.zero;
                rbDropped.angularVelocity = 0f;
            }
            if (m_dropArea.DroppedItem != null)
            {
                m_dropArea.DroppedItem.transform.SetParent(m_objectInHand.transform);
                m_dropArea.DroppedItem.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            foreach (var dropped in m_dropArea.ItemsInArea)
            {
                var rbItem = dropped.GetComponentInChildren<Rigidbody2D>();
                if (rbItem != null)
                {
                    rbItem.isKinematic = true;
                    rbItem.velocity = Vector2.zero;
                    rbItem.angularVelocity = 0f;
                }
                dropped.transform.SetParent(m_objectInHand.transform);
                dropped.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Freezes the dropped item and moves it onto the table's eat object. EatItemOnTable later
    /// destroys that object.
    /// </summary>
    public void ReparentObjectOnTable()
    {
        if (m_droppedTemp == null)
            return;
        var rbDropped = m_droppedTemp.GetComponentInChildren<Rigidbody2D>();
        if (rbDropped != null)
        {
            rbDropped.isKinematic = true;
            rbDropped.velocity = Vector2.zero;
            rbDropped.angularVelocity = 0f;
        }
        m_dropArea.DroppedItem.transform.SetParent(m_tableEatObject.transform);

    }

    /// <summary>
    /// Releases the first rigidbody and the first pickup in the hand. The pickup is reparented to
    /// the room so it stays behind when Evelius moves or is destroyed.
    /// </summary>
    public void EnableRigidbody()
    {
        var rb = m_objectInHand.GetComponentInChildren<Rigidbody2D>();
        if (rb != null)
        {
            rb.isKinematic = false;
        }
        var pickup = m_objectInHand.GetComponentInChildren<PickupItem>();
        if(pickup != null)
        {
            pickup.gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
        }
    }

    /// <summary>
    /// Launches the held item. The impulse is direction × 10 × mass, so the velocity change does
    /// not depend on mass. Example: parent scale.x 1 gives direction (−1, 1) and a velocity change
    /// of (−10, 10). The drop area is then re-enabled so the item can be offered again.
    /// </summary>
    public void ThrowObject()
    {
        var rb = m_objectInHand.GetComponentInChildren<Rigidbody2D>();
        if (rb)
        {
            rb.isKinematic = false;

            m_objectInHand.GetComponentInChildren<PickupItem>().gameObject.transform.SetParent(GameManager.Instance.CurrentRoom.transform);

            var forceDir = new Vector2(m_parentElement.transform.localScale.x * -1, 1);

            rb.AddForce(forceDir * 10 * rb.mass, ForceMode2D.Impulse);
        }
        var wasDropped = m_objectInHand.GetComponentInChildren<PickupItem>();
        if (wasDropped)
        {
            wasDropped.DroppedAsLoot = true;
        }
        m_dropArea.gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays the eat effect from the hand's first child, which must exist, then destroys every
    /// pickup in the hand.
    /// </summary>
    public void EatItem()
    {
        FXManager.Instance.ItemImpactFX.PlayEatFXAt(mouthPosition, m_objectInHand.transform.GetChild(0).gameObject);
        var pickups = m_objectInHand.GetComponentsInChildren<PickupItem>();
        foreach (var pickup in pickups)
        {
            Destroy(pickup.gameObject);
        }
    }

    /// <summary>
    /// Plays the effect from the table object's first child, runs EatItemEvent, then destroys the
    /// whole table eat object, so this works once per encounter.
    /// </summary>
    public void EatItemOnTable()
    {
        FXManager.Instance.ItemImpactFX.PlayEatFXAt(mouthPosition, m_tableEatObject.transform.GetChild(0).gameObject);
        EatItemEvent?.Invoke();
        Destroy(m_tableEatObject);
    }

    /// <summary>
    /// Poisons the player for PoisonDuration from the settings.
    /// </summary>
    public void AddPoisonStatus()
    {
        GameManager.Instance.Player.StatusEffects.AddStatusEffect(Status.Poisoned, m_eveliusSettings.PoisonDuration);
    }

    /// <summary>
    /// This and the following relays only invoke their Action fields. None of them clears its
    /// field, so handlers stay for later clips unless they unsubscribe themselves.
    /// </summary>
    public void AfterLoseFreepassAnimation()
    {
        AfterLoseFreepassEvent?.Invoke();
    }

    public void AfterGiftAnimation()
    {
        AfterGiftEvent?.Invoke();
    }

    public void AfterPushAnimation()
    {
        AfterPushEvent?.Invoke();
    }

    public void AfterAppearAnimation()
    {
        AfterAppearEvent?.Invoke();
    }

    public void AfterDropAnimation()
    {
        AfterDropEvent?.Invoke();
    }

    public void AfterEatAnimation()
    {
        AfterEatEvent?.Invoke();
    }
    public void AfterPoisonAnimation()
    {
        AfterPoisonEvent?.Invoke();
    }

    public void AfterBurpAnimation()
    {
        AfterBurpEvent?.Invoke();
    }

    public void AfterThrowAnimation()
    {
        AfterThrowEvent?.Invoke();
    }

    public void AfterSnapAnimation()
    {
        AfterSnapEvent?.Invoke();
    }

    public void AfterLaughAnimation()
    {
        AfterLaughEvent?.Invoke();
    }

    public void AfterAttackedAnimation()
    {
        AfterAttackedEvent?.Invoke();
    }

    public void AfterWakeUpAnimation()
    {
        AfterWakeUpEvent?.Invoke();
    }

    /// <summary>
    /// Fires SnapEvent, which SetInterruptionEvent's basic interruption sets to start cloud
    /// following.
    /// </summary>
    public void EveliusSnap()
    {
        SnapEvent?.Invoke();
    }

    /// <summary>
    /// Fires OpenDoorEvent; the door itself is handled by whoever filled that event.
    /// </summary>
    public void OpenDoor()
    {
        OpenDoorEvent?.Invoke();
    }

    public void AfterOpenDoorAnimation()
    {
        AfterOpenDoorEvent?.Invoke();
    }

    /// <summary>
    /// Destroys only this object; the interruption collider is left in place.
    /// </summary>
    public void DestroyObject()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Enables the Salsa on this GameObject itself, separate from the per-mood Salsa chosen in
    /// SetEveliusFace.
    /// </summary>
    public void ActivateSalsa()
    {
        GetComponent<Salsa>().enabled = true;
    }

    #region unused
    public void Disappear()
    {
    }

    #endregion
}
}
