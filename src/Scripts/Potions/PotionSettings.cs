/*
 * Holds potion cancel rules as a Unity asset, with one rule set for characters and one for items.
 * Each rule set lists, per status, the statuses that status cancels; the lists are filled in the
 * inspector and read through GetCancelStatuses.
 */
using LuckyTower.CharacterSystem;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LuckyTower.Potions
{
    [CreateAssetMenu(fileName = "New Potion Settings", menuName = "Lucky Tower/Potion/Potion Settings")]
    public class PotionSettings : ScriptableObject
    {
        [SerializeField]
        private CombineStatuses m_characterCancelLogic;
        [SerializeField]
        private CombineStatuses m_itemCancelLogic;
        /// <summary>
        /// CombineStatuses is a struct, so each read hands back a copy of the rule set.
        /// </summary>
        public CombineStatuses CharacterCancelLogic => m_characterCancelLogic;
        public CombineStatuses ItemCancelLogic => m_itemCancelLogic;

        [System.Serializable]
        public struct CombineStatuses
        {
            [SerializeField]
            private Status[] m_drunkCancels;
            [SerializeField]
            private Status[] m_fastCancels;
            [SerializeField]
            private Status[] m_poisonCancels;
            [SerializeField]
            private Status[] m_strongCancels;
            [SerializeField]
            private Status[] m_weirdCancels;
            [SerializeField]
            private Status[] m_goldCancels;
            [SerializeField]
            private Status[] m_waterCancels;

            /// <summary>
            /// Copies the matching array into a new list, so callers can change the result without
            /// touching the asset. None, Anti and any other unlisted status fall through to an
            /// empty list, never null; for example GetCancelStatuses(Status.Anti) returns an empty
            /// list.
            /// </summary>
            public List<Status> GetCancelStatuses(Status status)
            {
                switch (status)
                {
                    case Status.None:
                        break;
                    case Status.Drunk:
                        return m_drunkCancels.ToList();
                    case Status.Fast:
                        return m_fastCancels.ToList();
                    case Status.Poisoned:
                        return m_poisonCancels.ToList();
                    case Status.Strong:
                        return m_strongCancels.ToList();
                    case Status.Weird:
                        return m_weirdCancels.ToList();
                    case Status.Gold:
                        return m_goldCancels.ToList();
                    case Status.Water:
                        return m_waterCancels.ToList();
                    default:
                        break;
                }

                return new List<Status>();
            }
        }



    }
}
