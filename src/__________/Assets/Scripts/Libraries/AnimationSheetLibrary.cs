/*
 * Maps animation sheet names to compounds, each holding a Wanst and a Monster ItemAnimationSheet,
 * entered as a list in the inspector. CompoundNullCheck rebuilds a name-keyed dictionary from that
 * list and reports whether a name is present. GetAnimationSheetCompound only reads that
 * dictionary, so it finds nothing until CompoundNullCheck has run at least once.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AnimationSheetLibrary", menuName = "Lucky Tower/AnimationSheetLibrary")]
public class AnimationSheetLibrary : ScriptableObject
{
    [SerializeField]
    private List<AnimationSheetCompound> m_animationSheetCompounds = new List<AnimationSheetCompound>();

    /// <summary>
    /// This field is not serialized, so it starts empty in every session and only CompoundNullCheck
    /// fills it.
    /// </summary>
    private Dictionary<string, AnimationSheetCompound> m_animationSheetDictionary = new Dictionary<string, AnimationSheetCompound>();

    public bool CompoundNullCheck(string animationSheetName)
    {
        // Clearing first lets each rebuild pick up list edits made since the last call; Add throws
        // if two entries share a name or a name is null.
        m_animationSheetDictionary.Clear();
        foreach (var animationSheet in m_animationSheetCompounds)
        {
            m_animationSheetDictionary.Add(animationSheet.AnimationSheetName, animationSheet);
        }

        if (m_animationSheetDictionary.TryGetValue(animationSheetName, out AnimationSheetCompound animationSheetCompound))
        {
            return true;
        }
        return false;
    }

    public AnimationSheetCompound GetAnimationSheetCompound(string animationSheetName)
    {
        // For an unknown name, animationSheetCompound keeps its default, so the caller gets a
        // struct with null fields instead of an error.
        m_animationSheetDictionary.TryGetValue(animationSheetName, out AnimationSheetCompound animationSheetCompound);
        return animationSheetCompound;
    }

    [System.Serializable]
    public struct AnimationSheetCompound
    {
        [SerializeField]
        private string m_animationSheetName;
        [SerializeField]
        private ItemAnimationSheet m_wanstAnimationSheet;
        [SerializeField]
        private ItemAnimationSheet m_monsterAnimationSheet;

        public string AnimationSheetName { get => m_animationSheetName; set => m_animationSheetName = value; }
        public ItemAnimationSheet WanstAnimationSheet { get => m_wanstAnimationSheet; set => m_wanstAnimationSheet = value; }
        public ItemAnimationSheet MonsterAnimationSheet { get => m_monsterAnimationSheet; set => m_monsterAnimationSheet = value; }
    }
}
