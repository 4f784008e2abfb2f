/*
 * Keeps settings that are not tied to one profile: the last used profile, audio and text
 * languages, subtitle, frame and underpants toggles, three-slot arrays of run counts and play
 * times, and a table of UI texts keyed by string. Save serializes the whole object with
 * MessagePack to a single file. UpdateLanguage only raises OnUpdateLanguage and does not change
 * the stored languages itself. The nested LocalizedTexts struct holds one string per supported
 * locale and returns one of them, falling back to the current text language setting.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using MessagePack;

[MessagePackObject(true)]
public class GlobalSettings
{
    FilePaths.Profiles m_lastProfile;
    bool m_frame = true;
    LuckyTower.LocaDatabase.Locale m_audioLanguage = LuckyTower.LocaDatabase.Locale.EN;
    LuckyTower.LocaDatabase.Locale m_textLanguage = LuckyTower.LocaDatabase.Locale.EN;
    bool m_subtitles = true;
    bool m_underpants = true;
    /// <summary>
    /// Both arrays have three entries on a new instance; an index of 3 or more throws
    /// IndexOutOfRangeException unless the setter has replaced the array.
    /// </summary>
    int[] m_runCounter = new int[3];
    float[] m_playTime = new float[3];
    Dictionary<string, LocalizedTexts> m_uiLocaDictionary = new Dictionary<string, LocalizedTexts>();


    public FilePaths.Profiles LastProfile { get => m_lastProfile; set => m_lastProfile = value; }
    public LuckyTower.LocaDatabase.Locale AudioLanguage { get => m_audioLanguage; set => m_audioLanguage = value; }
    public LuckyTower.LocaDatabase.Locale TextLanguage { get => m_textLanguage; set => m_textLanguage = value; }
    public bool Subtitles { get => m_subtitles; set => m_subtitles = value; }
    public bool Frame { get => m_frame; set => m_frame = value; }
    public bool Underpants { get => m_underpants; set => m_underpants = value; }
    public int[] RunCounter { get => m_runCounter; set => m_runCounter = value; }
    public float[] PlayTime { get => m_playTime; set => m_playTime = value; }
    public Dictionary<string, LocalizedTexts> UILocaDictionary { get => m_uiLocaDictionary; set => m_uiLocaDictionary = value; }

    /// <summary>
    /// Marked IgnoreMember so subscribers are not serialized; on a freshly deserialized object the
    /// delegate starts out null, and the null-conditional invoke then does nothing.
    /// </summary>
    [IgnoreMember]public System.Action<LuckyTower.LocaDatabase.Locale> OnUpdateLanguage;

    public void UpdateLanguage(LuckyTower.LocaDatabase.Locale language)
    {
        OnUpdateLanguage?.Invoke(language);
    }

    public void Save()
    {
        FileReadWrite.WriteBinaryFile(this, FilePaths.GlobalSettings);
    }

    public void Print()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"m_lastProfile: {m_lastProfile}");
        sb.AppendLine($"m_frame: {m_frame}");
        sb.AppendLine($"m_audioLanguage: {m_audioLanguage}");
        sb.AppendLine($"m_textLanguage: {m_textLanguage}");
        sb.AppendLine($"m_subtitles: {m_subtitles}");
        sb.AppendLine($"m_underpants: {m_underpants}");
        // string.Join lists every slot, so a new instance logs "0, 0, 0" for both arrays.
        sb.AppendLine("m_runCounter: " + string.Join(", ", m_runCounter));
        sb.AppendLine("m_playTime: " + string.Join(", ", m_playTime));
        DebugX.Log(sb.ToString());
    }

    [MessagePackObject(true)]
    public struct LocalizedTexts
    {
        private string m_enText;
        public string EnText { get => m_enText; set => m_enText = value; }

        private string m_deText;
        public string DeText { get => m_deText; set => m_deText = value; }

        private string m_frText;
        public string FrText { get => m_frText; set => m_frText = value; }
        private string m_esText;
        public string EsText { get => m_esText; set => m_esText = value; }
        private string m_ptText;
        public string PtText { get => m_ptText; set => m_ptText = value; }
        private string m_zhText;
        public string ZhText { get => m_zhText; set => m_zhText = value; }
        private string m_ruText;
        public string RuText { get => m_ruText; set => m_ruText = value; }
        private string m_itText;
        public string ItText { get => m_itText; set => m_itText = value; }

        /// <summary>
        /// None is the default argument and means the current TextLanguage from DataManager's
        /// global settings is used; any locale without a case below returns the English text. For
        /// example, GetText() with TextLanguage set to FR returns FrText, and a text that was never
        /// assigned comes back as null.
        /// </summary>
        public string GetText(LuckyTower.LocaDatabase.Locale language = LuckyTower.LocaDatabase.Locale.None)
        {
            if (language == LuckyTower.LocaDatabase.Locale.None)
                language = DataManager.Instance.GlobalSettings.TextLanguage;

            switch (language)
            {
                case LuckyTower.LocaDatabase.Locale.EN:
                    return m_enText;
                case LuckyTower.LocaDatabase.Locale.DE:
                    return m_deText;
                case LuckyTower.LocaDatabase.Locale.FR:
                    return m_frText;
                case LuckyTower.LocaDatabase.Locale.ES:
                    return m_esText;
                case LuckyTower.LocaDatabase.Locale.PT:
                    return m_ptText;
                case LuckyTower.LocaDatabase.Locale.ZH:
                    return m_zhText;
                case LuckyTower.LocaDatabase.Locale.RU:
                    return m_ruText;
                case LuckyTower.LocaDatabase.Locale.IT:
                    return m_itText;
                default:
                    return m_enText;
            }
        }
    }
}
