/*
 * Serializable wrapper so JsonUtility, which cannot serialize a bare list, can save and load
 * HintManager's unfinished hint names.
 */
using System.Collections.Generic;
using System;

namespace LuckyTower.UI
{
    [Serializable]
    public class HintHelperList
    {
        public List<string> UnusedHints = new List<string>();

        public void Clear()
        {
            UnusedHints.Clear();
        }

        public void Add(string s)
        {
            UnusedHints.Add(s);
        }

        public void Remove(string s)
        {
            UnusedHints.Remove(s);
        }
    }
}
