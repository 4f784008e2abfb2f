/*
 * Persistent achievement progress serialized with MessagePack, with members keyed by name. It
 * holds the last-run escape flag and the lists of weapon, riddle, potion and eaten item names.
 * Save and Load use a file path chosen by platform. Load returns a fresh empty record when no file
 * exists, and Reset deletes the file and returns a fresh record.
 */
using System.Collections.Generic;
using System.IO;
using MessagePack;
using UnityEngine;

[MessagePackObject(true)]
public class AchievementData
{
    private bool m_escapedInLastRun;
    public bool EscapedInLastRun { get => m_escapedInLastRun; set => m_escapedInLastRun = value; }

    private List<string> m_usedWeaponNames = new List<string>();
    public List<string> UsedWeaponNames { get => m_usedWeaponNames; set => m_usedWeaponNames = value; }

    private List<string> m_solvedRiddleNames = new List<string>();
    public List<string> SolvedRiddleNames { get => m_solvedRiddleNames; set => m_solvedRiddleNames = value; }

    private List<string> m_brewedPotionNames = new List<string>();
    public List<string> BrewedPotionNames { get => m_brewedPotionNames; set => m_brewedPotionNames = value; }

    private List<string> m_eatenItemNames = new List<string>();
    public List<string> EatenItemNames { get => m_eatenItemNames; set => m_eatenItemNames = value; }

    public void Save()
    {
        FileReadWrite.WriteBinaryFile(this, GetPlatformDependentFilePath());
    }

    public static AchievementData Load()
    {
        if (File.Exists(GetPlatformDependentFilePath()))
        {
            return FileReadWrite.ReadBinaryFile<AchievementData>(GetPlatformDependentFilePath());
        }

        return new AchievementData();
    }

    public static AchievementData Reset()
    {
        FileReadWrite.DeleteFile(GetPlatformDependentFilePath());
        return new AchievementData();
    }

    private static string GetPlatformDependentFilePath()
    {
        // With no PlatformManager, or with any platform other than Steam or Epic, the dummy path
        // is used, so those runs never touch the Steam or Epic files.
        if (PlatformManager.Instance == null)
        {
            return FilePaths.DummyAchievementData;
        }

        return PlatformManager.Instance.Platform switch
        {
            PlatformManager.PlatformType.Steam => FilePaths.SteamAchievementData,
            PlatformManager.PlatformType.Epic => FilePaths.EpicAchievementData,
            _ => FilePaths.DummyAchievementData,
        };
    }
}
