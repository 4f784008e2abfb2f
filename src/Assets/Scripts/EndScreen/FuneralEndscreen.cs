/*
 * Plays a one-time funeral cutscene and then shows the end screen, whose button fades out and
 * loads the main menu. SetEndScreen locks player movement and checks a saved village flag to
 * choose between the cutscene and the end screen. The cutscene brings in Alva from the left, then
 * Sobu from the right, then Hubert only if he was saved. Each one walks to a talk point, plays
 * dialogue, walks back and is destroyed before the next appears. Once the flag is saved, later
 * calls skip straight to the end screen.
 */
using System.Collections;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

public class FuneralEndscreen : MonoBehaviour, IEndScreenHelper
{
    [SerializeField] private Room m_room;
    [Header("Target Points")]
    [SerializeField] private Transform m_leftSpawnPoint;
    [SerializeField] private Transform m_rightSpawnPoint;
    [SerializeField] private Transform m_alvaTalkPoint;
    [SerializeField] private Transform m_sobuTalkPoint;
    [SerializeField] private Transform m_hubertTalkPoint;

    public void SetEndScreen()
    {
        GameManager.Instance.Player.Stats.AllowMovement = false;
        // The flag is false until a cutscene has fully finished, so the first call plays it and
        // every later call goes straight to the end screen.
        if (!DataManager.Instance.VillageData.FuneralCutScene) FuneralCutScene();
        else ShowEndscreen();
    }

    private void ShowEndscreen()
    {
        // The scene-loading coroutine does not start here; it is wrapped so the UI can start it
        // when its button is used.
        var act = new UnityEngine.Events.UnityAction(() => { StartCoroutine(LoadScene(VillageManager.LoadScene.MainMenu)); });

        UIManager.Instance.ShowEndScreen(act, null, "");
    }

    private void FuneralCutScene()
    {
        StartCoroutine(FuneralCutsceneRoutine());
    }

    private IEnumerator FuneralCutsceneRoutine()
    {
        string[] talk = null;
        // The character is parented to the room and looked up among the spawned object's children.
        var alva = Instantiate(VillageManager.Instance.AlvaPrefab, m_leftSpawnPoint.position, Quaternion.identity, m_room.gameObject.transform).GetComponentInChildren<Character>();
        alva.Stats.Loyality = 3;
        alva.Actions.MoveTo(m_alvaTalkPoint.position.x, moveToPlayer:WalkBehaviours.MoveToPlayer);
        while(alva.Stats.HasMovementTarget) yield return null;
        talk = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("alva_funeral");

        // Yielding on the started coroutine holds the sequence until the whole dialogue finishes,
        // and only then does Alva walk away.
        yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, alva.Components.DialogueTrigger.AudioComponents, talk));
        alva.Actions.MoveTo(m_leftSpawnPoint.position.x, moveToPlayer: WalkBehaviours.MoveToPlayer);
        while (alva.Stats.HasMovementTarget) yield return null;

        Destroy(alva.gameObject);

        var sobu = Instantiate(VillageManager.Instance.SobuPrefab, m_rightSpawnPoint.position, Quaternion.identity, m_room.gameObject.transform).GetComponentInChildren<Character>();
        sobu.Stats.Loyality = 3;
        sobu.Actions.MoveTo(m_sobuTalkPoint.position.x, moveToPlayer: WalkBehaviours.MoveToPlayer);
        while (sobu.Stats.HasMovementTarget) yield return null;
        talk = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys("sobu_funeral");

        yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, sobu.Components.DialogueTrigger.AudioComponents, talk));
        sobu.Actions.MoveTo(m_rightSpawnPoint.position.x, moveToPlayer: WalkBehaviours.MoveToPlayer);
        while (sobu.Stats.HasMovementTarget) yield return null;

        Destroy(sobu.gameObject);

        // Hubert enters from the right spawn point but leaves through the left one.
        if (DataManager.Instance.VillageData.HubertSaved)
        {
            var hubert = Instantiate(VillageManager.Instance.HubertPrefab, m_rightSpawnPoint.position, Quaternion.identity, m_room.gameObject.transform).GetComponentInChildren<Character>();
            hubert.Stats.Loyality = 3;
            hubert.Actions.MoveTo(m_hubertTalkPoint.position.x, moveToPlayer: WalkBehaviours.MoveToPlayer);
            while (hubert.Stats.HasMovementTarget) yield return null;

            // If HubertsHealed is true the key becomes "hubert_funeral_success"; otherwise it
            // becomes "hubert_funeral_fail".
            var language = DataManager.Instance.VillageData.HubertsHealed ? "success" : "fail";
            talk = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys($"hubert_funeral_{language}");
            yield return StartCoroutine(Player.CurrentPlayer.Components.DialogueManager.PlayDialogueRoutine(null, hubert.Components.DialogueTrigger.AudioComponents, talk));
            hubert.Actions.MoveTo(m_leftSpawnPoint.position.x, moveToPlayer: WalkBehaviours.MoveToPlayer);
            while (hubert.Stats.HasMovementTarget) yield return null;

            Destroy(hubert.gameObject);
        }

        // The flag is set and saved only after every character has left, so a cutscene that is cut
        // short plays again on the next call.
        DataManager.Instance.VillageData.FuneralCutScene = true;
        DataManager.Instance.VillageData.Save();

        ShowEndscreen();
    }

    private IEnumerator LoadScene(VillageManager.LoadScene scene)
    {
        SceneFadeManager.Instance.FadeIn(1f);
        // Waits for the fade to finish so the scene loads only once the screen is covered.
        while (UIManager.Instance.InSceneFade)
            yield return null;

        SceneLoader.LoadSceneByName(scene);
    }
}
