/*
 * Drives the drain under the cauldron. It tracks the empty bottle standing in its trigger, and
 * when DrainPotion runs it has the cauldron brew into that bottle's spot, frees a locked bottle
 * that has since left, or releases a held hunter. DisableBottlePickup locks the tracked bottle and
 * caches its animator, and DrainPotion uses that cache to tell these cases apart.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Potions
{
    public class PuzzleMakePotion : MonoBehaviour
    {
        private PuzzlePotion bottleOverDrain;
        private PuzzleCauldron cauldron;
        private Animator bubbleAnimator;
        private Animator bottleAnimator;

        public PuzzlePotion BottleOverDrain => bottleOverDrain;

        private void Start()
        {
            // Both lookups search from the grandparent, so the cauldron and the bubbling liquid
            // must sit under the object two levels above this drain.
            cauldron = transform.parent.parent.GetComponentInChildren<PuzzleCauldron>();
            bubbleAnimator = transform.parent.parent.GetComponentInChildren<BubblingContent>().GetComponent<Animator>();
        }

        public void DisableBottlePickup()
        {
            if (bottleOverDrain != null)
            {
                DebugX.Log($"setting animator of {bottleOverDrain}", DebugX.Team.Braretra, bottleOverDrain);
                bottleOverDrain.ParentItem.EnablePickup = false;
                bottleOverDrain.ParentItem.EnableItemPush = false;
                bottleAnimator = bottleOverDrain.GetComponent<Animator>();
            }
            else
            {
                // With the cache cleared, a later DrainPotion that finds no bottle skips the
                // stray-bottle branch.
                bottleAnimator = null;
            }
        }

        public void DrainPotion()
        {
            bubbleAnimator.SetTrigger("Refill");
            Animator drainAnimator = GetComponentInChildren<Animator>();
            drainAnimator.SetBool("BottleExists", bottleOverDrain != null);
            drainAnimator.SetTrigger("drain");
            GetComponent<SpriteRenderer>().color = bubbleAnimator.GetComponent<SpriteRenderer>().color;


            if (bottleOverDrain != null)
            {
                // A bottle the player is holding is unequipped first, so a destroyed object is not
                // left as the current weapon.
                if (Player.CurrentPlayer.Stats.CurrentWeapon.Item == bottleOverDrain.ParentItem)
                {
                    Player.CurrentPlayer.Actions.EquipWeapon(null, true, true);
                }
                bottleOverDrain.ParentItem.EnablePickup = false;
                bottleOverDrain.ParentItem.EnableItemPush = false;
                // A bottle with no status effect counts as empty for the fill animation; the old
                // bottle is destroyed and the brewed potion takes its place.
                cauldron.MakePotion(bottleOverDrain.transform.position, bottleOverDrain.PotionStatusEffect == Status.None);
                Destroy(bottleOverDrain.gameObject);
            }
            else if (bottleAnimator != null)
            {
                DebugX.LogWarning("Fallback: Bottle was not over drain but the animator was used", DebugX.Team.All);
                // The bottle was locked but has left the trigger, so its pickup and push are
                // restored.
                if (bottleAnimator.TryGetComponent(out PuzzlePotion strayBottle))
                {
                    strayBottle.ParentItem.EnablePickup = true;
                    strayBottle.ParentItem.EnableItemPush = true;
                }

            }
            else if (cauldron.HunterInCauldron != null)
            {
                // Cancels the cauldron's release timer so the hunter is released only once, right
                // now.
                cauldron.StopAllCoroutines();
                cauldron.RemoveEveliusFromCauldron();
            }
        }

        public void DoneMakingPotion()
        {
            cauldron.StartIngredientInput();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("EmptyBottle"))
            {
                // TryGetComponent sets the out field to null when no PuzzlePotion is found, so
                // such an object also clears the tracked bottle.
                if (!collision.TryGetComponent(out bottleOverDrain))
                {
                    DebugX.LogWarning("something with the empty bottle tag that is not a potion is set under the cauldron elvidex", DebugX.Team.All);
                }
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (collision.gameObject.CompareTag("EmptyBottle") && collision.TryGetComponent(out PuzzlePotion potion))
            {
                // Only the tracked bottle clears the field, so another bottle leaving does not end
                // tracking.
                if (bottleOverDrain == potion)
                {
                    bottleOverDrain = null;
                }
            }
        }
    }
}
