/*
 * Collects ingredients that fall into the cauldron trigger, works out which potion they brew,
 * tints the bubbling liquid and runs the matching particle effect, then spawns that potion when
 * MakePotion is called. Items that drop in are deactivated and kept in listOfIngredients. Each new
 * entry recomputes indexOfPotionToMake first and the liquid colour second, so the colour always
 * follows the chosen index. A hunting Evelius that lands in the cauldron is held instead of listed
 * and overrides the ingredients. It is released either by a timer or when the potion brewed from
 * it breaks. StopIngredientInput and StartIngredientInput bracket brewing, and new entries are
 * ignored in between.
 */
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.Potions
{
    public class PuzzleCauldron : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// MakePotion spawns this prefab whenever there is at most one ingredient and no hunter, so
        /// a single ingredient still gives this prefab, tinted with that ingredient's colour. Its
        /// PuzzlePotion liquid colour is also the colour of an empty cauldron.
        /// </summary>
        [Tooltip ("The water potion is made when there are no ingredients in the Cauldron. It does nothing.")]
        [SerializeField]
        private GameObject waterPotion;
        /// <summary>
        /// Entries from index 1 on are tried in order against the ingredient pair and the first
        /// match wins, so array order decides between recipes that accept the same pair. Every
        /// entry needs a PuzzlePotion component.
        /// </summary>
        [Tooltip("First potion in array is reserved for the wild/weird potion. If the ingredients do not make a valid potion, a wild potion is made.")]
        [SerializeField]
        private GameObject[] potionPrefabs;
        /// <summary>
        /// List of ingredients throw in to the cauldron.
        /// </summary>
        private List<PickupItem> listOfIngredients = new List<PickupItem>();
        /// <summary>
        /// The effect object shown for the current brew. The weird brew is shown by a material swap
        /// on the liquid rather than by particles, so the effect helpers skip weirdPotionFX.
        /// </summary>
        GameObject currentPotionFX;

        [Header("Potion FX")]
        [SerializeField]
        private GameObject deathPotionFX;
        [SerializeField]
        private GameObject alcoholPotionFX;
        [SerializeField]
        private GameObject antiPotionFX;
        [SerializeField]
        private GameObject poisonPotionFX;
        [SerializeField]
        private GameObject weirdPotionFX;
        /// <summary>
        /// Put on the liquid sprite for a weird brew; defaultMaterial is what StopPotionFX and
        /// SetDefaultColor put back.
        /// </summary>
        [SerializeField]
        private Material weirdMaterial;
        [SerializeField]
        private GameObject goldPotionFX;
        [SerializeField]
        private GameObject transformPotionFX;
        [SerializeField]
        private GameObject speedPotionFX;
        [SerializeField]
        private GameObject strengthPotionFX;
        [SerializeField]
        private GameObject gooPotionFX;
        [SerializeField]
        private GameObject lockengoldPotionFX;
        [SerializeField]
        private Material defaultMaterial;

        /// <summary>
        /// While true, OnTriggerEnter2D ignores everything, so nothing can be added during brewing.
        /// </summary>
        [SerializeField]
        private bool makingPotion = false;
        /// <summary>
        /// Index into potionPrefabs of the potion the current contents brew; 0 means the wild
        /// potion.
        /// </summary>
        private int indexOfPotionToMake;
        private Animator bubbleAnimator;
        private CauldronPullLever lever;
        /// <summary>
        /// When set, the contents count as the Evelius recipe whatever is in listOfIngredients.
        /// </summary>
        private EveliusHunter m_hunterInCauldron;

        /// <summary>
        /// Compared with the name of the chosen prefab's PuzzlePotion object to pick the effect, so
        /// each constant must match its prefab's name exactly.
        /// </summary>
        private const string c_deathPotion = "Death Potion";
        private const string c_alcoholPotion = "AlcoholPotionVariant";
        private const string c_antiPotion = "AntiPotion Variant";
        private const string c_poisonPotion = "PoisonPotionVariant";
        private const string c_weirdPotion = "WeirdPotionVariant";
        private const string c_goldPotion = "GoldPotionVariant";
        private const string c_transformPotion = "Transformation Potion";
        private const string c_speedPotion = "SpeedPotionVariant";
        private const string c_strengthPotion = "StrongPotionVariant";
        private const string c_gooPotion = "GooPotionVariant";
        private const string c_lockengoldPotion = "LockengoldPotionVariant";
        #endregion
        public EveliusHunter HunterInCauldron => m_hunterInCauldron;

        private void Start()
        {
            // Searches the parent's children, so the bubbling liquid and the lever must sit under
            // the same parent as this cauldron; SetPotionColor then shows the empty-cauldron
            // colour.
            bubbleAnimator = transform.parent.GetComponentInChildren<BubblingContent>().GetComponent<Animator>();
            lever = transform.parent.GetComponentInChildren<CauldronPullLever>();
            SetPotionColor();
        }

        /// <summary>
        /// Call this function to make the potion associated with the ingredients inside this cauldron.
        /// </summary>
        public void MakePotion(Vector3 position, bool isEmpty)
        {
            // Spawns the potion at position and passes isEmpty to its animator as WasEmpty. The
            // ingredient list is left as it is; only EmptyCauldron clears it.
            GameObject potion;
            // With zero or one ingredient the result is water. For example, one red ingredient
            // gives a water bottle whose coloured sprites take the red liquid colour that
            // SetPotionColor set for a single ingredient.
            if (listOfIngredients.Count <= 1 && m_hunterInCauldron == null)
            {
                potion = Instantiate(waterPotion); //water potion - does nothing
                Color liquidColor = bubbleAnimator.GetComponent<SpriteRenderer>().color;
                foreach (SpriteRenderer spriteRenderer in potion.GetComponentsInChildren<SpriteRenderer>())
                {
                    // Sprites tinted pure white keep their colour; only coloured parts take the
                    // liquid colour.
                    if (!spriteRenderer.color.Equals(Color.white))
                    {
                        spriteRenderer.color = liquidColor;
                    }
                }
            }
            else
            {
                // indexOfPotionToMake was computed when the last ingredient entered, and it is 0
                // when no recipe matched.
                potion = Instantiate(potionPrefabs[indexOfPotionToMake]); //wild potion or specific potion
            }

            potion.transform.position = position;
            potion.transform.SetParent(GameManager.Instance.CurrentRoom.transform);
            potion.GetComponent<PuzzlePotion>().Cauldron = this;
            var animator = potion.GetComponent<Animator>();

            // The new bottle starts out untouchable while its fill animation plays, and this
            // method never turns pickup back on.
            potion.GetComponent<PickupItem>().Collider.enabled = false;
            potion.GetComponent<PickupItem>().EnablePickup = false;
            potion.GetComponent<PickupItem>().EnableItemPush = false;
            animator.SetTrigger("BottleFills");
            animator.SetBool("WasEmpty", isEmpty);

            // A potion brewed from the hunter breaks at once. The hunter is moved to it, and
            // StopAllCoroutines cancels the WaitForEveliusGetOut timer. RemoveEveliusFromCauldron
            // runs instead when BreakFromFall.OnDestroy fires, so the hunter reappears where the
            // bottle broke.
            if (m_hunterInCauldron != null)
            {
                m_hunterInCauldron.transform.position = potion.transform.position;
                animator.SetTrigger("Break");
                animator.SetBool("Broken", true);
                StopAllCoroutines();
                potion.GetComponent<BreakFromFall>().OnDestroy.AddListener(RemoveEveliusFromCauldron);
            }
            AchievementManager.Instance.TrackBrew(potion.GetComponentInChildren<PickupItem>());
        }

        /// <summary>
        /// Should remove all the ingredients from the cauldron - nothing will be made.
        /// </summary>
        public void EmptyCauldron()
        {
            // Destroys the deactivated ingredient objects before clearing the list, then resets
            // the liquid and fades any running effect. A held hunter is not released here.
            for (int i = 0; i < listOfIngredients.Count; i++)
            {
                Destroy(listOfIngredients[i].gameObject);
            }
            listOfIngredients.Clear();
            SetDefaultColor();
            StartCoroutine("StopPotionFX");
        }

        /// <summary>
        /// Ignored while brewing; otherwise each accepted object recomputes the recipe, triggers
        /// the bubble animation and recolours the liquid.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            if(makingPotion)
            {
                return;
            }

            var ingredient = collision.gameObject.GetComponent<PickupItem>();

            // The && order below guarantees ingredient is not null by the time this runs.
            bool IsHunterDashing()
            {
                return ingredient.CompareTag("EveliusHunter") && ingredient.GetComponent<EveliusHunter>().State == FlyingBehaviour.FlyingState.Dash;
            }

            // Only objects with both a PickupItem and a Rigidbody2D count, and they must be
            // falling (negative y velocity) or be a dashing hunter, so items sliding sideways
            // through the trigger are not taken.
            if (ingredient != null && collision.gameObject.GetComponent<Rigidbody2D>() != null && (collision.gameObject.GetComponent<Rigidbody2D>().velocity.y < 0f || IsHunterDashing()))
            {
                // A hunter is caught only while EveliusHunter.OnTheHunt is set; otherwise it is
                // listed like any other ingredient.
                if(ingredient.CompareTag("EveliusHunter") && EveliusHunter.OnTheHunt)
                {
                    m_hunterInCauldron = ingredient.GetComponent<EveliusHunter>();
                    // Costs 5 health but never kills: 8 becomes 3, 4 becomes 1, and 0 or less is
                    // left alone.
                    if (m_hunterInCauldron.Actions.Health > 5)
                    {
                        m_hunterInCauldron.Actions.Health -= 5;
                    }
                    else if (m_hunterInCauldron.Actions.Health > 0)
                    {
                        m_hunterInCauldron.Actions.Health = 1;
                    }
                    m_hunterInCauldron.Actions.DeactivateAndHide();
                    // The hunter stays hidden until this timer ends, unless MakePotion or the
                    // drain releases it earlier.
                    StartCoroutine(WaitForEveliusGetOut());
                }
                else
                {
                    listOfIngredients.Add(ingredient);
                    ingredient.gameObject.SetActive(false);
                }

                // A companion that lands inside leaves the player's group, whether it was listed
                // or caught as the hunter.
                var companion = collision.gameObject.GetComponentInChildren<Character>();
                if (companion != null && companion.Stats.CharacterType == CharacterTypes.Companion)
                {
                    companion.Actions.RemoveFromPlayerGroup();
                }

                // The index must be set before the colour, since SetPotionColor reads
                // indexOfPotionToMake when there are two ingredients.
                SetIndexOfPotionToMake();
                bubbleAnimator.SetTrigger("newIngredientAdded");
                SetPotionColor();
            }
        }

        private void SetIndexOfPotionToMake()
        {
            // Only exactly two ingredients or a held hunter can form a recipe, so one or three
            // ingredients give index 0.
            if (listOfIngredients.Count != 2 && m_hunterInCauldron == null) //not enough ingredients to make a potion
            {
                indexOfPotionToMake = 0; //weird potion
                return;
            }

            PickupItem.Ingredient ingredientOne, ingredientTwo;

            // The hunter takes priority over any listed ingredients and is matched as the pair
            // (Evelius, None).
            if (m_hunterInCauldron != null)
            {
                ingredientOne = PickupItem.Ingredient.Evelius;
                ingredientTwo = PickupItem.Ingredient.None;
            }
            else
            {
                ingredientOne = listOfIngredients[0].IngredientType;
                ingredientTwo = listOfIngredients[1].IngredientType;
            }

            // The first match wins: if prefabs 3 and 5 both accept the pair, 3 is chosen.
            for (int i = 1; i < potionPrefabs.Length; i++) //start at 1 bc 0 is reserved for wild potion
            {
                if (potionPrefabs[i].GetComponent<PuzzlePotion>().MakeThisPotion(ingredientOne, ingredientTwo))
                {
                    indexOfPotionToMake = i;
                    return;
                }
            }
            indexOfPotionToMake = 0; //weird potion
        }

        private void SetPotionColor()
        {
            // Chooses the colour by case, with the hunter checked first and then the ingredient
            // count; only the two-ingredient case starts an effect.
            int ingredientCount = listOfIngredients.Count;

            Color liquid;

            if (m_hunterInCauldron != null)
            {
                liquid = m_hunterInCauldron.GetComponent<PickupItem>().PotionColor;
            }
            else if (ingredientCount == 0)
            {
                liquid = waterPotion.GetComponent<PuzzlePotion>().LiquidInBottle.color;
                // StopPotionFX is started by its name as a string, so renaming that coroutine
                // breaks this call without a compile error.
                StartCoroutine("StopPotionFX");
            }
            else if (ingredientCount == 1)
            {
                liquid = listOfIngredients[0].PotionColor;
                StartCoroutine("StopPotionFX");
            }
            else if (ingredientCount == 2)
            {
                // The effect is found by comparing the prefab object's name with the constants
                // above. A name that matches none shows the colour with no effect.
                PuzzlePotion potionToMake = potionPrefabs[indexOfPotionToMake].GetComponent<PuzzlePotion>();
                if (potionToMake == null)
                {
                    Debug.LogError("The potion at index " + indexOfPotionToMake + " does not have a PuzzlePotion component.");
                }
                liquid = potionToMake.LiquidInBottle.color;

                if (potionToMake.name == c_deathPotion)
                {
                    deathPotionFX.SetActive(true);
                    currentPotionFX = deathPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_alcoholPotion)
                {
                    alcoholPotionFX.SetActive(true);
                    currentPotionFX = alcoholPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_antiPotion)
                {
                    antiPotionFX.SetActive(true);
                    currentPotionFX = antiPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_poisonPotion)
                {
                    poisonPotionFX.SetActive(true);
                    currentPotionFX = poisonPotionFX;
                    StartPotionFX();
                }
                // The weird brew swaps the liquid material instead of enabling particles.
                if (potionToMake.name == c_weirdPotion)
                {
                    currentPotionFX = weirdPotionFX;
                    bubbleAnimator.gameObject.GetComponent<SpriteRenderer>().material = weirdMaterial;
                }
                if (potionToMake.name == c_goldPotion)
                {
                    goldPotionFX.SetActive(true);
                    currentPotionFX = goldPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_transformPotion)
                {
                    transformPotionFX.SetActive(true);
                    currentPotionFX = transformPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_speedPotion)
                {
                    speedPotionFX.SetActive(true);
                    currentPotionFX = speedPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_strengthPotion)
                {
                    strengthPotionFX.SetActive(true);
                    currentPotionFX = strengthPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_gooPotion)
                {
                    gooPotionFX.SetActive(true);
                    currentPotionFX = gooPotionFX;
                    StartPotionFX();
                }
                if (potionToMake.name == c_lockengoldPotion)
                {
                    lockengoldPotionFX.SetActive(true);
                    currentPotionFX = lockengoldPotionFX;
                    StartPotionFX();
                }
            }
            else //too many ingredients, set to weird potion
            {
                // StartCoroutine runs StopPotionParticles at once up to its first yield, so the
                // previous effect's emission stops before currentPotionFX is replaced below. The
                // material is left alone because the weird material is applied straight after.
                StartCoroutine("StopPotionParticles");
                // With more than two ingredients the wild potion at index 0 is always shown, which
                // matches SetIndexOfPotionToMake.
                liquid = potionPrefabs[0].GetComponent<PuzzlePotion>().LiquidInBottle.color;
                currentPotionFX = weirdPotionFX;
                bubbleAnimator.gameObject.GetComponent<SpriteRenderer>().material = weirdMaterial;

            }

            bubbleAnimator.gameObject.GetComponent<SpriteRenderer>().color = liquid;

        }

        private void SetDefaultColor()
        {
            // Resets both material and colour. SetPotionColor resets the material only through
            // StopPotionFX, and only when the weird effect was current.
            Color liquid = waterPotion.GetComponent<PuzzlePotion>().LiquidInBottle.color;
            bubbleAnimator.gameObject.GetComponent<SpriteRenderer>().material = defaultMaterial;
            bubbleAnimator.gameObject.GetComponent<SpriteRenderer>().color = liquid;
        }

        public void StartIngredientInput()
        {
            // Reopens the cauldron to new ingredients and tells the lever that brewing is
            // finished.
            makingPotion = false;
            lever.DoneMakingPotion();
        }

        public void StopIngredientInput()
        {
            makingPotion = true;
        }

        public void RemoveEveliusFromCauldron()
        {
            // A hunter that is not stunned is put into the dizzy state. The field is cleared
            // before recomputing, so the index and colour fall back to the listed ingredients.
            m_hunterInCauldron.Actions.ActivateAndShow();
            if (!m_hunterInCauldron.Movement.Stunned)
            {
                m_hunterInCauldron.State = FlyingBehaviour.FlyingState.Dizzy;
                m_hunterInCauldron.Movement.EndStun();
            }
            m_hunterInCauldron = null;
            SetIndexOfPotionToMake();
            SetPotionColor();
        }

        private IEnumerator WaitForEveliusGetOut()
        {
            // Waits the stun time plus one second, or two seconds when not stunned; a 3-second
            // stun gives a 4-second wait. The duration is read once, when the coroutine starts.
            yield return new WaitForSeconds((m_hunterInCauldron.Movement.Stunned ? m_hunterInCauldron.Movement.CurrentStunDuration : 1f) + 1f);
            RemoveEveliusFromCauldron();
        }

        IEnumerator StopPotionFX()
        {
            // Turns off emission and waits one second so particles already emitted can finish
            // before the effect object is deactivated. The weird effect has no particles, so only
            // its material is reset.
            if (currentPotionFX != null && currentPotionFX != weirdPotionFX)
            {
                foreach (ParticleSystem p in currentPotionFX.GetComponentsInChildren<ParticleSystem>())
                {
                    p.enableEmission = false;
                }
                yield return new WaitForSeconds(1f);
                currentPotionFX.SetActive(false);
            }
            if (currentPotionFX == weirdPotionFX)
            {
                bubbleAnimator.gameObject.GetComponent<SpriteRenderer>().material = defaultMaterial;
            }
            currentPotionFX = null;
        }

        IEnumerator StopPotionParticles()
        {
            // Same fade as StopPotionFX, but the liquid material is left unchanged.
            if (currentPotionFX != null && currentPotionFX != weirdPotionFX)
            {
                foreach (ParticleSystem p in currentPotionFX.GetComponentsInChildren<ParticleSystem>())
                {
                    p.enableEmission = false;
                }
                yield return new WaitForSeconds(1f);
                currentPotionFX.SetActive(false);
            }
            currentPotionFX = null;
        }

        void StartPotionFX()
        {
            // Resumes emission on the current effect's particle systems; callers activate the
            // object first.
            if(currentPotionFX != null && currentPotionFX != weirdPotionFX)
            {
                foreach(ParticleSystem p in currentPotionFX.GetComponentsInChildren<ParticleSystem>())
                {
                    p.enableEmission = true;
                }
            }
        }
    }
}
