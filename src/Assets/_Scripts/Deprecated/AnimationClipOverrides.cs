/*
 * Holds original-to-override animation clip pairs with a name-based indexer. A set is silently
 * ignored when no key clip has the given name.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationClipOverrides : List<KeyValuePair<AnimationClip, AnimationClip>>
{
    public AnimationClipOverrides(int capacity) : base(capacity) { }

    public AnimationClip this[string name]
    {
        // Uses the first pair whose key clip has this name. If none matches, Find returns a
        // default pair, so the result is null.
        get { return Find(x => x.Key.name.Equals(name)).Value; }
        set 
        {
            int index = FindIndex(x => x.Key.name.Equals(name));
            if (index != -1)
                this[index] = new KeyValuePair<AnimationClip, AnimationClip>(this[index].Key, value);
        }
    }
}
