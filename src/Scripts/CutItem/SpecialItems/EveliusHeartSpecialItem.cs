/*
 * Drives a special item that, on its first pickup, switches the player into endgame mode and
 * starts a timer that advances only while the item is carried. Pickup and drop events resume and
 * pause that timer through m_routineRunning. Once the timer passes m_duration, the item is removed
 * from the player and destroyed, and the final tower scene is loaded. Using the item spawns a
 * scene-loading bubble in front of the player, limited by a short cooldown.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using LuckyTower.Items;
using LuckyTower.Village;
using LuckyTower.RoomGeneration;

public class EveliusHeartSpecialItem : SpecialItem
{
    private float m_duration = 60.0f;
    private float m_cooldown = 2.0f;
    [SerializeField] private Door m_bubblePrefab;

    private bool m_hasCooldown = false;
    private Door m_lastBubble;

    private bool m_routineRunning = false;

    private Coroutine m_destroyRoutine = null;
    private Coroutine m_cooldownRoutine = null;

    private void Start()
    {
        base.Start();

        // set up routine for when the heart is picked up
        UnityAction PickupHandler = null;

        PickupHandler = () =>
        {
            GameManager.Instance.Player.Stats.EndgameMode = true;

            // destroy every enemy that might be still alive
            GameManager.Instance.StartEveliusRoutine();

            // The timer coroutine runs on the GameManager, so it is tied to the GameManager's
            // lifetime rather than to this component's.
            m_destroyRoutine = GameManager.Instance.StartCoroutine(DetoriationRoutine(m_duration));

            // remove first pickup event
            PickUpEvent.RemoveListener(PickupHandler);

            // on first pickup (when main function is called) set routine running to true and change handler
            PickupHandler = () => { m_routineRunning = true; };
            // The first handler removes itself before the local is reassigned, because
            // RemoveListener needs the same delegate that was added. Later pickups then only
            // resume the timer.
            PickUpEvent.AddListener(PickupHandler);
        };

        UnityAction DropHandler = () =>
        {
            // Dropping the item pauses the timer, since DetoriationRoutine adds time only while
            // this flag is true.
            m_routineRunning = false;
        };

        PickUpEvent.AddListener(PickupHandler);
        DropEvent.AddListener(DropHandler);
    }

    public override bool Use(LuckyTower.CharacterSystem.Character character)
    {
        if (!m_hasCooldown)
        {
            // this basically prevents overriding the coroutine with a new one until the cooldown is over
            if (m_cooldownRoutine != null)
            {
                StopCoroutine(m_cooldownRoutine);
            }
            m_hasCooldown = true;
            // The wait runs on the character and clears m_hasCooldown after m_cooldown seconds, so
            // Use succeeds at most once every 2 seconds.
            m_cooldownRoutine = character.StartCoroutine(UtilityFunctions.Wait(m_cooldown, () => { m_hasCooldown = false; }));

            // spawn bubble pref in front of player
            SpawnBubble();

            return true;
        }

        return false;
    }

    private void SpawnBubble()
    {
        // Only one bubble exists at a time; each use destroys the previous one.
        if (m_lastBubble != null)
        {
            Destroy(m_lastBubble.gameObject);
        }

        // The bubble is placed one unit up and two units along the player's x scale. With a scale
        // x of -1, it appears two units to the left of the item.
        m_lastBubble = Instantiate(m_bubblePrefab, gameObject.transform.position + Vector3.up + Vector3.right * 2 * GameManager.Instance.Player.transform.localScale.x, Quaternion.identity, GameManager.Instance.CurrentRoom.transform);
        m_lastBubble.UseFade = false;
        m_lastBubble.FadeWhite = true;

        m_lastBubble.LoadSceneName = VillageManager.LoadScene.MasterScene;

        return;
    }

    private void DestroyItem()
    {
        if (m_destroyRoutine != null)
        {
            StopCoroutine(m_destroyRoutine);
        }

        GameManager.Instance.Player.Stats.LoadScene = VillageManager.LoadScene.FinalTower;

        DontDestroyOnLoad(GameManager.Instance.Player);

        if (GameManager.Instance.Player.Stats.WeaponItem == ParentItem)
        {
            GameManager.Instance.Player.Actions.EquipWeapon(null);
        }
        else if (GameManager.Instance.Player.Stats.ItemInSecondHand == ParentItem)
        {
            GameManager.Instance.Player.Actions.DropItemInBackHand();
        }

        // The scene load runs on the player, which is kept across scene loads, because this item's
        // object is destroyed on the next line.
        GameManager.Instance.Player.StartCoroutine(LoadScene(VillageManager.LoadScene.FinalTower));

        Destroy(ParentItem.gameObject);
    }

    private IEnumerator DetoriationRoutine(float duration)
    {
        m_routineRunning = true;

        float elapsedDuration = 0.0f;
        // Time counts only while m_routineRunning is true. With m_duration at 60, the loop ends
        // once more than 60 seconds of carried time have built up.
        while (elapsedDuration <= duration)
        {
            if (m_routineRunning)
            {
                elapsedDuration += Time.deltaTime;
            }

            yield return null;
        }

        DestroyItem();
    }

    private void OnDestroy()
    {
        // Clearing the flag stops the timer from accumulating more time.
        m_routineRunning = false;

        if (m_destroyRoutine != null)
        {
            StopCoroutine(m_destroyRoutine);
        }
    }

    private IEnumerator LoadScene(VillageManager.LoadScene scene)
    {
        // Fades out over one second, waits that long, then loads the scene.
        SceneFadeManager.Instance.FadeOut(1, true);
        yield return new WaitForSeconds(1.0f);
        SceneLoader.LoadSceneByName(scene);
    }
}
