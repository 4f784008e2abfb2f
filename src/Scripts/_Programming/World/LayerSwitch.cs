/*
 * Marks a boundary between layers with a trigger zone that registers with LayerManager while
 * enabled. A character that enters has this switch appended to its Stats.LayerSwitches and is
 * moved to OnLayer. On exit the switch is removed, and the character falls back to the layer of
 * the first switch still listed, or to this layer if none remain and it is the player. Lab stairs
 * only change CurrentPlayerLayer for the player, except on the first switch touched. Other objects
 * carrying ObjectLayerSet are moved to OnLayer when they enter.
 */
namespace LuckyTower.LevelLayers
{
    using CharacterSystem;
    using RoomGeneration;
    using System;
    using System.Collections;
    using UnityEngine;

    public class LayerSwitch : MonoBehaviour
    {
        [SerializeField] Room m_room;
        public Room Room { get => m_room; set => m_room = value; }

        public int OnLayer;

        public bool LabStair;

        public Action OnPlayerEnterSwitch;
        public Action OnPlayerExitSwitch;

        private void OnEnable() {
            // A switch with no room counts as belonging to the current room. A switch in any other
            // room is not registered.
            if (m_room == null || m_room == GameManager.Instance.CurrentRoom) {
                LayerManager.AddLayerSwitch(this);
            }
        }
        private void OnDisable() {
            // Unregisters even if OnEnable skipped registration. Removing an absent item from a
            // List leaves the list unchanged.
            LayerManager.RemoveLayerSwitch(this);
        }
        private void OnTriggerEnter2D(Collider2D collision) {
            if (collision.tag == "Trap") {
                return;
            }
            if (collision.CompareTag("Enemy") || collision.CompareTag("Companion") || collision.CompareTag("Player")) {
                if (LabStair && collision.attachedRigidbody.TryGetComponent(out Player player)) {
                    if (player.Stats.LayerSwitches.Count == 0) {
                        player.Stats.LayerSwitches.Add(this);
                        // On the first stair switch, MoveToLayer lists the player on OnLayer - 1
                        // and fires the layer events. CurrentPlayerLayer is then overwritten with
                        // OnLayer, so OnLayer 2 leaves the player in list 1 with
                        // CurrentPlayerLayer 2.
                        LayerManager.MoveToLayer(collision.attachedRigidbody.gameObject, OnLayer - 1);
                        LayerManager.CurrentPlayerLayer = OnLayer;
                    } else {
                        player.Stats.LayerSwitches.Add(this);
                        LayerManager.CurrentPlayerLayer = OnLayer;
                    }
                } else {
                    // The Character is read from the attached Rigidbody, so an entering character
                    // needs both.
                    collision.attachedRigidbody.GetComponent<Character>().Stats.LayerSwitches.Add(this);
                    LayerManager.MoveToLayer(collision.attachedRigidbody.gameObject, OnLayer);
                    if (collision.CompareTag("Enemy")) {
                        DebugX.Log($"ENTER: moving {collision.gameObject.name} to {OnLayer}/{LayerManager.LayersInThisRoom}", Color.grey, DebugX.Team.Braretra);
                    }
                }
                if (collision.CompareTag("Player")) {
                    OnPlayerEnterSwitch?.Invoke();
                }
            } else if (collision.GetComponent<ObjectLayerSet>() != null) {
                if (LayerManager.GetOwnLayer(collision.gameObject) != OnLayer) {
                    LayerManager.MoveToLayer(collision.gameObject, OnLayer);
                }
            }
        }

        private void OnTriggerExit2D(Collider2D collision) {
            if (collision.CompareTag("Enemy") || collision.CompareTag("Companion") || collision.CompareTag("Player")) {
                if (collision.CompareTag("Player")) {
                    OnPlayerExitSwitch?.Invoke();
                }
                var stats = collision.attachedRigidbody.GetComponent<Character>();
                stats.Stats.LayerSwitches.Remove(this);
                // Index 0 is the earliest-entered switch still overlapping, so the character falls
                // back to that switch's layer.
                if (stats.Stats.LayerSwitches.Count > 0) {
                    if (!stats.Stats.LayerSwitches[0].LabStair) {
                        LayerManager.MoveToLayer(collision.attachedRigidbody.gameObject, stats.Stats.LayerSwitches[0].OnLayer);
                        if (collision.CompareTag("Enemy")) {
                            DebugX.Log($"EXIT: moving {collision.gameObject.name} to {OnLayer}/{LayerManager.LayersInThisRoom}", DebugX.Team.Braretra);
                        }
                    } else if (collision.CompareTag("Player")) {
                        if (collision.CompareTag("Player")) {
                            // A stair switch at index 0 only resets the player's layer number.
                            // Enemies and companions in this case keep their layer.
                            LayerManager.CurrentPlayerLayer = stats.Stats.LayerSwitches[0].OnLayer;
                        } else {
                            LayerManager.MoveToLayer(collision.attachedRigidbody.gameObject, stats.Stats.LayerSwitches[0].OnLayer);
                        }
                    }
                } else {
                    // With no switches left, only the player is moved to this switch's layer.
                    if (collision.CompareTag("Player")) {
                        LayerManager.MoveToLayer(collision.attachedRigidbody.gameObject, OnLayer);
                    }
                }
            }
        }

        IEnumerator ConfirmAddAction() {
            // Waits one second and then reports to FinishedScene, which builds the layers after
            // one call per registered switch.
            yield return new WaitForSeconds(1f);
            LayerManager.FinishedScene();
        }
    }
}
