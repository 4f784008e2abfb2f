/*
 * Handles a splitting blob enemy's actions and the items it carries inside it. As a loot location
 * it may draw one item when first set up. Carried items are kept as disabled objects under
 * ItemParent, and their sprite is shown in a free item renderer slot. Multiply replaces a blob
 * with smaller copies of the next iteration, hands each copy at most one carried item and throws
 * the rest out, while the smallest iteration turns into goo instead. Reassemble merges two
 * same-iteration blobs into one blob of the previous iteration that takes both sets of items, and
 * BlobUtilities decides when that happens.
 */
using System.Linq;
using LuckyTower.Combat;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace LuckyTower.CharacterSystem {
    public class BlobAction : CharacterAction, ILootLocation {
        /// <summary>
        /// Room name of the enemy's platform. This setter only logs an error and stores nothing, as
        /// do the setters of the two item lists below.
        /// </summary>
        public string LocationInTower { get => (m_character as Enemy).Platform.GetComponent<LevelElement>().Room.name?? ""; set => DebugX.LogError("Blob can't be set to specific location", DebugX.Team.All); }
        public System.Collections.Generic.List<PickupItem> RequiredObjects { get => null; set => DebugX.LogError("Blob can't have required items", DebugX.Team.All); }
        public System.Collections.Generic.List<PickupItem> AlwaysDropObjects { get => null; set => Debug.LogError("Blob can't have always drop objects"); }
        /// <summary>
        /// The weighted carried-item table from the stats is what the loot log draws from.
        /// </summary>
        public System.Collections.Generic.List<WeightedElement<PickupItem>> PotentialLootObjects { get => m_character.Stats.CarriedItem; }
        public bool DropMultipleRequired { get => false; }
        public bool ForceRequiredDrop { get => false; }
        public bool DroppedRequired { get; set; }
        public System.Collections.Generic.List<PickupItem> ItemsInBlob { get => m_itemsInBlob; }

        /// <summary>
        /// Items currently inside this blob, in the order they were taken in. Multiply hands them
        /// out from the front.
        /// </summary>
        private System.Collections.Generic.List<PickupItem> m_itemsInBlob = new System.Collections.Generic.List<PickupItem>();

        /// <summary>
        /// Scale of a portrait or square sprite in an item slot when it fits the slot. Wide sprites
        /// start at 1 instead.
        /// </summary>
        private static float c_scale = 0.9f;
        /// <summary>
        /// Extra x shift added after centring a rotated wide sprite in its slot.
        /// </summary>
        private static float c_xOffset = -0.05f;

        public BlobAction(Character character) : base(character) { }

        /// <summary>
        /// Rolls ItemChance, and only for an iteration 0 blob that isn't assembling, registers the
        /// blob with the loot log and adds one drawn item as a new instance. A blob created by
        /// Reassemble has Assembling set, so it gets no fresh loot here, and the flag is cleared so
        /// it can take part in merging again.
        /// </summary>
        public void AddToLootLog() {
            //temporary fix to remove items if multiplying
            if (UtilityFunctions.RollChance(m_character.Stats.ItemChance) && m_character.Stats.Iteration == 0 && !m_character.Stats.Assembling) {
                LootLog.Instance.AddLootableObjectToLootLog(this);
                AddItemsToBlob(LootLog.Instance.GetItemsToLoot(m_character.Stats.CarriedItem, 1, this), true);
            } else if(m_character.Stats.Assembling) {
                m_character.Stats.Assembling = false;
            }
        }

        public void Multiply() {
            // At the last iteration the blob can't split further: it is frozen in place, marked
            // Assembling so it can't merge, and SpawnGoo replaces it.
            if(m_character.Stats.Iteration == m_character.Stats.NumberOfScales) {
                m_character.Components.Rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezePositionY | RigidbodyConstraints2D.FreezeRotation;
                m_character.Stats.Assembling = true;

                if (m_character.Components.KillClips.Length > 0) AudioManager.Instance.PlayOneShotDeleteAfter(m_character.Components.KillClips, m_character.Sounds.SoundEffectsOneShotSource);
                SpawnGoo();
                DebugX.LogError($"killing smol blob at position {m_character.transform.position}", DebugX.Team.Braretra);
            } else {
                // Each copy uses the next iteration's prefab and spawns ScaleValue above the
                // parent. Its impulse is up (i+1)*2 plus sideways i*4 divided by the copy's
                // iteration, signed by scale and facing. For example, two copies at iteration 2
                // get (0, 2) for copy 0 and (±2, 4) for copy 1.
                for (int i = 0; i < m_character.Stats.NumberOfCopies; i++) {
                    Character copy = MonoBehaviour.Instantiate(GameManager.Instance.ItemLibrary.GetCharacter($"Blob{m_character.Stats.Iteration + 1}"), m_character.transform.position + Vector3.up * m_character.Stats.ScaleValue, Quaternion.identity, m_character.transform.parent);
                    copy.Stats.Iteration = m_character.Stats.Iteration + 1;
                    copy.Actions.AddForce((Vector2.up * (i + 1) * 2) + (Vector2.right * i * 4 * Mathf.Sign(m_character.transform.localScale.x) * ((m_character.Stats.FacingDirection == FacingDirections.Right) ? 1 : -1) / (copy.Stats.Iteration)));
                    copy.Utilities.CurrentAttackCooldown = copy.Stats.MinimumAttackCooldown;
                    // Copies that can still split join combat. The smallest ones start wandering
                    // through the idle timer instead.
                    if (copy.Stats.Iteration < m_character.Stats.NumberOfScales) CombatManager.AddEnemy(copy);
                    else (copy.Utilities as BlobUtilities).SetStartIdleTime();
                    copy.Components.Animator.PlayAnimationState("Jump", 0, 0.5f);
                    copy.Components.Animator.SetAnimatorParameter("Jumping", true);
                    // Each copy with room takes the front item as the existing object, with no new
                    // instance. An item therefore leaves this list once, and each copy gets at
                    // most one.
                    if (m_itemsInBlob.Count > 0 && m_itemsInBlob[0] != null && copy.Stats.MaxCarriedItems > 0) {
                        (copy.Actions as BlobAction).AddItemToBlob(m_itemsInBlob[0], false);
                        m_itemsInBlob.RemoveAt(0);
                    }
                    // Only the first copy plays the effect, so it fires once per split.
                    if (i == 0) copy.Components.FX.PlaySmallFX();
                }
                if(m_character.Stats.DropGooOnSplit)
                    MonoBehaviour.Instantiate(m_character.Components.GooPrefab, m_character.transform.position, Quaternion.identity, m_character.transform.parent);

                // Whatever no copy took is thrown into the room before this blob is destroyed,
                // since the items are parented under it.
                RemoveAllItemsFromBlob();

                if (m_character.Components.KillClips.Length > 0) AudioManager.Instance.PlayOneShotDeleteAfter(m_character.Components.KillClips, m_character.Sounds.SoundEffectsOneShotSource);
                MonoBehaviour.Destroy(m_character.gameObject);
            }
        }

        /// <summary>
        /// Merges this blob and other, which share an iteration, into one blob of iteration - 1 at
        /// this position. Iteration 0 has nothing to merge into.
        /// </summary>
        public void Reassemble(Character other) {
            if(m_character.Stats.Iteration == 0) {
                return; }
            Character reassembled = MonoBehaviour.Instantiate(GameManager.Instance.ItemLibrary.GetCharacter(string.Format("Blob{0}", m_character.Stats.Iteration - 1)), m_character.transform.position, Quaternion.identity, m_character.transform.parent);
            reassembled.Stats.Iteration = m_character.Stats.Iteration - 1;
            // Assembling stops AddToLootLog from giving the new blob fresh loot, and the disabled
            // pickup keeps it from being collected as an item.
            reassembled.Stats.Assembling = true;
            reassembled.GetComponent<PickupItem>().EnablePickup = false;
            CombatManager.AddEnemy(reassembled);
            other.transform.position = reassembled.transform.position;

            // The first transfer also destroys anything the new blob already held. Then both sets
            // of items move over as existing objects, limited by the new blob's MaxCarriedItems
            // and size rule.
            reassembled.Components.Animator.PlayAnimationState("assemble");

            (reassembled.Actions as BlobAction).AddItemsToBlob((m_character.Actions as BlobAction).ItemsInBlob, false, true);
            (reassembled.Actions as BlobAction).AddItemsToBlob((other.Actions as BlobAction).ItemsInBlob, false);

            // Both parents are destroyed only after their items were reparented under the new
            // blob.
            MonoBehaviour.Destroy(other.gameObject);
            MonoBehaviour.Destroy(m_character.gameObject);
        }

        public override void GetHitReaction() {
            base.GetHitReaction();
            // A hit restarts the timer that BlobUtilities compares with AssembleLastHitTime, so a
            // struck blob waits before merging.
            m_character.Stats.TimeSinceLastHit = 0;
        }

        public void SpawnGoo() {
            // Throws a goo object up and forward like a dropped item, then destroys the blob. The
            // impulse is (localScale.x, 2) times ItemDropForce and the goo's mass, with y made
            // positive, on top of the blob's velocity. The torque spins against the facing side.
            Rigidbody2D goo = MonoBehaviour.Instantiate(m_character.Components.GooPrefab, m_character.transform.position + Vector3.up, Quaternion.identity, m_character.transform.parent).GetComponent<Rigidbody2D>();
			Vector2 direction = new Vector2(m_character.transform.localScale.x, 2) * m_character.Components.ItemDropForce * goo.mass;
            direction.y = Mathf.Abs(direction.y);
            goo.velocity = m_character.Components.Rigidbody.velocity;
            goo.AddForce(direction, ForceMode2D.Impulse);
            goo.AddTorque(Random.Range(0.5f, 1f) * m_character.Components.MaxItemDropRotationForce * goo.mass * Mathf.Sign(m_character.transform.localScale.x) * -1);

            DebugX.Log($"instantiating goo at {m_character.transform.position}", DebugX.Team.Braretra);
            MonoBehaviour.Destroy(m_character.gameObject);
        }

        /// <summary>
        /// Scale falls linearly from 1 at iteration 0 to MinScale at NumberOfScales. For example,
        /// MinScale 0.4 and NumberOfScales 3 give 0.8 at iteration 1 and 0.4 at iteration 3.
        /// </summary>
        public float GetScale(int iteration) {
            return 1 - ((1 - m_character.Stats.MinScale) / m_character.Stats.NumberOfScales) * iteration;
        }

        /// <summary>
        /// Wraps a single item in a list for AddItemsToBlob.
        /// </summary>
        public void AddItemToBlob(PickupItem item, bool instantiate, bool deleteExisting = false) {
            System.Collections.Generic.List<PickupItem> items = new System.Collections.Generic.List<PickupItem>();
            items.Add(item);
            AddItemsToBlob(items, instantiate, deleteExisting);
        }

        /// <summary>
        /// With instantiate true the items act as templates and copies are stored. With false the
        /// given objects themselves are moved into the blob.
        /// </summary>
        public void AddItemsToBlob(System.Collections.Generic.List<PickupItem> items, bool instantiate, bool deleteExiting = false) {
            if (deleteExiting) {
                for (int i = m_itemsInBlob.Count - 1; i >= 0; i--) MonoBehaviour.Destroy(m_itemsInBlob[i].gameObject);
                m_itemsInBlob.Clear();
            }

            // A full blob takes nothing, and because it returns here it doesn't release any of the
            // given items either.
            if (m_itemsInBlob.Count >= m_character.Stats.MaxCarriedItems) return;

            foreach (PickupItem item in items) {
                // Items with Size at least 3 - Iteration don't fit: at iteration 0 sizes 3 and up
                // are refused, at iteration 2 sizes 1 and up. A refused existing object is dropped
                // into the current room like loot, while a refused template is simply skipped.
                if (item.Size >= 3 - m_character.Stats.Iteration) {
                    if (!instantiate) {
                        item.Rigidbody.freezeRotation = false;
                        item.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                        item.Rigidbody.simulated = true;
                        item.Rigidbody.gameObject.layer = item.Layer;
                        item.Collider.enabled = true;
                        item.EnablePickup = true;
                        item.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                        item.DroppedAsLoot = true;
                        item.gameObject.SetActive(true);
                        Vector2 direction = new Vector2(m_character.transform.localScale.x, 2) * m_character.Components.ItemDropForce * item.Rigidbody.mass;
                        direction.y = Mathf.Abs(direction.y);
                        item.Rigidbody.velocity = m_character.Components.Rigidbody.velocity;
                        item.Rigidbody.AddForce(direction, ForceMode2D.Impulse);
                        if (!item.UseFixedRotationOnDrop)
                            item.Rigidbody.AddTorque(Random.Range(0.5f, 1f) * m_character.Components.MaxItemDropRotationForce * item.Rigidbody.mass * item.RotationMultiplier * Mathf.Sign(m_character.transform.localScale.x) * -1);
                        else
                            item.Rigidbody.AddTorque(item.Rigidbody.mass * item.RotationOnDrop * Mathf.Sign(m_character.transform.localScale.x) * -1);
                    }
                    continue;
                }

                PickupItem scaled = item;

                if (instantiate) scaled = MonoBehaviour.Instantiate(item, m_character.transform.position, Quaternion.identity);

                // Physics, collision and pickup are switched off so the stored item rides with the
                // blob without being collected or pushing anything.
                scaled.Rigidbody.velocity = Vector2.zero;
                scaled.Rigidbody.freezeRotation = true;
                scaled.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
                scaled.Rigidbody.simulated = false;
                scaled.Collider.enabled = false;
                scaled.EnablePickup = false;
                scaled.Rigidbody.gameObject.layer = 0;

                // Moving by the renderer's offset puts the item's visible part, not its root, on
                // ItemParent.
                Vector3 offset = scaled.Renderer.transform.position - scaled.transform.position;
                scaled.transform.position = m_character.Components.ItemParent.position - offset;

                // The object stays hidden, and the blob shows it through ReplaceSprite instead.
                scaled.gameObject.SetActive(false);

                m_character.Components.Animator.PlayAnimationState("AddItem", 1);

                ReplaceSprite(scaled.Renderer.sprite);

                // Pickup handlers get the blob as the collector.
                if(scaled.OnPickupEvent != null)
                    scaled.OnPickupEvent(m_character);
                scaled.transform.SetParent(m_character.Components.ItemParent);

                m_itemsInBlob.Add(scaled);
                // Stops once capacity is reached, and any remaining items are left as they are.
                if (m_itemsInBlob.Count == m_character.Stats.MaxCarriedItems) break;
            }
        }

        /// <summary>
        /// Releases every carried item into parent, or into the current room when none is given,
        /// with the same throw as a loot drop, and empties all item slots.
        /// </summary>
        public void RemoveAllItemsFromBlob(Transform parent = null) {
            foreach (PickupItem item in m_itemsInBlob) {
                item.Rigidbody.freezeRotation = false;
                item.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                item.Rigidbody.simulated = true;
                item.Rigidbody.gameObject.layer = item.Layer;
                item.Collider.enabled = true;
                item.EnablePickup = true;
                item.transform.SetParent(parent == null ? GameManager.Instance.CurrentRoom.transform : parent);
                item.DroppedAsLoot = true;
                item.gameObject.SetActive(true);

                // Every slot is reset to EmptySprite and hidden, so ReplaceSprite sees them as
                // free again.
                foreach (SpriteRenderer renderer in m_character.Components.ItemRenderers) {
                    renderer.sprite = m_character.Components.EmptySprite;
                    renderer.gameObject.SetActive(false);
                }

                Vector2 direction = new Vector2(m_character.transform.localScale.x, 2) * m_character.Components.ItemDropForce * item.Rigidbody.mass;
                direction.y = Mathf.Abs(direction.y);
                item.Rigidbody.velocity = m_character.Components.Rigidbody.velocity;
                item.Rigidbody.AddForce(direction, ForceMode2D.Impulse);
                if(!item.UseFixedRotationOnDrop)
                    item.Rigidbody.AddTorque(Random.Range(0.5f, 1f) * m_character.Components.MaxItemDropRotationForce * item.Rigidbody.mass * item.RotationMultiplier * Mathf.Sign(m_character.transform.localScale.x) * -1);
                else
                    item.Rigidbody.AddTorque(item.Rigidbody.mass * item.RotationOnDrop * Mathf.Sign(m_character.transform.localScale.x) * -1);

                if(item.OnDropEvent != null)
                    item.OnDropEvent(true);
            }
            // Cleared after the loop because the list can't change during the foreach.
            m_itemsInBlob.Clear();
        }

        /// <summary>
        /// Shows a sprite in the first slot still holding EmptySprite. If every slot is taken, the
        /// item is stored without a visible icon.
        /// </summary>
        private void ReplaceSprite(Sprite sprite) {
            if (!m_character.Components.ItemRenderers.Any(r => r.sprite == m_character.Components.EmptySprite))
                return;

            SpriteRenderer replaced = m_character.Components.ItemRenderers.First(r => r.sprite == m_character.Components.EmptySprite);
            // EmptySprite's size is the slot size the new sprite must fit.
            float x = m_character.Components.EmptySprite.bounds.size.x;
            float y = m_character.Components.EmptySprite.bounds.size.y;

            Vector3 replacePos = replaced.bounds.center;

            replaced.sprite = sprite;
            float width = sprite.bounds.size.x;
            float height = sprite.bounds.size.y;
            // Wide sprites start at scale 1 and are turned 90 degrees, while others start at
            // c_scale. A dimension larger than the slot caps the scale at slot/size, and the
            // smaller cap wins. For example, in a 1 by 1 slot a sprite 2 wide and 0.5 high gets
            // maxX 0.5 and maxY 1, so it is scaled to 0.5 and rotated, while a 0.5 by 0.8 sprite
            // gets 0.9.
            float maxX = height < width ? 1 : c_scale;
            float maxY = height < width ? 1 : c_scale;

            if (width > x) {
                maxX = x / width;
            }
            if (height > y) {
                maxY = y / height;
            }
            float biggerScale = Mathf.Min(maxX, maxY);
            replaced.transform.localScale = new Vector3(biggerScale, biggerScale, 1);

            if (height < width) {
                replaced.transform.localEulerAngles = Vector3.forward * 90;
            }

            // Scaling and rotating move the bounds centre, so the slot is shifted back to where
            // its centre was before the sprite changed.
            Vector3 offset = replacePos - replaced.bounds.center;

            if(height < width) {
                offset.x += c_xOffset;
            }

            replaced.transform.position += offset;
            replaced.gameObject.SetActive(true);
        }
    }
}
