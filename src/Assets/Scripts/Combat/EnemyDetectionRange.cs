/*
 * Watches a 2D trigger collider for characters on the chosen layers and pulls them into combat. A
 * character is registered with CombatManager, along with the player's engaged companions, only if
 * it is alive, can attack, and either faces the player or stands within 0.75 units horizontally.
 * When a character leaves and is outside the horizontal span centred on the player, the furthest
 * enemy is dropped. DetectionRangeEnabled switches the whole detector on or off.
 */
using Cinemachine;
using LuckyTower.CharacterSystem;
using UnityEngine.Rendering;
using UnityEngine;
using LuckyTower.LevelLayers;
using System.Linq;
using LuckyTower.RoomGeneration;

namespace LuckyTower.Combat
{
    public class EnemyDetectionRange : MonoBehaviour
    {
        [SerializeField]
        private Collider2D m_detectionRange;

        [SerializeField]
        private LayerMask m_detectionLayer;

        public Collider2D Range => m_detectionRange;

        public LayerMask DetectionLayer
        {
            get => m_detectionLayer;
            set => m_detectionLayer = value;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Accepts the collider only if its layer bit is already in the mask. With mask 0b0110,
            // layer 2 gives 0b0100, the OR stays 0b0110 and passes; layer 0 gives 0b0111 and is
            // ignored.
            if ((m_detectionLayer | (1 << collision.gameObject.layer)) == m_detectionLayer)
            {
                Character character = collision.GetComponent<Character>();

                // && binds tighter than ||, so this skips non-characters and, separately, Blob
                // enemies whose Iteration has reached NumberOfScales.
                if (character == null || character.Stats.CharacterType == CharacterTypes.Enemy && character.Stats.EnemyType == CharacterStats.EnemyTypes.Blob && character.Stats.Iteration == character.Stats.NumberOfScales)
                {
                    return;
                }

                // Skips characters already registered, so re-entering the trigger never adds them
                // twice.
                if (CombatManager.ContainsEnemy(character))
                {
                    return;
                }

                if (character != null && character.Stats.Health > 0 && character.Stats.CommandPattern.CanAttack)
                {
                    if (character.Utilities.IsFacingPlayer() || Mathf.Abs(character.transform.position.x - transform.position.x) <= 0.75f)
                    {
                        if (character.Stats.CharacterType == CharacterTypes.Companion)
                        {
                            character.Stats.Evil = true;
                        }

                        if(character.GetType() == typeof(PatrolingEnemy) && (GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabRegular) || GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabHUB) || GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabExit) || GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.LabKey)))
                        {
							if (!CombatManager.ContainsEnemy(character))
							{
                                // The second argument is true for any eye type other than Angry.
                                CombatManager.AddEnemy(character, character.Components.Animator.EnemyAnimator.CurrentEyeType != EnemyAnimator.EyeTypes.Angry);
                            }
                        }
                        else
                        {
                            CombatManager.AddEnemy(character, character.Components.Animator.EnemyAnimator.CurrentEyeType != EnemyAnimator.EyeTypes.Angry);
                        }

                        // Companions that have disengaged from combat are left out.
                        CombatManager.AddCompanions(Player.CurrentPlayer.Stats.GetCurrentPlayerGroup().Where(c => !c.Stats.DisengagedCombat).ToList());
                    }
                }
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if ((m_detectionLayer | (1 << collision.gameObject.layer)) == m_detectionLayer)
            {
                // Removal happens only while the player's fight list and CombatManager's count
                // differ. The enemy removed is the furthest one, not necessarily the character
                // that just left.
                if (collision.GetComponent<Character>() != null && !IsObjectInRange(collision.gameObject) && GameManager.Instance.Player.Stats.GetCurrentFightEnemies().Count != CombatManager.EnemiesCount())
                {
                    CombatManager.RemoveFurthestEnemy();
                }
            }
        }

        public bool IsObjectInRange(GameObject gameObject)
        {
            // Objects on any layer other than the player's current one count as out of range.
            if (LayerManager.GetOwnLayer(gameObject) == LayerManager.CurrentPlayerLayer)
            {
                // The span is centred on the player, not on this collider. With player x 10 and
                // range width 6, the open interval is 7 to 13, so an object at exactly 13 is
                // outside.
                float leftBoundary = GameManager.Instance.Player.transform.position.x - m_detectionRange.bounds.size.x / 2;
                float rightBoundary = GameManager.Instance.Player.transform.position.x + m_detectionRange.bounds.size.x / 2;

                return gameObject.transform.position.x > leftBoundary && gameObject.transform.position.x < rightBoundary;
            }

            return false;
        }

        public void DetectionRangeEnabled(bool enable)
        {
            if (enable)
            {
                // Toggles every Collider2D on this GameObject, not only m_detectionRange.
                foreach (Collider2D collider in GetComponents<Collider2D>())
                {
                    collider.enabled = true;
                }
            }
            else
            {
                foreach (Collider2D collider in GetComponents<Collider2D>())
                {
                    collider.enabled = false;
                }
            }
        }
    }
}
