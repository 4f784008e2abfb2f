/*
 * Every answer of the enter-door prompt starts the same locked-door dialogue, built from
 * m_doorName and m_dialogueSuffix. OpenMenu and DialogueLogic both set m_npcName first, so the
 * dialogue keys carry the door's name whichever of them runs.
 */
using System.Collections;
using UnityEngine;

namespace LuckyTower.Village
{
    /// <summary>
    /// A door that cannot be entered (Hubert's hut when he is not home): the player is offered to enter,
    /// and the player character says why the door stays shut. The VillageManager switches it on in place of the real door.
    /// </summary>
    public class DialogueFakeDoor : DialogueTrigger
    {
        #region Fields
        [Tooltip("Middle part of the dialogue key: <player>_<name>_<suffix>.")]
        [SerializeField] private string m_doorName = "fakedoor";
        [Tooltip("Last part of the dialogue key.")]
        [SerializeField] private string m_dialogueSuffix = "locked";
        [SerializeField] private Transform m_iconPosition;
        #endregion

        #region DialogueTrigger
        protected override bool OpenMenu()
        {
            m_npcName = m_doorName;

            // One action is handed to all three window callbacks, so whichever one fires plays the
            // same lines.
            System.Action knock = () =>
            {
                DialogueOptions.Talking = true;
                m_talkRoutine = StartCoroutine(DialogueLogic());
            };

            // The prompt icon sits at m_iconPosition, or at the door itself when none is set.
            GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(knock, knock, knock, TalkState.EnterDoor, 0f, true, target: m_iconPosition != null ? m_iconPosition : transform);
            return true;
        }

        protected override IEnumerator DialogueLogic()
        {
            m_npcName = m_doorName;
            yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(() => CancelThis(), m_audioComponents, GetKeys(m_dialogueSuffix)));
        }
        #endregion
    }
}
