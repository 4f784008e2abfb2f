/*
 * Keeps a static registry that divides the current room into numbered depth layers using
 * LayerSwitch objects and tracks which GameObjects sit on each layer. Switches register as they
 * are enabled, kept sorted top to bottom by y. When loading finishes, one of the three Finished
 * methods sizes SceneLayers, sets LayersReady and has each registered ObjectLayerSet place itself.
 * Moves update the SceneLayers lists and push the new number into Character stats or Trap
 * components, while the player's layer is held in CurrentPlayerLayer and announced through two
 * events. All state is shared and static, and ResetLayers clears it between rooms.
 */
namespace LuckyTower.LevelLayers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using CharacterSystem;
	using RoomGeneration;
	using UnityEngine;
	using UnityEngine.Events;

	/// <summary>
	/// Easier and safer handling of layering - each integer represents a layer
	/// </summary>
	public class LayerManager
	{
		public static int LayersInThisRoom = 0;
		public static int CurrentPlayerLayer = -1;
		public static bool LayersReady = false;
		public static List<LayerSwitch> LayerSwitches = new List<LayerSwitch>();

		public static List<GameObject>[] SceneLayers;

		/// <summary>
		/// Counts FinishedScene calls. Layers are built only when this count equals the number of
		/// registered switches.
		/// </summary>
		private static int finishedCall = 0;
		private static readonly List<ObjectLayerSet> startLayers = new List<ObjectLayerSet>();
		private static int objectBalance = 0;
		private static int lastObjectBalance = 0;

		public static UnityEvent CurrentPlayerLayerChanged = new UnityEvent();
		public static Action<bool> OnPlayerLayerChanged;

		public static void FinishedScene() {
			if (!GameManager.Instance && GameManager.Instance != null && !GameManager.Instance.Initialized) {
				return;
			}
			finishedCall++;
			if (finishedCall == LayerSwitches.Count) {
				// Each boundary takes two switches, so 4 switches give 4 / 2 + 1 = 3 layers.
				LayersInThisRoom = LayerSwitches.Count / 2 + 1;
				lastObjectBalance = objectBalance;
				objectBalance = 0;
				SetupLayerCount();
				// This path allocates LayersInThisRoom lists, while FinishedRoom and
				// FinishedSingleLayer allocate one more.
				SceneLayers = new List<GameObject>[LayersInThisRoom];
				for (int i = 0; i < LayersInThisRoom; i++) {
					SceneLayers[i] = new List<GameObject>();
				}
				LayersReady = true;
				SetInitialLayers();
			}
		}

		public static void FinishedRoom(int layerCount) {
			if (!GameManager.Instance && GameManager.Instance != null && !GameManager.Instance.Initialized) {
				return;
			}
			LayersInThisRoom = layerCount;
			lastObjectBalance = objectBalance;
			objectBalance = 0;
			// Indices run from 0 to layerCount inclusive, so layerCount 2 gives three lists.
			SceneLayers = new List<GameObject>[LayersInThisRoom + 1];
			for (int i = 0; i < LayersInThisRoom + 1; i++) {
				SceneLayers[i] = new List<GameObject>();
			}
			LayersReady = true;
			SetInitialLayers();
		}

		public static void FinishedSingleLayer() {
			if (!GameManager.Instance && GameManager.Instance != null && !GameManager.Instance.Initialized) {
				return;
			}
			// A single-layer room has LayersInThisRoom 0 and one list at index 0.
			LayersInThisRoom = 0;
			lastObjectBalance = objectBalance;
			objectBalance = 0;
			SceneLayers = new List<GameObject>[LayersInThisRoom + 1];
			SceneLayers[0] = new List<GameObject>();
			LayersReady = true;
			SetInitialLayers();
		}

		/// <summary>
		/// Reset all layer data - mostly for when the game was set to waiting for new room
		/// </summary>
		public static void ResetLayers() {
			if (LayersReady) {
				LayersReady = false;
			}
			finishedCall = 0;
			LayerSwitches.Clear();
			// The lists are emptied rather than replaced, so SceneLayers must already exist from a
			// Finished method or MoveToLayer.
			foreach (List<GameObject> list in SceneLayers) {
				list.Clear();
			}
		}

		/// <summary>
		/// Remove a layer switch from the LayerManager list
		/// </summary>
		/// <param name="switchObject"></param>
		public static void RemoveLayerSwitch(LayerSwitch switchObject) {
			// Losing a switch that belongs to a Room marks the layers as no longer ready.
			if (switchObject.GetComponentInParent<Room>() != null) {
				LayersReady = false;
			}
			LayerSwitches.Remove(switchObject);
			LayerSwitches.OrderBy(layerSwitch => layerSwitch.transform.position.y);
			// Keeps the FinishedScene counter from exceeding the shrinking switch count.
			if (finishedCall > 0) {
				finishedCall--;
			}
		}

		/// <summary>
		/// Add a layer switch to the LayerManager list, sorted from top to bottom
		/// </summary>
		/// <param name="switchObject"></param>
		public static void AddLayerSwitch(LayerSwitch switchObject) {
			LayersReady = false;
			LayerSwitches.Add(switchObject);
			// Sorted descending by y, so index 0 is the highest switch. GetOwnLayerWithPosition
			// relies on this order.
			LayerSwitches = LayerSwitches.OrderByDescending(layerSwitch => layerSwitch.transform.position.y).ToList();
		}
		/// <summary>
		/// Add a layer setter to the LayerManager list and move its object to the layer of its position if layers are ready
		/// </summary>
		/// <param name="layerSetter"></param>
		public static void AddLayerSetter(ObjectLayerSet layerSetter) {
			if (LayersReady) {
				// With layers already built, the object is placed at once. Otherwise
				// SetInitialLayers places it once a Finished method runs.
				MoveToLayer(layerSetter.gameObject, GetOwnLayerWithPosition(layerSetter.gameObject));
			}
			startLayers.Add(layerSetter);
			// objectBalance counts setters added since the last Finished call, which moves the
			// total into lastObjectBalance. RemoveLayerSetter decrements that stored total.
			objectBalance++;
		}

		/// <summary>
		/// Remove a layer setter from the LayerManager list
		/// </summary>
		/// <param name="layerSetter"></param>
		public static void RemoveLayerSetter(ObjectLayerSet layerSetter) {
			startLayers.Remove(layerSetter);
			lastObjectBalance--;
		}

		/// <summary>
		/// Returns level layer number
		/// </summary>
		/// <param name="gameObject"></param>
		/// <returns></returns>
		public static int GetOwnLayer(GameObject gameObject) {
			int layer = -1;
            if (gameObject.CompareTag("Player")) {
				// The player is never looked up in SceneLayers; its layer lives in
				// CurrentPlayerLayer.
				return CurrentPlayerLayer;
            }
            for (int i = 0; i < LayersInThisRoom + 1; i++)
			{
				// If the object sits in several lists, the highest index wins. If it is in none,
				// the method returns -1.
				if (SceneLayers[i].Contains(gameObject)) {
					layer = i;
				}
			}
			return layer;
		}

		/// <summary>
		/// Returns level layer number
		/// </summary>
		/// <param name="gameObject"></param>
		/// <returns></returns>
		public static int GetOwnLayerWithPosition(GameObject gameObject) {
			int layer = -1;
            if (GameManager.Instance.CurrentRoom) {
                // These room types are treated as flat, so every object is on layer 0.
                if (GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.Balcony) || GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabRegular) || GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabKey) || GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabExit)) {
					return 0;
                }
            }

			// Counts the switches above the object. Five switches above give 5 / 2 = 2 in ordinary
			// rooms. In lab hubs, the layer is the OnLayer of the last matching switch, which is
			// the lowest of those above because the list is sorted descending.
			layer = LayerSwitches.Where(layerSwitch => layerSwitch.transform.position.y > gameObject.transform.position.y).Count();
			
            if (GameManager.Instance.CurrentRoom && GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabHUB) && layer > 0) {
                layer = LayerSwitches.Where(layerSwitch => layerSwitch.transform.position.y > gameObject.transform.position.y).Last().OnLayer;
            } else {
				layer /= 2;
			}
			return layer;
		}

		/// <summary>
		/// Returns the x of the first switch on that layer, or 0 when there is none.
		/// </summary>
		public static float GetPositionOfLayer(int layer) => LayerSwitches.Where(l => l.OnLayer == layer).Select(l => l.transform.position.x).FirstOrDefault();

		public static float GetOwnPositionWithLayer(int layer) {
			float pos = 0f;
			// With two switches at y 4 and 10, the result is (4 + 10) / 2 = 7. With no switch on
			// the layer, the result is 0.
			if (LayerSwitches.Where(l => l.OnLayer == layer).Count() > 1) {
				pos = LayerSwitches.Where(l => l.OnLayer == layer).Select(t => t.transform.position.y).Sum() / 2f;
			} else if (LayerSwitches.Any(l => l.OnLayer == layer)) {
				pos = LayerSwitches.First(l => l.OnLayer == layer).transform.position.y;
			}
			return pos;
		}

		/// <summary>
		/// Move to next layer, if possible
		/// </summary>
		public static void MoveToNextLayer(GameObject gameObject) {
			if (!LayersReady) {
				return;
			}
			int layer;
			if (gameObject.tag == "Player") {
				if (CurrentPlayerLayer + 1 < LayersInThisRoom) {
					// The post-increment keeps the old value in layer. With CurrentPlayerLayer 1
					// and three layers, the player moves from list 1 to list 2 and the counter
					// becomes 2. This path returns without calling SetLayerInComponent.
					layer = CurrentPlayerLayer++;
					SceneLayers[layer].Remove(gameObject);
					SceneLayers[layer + 1].Add(gameObject);
					CurrentPlayerLayerChanged.Invoke();
					return;
				} else {
					layer = LayersInThisRoom - 1;
				}
			} else {
				layer = GetOwnLayer(gameObject);
			}

			if (layer < LayersInThisRoom) {
				SceneLayers[layer].Remove(gameObject);
				SceneLayers[layer + 1].Add(gameObject);
				SetLayerInComponent(gameObject, layer + 1);
			}
		}

		/// <summary>
		/// Move to previous layer, if possible
		/// </summary>
		public static void MoveToPreviousLayer(GameObject gameObject) {
			if (!LayersReady) {
				return;
			}
			int layer;
			if (gameObject.tag == "Player") {
				if (CurrentPlayerLayer - 1 >= 0) {
					// The post-decrement keeps the old value. With CurrentPlayerLayer 2, the
					// player moves from list 2 to list 1.
					layer = CurrentPlayerLayer--;
					SceneLayers[layer].Remove(gameObject);
					SceneLayers[layer - 1].Add(gameObject);
					CurrentPlayerLayerChanged.Invoke();
					return;
				} else {
					layer = 0;
				}
			} else {
				layer = GetOwnLayer(gameObject);
			}

			if (layer - 1 >= 0) {
				SceneLayers[layer].Remove(gameObject);
				SceneLayers[layer - 1].Add(gameObject);
				SetLayerInComponent(gameObject, layer - 1);
			}
		}

		#region add new objects to layers
		/// <summary>
		/// Move gameObject to new layer number and update character stats layer
		/// </summary>
		/// <param name="gameObject"></param>
		public static void MoveToLayer(GameObject gameObject, int layer) {
			if (!LayersReady) {
				return;
			}

			if (layer > LayersInThisRoom) {
				// This only logs. The index is clamped to the last list further down.
				DebugX.LogError($"Attempt to move {gameObject.name} to layer {layer} failed: layer ({layer}) is bigger than existing layers in this room ({LayersInThisRoom})", DebugX.Team.Braretra, gameObject);
			}
			int oldLayer;
			if (gameObject.CompareTag("Player")) {
				if (Player.CurrentPlayer == null) {
					return;
				}
				// onLayerDown is true when the new layer number is lower than the old one.
				bool onLayerDown = CurrentPlayerLayer > layer;
				oldLayer = CurrentPlayerLayer;
				CurrentPlayerLayer = layer;
                // OnPlayerLayerChanged fires only when the switch the player entered last is on
                // the target layer. CurrentPlayerLayerChanged always fires.
                if (Player.CurrentPlayer.Stats.LayerSwitches.Count > 0 && Player.CurrentPlayer.Stats.LayerSwitches.Last().OnLayer == layer) {
                    OnPlayerLayerChanged?.Invoke(onLayerDown);
                }
				CurrentPlayerLayerChanged.Invoke();
			} else {
				oldLayer = GetOwnLayer(gameObject);
			}

			if (SceneLayers == null) {
				// Created lazily when an object is moved before any Finished method has allocated
				// the lists.
				SceneLayers = new List<GameObject>[LayersInThisRoom < 1 ? 1 : LayersInThisRoom + 1];
                for (int i = 0; i < SceneLayers.Length; i++)
				{
					SceneLayers[i] = new List<GameObject>();
				}
			}

			// An object that is not found in any list, or whose old index is past the array, is
			// only added.
			if (oldLayer != -1 && SceneLayers.Length > oldLayer) {
				SceneLayers[oldLayer].Remove(gameObject);
			}
			if (layer > SceneLayers.Length - 1) {
				// The layer is clamped to the last list, so layer 5 with three lists goes to list
				// 2.
				layer = SceneLayers.Length - 1;
			}
			SceneLayers[layer].Add(gameObject);

			SetLayerInComponent(gameObject, layer);
		}
		#endregion
		private static void SetupLayerCount() {
		}

		/// <summary>
		/// Set initial layer object transforms
		/// </summary>
		private static void SetInitialLayers() {
			foreach (ObjectLayerSet layerSetter in startLayers) {
				// Setters whose objects have been destroyed compare equal to null in Unity and are
				// skipped.
				if (layerSetter == null) {
					DebugX.Log($"continue, because layer object is null", DebugX.Team.Braretra);
					continue;
				}
				if (layerSetter.gameObject.CompareTag("Player")) {
					continue;
				}
				layerSetter.SetInitialLayer();
			}
		}

		private static void SetLayerInComponent(GameObject gameObject, int onLayer) {
            // Only Enemy, Companion and Trap tags get a layer number. A Character that is not yet
            // Initialized keeps its old CurrentLayer.
            switch (gameObject.tag) {
				case "Enemy":
				case "Companion":
					var character = gameObject.GetComponentInChildren<Character>();
                    if (!character) {
						character = gameObject.GetComponentInParent<Character>();
                    }
					if (character && character.Initialized) {
						character.Stats.CurrentLayer = onLayer;
					}
					break;
				case "Trap":
					var traps = gameObject.GetComponentsInChildren<Trap>();
					foreach (Trap trap in traps) {
						trap.LevelLayer = onLayer;
					}
					break;
				default:
					break;
            }
		}
    }
}
