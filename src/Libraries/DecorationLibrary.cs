/*
 * Holds room decoration data in two variants, regular and comfy. A pattern is a string of element
 * indices separated by m_separator: GetRandomPattern picks a pattern ID, GetPatternLength gives
 * its length, and GetDecorationAtPosition maps each position to an entry of m_regularElements or
 * m_comfyElements. Flexible elements come from one of eight lists picked by the comfy, pattern and
 * wall flags, and corner elements come from their own two lists.
 */
using System;
using System.Collections.Generic;
using LuckyTower.Utilities;
using UnityEngine;

namespace LuckyTower.RoomGeneration
{
    [CreateAssetMenu(fileName = "DecorationLibrary", menuName = "Lucky Tower/Libraries/Decoration Library")]
    public class DecorationLibrary : ScriptableObject
    {
        /// <summary>
        /// Splits pattern strings; e.g. "0;2;1" becomes indices 0, 2, 1.
        /// </summary>
        [SerializeField] private char m_separator = ';';
        public bool AllowComfy { get => m_allowComfy; }
        [SerializeField] private bool m_allowComfy = true;
        public bool AllowPattern { get => m_allowPattern; }
        [SerializeField] private bool m_allowPattern = true;

        [Header("Regular Pattern")]
        [SerializeField] private List<WeightedElement<Decoration>> m_regularElements = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<string> m_regularPattern = new List<string>();
        [Header("Comfy Pattern")]
        [SerializeField] private List<WeightedElement<Decoration>> m_comfyElements = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<string> m_comfyPattern = new List<string>();

        [Header("Regular Flexible Elements")]
        [SerializeField] private List<WeightedElement<Decoration>> m_regularFlexiblePattern = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_regularFlexibleNoPattern = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_regularFlexiblePatternCorner = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_regularFlexibleNoPatternCorner = new List<WeightedElement<Decoration>>();

        [Header("Comfy Flexible Elements")]
        [SerializeField] private List<WeightedElement<Decoration>> m_comfyFlexiblePattern = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_comfyFlexibleNoPattern = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_comfyFlexiblePatternCorner = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_comfyFlexibleNoPatternCorner = new List<WeightedElement<Decoration>>();

        [Header("Corner Elements")]
        [SerializeField] private List<WeightedElement<Decoration>> m_regularCornerElements = new List<WeightedElement<Decoration>>();
        [SerializeField] private List<WeightedElement<Decoration>> m_comfyCornerElements = new List<WeightedElement<Decoration>>();

        /// <summary>
        /// Reparses the pattern string on each call. E.g. pattern "0;2;1" at pos 1 returns entry 2
        /// of the element list. A pos beyond the pattern, or an index beyond the list, throws.
        /// </summary>
        public WeightedElement<Decoration> GetDecorationAtPosition(int patternID, int pos, bool comfy)
        {
            int[] t_pattern = ConvertPattern(patternID, comfy);

            if (!comfy) return m_regularElements[t_pattern[pos]];
            else return m_comfyElements[t_pattern[pos]];
        }

        /// <summary>
        /// int.Parse throws on any part that is not a number, including the empty part left by a
        /// trailing separator as in "0;1;".
        /// </summary>
        private int[] ConvertPattern(int patternID, bool comfy) => Array.ConvertAll((comfy ? m_comfyPattern[patternID] : m_regularPattern[patternID]).Split(m_separator), int.Parse);

        public int GetPatternLength(int patternID, bool comfy) => ConvertPattern(patternID, comfy).Length;

        /// <summary>
        /// Random.Range's int max is exclusive, so the ID lies between 0 and Count - 1.
        /// </summary>
        public int GetRandomPattern(bool comfy)
        {
            if (!comfy) return UnityEngine.Random.Range(0, m_regularPattern.Count);
            else return UnityEngine.Random.Range(0, m_comfyPattern.Count);
        }

        public WeightedElement<Decoration> GetRandomElement(bool comfy, bool pattern, bool wall, List<WeightedElement<Decoration>> exclude = null)
        {
            // comfy picks the comfy or regular set, pattern picks the Pattern or NoPattern list,
            // and wall picks the Corner list. E.g. comfy false, pattern true, wall true gives
            // m_regularFlexiblePatternCorner.
            List<WeightedElement<Decoration>> t_list = comfy ? (pattern ? (wall ? m_comfyFlexiblePatternCorner : m_comfyFlexiblePattern) : (wall ? m_comfyFlexibleNoPatternCorner : m_comfyFlexibleNoPattern)) :
                (pattern ? (wall ? m_regularFlexiblePatternCorner : m_regularFlexiblePattern) : (wall ? m_regularFlexibleNoPatternCorner : m_regularFlexibleNoPattern));
            // An empty list yields null here instead of being passed to the weighted pick.
            if (t_list.Count == 0) return null;
            return WeightedElement<Decoration>.GetRandomWeightedElement(t_list, exclude);
        }

        /// <summary>
        /// Finds the same decoration, matched by asset name, in the other regular no-pattern list:
        /// wall true searches the non-corner list, and false searches the corner list. Returns null
        /// if the name is absent; the comfy lists are never searched.
        /// </summary>
        public WeightedElement<Decoration> GetElemetFromOtherList(WeightedElement<Decoration> deco, bool wall)
        {
            List<WeightedElement<Decoration>> t_list = wall ? m_regularFlexibleNoPattern : m_regularFlexibleNoPatternCorner;
            string t_name = deco.Element.name;

            foreach (WeightedElement<Decoration> t_item in t_list)
            {
                if (t_name == t_item.Element.name) return t_item;
            }
            return null;
        }

        public WeightedElement<Decoration> GetCornerElement(bool comfy, List<WeightedElement<Decoration>> exclude = null)
        {
            if (!comfy) return WeightedElement<Decoration>.GetRandomWeightedElement(m_regularCornerElements, exclude);
            else return WeightedElement<Decoration>.GetRandomWeightedElement(m_comfyCornerElements, exclude);
        }
    }
}
