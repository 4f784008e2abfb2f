/*
 * Controls what a dead character's corpse shows and what it still holds, namely the armor and
 * helmet that can be looted. SetValues has to run first, because Loot, DestroyArmor,
 * AdjustArmorSprites and ResetBodySkin use the ragdoll, armor and corpse item set there without
 * checking them. Looting, destroying or picking up a piece clears its field, which drives
 * HasArmor, HasHelmet and Looted. The same steps switch the body, shoulder and head sprite
 * resolvers to their "Nude" labels. SpikeDeath pins the corpse item in place and replays the death
 * animation.
 */
using UnityEngine.U2D.Animation;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.Utilities;

namespace LuckyTower.CharacterSystem
{
    public class CorpseGraphicsHandler : MonoBehaviour
    {
        const string c_armorSpriteCategory = "Body";

        [SerializeField] SpriteResolver m_headResolver;
        [SerializeField] SpriteResolver m_bodyResolver;
        [SerializeField] Sprite m_nudeSprite;
        [SerializeField] SpriteRenderer m_armorFlesh;
        [SerializeField] SpriteRenderer m_bodySkinSprite;
        [SerializeField] SpriteResolver m_shoulderFront;
        [SerializeField] SpriteResolver m_shoulderBack;

        [SerializeField] GameObject m_nonRagdollLegsNude;
        [SerializeField] GameObject m_nonRagdollLegsClothed;
        [SerializeField] List<GameObject> m_nudeLegs;
        [SerializeField] List<GameObject> m_clothedLegs;
        [SerializeField] List<GameObject> m_underpants;

        [SerializeField] GameObject m_poolOfBlood;
        [SerializeField] Animator m_animator;
        [SerializeField] List<GameObject> m_ragdollObjects;
        [SerializeField] ReparentGameObject m_reparenter;

        /// <summary>
        /// A null value means the piece is gone, so HasArmor and Looted follow these two fields.
        /// </summary>
        Armor m_armorToLoot;
        Helmet m_helmetToLoot;
        PickupItem m_corpseItem;
        public Ragdoll m_ragdoll;

        //Properties
        //True if neither armor or helmet can be looted
        public bool Looted => !(HasArmor || HasHelmet);
        //True if armor can be looted
        public bool HasArmor => m_armorToLoot != null;
        //True if helmet can be looted
        public bool HasHelmet => m_helmetToLoot != null;

        public Armor Armor => m_armorToLoot;
        public Ragdoll Ragdoll { get => m_ragdoll; set => m_ragdoll = value; }

        public Helmet Helmet => m_helmetToLoot;
        public Animator Animator => m_animator;
        public PickupItem CorpseItem => m_corpseItem;
        public GameObject PoolOfBlood { get => m_poolOfBlood; set => m_poolOfBlood = value; }
        public Vector2 SpikeSameSide { get; private set; }
        public Vector2 SpikeDiffSide { get; private set; }
        public LayerMask GroundLayer { get; private set; }

        /// <summary>
        /// A null armor or helmet argument keeps whatever was stored before instead of clearing it.
        /// A stored piece has its Owner set to null, so no character owns it any more.
        /// </summary>
        public void SetValues(Armor armor, Helmet helmet, PickupItem corpseItem, Vector2 spikeSameSide, Vector2 spikeDifferentSide, LayerMask groundLayer, Ragdoll ragdoll)
        {
            if (armor != null)
            {
                m_armorToLoot = armor;
                m_armorToLoot.Owner = null;
            }

            if (helmet != null)
            {
                m_helmetToLoot = helmet;
                m_helmetToLoot.Owner = null;
            }

            m_corpseItem = corpseItem;

            SpikeSameSide = spikeSameSide;
            SpikeDiffSide = spikeDifferentSide;
            Ragdoll = ragdoll;

            // Subtracts the Wall layer's bit value from the mask, which removes Wall when
            // groundLayer includes it.
            GroundLayer = groundLayer - LayerMask.GetMask("Wall");

            // The blood pool moves 0.8 units up on every call, so calling this twice moves it 1.6
            // units.
            m_poolOfBlood.transform.position += new Vector3(0, .8f);

            if(m_armorToLoot!= null)
            {
                // The body skin is applied one frame later through the coroutine in ResetBodySkin.
                ResetBodySkin(1);
            }
        }

        /// <summary>
        /// The player drops each remaining piece, each piece raises its unequip event, and both
        /// fields are then cleared so Looted becomes true. AdjustArmorSprites and
        /// AdjustHelmetSprites run even when nothing was there, which still disables the ragdoll's
        /// trousers.
        /// </summary>
        public void Loot(Character player)
        {
            if (m_armorToLoot != null)
            {
                PickupItem itemComponent = m_armorToLoot.GetComponent<PickupItem>();

                m_armorToLoot.gameObject.SetActive(true);

                // The ragdoll gets its underpants before the armor leaves the corpse.
                m_ragdoll.SetUnderpants();
                player.Actions.DropItem(itemComponent, true);

                m_armorToLoot.OnUnequipEvent?.Invoke();
            }

            if (m_helmetToLoot != null)
            {
                PickupItem itemComponent = m_helmetToLoot.GetComponent<PickupItem>();

                m_helmetToLoot.gameObject.SetActive(true);
                player.Actions.DropItem(itemComponent, true);

                m_helmetToLoot.OnUnequipEvent?.Invoke();
            }

            AdjustArmorSprites();
            AdjustHelmetSprites();

            m_armorToLoot = null;
            m_helmetToLoot = null;
        }

        /// <summary>
        /// Only the armor is affected. The destroy event gets true, the body is switched to nude
        /// sprites and the field is cleared, while the helmet stays lootable.
        /// </summary>
        public void DestroyArmor()
        {
            if (m_armorToLoot != null)
            {
                DebugX.Log("destroying armor on corpse");

                m_armorToLoot.OnDestroyEvent?.Invoke(true);
                AdjustArmorSprites();

                m_armorToLoot = null;
            }
        }

        /// <summary>
        /// Moves the helmet into the current room at the corpse's position and makes it a dynamic,
        /// collidable pickup on the Items layer. Its renderer stays off until someone picks it up.
        /// A one-shot handler then shows the helmet, strips the head sprite and clears
        /// m_helmetToLoot, so the corpse keeps its helmet look until that pickup.
        /// </summary>
        public void EnableHelmetPickup()
        {
            if (m_helmetToLoot != null)
            {
                DebugX.Log("enable helmet pickup on corpse");

                PickupItem helmet = m_helmetToLoot.GetComponent<PickupItem>();

                helmet.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
                helmet.transform.position = transform.position;

                helmet.gameObject.layer = LayerMask.NameToLayer("Items");
                helmet.Rigidbody.simulated = true;
                helmet.Collider.enabled = true;
                helmet.Rigidbody.bodyType = RigidbodyType2D.Dynamic;
                helmet.EnablePickup = true;

                // The delegate is declared as null first so the lambda can refer to itself and
                // unsubscribe after the first pickup.
                System.Action<Character> pickupEvent = null;
                pickupEvent += (Character c) =>
                {
                    helmet.Renderer.enabled = true;
                    AdjustHelmetSprites();

                    helmet.OnPickupEvent -= pickupEvent;
                    m_helmetToLoot = null;
                };
                helmet.OnPickupEvent += pickupEvent;

                helmet.Renderer.enabled = false;
                helmet.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Stops and unrotates the corpse and places it at pos. It then freezes its X position,
        /// makes it kinematic and turns off its collider and pickup. After that it sets DamageType
        /// to 1 and restarts death_newSystem from time 0 on animator layers 0 and 2.
        /// </summary>
        public void SpikeDeath(Vector2 pos)
        {
            DebugX.Log("playing spike death");
            m_corpseItem.Rigidbody.velocity = Vector2.zero;
            transform.rotation = Quaternion.Euler(Vector3.zero);
            m_corpseItem.Rigidbody.freezeRotation = true;
            transform.position = pos;

            m_corpseItem.Rigidbody.constraints = RigidbodyConstraints2D.FreezePositionX;
            m_corpseItem.Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            m_corpseItem.Collider.enabled = false;
            m_corpseItem.EnablePickup = false;

            m_animator.SetFloat("DamageType", 1f);
            m_animator.Play("death_newSystem", 0, 0f);
            m_animator.Play("death_newSystem", 2, 0f);
        }

        /// <summary>
        /// The body switches to category Body_Nude with label Nude. The flesh sprite changes only
        /// when a nude sprite is assigned, and the shoulders keep their current category but take
        /// the Nude label.
        /// </summary>
        private void AdjustArmorSprites()
        {
            m_ragdoll.DisableTrousers();

            m_bodyResolver.SetCategoryAndLabel("Body_Nude", "Nude");
            if(m_nudeSprite != null)
            {
                m_armorFlesh.sprite = m_nudeSprite;
            }
            m_shoulderFront.SetCategoryAndLabel(m_shoulderFront.GetCategory(), "Nude");
            m_shoulderBack.SetCategoryAndLabel(m_shoulderBack.GetCategory(), "Nude");
        }

        private void AdjustHelmetSprites()
        {
            m_headResolver.SetCategoryAndLabel(m_headResolver.GetCategory(), "Nude");
        }

        /// <summary>
        /// When waitFrames is above 0, the call schedules itself again with 0 after that many
        /// frames. It reads m_armorToLoot only when it actually runs, so armor looted or destroyed
        /// in between means no sprite is applied.
        /// </summary>
        public void ResetBodySkin(int waitFrames)
        {
            if(waitFrames > 0)
            {
                StartCoroutine(UtilityFunctions.WaitFrames(waitFrames, () => { ResetBodySkin(0); }));
                return;
            }

                if (m_armorToLoot?.ArmorItem.BodySkinSprite != null)
                {
                    m_bodySkinSprite.sprite = m_armorToLoot.ArmorItem.BodySkinSprite;
                }
        }
    }
}
