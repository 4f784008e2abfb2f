/*
 * Tracks one achievement by name with an achieved flag. Initialize loads the flag from Steam user
 * stats, ConfirmAchievement sets it locally, and ResetAchievement clears it locally and, on the
 * Steam platform, in Steam as well.
 */
using System;
using Steamworks;
using UnityEngine;

public class AbstractAchievement {
    protected string m_achievementName;

    protected bool m_achieved = false;

    protected Type m_achievementTrackerType = null;

    public string AchievementName {
        get { return m_achievementName; }
        set { this.m_achievementName = value; }
    }

    public bool Achieved {
        get { return m_achieved; }
        set { this.m_achieved = value; }
    }

    public Type AchievementTrackerType {
        get { return m_achievementTrackerType; }
        set { this.m_achievementTrackerType = value; }
    }


    public virtual void Initialize() {
        if (SteamManager.Initialized) {

            // The out argument writes Steam's stored state straight into m_achieved; without an
            // initialized Steam the flag keeps its current value, false by default.
            SteamUserStats.GetAchievement(m_achievementName, out m_achieved);
        }
    }
    /* This function marks the achievement as achieved if it is not already. */
    public virtual void ConfirmAchievement(int progress = 1) {
        // Once achieved, further confirmations return without changing anything.
        if (m_achieved) {
            return;
        }
        m_achieved = true;

    }

    /** This is used to clear out the achievement. **/
    public virtual void ResetAchievement() {
        
        m_achieved = false;
        // The local flag is already cleared before this check, so a reset still takes effect
        // locally when no platform manager exists.
        if (PlatformManager.Instance == null)
        {
            return;
        }
        if (PlatformManager.Instance.Platform == PlatformManager.PlatformType.Steam)
        {
            SteamUserStats.ClearAchievement(m_achievementName);
        }
    }
}
