/*
 * PlaySmallFX plays the small blob particles and spawns three pop debris under the effect
 * position, each with a random sprite from the list. SpawnPuddle spawns a puddle and moves it
 * under the current room.
 */
using UnityEngine;
using LuckyTower;

public class blobFX : MonoBehaviour
{
    [SerializeField] ParticleSystem m_smallBlobs;
    [SerializeField] GameObject m_popFX;
    [SerializeField] GameObject m_fxPos;
    [SerializeField] GameObject m_puddlePos;
    [SerializeField] GameObject m_blobPuddle;
    [SerializeField] Sprite[] m_popSprites;

    public void PlaySmallFX()
    {
        m_smallBlobs.Play();
        SpawnDebris();
        SpawnDebris();
        SpawnDebris();
    }

    public void SpawnDebris()
    {
        // The sprite is set on the template just before each copy is made, so every copy gets its
        // own random pick.
        m_popFX.GetComponent<SpriteRenderer>().sprite = m_popSprites[Random.Range(0, m_popSprites.Length)];
        Instantiate(m_popFX, m_fxPos.transform).SetActive(true);
    }

    public void SpawnPuddle()
    {
        Instantiate(m_blobPuddle, m_puddlePos.transform).transform.parent = GameManager.Instance.CurrentRoom.transform;
    }
}
