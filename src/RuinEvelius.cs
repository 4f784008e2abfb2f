/*
 * Runs an NPC's dialogue with a state machine whose state name picks the dialogue keys, such as
 * ruin_Start or ruin_Down. A normal dialogue ends in Wait, where interacting opens a yes/no
 * window: yes plays Down, no plays Up, and each returns to Wait. Hitting the NPC with the pickup
 * item named EveliusPotion plays Restart, freezes the player and then resets the run from the
 * village backup. Leaving the room sets the state back to Start.
 */
using System.Collections;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;
using UnityEngine.Events;

public class RuinEvelius : DialogueTrigger
{
    [SerializeField] private Room m_room;

    private State m_curState;

    void Start()
    {
        // This Start hides the base method rather than overriding it, so without this call the
        // base class's Start would not run at all.
        base.Start();
        m_npcName = "evelius";
        Damagable dmg = GetComponentInChildren<Damagable>();
        UnityAction actionTask = new UnityAction(() =>
        {
            // Checked on every damage; any other source, or any other item, leaves the state
            // unchanged.
            if (dmg.LastDamageSource.GameObject.TryGetComponent(out PickupItem p))
            {
                if(p.ItemName == "EveliusPotion")
                {
                    CancelThis();
                    m_curState = State.Restart;
                    StartDialogue();
                }
            }
        });
        dmg.DamageEvent.AddListener(actionTask);

        m_room.OnPlayerExits += () =>
        {
            m_curState = State.Start;
            CancelThis();
        };
    }

    protected override bool OpenMenu()
    {
        // Refuses outside Wait, for example during a dialogue or before the first dialogue has
        // ended.
        if (m_curState != State.Wait) return false;
        System.Action acceptTask = new System.Action(() =>
        {
            m_curState = State.Down;
            CancelThis();
            StartDialogue();
        });

        System.Action rejectTask = new System.Action(() =>
        {
            m_curState = State.Up;
            CancelThis();
            StartDialogue();
        });

        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(acceptTask, null, rejectTask,
            TalkState.YesNo, 0, true,
            false, false, transform,
            Vector2.up * 2);
        return true;
    }

    protected override IEnumerator DialogueLogic()
    {
        // The enum member name becomes the key prefix, so renaming a State member changes which
        // dialogue lines are looked up.
        string keys = $"ruin_{m_curState}";
        System.Action endTask = null;

        if (m_curState == State.Restart)
        {
            // Nothing in this class unfreezes the player; the end task leads to a scene reload
            // instead.
            GameManager.Instance.Player.Utilities.Freeze();
            endTask = new System.Action(() =>
            {
                CancelThis();
                ResetGame();
            });
        }
        else
        {
            endTask = new System.Action(() =>
            {
                m_curState = State.Wait;
                CancelThis();
            });
        }
        
        yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(endTask, m_audioComponents, GetKeys(keys), false));
    }

    void ResetGame()
    {
        // Clears the tower flag and the inventory and saves. It then swaps in the village backup,
        // clears its end screen and final cut scene flags and saves that as well, before fading
        // out and loading the master scene.
        DataManager.Instance.GameData.DestroyedTower = false;
        DataManager.Instance.GameData.Inventory = new PlayerInventory();
        DataManager.Instance.GameData.Save();
        DataManager.Instance.VillageData = FileReadWrite.ReadBinaryFile<VillageData>(FilePaths.VillageDataBackup);
        DataManager.Instance.VillageData.EndScreen = VillageManager.EndScreenType.None;
        DataManager.Instance.VillageData.FinalCutScene = false;
        DataManager.Instance.VillageData.Save();
        StartCoroutine(LoadScene(VillageManager.LoadScene.MasterScene));
    }

    IEnumerator LoadScene(VillageManager.LoadScene scene)
    {
        // The fade and the wait both last 1 second, so the scene loads once the screen has faded
        // out.
        SceneFadeManager.Instance.FadeOut(1.0f, true);
        yield return new WaitForSeconds(1.0f);
        SceneLoader.LoadSceneByName(scene);
    }

    private enum State
    {
        Start,
        Wait,
        Up,
        Down,
        Restart
    }
}
