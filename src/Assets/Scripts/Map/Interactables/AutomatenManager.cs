/*
 * Hands random states to a fixed set of vending machines, then initializes each one. Three passes
 * draw distinct machine indices from one shared pool, in the order out of order, sale, then
 * mystery. A machine therefore gets at most one of these states, and out of order is chosen first.
 * Every machine then receives its own curated item list and its flags, is mirrored back when this
 * object is flipped, and only then has Initialize called, because Automat reads these values
 * there.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    public class AutomatenManager : MonoBehaviour
    {
        [SerializeField] private Automat[] m_automaten;
        
        [SerializeField] private AutomatLibrary m_config;
        
        /// <summary>
        /// Each percent chance is paired with a min-max range in x and y giving how many machines
        /// take that state.
        /// </summary>
        [SerializeField, Range(0, 100)] private int m_outOfOrderChance = 50;
        [Space]
        [SerializeField] [MinMaxSlider(0, 3)] private Vector2Int m_outOfOrderRange;
        [SerializeField, Range(0, 100)] private int m_saleChance = 50;
        [SerializeField] [MinMaxSlider(0, 3)] private Vector2Int m_saleRange;
        [SerializeField, Range(0, 100)] private int m_mysteryChance = 50;
        [SerializeField] [MinMaxSlider(0, 3)] private Vector2Int m_mysteryRange;

        private bool m_initialized;

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (m_initialized) return;
            m_initialized = true;
            
            // Holds indices not yet given a state; each pass removes what it takes, so later
            // passes pick only from what remains.
            List<int> remainingNumbers = new List<int>();
            // foodTypes, armorTypes and funTypes collect the indices chosen for out of order, sale
            // and mystery; -1 marks a failed roll.
            List<int> foodTypes = new List<int>();
            List<int> armorTypes = new List<int>();
            List<int> funTypes = new List<int>();
            
            for (int i = 0; i < m_automaten.Length; i++)
            {
                remainingNumbers.Add(i);
            }
            
            for (int i = 0; i < m_automaten.Length; i++)
            {
                // The pass stops once every machine has a state, even if fewer than the minimum
                // were picked.
                if (remainingNumbers.Count <= 0) break;

                // The first x iterations pick without a roll, and later ones roll until the list
                // holds y entries. A failed roll adds -1, which fills a slot but matches no index.
                // For example, range (1, 3) gives one sure pick and two rolls, so one to three
                // machines.
                if (i < m_outOfOrderRange.x)
                {
                    int randomNumber = UtilityFunctions.GetRandomElement(remainingNumbers);
                    foodTypes.Add(randomNumber);
                    remainingNumbers.Remove(randomNumber);
                }
                else if (foodTypes.Count < m_outOfOrderRange.y)
                {
                    if (UtilityFunctions.RollChance(m_outOfOrderChance))
                    {
                        int randomNumber = UtilityFunctions.GetRandomElement(remainingNumbers);
                        foodTypes.Add(randomNumber);
                        remainingNumbers.Remove(randomNumber);
                    }
                    else
                    {
                        foodTypes.Add(-1);
                    }
                }
            }
            
            // Sales use the same scheme, drawing only from machines that are not out of order.
            for (int i = 0; i < m_automaten.Length; i++)
            {
                if (remainingNumbers.Count <= 0) break;

                if (i < m_saleRange.x)
                {
                    int randomNumber = UtilityFunctions.GetRandomElement(remainingNumbers);
                    armorTypes.Add(randomNumber);
                    remainingNumbers.Remove(randomNumber);
                }
                else if (armorTypes.Count < m_saleRange.y)
                {
                    if (UtilityFunctions.RollChance(m_saleChance))
                    {
                        int randomNumber = UtilityFunctions.GetRandomElement(remainingNumbers);
                        armorTypes.Add(randomNumber);
                        remainingNumbers.Remove(randomNumber);
                    }
                    else
                    {
                        armorTypes.Add(-1);
                    }
                }
            }
            
            // Mystery machines use the same scheme on what the first two passes left.
            for (int i = 0; i < m_automaten.Length; i++)
            {
                if (remainingNumbers.Count <= 0) break;

                if (i < m_mysteryRange.x)
                {
                    int randomNumber = UtilityFunctions.GetRandomElement(remainingNumbers);
                    funTypes.Add(randomNumber);
                    remainingNumbers.Remove(randomNumber);
                }
                else if (funTypes.Count < m_mysteryRange.y)
                {
                    if (UtilityFunctions.RollChance(m_mysteryChance))
                    {
                        int randomNumber = UtilityFunctions.GetRandomElement(remainingNumbers);
                        funTypes.Add(randomNumber);
                        remainingNumbers.Remove(randomNumber);
                    }
                    else
                    {
                        funTypes.Add(-1);
                    }
                }
            }

            for (int i = 0; i < m_automaten.Length; i++)
            {
                // Each machine gets the result of its own curation call over the shared config
                // items.
                m_automaten[i].ItemList = ItemListCurator.CurateItemWeightedList(m_config.Items);
                
                m_automaten[i].OutOfOrder = foodTypes.Contains(i);
                m_automaten[i].Sale = armorTypes.Contains(i);
                m_automaten[i].Mystery = funTypes.Contains(i);
                
                // When this object is mirrored on x, the texts and sign get a local x scale of -1,
                // which cancels the flip in world space.
                if (transform.localScale.x == -1f)
                {
                    m_automaten[i].PriceTag.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
                    m_automaten[i].SaleText.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
                    m_automaten[i].SignImage.transform.localScale = new Vector3(-1f, 1f, 1f);
                    m_automaten[i].OutOfOrderText.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
                }
                
                // Initialize runs last so the machine sees the flags and list set above; its
                // m_initialized guard ignores any repeat call.
                m_automaten[i].Initialize();
            }
        }
        
        public enum AutomatTypes
        {
            None = 0,
            Weapon = 1,
            Armor = 2,
            Food = 3,
            Potion = 4,
            UtilityItem = 5,
            FunItem = 6
        }
    }
}
