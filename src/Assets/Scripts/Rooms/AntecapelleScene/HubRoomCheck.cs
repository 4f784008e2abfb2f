/*
 * Runs once, when the player's collider enters this trigger: it picks one random following
 * companion who still has mood dialogue pending or a nonzero gold demand, queues that companion's
 * dialogue trigger, then destroys this object.
 */
using System.Linq;
using UnityEngine;

namespace LuckyTower.CharacterSystem
{
    public class HubRoomCheck : MonoBehaviour
    {
        [SerializeField] private bool m_smalltalkTrigger;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // Both the tag and the layer must match.
            if (collision.CompareTag("Player") && LayerMask.NameToLayer("Player") == collision.gameObject.layer)
            {
                DebugX.Log("Player entered HubRoomCheck", DebugX.Team.Braretra);
                Player player = collision.GetComponent<Player>();

                var candidates = player.Stats.GetFollowingCompanions().Where(c => c.Stats.HadDialogueAtCurrentMoodWithoutSet() == false || c.Utilities.CheckGoldDemand() != 0).ToList();

                if (candidates.Count > 0)
                {
                    candidates.ElementAt(Random.Range(0, candidates.Count));
                    // Integer Random.Range excludes its upper bound, so three candidates give
                    // index 0, 1 or 2.
                    player.Components.DialogueManager.AddExternalTrigger(candidates.ElementAt(Random.Range(0, candidates.Count)).Components.DialogueTrigger); 
                }

                // Runs even with no candidates, so the check never repeats.
                Destroy(gameObject);
            }
        }
    }
}
