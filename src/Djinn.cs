/*
 * Runs a wish-granting NPC that appears beside the player, talks only to the Wanst character and
 * grants one of three wishes before leaving a magic lamp behind. Start faces the djinn toward the
 * player and arms three ways out: a disappear timer, a distance event and a door-entry handler.
 * Talk offers a respawn bottle, a middle wish that turns into a fish after two uses, or an item
 * picked inside the head room. Each of these sets m_itemToSpawn and fires an animator trigger.
 * SpawnItem drops that item or the lamp and hands NewWishCounter and DjinnVisualData to the lamp.
 * The look is rolled or restored through DjinnData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.Items;
using LuckyTower.Village;
using MessagePack;
using UnityEngine;
using Character = LuckyTower.CharacterSystem.Character;
using HeadroomType = LuckyTower.RoomGeneration.HeadroomType;
using VonWanstHeadManager = LuckyTower.RoomGeneration.VonWanstHeadManager;

public class Djinn : DialogueTrigger
{
    /// <summary>
    /// Indexes and colors for the djinn's parts, serialized by member name. The indexes are only
    /// valid against this prefab's randomizers.
    /// </summary>
    [MessagePackObject(true)]
    public class DjinnData
    {
        private int m_eyeballs;
        private int m_horn;
        private int m_forehead;
        private Color m_eyes;
        private int m_moustache;
        private int m_nose;
        private int m_earFront;
        private int m_earBack;
        private int m_vest;
        private Color m_vestColor;

        public int Eyeballs { get => m_eyeballs; set => m_eyeballs = value; }
        public int Horn { get => m_horn; set => m_horn = value; }
        public int Forehead { get => m_forehead; set => m_forehead = value; }
        public Color Eyes { get => m_eyes; set => m_eyes = value; }
        public int Moustache { get => m_moustache; set => m_moustache = value; }
        public int Nose { get => m_nose; set => m_nose = value; }
        public int EarFront { get => m_earFront; set => m_earFront = value; }
        public int EarBack { get => m_earBack; set => m_earBack = value; }
        public int Vest { get => m_vest; set => m_vest = value; }
        public Color VestColor { get => m_vestColor; set => m_vestColor = value; }
    }

    [SerializeField] private float m_abortDistance = 7f;
    /// <summary>
    /// Seconds before the djinn leaves on its own if nobody talks to it. Talk stops this timer.
    /// </summary>
    private float m_disappearTime = 20f;
    [SerializeField] PickupItem m_magicLamp;
    [SerializeField] PickupItem m_respawnBottle;
    [SerializeField] PickupItem m_fish;
    [SerializeField] private SpriteRandomizer m_eyeballsRandom;
    [SerializeField] private SpriteRandomizer m_hornRandom;
    [SerializeField] private SpriteRandomizer m_foreheadRandom;
    [SerializeField] private ColorRandomizer m_eyesRandom;
    [SerializeField] private SpriteRandomizer m_moustacheRandom;
    [SerializeField] private SpriteRandomizer m_noseRandom;
    [SerializeField] private SpriteRandomizer m_earFrontRandom;
    [SerializeField] private SpriteRandomizer m_earBackRandom;
    [SerializeField] private EnableRandomObject m_vestFrontRandom;
    [SerializeField] private EnableRandomObject m_vestBackRandom;
    [SerializeField] private ColorRandomizer m_vestColorRandom;
    [SerializeField] private List<PickupItem> m_weirdItemsToComment;
    
    
    /// <summary>
    /// Where a granted item appears relative to the djinn. Start flips x with the facing, so facing
    /// left gives (-1.9, -0.75).
    /// </summary>
    private Vector3 m_itemSpawnOffset = new Vector3(1.9f, -0.75f, 0f);
    private int m_wishParam = Animator.StringToHash("wish");
    private int m_returnParam = Animator.StringToHash("return");
    /// <summary>
    /// Key suffixes for the three menu options passed to ActionDialogue. Talk switches the middle
    /// one between wish and fish.
    /// </summary>
    private string m_aActionSuffix = "respawn";
    private string m_sActionSuffix = "wish";
    private string m_dActionSuffix = "item";
    private float c_lampSpawnOffsetY = -2.364f;
    private float c_timeDialogueToReturnDelay = 3.2f;
    /// <summary>
    /// m_sentBack blocks the talk menu once the djinn is leaving. m_startDone becomes true after
    /// the greeting or leaving lines finish and false while a wish is being granted.
    /// </summary>
    private bool m_sentBack;
    private bool m_startDone;
    
    public int NewWishCounter
    {
        get { return m_newWishCounter; }
        set { m_newWishCounter = value; }
    }
    private int m_newWishCounter;
    
    private Coroutine m_disappearTimer;
    private Animator m_animator;
    private PickupItem m_itemToSpawn;
    private Action<int> ExitHeadHandler;
    Action<LuckyTower.RoomGeneration.Door> PlayerLeaves;
    private Coroutine m_distanceRoutine;
    
    public DjinnData DjinnVisualData
    {
        get { return m_djinnVisualData; }
        set { m_djinnVisualData = value; }
    }
    private DjinnData m_djinnVisualData;
    
    private void Start()
    {
        base.Start();
        m_npcName = "djinn";
        // After m_disappearTime seconds the djinn cancels any open interaction, says its timed
        // leaving line and then plays the return animation.
        m_disappearTimer = StartCoroutine(
            UtilityFunctions.Wait(m_disappearTime, () =>
            {
                m_sentBack = true;
                CancelThis();
                StartCoroutine(TriggerDelayedReturn());
            }));

        // When the distance event for m_abortDistance fires, the djinn leaves the same way. Unlike
        // the timer, this path does not call CancelThis.
        m_distanceRoutine = StartCoroutine(
            UtilityFunctions.DistanceEvent(GameManager.Instance.Player.transform, transform, m_abortDistance,
                () =>
                {
                    m_sentBack = true;
                    StartCoroutine(TriggerDelayedReturn());
                }));
        
        // Leaving through a door drops the lamp and removes the djinn. The handler unsubscribes
        // itself before destroying the object.
        PlayerLeaves = _ =>
        {
            m_sentBack = true;
            SpawnItem(1);
            GameManager.Instance.Player.Actions.OnEnterDoor -= PlayerLeaves;
            Destroy(gameObject);
        };
        GameManager.Instance.Player.Actions.OnEnterDoor += PlayerLeaves;

        m_animator = GetComponent<Animator>();
        m_animator.keepAnimatorStateOnDisable = true;
        
        // Faces the player: scale x is 1 when the player is to the right, otherwise -1. The
        // position then moves 0.8 units toward that side and 1.8 up, and SpawnItem's lamp offset
        // of -0.8 undoes the horizontal part.
        transform.localScale = new Vector3(GameManager.Instance.Player.transform.position.x > transform.position.x ? 1 : -1, 1f, 1f);
        transform.position +=
            new Vector3(0.8f * transform.localScale.x, 1.8f, 0f);
        m_itemSpawnOffset.x *= transform.localScale.x;
        
        
        m_dialogueOptions.Talking = true;
        
        // A counter above zero picks the repeated greeting. In both cases the menu can only open
        // after the lines end, when m_startDone turns true.
        if (m_newWishCounter <= 0)
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_startDone = true;
                ResetRoutine();
            }, m_audioComponents, GetKeys("spawn")));
        }
        else
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_startDone = true;
                ResetRoutine();
            }, m_audioComponents, GetKeys("spawn_repeated")));
        }
        
    }

    /// <summary>
    /// Refuses to open until the greeting has finished, once the djinn is leaving, or for any
    /// player character other than Wanst. All three buttons of the prompt run the same interaction,
    /// which starts Talk.
    /// </summary>
    protected override bool OpenMenu()
    {
        DebugX.Log($"Trying to open djinn talk menu {!m_startDone}, {m_sentBack}, {!(GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)}");
        if (!m_startDone) return false;
        if (m_sentBack) return false;

        if (GameManager.Instance.Player.CharacterName != LocaDatabase.Characters.Wanst) return false;
        
        Action interaction = delegate
        {
            Talk();
            DialogueOptions.Talking = true;
        };
        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(interaction, interaction, interaction, TalkState.TalkPrompt, 0, true, false,true, transform, m_offset);
        return true;
    }

    void Talk()
    {
        // Talking stops the disappear timer, but the distance event keeps running until a wish is
        // picked.
        StopCoroutine(m_disappearTimer);
        GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Djinn;
        // Respawn wish: locks the menu, stops the distance event, queues the respawn bottle and
        // plays the wish animation.
        Action aAction = () =>
        {
            m_startDone = false;
            StopCoroutine(m_distanceRoutine);
            m_itemToSpawn = m_respawnBottle;
            m_animator.SetTrigger(m_wishParam);
        };

        Action sAction;
        
        // The first two middle wishes (counter 0 and 1) only raise the counter and send the djinn
        // back. From counter 2 on, the option becomes a fish granted through the wish animation;
        // for example, at counter 2 fish is offered, and choosing it raises the counter to 3.
        if (m_newWishCounter < 2)
        {
            m_sActionSuffix = "wish";
            sAction = () =>
            {
                m_newWishCounter++;
                StopCoroutine(m_distanceRoutine);
                m_sentBack = true;
                GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue();
                m_animator.SetTrigger(m_returnParam);
            };
        }
        else
        {
            m_sActionSuffix = "fish";
            sAction = () =>
            {
                m_newWishCounter++;
                m_startDone = false;
                StopCoroutine(m_distanceRoutine);
                m_itemToSpawn = m_fish;
                m_animator.SetTrigger(m_wishParam);
            };
        }

        // Item wish: the player picks inside the head room item vault, and the result comes back
        // as an item ID through OnExitHead, with -1 meaning no pick.
        Action dAction = () =>
        {
            m_startDone = false;
            StopCoroutine(m_distanceRoutine);
            Action<int> returnAction = x =>
            {
                // A failed or locked pick is replaced by a random library item, and the dialogue
                // key records why: item_fail for -1, otherwise item_locked or item_success.
                bool a = VonWanstHeadManager.Instance.IsItemLocked(x);
                var item = x is -1 || a ? GameManager.Instance.ItemLibrary.GetRandomItem() : GameManager.Instance.ItemLibrary.GetItem(x);
                var itemKey = x is -1 ? "item_fail" : a ? "item_locked" : "item_success";
                m_itemToSpawn = item;

                Action action = () =>
                {
                    m_animator.SetTrigger(m_wishParam);
                };

                // Getting the magic lamp, or an item listed in m_weirdItemsToComment, plays its
                // own line instead of the result key. The returned action is invoked at once and
                // ends in the wish animation.
                if (item == GameManager.Instance.ItemLibrary.GetItem("MagicLamp"))
                {
                    var keys = ActionDialogue("item_lamp",action, true);
                    keys?.Invoke();
                }
                else if (m_weirdItemsToComment.Any(weirdItem => weirdItem.ItemID == item.ItemID))
                {
                    var keys = ActionDialogue("item_weird",action, true);
                    keys?.Invoke();
                }
                else
                {
                    var keys = ActionDialogue(itemKey, action, true);
                    keys?.Invoke();
                }
            };
            
            // Kept in a field so OnDestroy can unsubscribe it. The headroom lines for the picked
            // item play first, and then the result is handled.
            ExitHeadHandler = x =>
            {
                StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                {
                    returnAction?.Invoke(x);
                },m_audioComponents, GetItemKeys(x)));
            };
            VonWanstHeadManager.Instance.OnExitHead += ExitHeadHandler;
            VonWanstHeadManager.Instance.EnterHeadRoom(HeadroomType.ItemVault, 30f);
        };
        
        // Opens the three-option window after the address lines. Each button runs ActionDialogue
        // with its suffix and its wish action.
        Action inputRoutineAction = () =>
            GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(ActionDialogue(m_aActionSuffix, aAction, true),
                ActionDialogue(m_sActionSuffix, sAction, true), ActionDialogue(m_dActionSuffix, dAction, true),
                TalkState.Djinn);
        
        GameManager.Instance.Player.Components.InteractionWindow.CloseWindow();
        // The first meeting plays address and later ones address_again, chosen by the same
        // counter.
        if (m_newWishCounter <= 0)
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(inputRoutineAction,m_audioComponents,GetKeys("address")));
        }
        else
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(inputRoutineAction,m_audioComponents,GetKeys("address_again")));
        }

    }

    /// <summary>
    /// Ends any running dialogue before playing a leaving line: 0 selects leave and any other value
    /// selects leave_time. When the line finishes, m_startDone is set again and ResetRoutine runs.
    /// </summary>
    public void CommentLeaving(int leavingTemporarily)
    {
        if (m_dialogueOptions.Talking)
        {
            DialogueManager.EndDialogue();
        }

        m_dialogueOptions.Talking = true;
        
        if (leavingTemporarily == 0)
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_startDone = true;
                ResetRoutine();
            }, m_audioComponents, GetKeys("leave")));
        }
        else
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_startDone = true;
                ResetRoutine();
            }, m_audioComponents, GetKeys("leave_time")));
        }
    }

    /// <summary>
    /// disappear 0 drops the chosen wish item and keeps the djinn. Any other value drops the magic
    /// lamp and destroys the djinn.
    /// </summary>
    public void SpawnItem(int disappear)
    {
        GameManager.Instance.Player.Actions.OnEnterDoor -= PlayerLeaves;
        if (disappear == 0)
        {
            //In this case the item will not disappear, so we dont need to check for room open or shit
            PlayerLeaves = _ =>
            {
                // m_sentBack is cleared before the nested SpawnItem(1), so the lamp dropped on
                // leaving is marked not usable.
                m_sentBack = false;
                SpawnItem(1);
                Destroy(gameObject);
                GameManager.Instance.Player.Actions.OnEnterDoor -= PlayerLeaves;
            };
            GameManager.Instance.Player.Actions.OnEnterDoor += PlayerLeaves;
            // The item is parented to the current room and placed at the mirrored spawn offset.
            PickupItem item = Instantiate(m_itemToSpawn, transform.position + m_itemSpawnOffset,
                transform.rotation, GameManager.Instance.CurrentRoom.transform);
            item.DroppedAsLoot = true;
            item.SetStartsKinematic(false);
        }
        else
        {
            // Unity's overloaded equality makes this true when the component is already destroyed,
            // so a late call does nothing.
            if (this == null) return;
            // The x value cancels Start's 0.8 shift, which puts the lamp under the djinn's
            // original spot, at z 1 and c_lampSpawnOffsetY below.
            var spawnOffset = new Vector3(-0.8f * transform.localScale.x, c_lampSpawnOffsetY, 1f);
            
            PickupItem lamp = Instantiate(m_magicLamp, transform.position + spawnOffset,
                transform.rotation, GameManager.Instance.CurrentRoom.transform);
            lamp.transform.localScale = new Vector3(transform.localScale.x, 1f, 1f);
            lamp.DroppedAsLoot = true;
            lamp.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            lamp.SetStartsKinematic(false);
            // The lamp carries the wish counter and the visual data, and it stays usable only when
            // the djinn was sent back.
            MagicLampSpecialItem lampSpecialItem = lamp.GetComponent<MagicLampSpecialItem>();
            lampSpecialItem.NewWishCounter = m_newWishCounter;
            lampSpecialItem.DjinnVisualData = m_djinnVisualData;
            if (!m_sentBack)
            {
                lampSpecialItem.Usable = false;
            }
            Destroy(gameObject);
        }
        
    }

    /// <summary>
    /// Unsubscribes from the head manager only while the scene is loaded and the manager exists.
    /// The door handler is removed in every case.
    /// </summary>
    private void OnDestroy()
    {
        if (gameObject.scene.isLoaded && VonWanstHeadManager.Instance != null)
            VonWanstHeadManager.Instance.OnExitHead -= ExitHeadHandler;
        GameManager.Instance.Player.Actions.OnEnterDoor -= PlayerLeaves;
    }

    /// <summary>
    /// Plays the timed leaving line, waits c_timeDialogueToReturnDelay (3.2 s), then sets the
    /// return trigger.
    /// </summary>
    IEnumerator TriggerDelayedReturn()
    {
        CommentLeaving(1);
        yield return new WaitForSeconds(c_timeDialogueToReturnDelay);
        m_sentBack = true;
        m_animator.SetTrigger(m_returnParam);
    }

    /// <summary>
    /// Builds a key such as Wanst_headroom_fail for ID -1, or with the item name in place of fail.
    /// Items without lines fall back to the fail key.
    /// </summary>
    string[] GetItemKeys(int itemID)
    {
        string char1 = GameManager.Instance.Player.CharacterName.ToString();
        string char2 = itemID == -1 ? "fail" : GameManager.Instance.ItemLibrary.GetItem(itemID).ItemName;
        
        string[] keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(char1 + "_" + "headroom" + "_" + char2);
        // sometimes some item names dont have dialogue, so if theres none in the array, we just give the default
        if (keys.Length == 0) keys = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(char1 + "_" + "headroom" + "_" + "fail");
        return keys;
    }

    /// <summary>
    /// With no data the look is rolled. Either way the stored data is what SpawnItem hands to the
    /// lamp, so passing it back in recreates the same djinn.
    /// </summary>
    public void SetVisuals(DjinnData data = null)
    {
        if (data == null)
        {
            m_djinnVisualData = RandomizeVisualData();
        }
        else
        {
            m_djinnVisualData = data;
        }

        ApplyVisualData();
    }

    private void ApplyVisualData()
    {
        m_eyeballsRandom.SpriteNumber = m_djinnVisualData.Eyeballs;
        m_hornRandom.SpriteNumber = m_djinnVisualData.Horn;
        m_foreheadRandom.SpriteNumber = m_djinnVisualData.Forehead;
        m_moustacheRandom.SpriteNumber = m_djinnVisualData.Moustache;
        m_noseRandom.SpriteNumber = m_djinnVisualData.Nose;
        m_earFrontRandom.SpriteNumber = m_djinnVisualData.EarFront;
        m_earBackRandom.SpriteNumber = m_djinnVisualData.EarBack;
        m_vestFrontRandom.EnableObjects(m_djinnVisualData.Vest);
        m_vestBackRandom.EnableObjects(m_djinnVisualData.Vest);
        m_vestColorRandom.SetColor(m_djinnVisualData.VestColor);
        m_eyesRandom.SetColor(m_djinnVisualData.Eyes);
    }

    /// <summary>
    /// The ints come from Random.Range, whose upper bound is exclusive, over each randomizer's
    /// count. The vest index is drawn from the back vest list, but ApplyVisualData also uses it for
    /// the front list, so the front list needs at least as many entries.
    /// </summary>
    private DjinnData RandomizeVisualData()
    {
        DjinnData data = new DjinnData();
        var eyeballs = UnityEngine.Random.Range(0, m_eyeballsRandom.SpriteCount);
        var horn = UnityEngine.Random.Range(0, m_hornRandom.SpriteCount);
        var forehead = UnityEngine.Random.Range(0, m_foreheadRandom.SpriteCount);
        var eyes = m_eyesRandom.GetRandomColor();
        var moustache = UnityEngine.Random.Range(0, m_moustacheRandom.SpriteCount);
        var nose = UnityEngine.Random.Range(0, m_noseRandom.SpriteCount);
        var earFront = UnityEngine.Random.Range(0, m_earFrontRandom.SpriteCount);
        var earBack = UnityEngine.Random.Range(0, m_earBackRandom.SpriteCount);
        var vest = UnityEngine.Random.Range(0, m_vestBackRandom.Objects.Count);
        var vestColor = m_vestColorRandom.GetRandomColor();
        
        data.Eyeballs = eyeballs;
        data.Horn = horn;
        data.Forehead = forehead;
        data.Eyes = eyes;
        data.Moustache = moustache;
        data.Nose = nose;
        data.EarFront = earFront;
        data.EarBack = earBack;
        data.Vest = vest;
        data.VestColor = vestColor;

        return data;
    }
}
