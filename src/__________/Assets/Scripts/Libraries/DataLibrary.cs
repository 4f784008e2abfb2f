/*
 * Holds shared prefab references assigned in the inspector and read through getters: the wobble
 * and drunk screen masks, price tags, bubbles, the spawn particle effect and the array of spawn
 * sounds.
 */
using LuckyTower.Sound;
using UnityEngine;

[CreateAssetMenu(fileName = "DataLibrary", menuName = "Lucky Tower/Libraries/DataLibrary")]
public class DataLibrary : ScriptableObject
{
    [SerializeField]
    private GameObject m_wobbleFXMask;

    [SerializeField]
    private GameObject m_drunkFXMask;

    [SerializeField]
    private GameObject m_priceTag;

    [SerializeField]
    private GameObject m_bubble;

    [SerializeField]
    private ParticleSystem m_spawnFX;

    [SerializeField]
    private AdjustableAudioClip[] m_spawnSounds;

    public GameObject WobbleFXMask => m_wobbleFXMask;
    public GameObject DrunkFXMask => m_drunkFXMask;
    public GameObject PriceTag => m_priceTag;
    public GameObject Bubble => m_bubble;
    public ParticleSystem SpawnFX => m_spawnFX;
    public AdjustableAudioClip[] SpawnSounds => m_spawnSounds;
}
