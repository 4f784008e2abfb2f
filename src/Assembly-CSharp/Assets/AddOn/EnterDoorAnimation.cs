/*
 * Plays the "Animation" state on the assigned Animator, but only when the character chosen in the
 * inspector has its saved-run flag set in village data. With single play on, calls after a
 * successful play do nothing.
 */
using LuckyTower;
using UnityEngine;

public class EnterDoorAnimation : MonoBehaviour
{
    readonly string c_param = "Animation";

    [SerializeField] private Animator m_animator;
    [SerializeField] private bool m_singlePlay;
    [SerializeField] private LocaDatabase.Characters m_character;
    bool m_played;

    public void PlayEnterDoorAnimation()
    {
        if (m_singlePlay && m_played)
            return;

        if (m_character == LocaDatabase.Characters.Alva && !DataManager.Instance.VillageData.AlvaSavedRun)
            return;

        if (m_character == LocaDatabase.Characters.Sobu && !DataManager.Instance.VillageData.SobuSavedRun)
            return;

        if (m_character == LocaDatabase.Characters.Hubert && !DataManager.Instance.VillageData.HubertSavedRun)
            return;

        if (m_animator != null)
        {
            m_animator.Play(c_param);
            // This is set only after a real play, so a missing animator leaves later calls free to
            // try again.
            m_played = true;
        }
        else
            DebugX.Log("NO ANIMATOR");
    }
}
