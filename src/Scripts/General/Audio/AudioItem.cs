/*
 * Acts as an item's sound source: it holds the item's sound material and AudioSource, and
 * PlaySound forwards the action to the AudioManager after swapping Drop, Hit and Break for
 * per-item replacement actions. When foley sounds are enabled, enabling the object asks the
 * AudioManager to load the keys for its material.
 */
using UnityEngine;
using LuckyTower;

public class AudioItem : MonoBehaviour, IPlayableAudio
{
    [SerializeField] private SoundMaterials m_material;
    [SerializeField] private AudioSource m_audioSource;
    
    /// <summary>
    /// Material the this AudioItem plays sound for.
    /// </summary>
    public SoundMaterials SoundMaterial 
    {
        get => m_material;

        set => m_material = value;
    }
    
    /// <summary>
    /// AudioSource this AudioItem plays sound from.
    /// </summary>
    public AudioSource AudioSource 
    {
        get => m_audioSource;

        set => m_audioSource = value;
    }

    public GameObject GameObject
    {
        get => gameObject;
    }

    [Space, Header("override certain actions with sounds for a different action")]
    [SerializeField] ItemActionTypes m_preferredHit = ItemActionTypes.Hit;
    /// <summary>
    /// Has no initializer, so Drop is remapped to the enum's default (zero) member unless it is set
    /// in the inspector.
    /// </summary>
    [SerializeField] ItemActionTypes m_preferredDrop;
    [SerializeField] ItemActionTypes m_preferredBreak = ItemActionTypes.Break;
    public void PlaySound(ItemActionTypes action)
    {
        // Actions other than these three pass through unchanged.
        switch (action)
        {
            case ItemActionTypes.Drop:
                action = m_preferredDrop;
                break;
            case ItemActionTypes.Hit:
                action = m_preferredHit;
                break;
            case ItemActionTypes.Break:
                action = m_preferredBreak;
                break;
        }
        
        AudioManager.Instance.PlaySound(m_material, action, m_audioSource);
    }

    private void OnEnable()
    {
        if (GameManager.Instance && GameManager.Instance.EnableFoleySounds) AudioManager.Instance.LoadKeysForMaterial(this);
    }

    private void OnDisable()
    {
        if (GameManager.Instance && GameManager.Instance.EnableFoleySounds)
        {
            
        }
    }
}
