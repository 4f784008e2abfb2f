// Unity's part for menus: Rewired's UI input module (RewiredStandaloneInputModule, which sits on the scene's
// EventSystem) turns the player's actions into navigation events. Here: Submit and Cancel submit/cancel on the
// selected object; Up, Down, Left, Right (and MoveLeft, MoveRight) move the selection, once on press and, held,
// again after the repeat delay at the repeat rate.
using UnityEngine;
using UnityEngine.EventSystems;
using RewiredConsts;

namespace LuckyTower.Play
{
    /// <summary>
    /// Awake fetches the EventSystem on this object once; Update does nothing while it is missing,
    /// inactive or disabled.
    /// </summary>
    [RequireComponent(typeof(EventSystem))]
    public class RewiredUiInputModule : MonoBehaviour
    {
        [SerializeField] private int m_playerId = 0;
        [SerializeField] private float m_repeatDelay = 0.5f;
        /// <summary>
        /// Repeats per second after the delay: 10 means one move every 0.1 s.
        /// </summary>
        [SerializeField] private float m_repeatRate = 10f;

        private EventSystem m_eventSystem;
        private MoveDirection m_heldDirection = MoveDirection.None;
        /// <summary>
        /// Unscaled time, so menus keep repeating while the game is paused with a time scale of 0.
        /// </summary>
        private float m_nextRepeat;

        private void Awake()
        {
            m_eventSystem = GetComponent<EventSystem>();
        }

        private void Update()
        {
            if (m_eventSystem == null || !m_eventSystem.isActiveAndEnabled) return;
            Rewired.Player input = Rewired.ReInput.players.GetPlayer(m_playerId);

            // A fresh press always moves at once and restarts the delay, even while another
            // direction is still held.
            MoveDirection direction = Direction(input, true);
            if (direction != MoveDirection.None)
            {
                m_heldDirection = direction;
                m_nextRepeat = Time.unscaledTime + m_repeatDelay;
                m_eventSystem.SendMove(direction);
            }
            else if (m_heldDirection != MoveDirection.None && Direction(input, false) == m_heldDirection)
            {
                // With delay 0.5 and rate 10, holding from t=0 moves at 0, then on the first
                // frames at or after 0.5, 0.6, 0.7 and so on.
                if (Time.unscaledTime >= m_nextRepeat)
                {
                    m_nextRepeat = Time.unscaledTime + 1f / m_repeatRate;
                    m_eventSystem.SendMove(m_heldDirection);
                }
            }
            else
            {
                // Released, or the held check now reports another direction (Up outranks a held
                // Down): repeating stops until the next press.
                m_heldDirection = MoveDirection.None;
            }

            // Submit and Cancel act on the press frame only and never repeat.
            if (input.GetButtonDown(InputActions.Submit)) m_eventSystem.SendSubmit();
            if (input.GetButtonDown(InputActions.Cancel)) m_eventSystem.SendCancel();
        }

        private static MoveDirection Direction(Rewired.Player input, bool down)
        {
            // The order settles ties: with Up and Left pressed together, only Up is sent.
            if (Button(input, InputActions.Up, down)) return MoveDirection.Up;
            if (Button(input, InputActions.Down, down)) return MoveDirection.Down;
            if (Button(input, InputActions.Left, down) || Button(input, InputActions.MoveLeft, down)) return MoveDirection.Left;
            if (Button(input, InputActions.Right, down) || Button(input, InputActions.MoveRight, down)) return MoveDirection.Right;
            return MoveDirection.None;
        }

        private static bool Button(Rewired.Player input, int action, bool down)
        {
            // down selects the press-frame check, otherwise the held check.
            return down ? input.GetButtonDown(action) : input.GetButton(action);
        }
    }
}
