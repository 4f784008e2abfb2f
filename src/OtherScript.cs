/*
 * Clears m_tedTalk's HasName flag when it is set.
 */
using UnityEngine;

public class OtherScript
{
    TedTalkGood m_tedTalk;

    private void SetNameFalse()
    {
        if (m_tedTalk.HasName)
            m_tedTalk.HasName = false;
    }
}
