/*
 * Holds progress state (first-run flag, run count, play time, starting scene, inventory and
 * haircut lists) as a MessagePack object written to one binary file. SetValues overwrites every
 * field but does not save, unlike the settings classes, so callers must call Save afterwards to
 * persist the change. Print dumps most fields to the debug log.
 */
using System.Collections.Generic;
using System.Text;
using LuckyTower.CharacterSystem;
using UnityEngine;
using MessagePack;


[MessagePackObject(true)]
public class GameData
{
    bool m_firstRun = true;
    bool m_destroyedTower = true;
    int m_runCounter = 0;
    float m_playTime = 0f;
    SceneName m_startScene = SceneName.None;
    PlayerInventory m_inventory;
    /// <summary>
    /// A new instance starts with haircuts 0, 1 and 2 already unlocked and none removed.
    /// </summary>
    List<int> m_unlockedHaircuts = new List<int> { 0, 1, 2 };
    List<int> m_removedHaircuts = new List<int>();

    public bool FirstRun { get => m_firstRun; set => m_firstRun = value; }
    public bool DestroyedTower { get => m_destroyedTower; set => m_destroyedTower = value; }
    public int RunCounter { get => m_runCounter; set => m_runCounter = value; }
    public float PlayTime { get => m_playTime; set => m_playTime = value; }
    public SceneName StartScene { get => m_startScene; set => m_startScene = value; }
    public PlayerInventory Inventory { get => m_inventory; set => m_inventory = value; }
    public List<int> UnlockedHaircuts { get => m_unlockedHaircuts; set => m_unlockedHaircuts = value; }
    public List<int> RemovedHaircuts { get => m_removedHaircuts; set => m_removedHaircuts = value; }

    public void SetValues(bool firstRun, bool destroyedTower, int runCounter, float playTime, SceneName startScene, PlayerInventory inventory, List<int> unlockedHaircuts, List<int> removedHaircuts)
    {
        m_firstRun = firstRun;
        m_destroyedTower = destroyedTower;
        m_runCounter = runCounter;
        m_playTime = playTime;
        m_startScene = startScene;
        m_inventory = inventory;
        // The lists are stored by reference, not copied, so later changes to the caller's lists
        // show up here too.
        m_unlockedHaircuts = unlockedHaircuts;
        m_removedHaircuts = removedHaircuts;
    }

    public void Save()
    {
        FileReadWrite.WriteBinaryFile(this, FilePaths.GameData);
    }

    public void Print()
    {
        StringBuilder sb = new StringBuilder();

        sb.AppendLine($"m_firstRun: {m_firstRun}");
        sb.AppendLine($"m_destroyedTower: {m_destroyedTower}");
        sb.AppendLine($"m_runCounter: {m_runCounter}");
        sb.AppendLine($"m_playTime: {m_playTime}");
        sb.AppendLine($"m_startScene: {m_startScene}");
        // The inventory is left out of the dump, and a null haircut list throws here when ToArray
        // is called.
        sb.AppendLine("m_unlockedHaircuts: " + string.Join(", ", m_unlockedHaircuts.ToArray()));
        sb.AppendLine("m_removedHaircuts: " + string.Join(", ", m_removedHaircuts.ToArray()));
        DebugX.Log(sb.ToString());
    }

    public enum SceneName
    {
        None,
        Master,
        Village,
        Tutorial,
        FinalTower,
        Lab,
    }
}
