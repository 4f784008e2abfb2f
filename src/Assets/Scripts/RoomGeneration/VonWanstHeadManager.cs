/*
 * Moves play into a separate head room and back again. Entering fades to white, freezes and hides
 * the current player group, creates or reuses the room prefab and a separate player inside it, and
 * points the game's current room, player and camera at them. Leaving undoes each step and passes a
 * chosen item id to OnExitHead. Entry and exit share m_originalPlayer, m_instantiatedRoom and
 * m_instantiatedPlayer, so a leave must always follow an enter. A set of locked item ids is read
 * from a binary file at Start and rewritten on every lock or unlock; it decides which sprite and
 * animator state each pickup shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using LuckyTower.CharacterSystem;
using LuckyTower.Sound;
using LuckyTower.Village;
using UnityEngine;
using static LuckyTower.GameManager;
using static LuckyTower.RoomGeneration.ItemVault;

namespace LuckyTower.RoomGeneration
{
    public class VonWanstHeadManager : MonoBehaviour, ISaveHelper
    {
        /// <summary>
        /// World position where each newly instantiated head room is placed; a reused room stays
        /// wherever it was first created.
        /// </summary>
        private Vector2 m_roomSpawnPosition = new Vector2(180, 20);
        private LockedItems m_lockedItems = new LockedItems();
        /// <summary>
        /// Value handed to OnExitHead. Each entry resets it to -1, so -1 is reported unless a
        /// LeaveHeadRoom overload sets something else.
        /// </summary>
        private int m_returnInt = -1;
        /// <summary>
        /// Offset above the head-room player; the hourglass is placed here and FollowObject keeps
        /// it at this offset.
        /// </summary>
        private Vector3 c_hourglassOffset = new Vector3(0, 2.8f, 0);

        /// <summary>
        /// Singleton cache that the Instance getter fills on first use.
        /// </summary>
        private static VonWanstHeadManager m_instance;
        [SerializeField] private Transform m_itemParent;
        [SerializeField] private Player m_monkey;
        [SerializeField] private GameObject m_hourglassPrefab;
        [SerializeField] private Color m_inactiveItemColor;
        [SerializeField] private Color m_activeColor;
        [SerializeField] private string m_text;
        [Space]
        [Tooltip("The room prefabs have to be ín order of the roomtypes listed here")]
        [SerializeField] private HeadroomType m_thisDoesNothing;
        /// <summary>
        /// Indexed by the HeadroomType value minus one for values above 0, so the array order must
        /// match the enum. Values 0 and 1 both resolve to element 0.
        /// </summary>
        [SerializeField] private HeadRoom[] m_headRooms;

        [Header("First run")]
        [SerializeField] private bool m_resetJSON;
        /// <summary>
        /// Item ids that form the initial locked set when no file exists or a reset is requested.
        /// </summary>
        [SerializeField] private List<PickupItem> m_itemsToUnlock;
        /// <summary>
        /// Pickups whose sprite, colour and pickup flag this class updates. If the inspector list
        /// is empty, Start fills it with every PickupItem under m_itemParent.
        /// </summary>
        [SerializeField] private List<PickupItem> m_standardPool = new List<PickupItem>();

        [Header("SFX")]
        [SerializeField] private AdjustableAudioClip[] m_transitionSounds;

        private HeadRoom m_instantiatedRoom;
        private Player m_instantiatedPlayer;
        private GameObject m_hourglassInstance;
        /// <summary>
        /// Item ids passed in on entry; may be null.
        /// </summary>
        private List<int> m_currentPool;
        private Player m_originalPlayer;
        /// <summary>
        /// Parallel to m_headRooms. Each slot holds the live instance, so a room is instantiated
        /// only once and then reused.
        /// </summary>
        private HeadRoom[] m_instantiatedRooms;

        public Action OnEnterHead;
        public Action<int> OnExitHead;
        /// <summary>
        /// The handler subscribed to OnPickup on entry. It is kept so ReturnToPlayer can
        /// unsubscribe that same delegate instance.
        /// </summary>
        private Action m_setFirstPickup;

        /// <summary>
        /// Uses Unity's object truthiness, so a destroyed cached instance triggers a fresh scene
        /// search. The getter throws if no manager exists at all.
        /// </summary>
        public static VonWanstHeadManager Instance {
            get {
                if (m_instance)
                    return m_instance;
                m_instance = FindObjectOfType<VonWanstHeadManager>();
                if (m_instance == null)
                    throw new Exception("NO HEAD MANAGER FOUND!");
                return m_instance;
            }
            private set => m_instance = value;
        }

        public bool InHead { get; private set; }
        public bool InitializingHead { get; private set; }
        public bool EnteringHead { get; private set; }
        public bool PickedUpItem { get; private set; }
        public HeadRoom InstantiatedRoom { get => m_instantiatedRoom; }
        public Player OriginalPlayer { get => m_originalPlayer; }

        private void Start()
        {
            if (m_standardPool.Count == 0 && m_itemParent)
                m_standardPool.AddRange(m_itemParent.GetComponentsInChildren<PickupItem>());
            
            // Sized from m_headRooms so the enum-derived index used in GoToHeadRoom fits both
            // arrays.
            m_instantiatedRooms = new HeadRoom[m_headRooms.Length];
            // Equivalent to passing m_resetJSON directly. The bool result of the load is not used
            // here.
            if (m_resetJSON)
                LoadGloballyLockedItems(true);
            else
                LoadGloballyLockedItems(false);
        }

        #region Locked items
        public void UnlockItem(int item)
        {
            // Returns early for an id that is not locked, so the file is only rewritten on a real
            // change.
            if (!m_lockedItems.Contains(item)) return;
            m_lockedItems.Remove(item);
            SaveGloballyLockedItems();
            // Every pool entry with this id is restored, including duplicates. The animator
            // restarts from playback time 0.
            foreach (var pickup in m_standardPool.Where(a => a.ItemID == item))
            {
                pickup.Renderer.sprite = pickup.StandardSprite;
                if (pickup.Animator != null)
                {
                    pickup.Animator.enabled = true;
                    pickup.Animator.StartPlayback();
                    pickup.Animator.playbackTime = 0;
                }
            }
        }

        public void LockItem(int item)
        {
            // Mirror of UnlockItem: a no-op for an already-locked id, otherwise saves, then
            // freezes the animator and shows the locked sprite.
            if (m_lockedItems.Contains(item))
                return;
            m_lockedItems.Add(item);
            SaveGloballyLockedItems();
            foreach (var pickup in m_standardPool.Where(a => a.ItemID == item))
            {
                if (pickup.Animator != null)
                {
                    pickup.Animator.StopPlayback();
                    pickup.Animator.enabled = false;
                }
                pickup.Renderer.sprite = pickup.LockedVersionSprite;
            }
        }

        public bool IsItemLocked(int item)
        {
            return m_lockedItems.Contains(item);
        }

        public void AddItemToStandardPool(PickupItem item)
        {
            m_standardPool.Add(item);
        }
        
        public void RemoveItemFromStandardPool(int id)
        {
            // Resolves the id to a PickupItem through GameManager's ItemLibrary, then removes it
            // through the overload below.
            RemoveItemFromStandardPool(GameManager.Instance.ItemLibrary.GetItem(id));
        }

        public void RemoveItemFromStandardPool(PickupItem item)
        {
            // List.Remove drops only the first matching entry, so a pickup added twice stays in
            // the pool once.
            if (m_standardPool.Contains(item))
                m_standardPool.Remove(item);
        }

        /// <summary>
        /// Returns true when the set came from the file. Returns false when defaults from
        /// m_itemsToUnlock were written instead.
        /// </summary>
        private bool LoadGloballyLockedItems(bool reset)
        {
            if (File.Exists(FilePaths.HeadRoomLockedItems) && !reset)
            {
                m_lockedItems = FileReadWrite.ReadBinaryFile<LockedItems>(FilePaths.HeadRoomLockedItems);
                return true;
            }

            m_lockedItems.SetValues(m_itemsToUnlock.Select(a => a.ItemID).ToList());
            SaveGloballyLockedItems();
            return false;
        }

        private void SaveGloballyLockedItems()
        {
            // The JSON string is built only for the log line; the file itself is written in binary
            // form by FileReadWrite.
            var data = JsonUtility.ToJson(m_lockedItems);
            Debug.Log("writing: "+ data);
            FileReadWrite.WriteBinaryFile(m_lockedItems, FilePaths.HeadRoomLockedItems);
        }

        private void ActivateItems(List<int> objectPool)
        {
            // First pass greys out and disables every pickup. Locked ones switch to their locked
            // sprite, but only if one is assigned.
            foreach (var pickup in m_standardPool)
            {
                pickup.Renderer.color = m_inactiveItemColor;
                pickup.EnablePickup = false;
                if (m_lockedItems.Contains(pickup.ItemID) && pickup.LockedVersionSprite != null)
                {
                    if (pickup.Animator != null)
                    {
                        pickup.Animator.StopPlayback();
                        pickup.Animator.enabled = false;
                    }

                    pickup.Renderer.sprite = pickup.LockedVersionSprite;
                }
            }

            // Second pass turns on pickups whose id is in objectPool. A pickup that is already
            // white stops the scan for that id, so with pool [5, 5] the second 5 breaks at once.
            foreach (var item in objectPool)
                foreach (var pickup in m_standardPool.Where(a => a.ItemID == item))
                {
                    if (pickup.Renderer.color == Color.white)
                        break;
                    pickup.Renderer.color = Color.white;
                    pickup.EnablePickup = true;
                }
        }
        #endregion

        #region Enter / Exit
        /// <summary>
        /// Public entry point with defaults (30 seconds, no text); only the argument order differs
        /// from the private overload.
        /// </summary>
        public void EnterHeadRoom(HeadroomType room, float time = 30, string headText = "",
            List<int> objectPool = null)
        {
            EnterHeadRoom(room, time, objectPool, headText);
        }

        //IS NOT A COROUTINE!
        private void EnterHeadRoom(HeadroomType room, float time, List<int> objectPool, string headText = "")
        {
            // Stored before the fade because GoToHeadRoom reads the pool and text only after the
            // 2-second wait.
            m_currentPool = objectPool;
            m_returnInt = -1;
            m_text = headText;
            StartCoroutine(EnterHeadRoomFade(room, time));
        }

        /// <summary>
        /// Runs at the white midpoint of EnterHeadRoomFade, so the swap happens while the screen is
        /// covered.
        /// </summary>
        private void GoToHeadRoom(HeadroomType room, float time)
        {
            EnteringHead = true;

            AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.HeadroomMusic);

            // Saved before GameManager.Player is replaced further down; ReturnToPlayer restores it
            // and unfreezes its group.
            m_originalPlayer = Player.CurrentPlayer; 
            foreach (var player in m_originalPlayer.Stats.GetCurrentPlayerGroup())
                player.Utilities.Freeze();
            
            
            GameManager.Instance.Player.Components.DialogueManager.StopAllAudio();
            Player.CurrentPlayer.Components.InteractionWindow.CloseWindow();
            GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.None;
            GameManager.Instance.Player.Components.DialogueManager.DialoguePartner = null;
            Player.CurrentPlayer.gameObject.SetActive(false);
            
            
            // Example: a type with value 3 uses element 2, and value 0 uses element 0.
            var enumID = (int)room;
            //So we can ignore the setup room index
            if (enumID > 0)
                enumID--;
            
            var roomToInstantiate = m_headRooms[enumID];
            // A room is created on its first visit only; later visits reuse the cached instance
            // with its state intact.
            if (m_instantiatedRooms[enumID] == null)
            {
                Debug.Log("Instantiating new head room");
                // Set only when a new instance is created, and cleared at the end of this method.
                InitializingHead = true;
                roomToInstantiate = Instantiate(roomToInstantiate.gameObject, m_roomSpawnPosition,
                        Quaternion.identity, gameObject.transform)
                    .GetComponent<HeadRoom>();
                m_instantiatedRooms[enumID] = roomToInstantiate;
            }
            else
            {
                roomToInstantiate = m_instantiatedRooms[enumID];
            }

            m_instantiatedRoom = roomToInstantiate;
       
            // These four types must be ItemVault prefabs, since the as-cast result is called
            // directly. The second argument is false for SetupRoom and HairMirror and true for
            // Pawnshop and BarberShop.
            if (room == HeadroomType.SetupRoom || room == HeadroomType.HairMirror)
                (m_instantiatedRoom as ItemVault).ActivateItems(m_currentPool, false);
            else if (room == HeadroomType.Pawnshop || room== HeadroomType.BarberShop)
                (m_instantiatedRoom as ItemVault).ActivateItems(m_currentPool, true);

            // Hiding the text when it is empty stops text from an earlier visit from staying on
            // screen.
            if (m_instantiatedRoom.Text)
            {
                if (!string.IsNullOrEmpty(m_text))
                {
                    m_instantiatedRoom.Text.gameObject.SetActive(true);
                    m_instantiatedRoom.Text.text = m_text;
                }
                else
                {
                    m_instantiatedRoom.Text.gameObject.SetActive(false);
                }
            }

            InstantiatedRoom.TimeInRoom = time;

            //The player in head room
            if (!m_instantiatedRoom.InstantiatedPlayer)
            {
                // Each room gets one head-room player, created once from m_monkey and parented to
                // the room. Every visit moves it back to the room's spawn point.
                m_instantiatedRoom.InstantiatedPlayer = Instantiate(m_monkey.gameObject).GetComponent<Player>();
                m_instantiatedRoom.InstantiatedPlayer.transform.SetParent(m_instantiatedRoom.transform);
                m_instantiatedRoom.InstantiatedPlayer.transform.localPosition =
                    m_instantiatedRoom.SpawnPosition.localPosition;
            }
            else
            {
                m_instantiatedRoom.InstantiatedPlayer.transform.localPosition =
                    m_instantiatedRoom.SpawnPosition.localPosition;
            }

            m_instantiatedPlayer = m_instantiatedRoom.InstantiatedPlayer;
            // Reloads input bindings for the head-room player, keeping its current keyboard flag.
            m_instantiatedPlayer.Stats.CommandPattern.SetValues(
                m_instantiatedPlayer.Stats.CommandPattern.LoadInput(m_instantiatedPlayer.Stats.CommandPattern.IsKeyboard));
            // Reset on every visit; the stored lambda flips it to true on the first pickup in the
            // room.
            PickedUpItem = false;
            m_setFirstPickup = () => PickedUpItem = true;
            m_instantiatedPlayer.Actions.OnPickup += m_setFirstPickup;
            m_instantiatedPlayer.Stats.InputAllowed = true;
            m_instantiatedPlayer.Utilities.UnFreeze();

            // Initialize runs before the room becomes GameManager's current room and before
            // EnterRoom is called on it.
            m_instantiatedRoom.Initialize();
            
            m_instantiatedPlayer.Stats.SegmentID = m_instantiatedRoom.SegmentID;
            // The room being left is stored as PreviousRoom, which ReturnToPlayer re-enters.
            GameManager.Instance.CurrentRoom.ExitRoom();
            GameManager.Instance.PreviousRoom = GameManager.Instance.CurrentRoom;
            m_instantiatedRoom.EnterRoom();
            GameManager.Instance.CurrentRoom = m_instantiatedRoom;
            m_instantiatedPlayer.gameObject.SetActive(true);
            GameManager.Instance.Player = m_instantiatedPlayer;

            // Clears the composer target, snaps the camera to the new focus and swaps the
            // confiner. Setting PreviousStateIsValid to false stops Cinemachine from damping in
            // from the old position; the stored values are then applied to the new follow target.
            CameraManager.Instance.SetFramingComposerValues(
                CameraManager.Instance.FramingTransposer,
                null);
            CameraManager.Instance.ForcePosition(m_instantiatedPlayer.Components.CameraFocusPoint.position);
            CameraManager.Instance.SetConfinerCollider(m_instantiatedRoom.CompositeCollider);
            CameraManager.Instance.VirtualCamera.Follow = m_instantiatedPlayer.Components.CameraFocusPoint;
            CameraManager.Instance.cinemachineCameraValues.FollowTarget =
                m_instantiatedPlayer.Components.CameraFocusPoint;
            var cameraValues = CameraManager.Instance.cinemachineCameraValues;
            
            CameraManager.Instance.VirtualCamera.PreviousStateIsValid = false;
            CameraManager.Instance.SetFramingComposerValues(
                CameraManager.Instance.FramingTransposer,
                cameraValues.FollowTarget,
                cameraValues.lookAheadTime,
                cameraValues.lookAheadSmoothing,
                cameraValues.damping_x,
                cameraValues.damping_y,
                cameraValues.lookAheadIgnore,
                cameraValues.deadZoneWidth);
            
            // Only these three types show the hourglass. It is created once, then reactivated,
            // reparented to the current room and restarted with the room time; other types hide
            // it.
            if (room == HeadroomType.SetupRoom || room == HeadroomType.Pawnshop || room == HeadroomType.BarberShop)
            {
                if (m_hourglassInstance == null)
                    m_hourglassInstance = Instantiate(m_hourglassPrefab);
                else
                    m_hourglassInstance.SetActive(true);

                m_hourglassInstance.transform.position = m_instantiatedPlayer.transform.position + c_hourglassOffset;
                m_hourglassInstance.transform.SetParent(m_instantiatedRoom.transform);
                m_hourglassInstance.GetComponent<FollowObject>().TargetObject = m_instantiatedPlayer.gameObject;
                m_hourglassInstance.GetComponent<FollowObject>().TargetPositionOffset = c_hourglassOffset;
                m_hourglassInstance.GetComponent<HeadroomHourglass>().StartHourglass(time);
            }
            else if (m_hourglassInstance != null)
            {
                m_hourglassInstance.SetActive(false);
            }

            // Fires after the switch but before InHead becomes true, so subscribers still see
            // InHead as false.
            OnEnterHead?.Invoke();

            InHead = true;
            EnteringHead = false;
            InitializingHead = false;
        }

        public void LeaveHeadRoom(int value)
        {
            // The int overload reports the caller's value unchanged; the switch back waits for a
            // one-second fade.
            m_returnInt = value;
            StartCoroutine(LeaveHeadRoomFade());
        }

        public void LeaveHeadRoom(PickupItem item)
        {
            // A null item reports -1.
            m_returnInt = item?.ItemID ?? -1;
            StartCoroutine(LeaveHeadRoomFade());
        }

        //IS NOT A COROUTINE!
        private void ReturnToPlayer()
        {
            // Strips armor, helmet and weapon from the head-room player and drops each at the
            // room's position. The hands are then swapped and any weapon dropped again, so neither
            // hand keeps an item.
            void ResetItem()
            {
                if (m_instantiatedPlayer.Stats.HasArmor)
                {
                    var armor = m_instantiatedPlayer.Stats.CurrentArmorInstance;
                    m_instantiatedPlayer.Actions.UnequipArmor();
                    armor.transform.position = m_instantiatedRoom.transform.position;
                }

                if (m_instantiatedPlayer.Stats.HasHelmet)
                {
                    var helmet = m_instantiatedPlayer.Stats.CurrentHelmetInstance;
                    m_instantiatedPlayer.Actions.UnequipHelmet();
                    helmet.transform.position = m_instantiatedRoom.transform.position;
                }

                if (m_instantiatedPlayer.Stats.HasWeapon)
                {
                    var weapon = m_instantiatedPlayer.Stats.CurrentWeapon;
                    m_instantiatedPlayer.Actions.EquipWeapon(null, false, true);
                    weapon.transform.position = m_instantiatedRoom.transform.position;
                }

                m_instantiatedPlayer.Actions.SwapItemsInHand(false);
                if (m_instantiatedPlayer.Stats.HasWeapon)
                {
                    var weapon = m_instantiatedPlayer.Stats.CurrentWeapon;
                    m_instantiatedPlayer.Actions.EquipWeapon(null, false, true);
                    weapon.transform.position = m_instantiatedRoom.transform.position;
                }
            }

            // Music switches at the white midpoint, before the rooms and players change back.
            AudioManager.Instance.PlayMusic(AudioManager.MusicTypes.DungeonMusic);

            ResetItem();

            // Reverses the freeze applied on entry, using the group of the saved original player.
            foreach (var player in m_originalPlayer.Stats.GetCurrentPlayerGroup())
                player.Utilities.UnFreeze();
            m_instantiatedPlayer.gameObject.SetActive(false);
            m_instantiatedPlayer.Stats.InputAllowed = false;
            // Removes the exact delegate added on entry, so pickups during later visits do not
            // stack extra handlers.
            m_instantiatedPlayer.Actions.OnPickup -= m_setFirstPickup;
            m_instantiatedRoom.ExitRoom();
            // PreviousRoom was set on entry to the room that was current before the head room.
            GameManager.Instance.CurrentRoom = GameManager.Instance.PreviousRoom;
            GameManager.Instance.CurrentRoom.EnterRoom();
            LevelLayers.LayerManager.FinishedRoom(GameManager.Instance.CurrentRoom.DepthLayers);
            GameManager.Instance.Player = m_originalPlayer;
            m_originalPlayer.gameObject.SetActive(true);
            GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue();
            // Reloads input bindings for the restored player, mirroring the reload done on entry.
            GameManager.Instance.Player.Stats.CommandPattern.SetValues(
                GameManager.Instance.Player.Stats.CommandPattern.LoadInput(GameManager.Instance.Player.Stats
                    .CommandPattern.IsKeyboard));
            // Same camera sequence as on entry, now aimed at Player.CurrentPlayer and the restored
            // room's confiner.
            CameraManager.Instance.SetFramingComposerValues(
                CameraManager.Instance.FramingTransposer,
                null);
            CameraManager.Instance.ForcePosition(Player.CurrentPlayer.Components.CameraFocusPoint.position);
            CameraManager.Instance.SetConfinerCollider(GameManager.Instance.CurrentRoom.CompositeCollider);
            CameraManager.Instance.VirtualCamera.Follow = Player.CurrentPlayer.Components.CameraFocusPoint;
            CameraManager.Instance.cinemachineCameraValues.FollowTarget =
                Player.CurrentPlayer.Components.CameraFocusPoint;

            var cameraValues = CameraManager.Instance.cinemachineCameraValues;

            CameraManager.Instance.VirtualCamera.PreviousStateIsValid = false;
            
            CameraManager.Instance.SetFramingComposerValues(
                CameraManager.Instance.FramingTransposer,
                cameraValues.FollowTarget,
                cameraValues.lookAheadTime,
                cameraValues.lookAheadSmoothing,
                cameraValues.damping_x,
                cameraValues.damping_y,
                cameraValues.lookAheadIgnore,
                cameraValues.deadZoneWidth);
            
            // Invoked before InHead is cleared, with -1 unless a leave call set a value.
            OnExitHead?.Invoke(m_returnInt);

            InHead = false;
        }

        /// <summary>
        /// Does nothing until an hourglass exists; otherwise moves it back above the head-room
        /// player.
        /// </summary>
        public void ResetHourglassPosition()
        {
            if (m_hourglassInstance == null)
                return;
            m_hourglassInstance.transform.position = m_instantiatedPlayer.transform.position + c_hourglassOffset;
        }
        #endregion

        #region Coroutines
        /// <summary>
        /// Stops the current player's input right away, then waits two seconds of white fade before
        /// switching and fading back in.
        /// </summary>
        IEnumerator EnterHeadRoomFade(HeadroomType room, float time)
        {
            AudioManager.Instance.PlayOneShot(m_transitionSounds);
            Player.CurrentPlayer.Utilities.StopInputImmediately();
            CameraManager.Instance.FadeOutWhite(2);
            yield return new WaitForSeconds(2);
            GoToHeadRoom(room, time);
            CameraManager.Instance.FadeInWhite(2);
        }

        /// <summary>
        /// Uses a one-second fade. Input is re-enabled on Player.CurrentPlayer only after
        /// ReturnToPlayer, and the player is then moved to the layer found from the original
        /// player's position.
        /// </summary>
        IEnumerator LeaveHeadRoomFade()
        {
            AudioManager.Instance.PlayOneShot(m_transitionSounds);
            CameraManager.Instance.FadeOutWhite(1);
            yield return new WaitForSeconds(1);
            ReturnToPlayer();
            Player.CurrentPlayer.Stats.InputAllowed = true;
            CameraManager.Instance.FadeInWhite(1);
            
            Debug.Log($"checking player layer with {LevelLayers.LayerManager.LayerSwitches.Count} layer switches in room {GameManager.Instance.CurrentRoom.name}");

            LevelLayers.LayerManager.MoveToLayer(Player.CurrentPlayer.gameObject, LevelLayers.LayerManager.GetOwnLayerWithPosition(m_originalPlayer.gameObject));
        }
        #endregion

        /// <summary>
        /// Forwards destruction to VillageManager's OnDestroy action when a VillageManager exists.
        /// </summary>
        private void OnDestroy()
        {
            if (VillageManager.Instance != null) VillageManager.Instance.OnDestroy?.Invoke();
        }

        /// <summary>
        /// For Monkey the inventory comes from OriginalPlayer rather than the active player. Wanst
        /// and Monster save their own inventory, other characters save nothing, and the method
        /// always returns true.
        /// </summary>
        public bool Save()
        {
            if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Monkey)
            {
                DataManager.Instance.GameData.Inventory = OriginalPlayer.Utilities.GetPlayerInventory();
            }
            else if (GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst 
                     || GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Monster)
            {
                DataManager.Instance.GameData.Inventory = GameManager.Instance.Player.Utilities.GetPlayerInventory();
            }

            return true;
        }
    }
}
