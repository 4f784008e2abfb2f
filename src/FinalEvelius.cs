/*
 * Runs the last talk with Evelius and wires the two endings reachable from here. The player's
 * death leads to the funeral end screen, and the exit door records the destroyed tower and the
 * final cut scene. Village data is reloaded from disk in Start, before any of these handlers write
 * to it.
 */
using System.Collections;
using LuckyTower;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Events;

public class FinalEvelius : DialogueTrigger {
    [SerializeField]
    Door m_exitDoor;

    private bool m_dead;

    private void LoadFuneral() {
        // The flag keeps repeated OnDeath calls from saving and loading the scene more than once.
        if (m_dead) return;
        m_dead = true;
        DataManager.Instance.VillageData.EndScreen = VillageManager.EndScreenType.Funeral;
        DataManager.Instance.VillageData.Save();
        StartCoroutine(LoadScene(VillageManager.LoadScene.VillageRegular));
    }

    void Start() {
        base.Start();
        m_npcName = "evelius";
        DataManager.Instance.VillageData = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageData);
        GameManager.Instance.Player.Actions.OnDeath += () => { LoadFuneral(); };
        GameManager.Instance.Player.Stats.EndgameMode = false;
        // Runs when the exit door is entered. Game data and village data are each saved right
        // after their flag is set.
        UnityAction actionTask = new UnityAction(() => {
            DataManager.Instance.GameData.DestroyedTower = true;
            DataManager.Instance.GameData.Save();
            DataManager.Instance.VillageData.FinalCutScene = true;
            DataManager.Instance.VillageData.Save();
            // The copy is taken after both saves and overwrites any earlier backup.
            System.IO.File.Copy(FilePaths.VillageData, FilePaths.VillageDataBackup, true);
        });
        m_exitDoor.OnEnterDoor.AddListener(actionTask);
    }

    protected override bool OpenMenu() {
        return false;
    }

    protected override IEnumerator DialogueLogic() {
        string keyPrefix = "final_dialogue";
        System.Action endTask = null;
        endTask = new System.Action(() => {
            GameManager.Instance.Player.Utilities.UnFreeze(true);
            CancelThis();
            enabled = false;
            // GetComponentInChildren also finds a SpriteRenderer on this object itself.
            GetComponentInChildren<SpriteRenderer>().enabled = false;
        });
        GameManager.Instance.Player.Utilities.Freeze();
        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(endTask, m_audioComponents, GetKeys(keyPrefix), false));
    }

    private IEnumerator LoadScene(VillageManager.LoadScene scene) {
        // Three seconds pass before the two-second fade starts. The loop then checks each frame
        // until UIManager no longer reports a fade, and only then loads the scene.
        yield return new WaitForSeconds(3.0f);
        SceneFadeManager.Instance.FadeOut(2.0f);
        while (UIManager.Instance.InSceneFade) yield return null;
        SceneLoader.LoadSceneByName(scene);
    }
}
