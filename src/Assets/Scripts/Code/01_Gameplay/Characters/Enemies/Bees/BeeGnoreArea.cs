/*
 * Marks a trigger zone that both bees and the player react to. A bee that enters gets its
 * BeeGnoreArea flag set and is sent toward its return target, and the flag is cleared when it
 * leaves. The player's stats flag is set on entry and cleared on exit.
 */
using LuckyTower.CharacterSystem;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class BeeGnoreArea : MonoBehaviour
{
    private bool m_playerInside = false;

    private const string m_beeTag = "Bee";
    private const string m_playerTag = "Player";

    public bool PlayerInside
    {
        get => m_playerInside;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.tag == m_beeTag)
        {
            BeeHaviour beeScript = collision.gameObject.GetComponent<BeeHaviour>();
            beeScript.BeeGnoreArea = true;
            beeScript.Target = beeScript.ReturnTarget.position;
        }

        // m_playerInside makes repeated player enter or exit events change the stats flag only
        // once.
        if (!m_playerInside && collision.gameObject.tag == m_playerTag)
        {
            collision.gameObject.GetComponent<Player>().Stats.BeeGnoreArea = true;
            m_playerInside = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.tag == m_beeTag)
            collision.gameObject.GetComponent<BeeHaviour>().BeeGnoreArea = false;

        if (m_playerInside && collision.gameObject.tag == m_playerTag)
        {
            collision.gameObject.GetComponent<Player>().Stats.BeeGnoreArea = false;
            m_playerInside = false;
        }
    }
}
