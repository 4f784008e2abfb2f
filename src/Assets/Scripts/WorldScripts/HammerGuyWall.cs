/*
 * A trap wall that breaks open when the Wanst character is on its layer and the wall is on screen.
 * It plays a break animation at a random speed, fades in its audio and starts a camera shake
 * during that animation, then spawns a hammer guy prefab under the parent element. The spawn
 * happens in HammerGuyBreaksOut, or in OnPlayerExit if the room is left first, and m_spawned stops
 * the exit path from spawning a second one. Flags already set when Start runs (activated, or a
 * companion was killed) skip straight to the final wall. OnEnable and OnDisable pause the audio
 * while a menu is open and stop the shakes when the wall is disabled.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.LevelLayers;
using LuckyTower.RoomGeneration;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HammerGuyWall : Trap
{
    [SerializeField] private LevelElement parentElement;
    [SerializeField] private GameObject hammerGuyPrefab;
    [SerializeField] private SpriteRenderer m_renderer;
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private DetectPlayer m_frontOfWallArea;

    /// <summary>
    /// Random range for the animator speed. With the defaults 0.5 to 2, a speed of 2 plays the
    /// break animation in half its clip length.
    /// </summary>
    [SerializeField][MinMaxSlider(0.1f, 10)] private Vector2 breakoutTimeModifier = new Vector2(0.5f, 2f);
    [SerializeField] private CameraShakeProfile cs_hammerGuyGetsClose;
    [SerializeField] private CameraShakeProfile cs_breakOut;
    [SerializeField] private Vector3 newHammerGuyOffset = Vector3.zero;
    [SerializeField] private GameObject m_book;

    private bool m_activated;
    private bool m_killedCompanion;
    private bool m_killedPlayer;
    private bool m_spawned;

    private bool m_isExitCamShake;

    private int m_camShakeCounter;


    private Animator m_animator;
    private TrapHammerGuy m_trapHammerGuy;

    private System.Action m_openMenuAction;
    private System.Action m_closeMenuAction;

    Dictionary<string, int> cameraShakeIndices = new();

    // Start is called before the first frame update
    void Start()
    {
        m_animator = GetComponent<Animator>();
        m_animator.keepAnimatorStateOnDisable = true;

        m_audioSource.volume = 0f;

        LevelLayer = LayerManager.GetOwnLayerWithPosition(gameObject);
        m_animator.speed = Random.Range(breakoutTimeModifier.x, breakoutTimeModifier.y);


        GameManager.Instance.CurrentRoom.OnPlayerExits += () =>
        {
            OnPlayerExit();
        };

        // This is only true here if the flag was set before Start ran, for example by Dismantle,
        // so the wall jumps straight to its finished state.
        if (m_activated)
        {
            m_animator = GetComponent<Animator>();
            OnPlayerExit();
        }

        // Restores the state after a companion kill: the final wall frame, plus a hammer guy who
        // plays his companion kill.
        if (m_killedCompanion)
        {
            m_animator = GetComponent<Animator>();
            m_animator.speed = 1f;
            m_animator.Play("FinalWall");

            GameObject hammerGuy = Instantiate(hammerGuyPrefab, parentElement.transform);
            m_trapHammerGuy = hammerGuy.GetComponent<TrapHammerGuy>();
            const float magicFlippingNumber = -6f;
            // The x offset is scaled by the parent's x scale plus the constant. At scale 1 the
            // factor is -5, so an offset x of 0.2 becomes -1.0.
            newHammerGuyOffset.x *= (parentElement.transform.localScale.x + magicFlippingNumber); //magical number because we change the scale
            hammerGuy.transform.position = transform.position + newHammerGuyOffset;
            m_trapHammerGuy.ParentElement = parentElement;
            m_trapHammerGuy.LevelLayer = LevelLayer;
            m_spawned = true;

            m_trapHammerGuy.HammerguyKillCompanion();
        }

    }


    // TESTING
    [ContextMenu("Activate")]
    void ManualActivation()
    {
        m_activated = true;
        m_animator.SetTrigger("break");
        m_audioSource.Play();
        StartCoroutine(HammerguyGetsClose());
    }


    private void Update()
    {

        // Once activated, detection stops, so the break sequence starts only once.
        if (m_activated) return;
        
         //player lands on the wall
        if (m_renderer.isVisible 
            && LevelLayer == LayerManager.CurrentPlayerLayer
            && LayerManager.LayersReady 
            && GameManager.Instance.Player.CharacterName == LocaDatabase.Characters.Wanst)
        {
            m_activated = true;
            m_animator.SetTrigger("break");
            m_audioSource.Play();
            StartCoroutine(HammerguyGetsClose());
            // The renderer's object is hidden only after m_activated is set, so losing visibility
            // cannot start the break again.
            m_renderer.gameObject.SetActive(false);
        }

    }
    private void OnPlayerExit()
    {
        // Leaving the room always counts the trap as cleared, even if it never broke out.
        Cleared = true;
        if (m_activated && !m_spawned)
        {
            m_animator.speed = 1f;
            m_animator.Play("FinalWall");

            GameObject hammerGuy = Instantiate(hammerGuyPrefab, parentElement.transform);
            m_trapHammerGuy = hammerGuy.GetComponent<TrapHammerGuy>();
            // The parent's x scale mirrors the offset. A scale of -1 puts the hammer guy on the
            // other side of the wall.
            newHammerGuyOffset.x *= parentElement.transform.localScale.x;
            hammerGuy.transform.position = transform.position + newHammerGuyOffset;
            m_trapHammerGuy.ParentElement = parentElement;
            m_trapHammerGuy.LevelLayer = LevelLayer;
            m_trapHammerGuy.OnPlayerExit();
            m_spawned = true;

        }
    }

    private void OnDisable()
    {
        // The stored shake profiles are used to stop their shakes by ShakeIndex when the wall goes
        // inactive.
        if (cs_breakOut)
        { CameraManager.Instance?.StopCameraShake(cs_breakOut.ShakeIndex); }
        if (cs_hammerGuyGetsClose)
        { CameraManager.Instance.StopCameraShake(cs_hammerGuyGetsClose.ShakeIndex); }

        // check if hg killed player through code, so falling to his death or something would get flagged
        if (m_trapHammerGuy != null)
        { m_killedPlayer = m_trapHammerGuy.KilledPlayer; }

        // The exit smash shake plays at most once. It only plays when this wall spawned the hammer
        // guy, he killed no one, and he found no gap.
        if (m_activated && // disappear only when hg is visible
            (m_trapHammerGuy != null) && // only play this effect when the guy was spawned by the wall
            !m_isExitCamShake &&
            !m_killedCompanion && !m_killedPlayer && !m_trapHammerGuy.FoundGap) // no gap
        {
            m_isExitCamShake = true;
            CameraManager.Instance?.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHammerGuySmashWhenExit);
        }

        // just to make sure
        UIManager.Instance.OnMenuOpen -= m_openMenuAction;
        UIManager.Instance.OnMenuClose -= m_closeMenuAction;
    }


    private void OnEnable()
    {
        // the audio source isnt assigned to serialized field, probably cuz its on enabling conflicting with prefab version
        // so if we detect it isnt assigned that means this object cant be up to the following, so just escape

        if(m_audioSource == null)
        { return; }

        // subscription of pausing audio during menu opening
        m_openMenuAction = new(delegate{ if (m_audioSource) m_audioSource.Pause(); });            // need to check if audio not gets destroyed, case: player used Max Healing on this character while he is in pit battle with HG wall
        m_closeMenuAction = new(delegate{ if (m_audioSource) m_audioSource.UnPause(); });

        UIManager.Instance.OnMenuOpen += m_openMenuAction;
        UIManager.Instance.OnMenuClose += m_closeMenuAction;
    }

    void HammerGuyBreaksOut()
    {
        if (cs_hammerGuyGetsClose)
        { CameraManager.Instance.StopCameraShake(cs_hammerGuyGetsClose.ShakeIndex); }

        if (m_book != null)
        { m_book.SetActive(true); }

        // The hammer guy is parented to the level element so that he moves and scales with it.
        GameObject hammerGuy = Instantiate(hammerGuyPrefab, parentElement.transform);
        m_trapHammerGuy = hammerGuy.GetComponent<TrapHammerGuy>();

        // Every member of the player group gets the wall's x position and layer so they can look
        // for a safe spot.
        foreach (Character c in GameManager.Instance.Player.Stats.GetCurrentPlayerGroup())
        { c.Actions.FindHammerguySafeSpot(transform.position.x, LevelLayer); } // tell everyone that they need to find safe spot

        newHammerGuyOffset.x *= parentElement.transform.localScale.x;
        hammerGuy.transform.position = transform.position + newHammerGuyOffset;
        m_trapHammerGuy.ParentElement = parentElement;
        m_trapHammerGuy.LevelLayer = LevelLayer;
        m_spawned = true;

        // Stops the rumble that HammerguyGetsClose faded in.
        m_audioSource.Stop();
    }

    void HammerGuyBreaksOutCameraShake()
    {
        // The returned profile is stored so OnDisable can stop this shake later.
        cs_breakOut = CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHammerGuyBreakOut, 0f, 0f, 0f, gameObject);
    }

    IEnumerator HammerguyGetsClose()
    {

        // The shake duration is seven times the clip length times the speed. A clip of 2 seconds
        // at speed 0.5 gives 7.
        cs_hammerGuyGetsClose = CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHammerGuyClose, 0f,0f , (m_animator.GetCurrentAnimatorStateInfo(0).length * m_animator.speed) * 7, this.gameObject);
        
        float time = 0f;
        // Fades the volume from 0 to 1 over the clip length times the speed. With length 2 and
        // speed 0.5, the volume reaches 0.5 after half a second.
        while (time < m_animator.GetCurrentAnimatorStateInfo(0).length * m_animator.speed)
        {
            yield return null;
            time += Time.deltaTime;
            m_audioSource.volume = time / (m_animator.GetCurrentAnimatorStateInfo(0).length * m_animator.speed);
        }
        // Set to exactly full, since the last frame's ratio can fall short of or go past 1.
        m_audioSource.volume = 1f;
        // The random speed is reset so later animator states play at normal speed.
        m_animator.speed = 1f;
    }

    public override void Dismantle()
    {
        base.Dismantle();
        // Marks the wall as activated, so Update never starts the break afterwards.
        m_activated = true;
    }

    public override void KillCompanion(Character _character, LevelElement _deathElement)
    {
        base.KillCompanion(_character, _deathElement);
        Cleared = true;
        // Remembered so OnDisable skips the exit smash shake. The companion is then removed from
        // the group and destroyed.
        m_killedCompanion = true;
        GameManager.Instance.Player.Stats.RemoveNPCFromPlayerGroup(_character);
        Destroy(_character.gameObject);
    }
}
