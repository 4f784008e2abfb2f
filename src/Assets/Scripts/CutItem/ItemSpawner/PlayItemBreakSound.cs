/*
 * Spawns a copy of a sound prefab at this object's position and has its OneAndDoneSound play a
 * random break clip from the first clip collection.
 */
using UnityEngine;
using LuckyTower.Sound;

/// <summary>
/// Play a break sound for an item, sweet and simple, who could ask for anything more?
/// </summary>
public class PlayItemBreakSound : MonoBehaviour
{
    [System.Serializable]
    private struct ClipCollection
    {
        public string Name;
        public AdjustableAudioClip[] Clips;
    }

    [SerializeField] private ClipCollection[] m_clipCollection;
    [SerializeField] private GameObject m_breakSoundDummyPrefab = null;

    public void PlayBreakSound()
    {
        if (m_clipCollection.Length == 0)
        {
            return;
        }

        // Only the first collection is read. Random.Range with int bounds excludes the upper
        // bound, so the index runs from 0 to Clips.Length - 1.
        var clip = m_clipCollection[0].Clips[UnityEngine.Random.Range(0, m_clipCollection[0].Clips.Length)];

        if (clip.Clip == null)
        {
            return;
        }

        GameObject newSoundDummy = Instantiate(m_breakSoundDummyPrefab, gameObject.transform.position, Quaternion.identity);

        // The copy gets this object's parent rather than this object, so it is not one of this
        // object's children.
        newSoundDummy.transform.SetParent(gameObject.transform.parent);

        newSoundDummy.GetComponent<OneAndDoneSound>().PlaySoundAndSelfDestruct(clip);
    }
}
