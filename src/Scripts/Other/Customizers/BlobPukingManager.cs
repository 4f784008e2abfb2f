/*
 * Plays the puking effect at Start. After m_pukingDelay it spawns a small blob at the Character's
 * mouth inside the current room, pushes the blob out and destroys its own object. Character must
 * be assigned before Start.
 */
using System.Collections;
using UnityEngine;
using LuckyTower;
using LuckyTower.CharacterSystem;

public class BlobPukingManager : MonoBehaviour
{
    [SerializeField] private GameObject m_smallBlobPrefab;
    [SerializeField] private ParticleSystem m_pukingEffects;
    [SerializeField] private float m_pukingDelay = 0.5f;
    [SerializeField] private Vector2 m_pukingForce = new Vector2(35, -5);

    private Character m_character;

    public Character Character { get { return m_character; } 
        set { m_character = value; } }
    void Start()
    {
        StartCoroutine(PukeOutBlob(m_pukingDelay));
        m_pukingEffects.Play();
    }

    IEnumerator PukeOutBlob(float delay)
    {
        yield return new WaitForSeconds(delay);

        GameObject blob = Instantiate(
            m_smallBlobPrefab,
            m_character.Components.ColorReplacer.Mouth.transform.position,
            Quaternion.identity,
            GameManager.Instance.CurrentRoom.transform
            );
        DebugX.Log($"De factor puking force: {m_character.transform.localScale.x * m_pukingForce.x}", DebugX.Team.Galnefen, null);
        // The horizontal force follows the character's x scale: scale −1 with force (35, −5) gives
        // (−35, −5).
        blob.GetComponent<Character>().Actions.AddForce(new Vector2(m_character.transform.localScale.x * m_pukingForce.x, m_pukingForce.y), true, true);
        Destroy(this.gameObject);
    }
}
