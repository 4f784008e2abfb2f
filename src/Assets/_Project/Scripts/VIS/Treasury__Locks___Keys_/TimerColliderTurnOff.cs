/*
 * When the player enters the trigger, turns the collider off for good. If the player is not in the
 * enterDoor animation and this object belongs to the current room, it also disables falling and
 * the death line and plays a one-liner.
 */
using UnityEngine;
using LuckyTower;
using LuckyTower.RoomGeneration;

[RequireComponent(typeof(Collider2D))]
public class TimerColliderTurnOff : MonoBehaviour
{
    [SerializeField] float m_timer = 2f;

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Player"))
        {
            KillCollider();
        }
    }

    void OnEnable()
    {
    }

    void KillCollider()
    {
        // The collider is disabled first, so later trigger entries cannot repeat the effect.
        GetComponent<Collider2D>().enabled = false;
        if (!LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.Animator.IsAnimationState("enterDoor")
        && GetComponentInParent<Room>() != null
        && GameManager.Instance.CurrentRoom == GetComponentInParent<Room>())
        {
            LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.AllowFalling = false;
            LuckyTower.CharacterSystem.Player.CurrentPlayer.Utilities.AllowDeathLine = false;
            LuckyTower.CharacterSystem.Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("doortodoom_certaindeath");
        }
    }
}
