/*
 * A potion with no status that spawns goo instead. When it breaks, a goo prefab is launched into
 * the current room; when it is drunk outside the Village, a puking effect manager is attached to
 * the drinker's mouth. Setting the status to None before base.Start stops the base class from
 * wiring its area effect to the break event. The break listener is then replaced with SpawnGoo.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Potions
{
    public class GooPotion : PuzzlePotion
    {
        [SerializeField] GameObject m_gooPrefab;
        [SerializeField] GameObject m_blobPukingManagerPrefab;

        protected override void Start()
        {
            PotionStatusEffect = Status.None;
            base.Start();
            if (m_breakFromFall)
            {
                m_breakFromFall.OnBreak.RemoveListener(m_actingOnAllCharactersAction);
                m_breakFromFall.OnBreak.AddListener(() =>
                {
                    // Spawn Goo on fall
                    SpawnGoo();
                });
            }
        }

        /// <summary>
        /// Overrides the base check so the potion can be drunk even though it has no status; only
        /// the Monkey character is refused.
        /// </summary>
        public override bool Use(Character character)
        {
            if (character.CharacterName == LocaDatabase.Characters.Monkey)
            {
                return false;
            }

            character.Actions.StartDrinkPotionAnimation(this);
            return true;
        }

        public override PickupItem DrinkPotion(Character c)
        {
            if (GameManager.Instance.SceneName != GameData.SceneName.Village)
            {
                // Spawn BlobFXManager
                Instantiate(m_blobPukingManagerPrefab, c.Components.ColorReplacer.Mouth.transform).GetComponent<BlobPukingManager>().Character = c;
            }

            // Spawn Bottle
            GameObject bottle = Instantiate(m_emptyBottle);
            bottle.transform.position = transform.position;

            // Deactivate Potion
            gameObject.SetActive(false);
            return bottle.GetComponent<PickupItem>();
        }

        private void SpawnGoo()
        {
            if (GameManager.Instance.SceneName == GameData.SceneName.Village)
            {
                return;
            }

            Rigidbody2D goo = Instantiate(m_gooPrefab, gameObject.transform.position, Quaternion.identity, GameManager.Instance.CurrentRoom.transform).GetComponent<Rigidbody2D>();
            // The impulse is diagonal toward the side the potion moved before breaking and is
            // scaled by goo mass. Example: XVelocityBeforeBreak -2 and mass 1 give (-3, 3). A zero
            // velocity counts as rightward, because Mathf.Sign(0) is 1.
            Vector2 knockback = (Vector2.right * Mathf.Sign(m_breakFromFall.XVelocityBeforeBreak) + Vector2.up) * 3 * goo.mass;
            DebugX.LogError($"Instantiating goo with {knockback}");
            goo.AddForce(knockback, ForceMode2D.Impulse);
        }
    }
}
