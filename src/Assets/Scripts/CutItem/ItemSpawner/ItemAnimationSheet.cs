/*
 * Stores a per-item set of arm animation clips as an asset and turns them into a list of
 * AnimationHelper entries, each built from an animation state name and a clip, for either the
 * player or the companion. The player can use the clips of a second sheet through
 * AlternativeAnimations. The companion always reads this sheet's own clips, plus its careful-walk
 * clip.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemAnimationSheet", menuName = "Lucky Tower/Items/AnimationSheet", order = 1)]
public class ItemAnimationSheet : ScriptableObject
{
    public enum AnimationSheetType
    {
        None,
        Bulk,
        Potion,
        TwoHanded
    }

    [SerializeField] private AnimationSheetType m_animationType = AnimationSheetType.None;

    public AnimationSheetType AnimationType { get { return m_animationType; } set { m_animationType = value; } }
    /// <summary>
    /// A second sheet whose clips replace this sheet's for the player when GetItemAnimationClips is
    /// called with useAlternative. A null value falls back to this sheet's clips without failing.
    /// </summary>
    public ItemAnimationSheet AlternativeAnimations;

    public bool IsTwoHanded = false;
    public bool UsePotionArmOnSwap = false;

    public AnimationClip IdleClip;
    public AnimationClip JumpClip;
    public AnimationClip WalkClip;
    public AnimationClip GrabClip;
    public AnimationClip DropClip;
    public AnimationClip Attack1Clip;
    public AnimationClip SlideClip;

    /// <summary>
    /// These end and second-attack clips are read only in the player branch of
    /// GetItemAnimationClips; the companion list never uses them.
    /// </summary>
    [Header("Player clips")]
    public AnimationClip Attack1EndClip;
    public AnimationClip Attack2Clip;
    public AnimationClip Attack2EndClip;

    /// <summary>
    /// Read only in the companion branch, which maps it to the careful-walk state.
    /// </summary>
    [Header("Companion clips")]
    public AnimationClip WalkCarefulClip;

    /// <summary>
    /// Builds a new list on every call, so callers may change it freely. The player gets ten
    /// entries, the companion seven, and any other CharacterTypes value gets an empty list. Clips
    /// are passed as stored, so an unassigned slot still produces an entry, with a null clip.
    /// </summary>
    public System.Collections.Generic.List<AnimationHelper> GetItemAnimationClips(bool useAlternative = false, CharacterTypes type = CharacterTypes.Player)
    {
        System.Collections.Generic.List<AnimationHelper> clips = new System.Collections.Generic.List<AnimationHelper>();

        // if player
        if (type == CharacterTypes.Player)
        {
            // add normal animations
            if (useAlternative && AlternativeAnimations != null)
            {
                // Reached only when useAlternative is true and a sheet is assigned. Every clip
                // here, including the end and second-attack clips, comes from
                // AlternativeAnimations; otherwise the else branch uses this sheet in the same
                // order.
                clips.Add(new AnimationHelper("vW_idle arms", AlternativeAnimations.IdleClip));
                clips.Add(new AnimationHelper("vW_jump arms", AlternativeAnimations.JumpClip));
                clips.Add(new AnimationHelper("vW_walk arms", AlternativeAnimations.WalkClip));
                clips.Add(new AnimationHelper("vW_grab BASIC", AlternativeAnimations.GrabClip));
                clips.Add(new AnimationHelper("vW_drop BASIC", AlternativeAnimations.DropClip));
                clips.Add(new AnimationHelper("vW_attack01 BASIC", AlternativeAnimations.Attack1Clip));
                clips.Add(new AnimationHelper("vW_attack01 BASIC end", AlternativeAnimations.Attack1EndClip));
                clips.Add(new AnimationHelper("vW_attack02 BASIC", AlternativeAnimations.Attack2Clip));
                clips.Add(new AnimationHelper("vW_attack02 BASIC end", AlternativeAnimations.Attack2EndClip));
                clips.Add(new AnimationHelper("vW_banana slide", AlternativeAnimations.SlideClip));
            }
            else
            {
                clips.Add(new AnimationHelper("vW_idle arms", IdleClip));
                clips.Add(new AnimationHelper("vW_jump arms", JumpClip));
                clips.Add(new AnimationHelper("vW_walk arms", WalkClip));
                clips.Add(new AnimationHelper("vW_grab BASIC", GrabClip));
                clips.Add(new AnimationHelper("vW_drop BASIC", DropClip));
                clips.Add(new AnimationHelper("vW_attack01 BASIC", Attack1Clip));
                clips.Add(new AnimationHelper("vW_attack01 BASIC end", Attack1EndClip));
                clips.Add(new AnimationHelper("vW_attack02 BASIC", Attack2Clip));
                clips.Add(new AnimationHelper("vW_attack02 BASIC end", Attack2EndClip));
                clips.Add(new AnimationHelper("vW_banana slide", SlideClip));
            }
        }
        else if (type == CharacterTypes.Companion)
        {
            // The companion uses its own set of state names and ignores useAlternative. The
            // careful-walk clip is appended last, as the seventh entry.
            clips.Add(new AnimationHelper("hubert_idle arms", IdleClip));
            clips.Add(new AnimationHelper("hubert_jump", JumpClip));
            clips.Add(new AnimationHelper("hubert_walk arms", WalkClip));
            clips.Add(new AnimationHelper("rc_grab BASIC", GrabClip));
            clips.Add(new AnimationHelper("rc_drop BASIC", DropClip));
            clips.Add(new AnimationHelper("hubert_attack", Attack1Clip));
            clips.Add(new AnimationHelper("hubert_walk arms careful", WalkCarefulClip));
        }

        return clips;
    }
}
