/*
 * Runs a sleeping monster trap as a state machine over animator parameters, flags and three
 * coroutine handles. Start scatters honk objects on the platform, and Init sets full health and an
 * asleep, vulnerable state. A honk wakes it. While it is awake, a player in the trigger starts an
 * attack that kills every tracked character except armored players, who lose their armor instead.
 * After the catch it stays vulnerable for m_vulnerableTime, then sleeps endlessly after eating or
 * wakes again after catching nothing. Pressing Action mid-attack triggers a pulling surprise
 * catch.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class TrapSleeper : Trap, IHonkHandler
{
    /// <summary>
    /// Health given to the Damagable by Init, and again whenever the sleeper falls into endless
    /// sleep.
    /// </summary>
    [SerializeField] private int m_maxLife = 11;

    [SerializeField] private Animator m_animator;
    [SerializeField] private Damagable m_damagable;
    [SerializeField] private GameObject m_honkPrefab;

    [SerializeField] private GameObject SleeperPlatform;

    [Tooltip("How long should the attack animation last?")]
    [SerializeField] private float m_attackTime = 2f;
    [Tooltip("How long should the sleeper be vulnerable?")]
    [SerializeField] private float m_vulnerableTime = 1f;

    /// <summary>
    /// Overwritten in Start by a roll between m_minHonks and m_maxHonks inclusive.
    /// </summary>
    [SerializeField] private int m_numHonks = 3;
    [SerializeField] private int m_minHonks = 2;
    [SerializeField] private int m_maxHonks = 5;
    [SerializeField] private float m_maxXDistOfHonk = 2f;

    [SerializeField] private AudioClip m_startSleepSound;
    [SerializeField] private AudioClip m_endlessSleepSound;
    [SerializeField] private AudioClip m_damagedSound;
    [SerializeField] private AudioClip m_attackSound;
    [SerializeField] private AudioClip m_awakenSound;
    [SerializeField] private AudioClip m_eatSound;
    [SerializeField] private AudioClip m_dieSound;
    [SerializeField] private AudioClip m_caughtNothingSound;

    /// <summary>
    /// Characters currently inside the trigger; a catch kills whoever is still listed.
    /// m_removedCharacters holds players spared during one catch until they are put back after the
    /// kill loop.
    /// </summary>
    private List<Character> m_nearbyCharacters = new List<Character>();
    private List<Character> m_removedCharacters = new List<Character>();
    private bool m_awake = false;
    private bool m_vulnerable = true;
    private bool m_dead = false;
    private bool m_permanentlyAsleep = false;
    private bool m_playerInAttackRange = false;
    /// <summary>
    /// Set when DamageSleeper accepts a hit and cleared only by WaitForHit. The attack and damaged
    /// coroutines both wait for it to be false before continuing.
    /// </summary>
    private bool m_gotHit = false;
    private bool m_eating = false;
    private bool m_almostCaught = false;

    /// <summary>
    /// Each handle is non-null while its coroutine runs, and the null checks stop a second copy
    /// from starting. Any path that ends or stops one must therefore null it.
    /// </summary>
    private Coroutine m_attack;
    private Coroutine m_eat;
    private Coroutine m_damaged;

    private AudioSource m_audioSource;

    /// <summary>
    /// Stores where a character stood when a pull began, so each frame interpolates from a fixed
    /// start.
    /// </summary>
    private struct NearbyCharacter
    {
        public Vector2 startPos;
        public GameObject obj;
    }

    private void Start()
    {
        // Integer Random.Range excludes its maximum, hence the +1: with 2 and 5 this gives 2 to 5
        // honks. Each x is drawn from -2 to 2 by default and shifted by 1, so honks land between
        // -1 and 3 on the platform.
        m_numHonks = Random.Range(m_minHonks, m_maxHonks + 1);

        for (int i = 0; i < m_numHonks; i++)
        {
            float xPos = Random.Range(-m_maxXDistOfHonk, m_maxXDistOfHonk);
            GameObject honk = Instantiate(m_honkPrefab, SleeperPlatform.transform);
            honk.transform.localPosition = new Vector2(xPos + 1, 0.05f);            
        }

        m_audioSource = GetComponent<AudioSource>();
        Init();
    }

    /// <summary>
    /// Settles a pending vulnerable phase at once. After catching nothing the sleeper wakes, and
    /// while eating it falls into endless sleep; these are the same end states
    /// NothingCaughtCoroutine and EatCoroutine would reach.
    /// </summary>
    private void OnDisable()
    {
        m_attack = null;
        if (m_eat != null)
        {
            m_animator.SetBool("Vulnerable", false);
            m_eat = null;
            if (!m_eating)
            {
                m_vulnerable = false;
                WakeSleeper();
            }
            else
            {
                SleeperEndlessSleep();
            }
            m_eating = false;
        }
    }

    public void HonkReaction(Vector3 pos)
    {
        // Only a sleeper that is not already awake, permanently asleep or dead reacts, so endless
        // sleep cannot be broken by a honk.
        if (!m_awake && !m_permanentlyAsleep && !m_dead)
        {
            WakeSleeper(true);
        }
    }

    private void Init()
    {
        if (m_damagable == null)
        {
            m_damagable = GetComponentInChildren<Damagable>();
        }

        m_damagable.Health = m_maxLife;
        m_damagable.DamageEvent.AddListener(DamageSleeper);

        if (m_animator == null)
        {
            m_animator = GetComponent<Animator>();
        }
        m_animator.SetInteger("Life", 1);
        // Keeps the animator's state across OnDisable, where only the flags are adjusted.
        m_animator.keepAnimatorStateOnDisable = true;

        m_awake = false;
        m_dead = false;
        m_permanentlyAsleep = false;
        m_vulnerable = true;
        m_eating = false;

        m_audioSource.clip = m_startSleepSound;
        m_audioSource.loop = true;
        m_audioSource.Play();
    }

    [ContextMenu("Restart Sleeper")]
    public void Restart()
    {
        // Init adds the DamageSleeper listener, so it is removed first to keep a single
        // subscription.
        m_damagable.DamageEvent.RemoveListener(DamageSleeper);
        Init();

        m_animator.SetBool("SleeperCaughtSomeone", false);
        m_animator.SetBool("Attack", false);
        m_animator.SetBool("Vulnerable", true);
        m_animator.SetTrigger("RestartSleeper");
    }

    private void OnDestroy()
    {
        m_damagable.DamageEvent.RemoveListener(DamageSleeper);
    }

    public void ClearNearbyCharacters()
    {
        m_nearbyCharacters.Clear();
    }

    public void WaitForHit()
    {
        m_gotHit = false;
    }

    [ContextMenu("Wake Sleeper")]
    public void WakeSleeper(bool playSound = false)
    {
        m_animator.SetBool("Awake", true);
        m_awake = true;
        m_permanentlyAsleep = false;
        m_vulnerable = false;
        // Clears the invincibility that a surprise catch sets, so the sleeper can be hit and can
        // attack again.
        m_damagable.Invincible = false;

        if (m_playerInAttackRange && !m_dead)
        {
            SleeperAttack();
        }

        if (playSound)
        {
            m_audioSource.loop = false;
            m_audioSource.Stop();
            if (m_awakenSound != null)
            {
                m_audioSource.PlayOneShot(m_awakenSound, m_audioSource.volume); 
            }
        }
        

    }

    public void SleeperAttack()
    {
        m_animator.SetBool("Attack", true);
        // The animator flag and sound are set on every call, but only one attack coroutine runs at
        // a time, and none starts during a surprise catch.
        if (m_attack == null && !m_damagable.Invincible)
        {
            m_attack = StartCoroutine(AttackCoroutine());
        }

        if (m_attackSound != null)
        {
            m_audioSource.PlayOneShot(m_attackSound, m_audioSource.volume); 
        }
    }

    public void SleeperEat()
    {
        m_animator.SetBool("SleeperCaughtSomeone", true);
        m_eating = true;
        m_vulnerable = true;

        if (m_eat == null)
        {
            m_eat = StartCoroutine(EatCoroutine());
        }
    }

    public void SleeperCaughtNothing()
    {
        if (m_almostCaught)
        {
            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_almostkilled");
        }
        m_animator.SetBool("SleeperCaughtSomeone", false);
        m_vulnerable = true;

        if (m_eat == null)
        {
            m_eat = StartCoroutine(NothingCaughtCoroutine());
        }
    }

    public void SleeperDie()
    {
        Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_beat");
        m_dead = true;
        m_animator.SetInteger("Life", 0);
        m_animator.SetTrigger("Damaged");

        // Ends any pending attack, eat, pull or damaged wait. The handles are nulled by hand
        // because StopAllCoroutines leaves the fields set.
        StopAllCoroutines();
        m_eat = null;
        m_attack = null;

        if (m_dieSound != null)
        {
            m_audioSource.PlayOneShot(m_dieSound, m_audioSource.volume); 
        }
    }

    public void SleeperEndlessSleep()
    {
        m_animator.SetBool("Awake", false);
        m_awake = false;
        m_permanentlyAsleep = true;
        m_vulnerable = true;
        // Health is refilled, so the next damage phase starts again from m_maxLife.
        m_damagable.Health = m_maxLife;

        if (m_endlessSleepSound != null)
        {
            m_audioSource.clip = m_endlessSleepSound;
            m_audioSource.loop = true;
            m_audioSource.Play(); 
        }
    }

    public void DamageSleeper()
    {
        // A hit counts only while the sleeper is alive, vulnerable, has health left and has no
        // earlier hit still uncleared. The damage sound below plays even when the hit is ignored.
        if (!m_dead && m_vulnerable && m_damagable.Health > 0 && !m_gotHit)
        {
            m_animator.SetTrigger("Damaged");

            if (m_eat != null)
            {
                // Stopping the eat or caught-nothing coroutine cancels its endless sleep or
                // re-wake. DamagedCoroutine wakes the sleeper instead once m_gotHit is cleared.
                StopCoroutine(m_eat);
                m_animator.SetBool("Vulnerable", false);
                m_eat = null;
            }

            m_gotHit = true;
            
            if (m_damaged == null)
            {
                m_damaged = StartCoroutine(DamagedCoroutine());
            }
        }

        if (m_damagedSound != null)
        {
            m_audioSource.PlayOneShot(m_damagedSound, m_audioSource.volume); 
        }
    }


    public void PlayAttackResultSound()
    {
        // Reads the flag that SleeperEat sets and SleeperCaughtNothing clears, so the sound
        // matches the latest catch.
        if (m_animator.GetBool("SleeperCaughtSomeone"))
        {
            if (m_eatSound != null)
            {
                m_audioSource.PlayOneShot(m_eatSound, m_audioSource.volume);
            }
        }
        else
        {
            if (m_caughtNothingSound != null)
            {
                m_audioSource.PlayOneShot(m_caughtNothingSound, m_audioSource.volume);
            }
        }
    }

    /// <summary>
    /// Started from the attack loop when the player presses Action in range. Stopping m_attack ends
    /// the attack coroutine that started this one, so this coroutine resolves the catch alone.
    /// Invincible stays set until the next WakeSleeper, which blocks new attacks meanwhile.
    /// </summary>
    private IEnumerator WaitForSurpriseAttack()
    {
        m_animator.SetTrigger("Damaged");
        m_damagable.Invincible = true;

        if (m_damaged != null)
        {
            StopCoroutine(m_damaged);
        }
        m_damaged = null;

        if (m_eat != null)
        {
            StopCoroutine(m_eat);
        }
        m_eat = null;

        if (m_attack != null)
        {
            StopCoroutine(m_attack);
        }
        m_attack = null;

        StartPullTowardsSleeper();
        // A physics step passes before the wait below, giving the Damaged trigger time to move the
        // animator into the reacting state before the code checks for leaving it.
        yield return new WaitForFixedUpdate();
        yield return new WaitUntil(() => !m_animator.GetCurrentAnimatorStateInfo(0).IsName("sleeper react"));

        // A lone armored player is spared: knocked away, stripped of armor with the dropped armor
        // object destroyed, and the catch is counted as nothing caught.
        if (m_nearbyCharacters.Count == 1 && m_nearbyCharacters[0].Stats.CharacterType == CharacterTypes.Player && m_nearbyCharacters[0].Stats.CurrentArmor != m_nearbyCharacters[0].Stats.NudeArmorItem)
        {
            // The force is (LastDirection.x, 0.25) times 12 times mass; with LastDirection.x of 1
            // and a mass of 2, that is (24, 6).
            m_nearbyCharacters[0].Actions.AddForce(new Vector2(m_nearbyCharacters[0].Utilities.LastDirection.x, 0.25f) * 12f * m_nearbyCharacters[0].Components.Rigidbody.mass, true, true);
            Debug.Log("caught just the player with armor");
            m_nearbyCharacters[0].Actions.UnequipArmor();
            Destroy(m_nearbyCharacters[0].Stats.LastDroppedItem.gameObject);
            SleeperCaughtNothing();
            m_removedCharacters.Add(m_nearbyCharacters[0]);
            ClearNearbyCharacters();
        }
        else if (m_nearbyCharacters.Count == 0)
        {
            Debug.Log($"caught nothing with {m_nearbyCharacters.Count} characters close");
            SleeperCaughtNothing();
        }
        else
        {
            // index ends on the last armored player found, and only that entry is taken out of the
            // kill list.
            int index = -1;
            foreach (Character c in m_nearbyCharacters)
            {
                if (c.Stats.CharacterType == CharacterTypes.Player && c.Stats.CurrentArmor != c.Stats.NudeArmorItem)
                {
                    c.Actions.AddForce(new Vector2(c.Utilities.LastDirection.x, 0.25f) * 12f * c.Components.Rigidbody.mass, true, true);
                    Debug.Log("caught the player with armor");
                    c.Actions.UnequipArmor();
                    Destroy(c.Stats.LastDroppedItem.gameObject);
                    index = m_nearbyCharacters.IndexOf(c);
                    m_removedCharacters.Add(c);
                }
                else
                {
                    Debug.Log("sleeper caught " + c.name);
                }
            }

            if (index != -1)
            {
                m_nearbyCharacters.RemoveAt(index);
            }

            SleeperEat();
        }

        // Counting down keeps indices valid while destroying. Each remaining character gets zero
        // health, and a destruction copy of a player's animator is made when respawn is on.
        for (int i = m_nearbyCharacters.Count - 1; i > -1; i--)
        {
            m_nearbyCharacters[i].Stats.Health = 0;

            if (m_nearbyCharacters[i].Stats.CharacterType == CharacterTypes.Player && GameManager.Instance.RespawnSettings.Respawn)
            {
                m_nearbyCharacters[i].Components.Animator.Duplicate(DamageOnTouch.DamageAnimationTypes.Destruction);
            }

            Destroy(m_nearbyCharacters[i].gameObject);
        }

        ClearNearbyCharacters();

        // Spared players go back into the list because they are still inside the trigger;
        // OnTriggerExit2D removes them when they leave.
        m_nearbyCharacters.AddRange(m_removedCharacters);
        m_removedCharacters.Clear();
    }

    public void StartPullTowardsSleeper()
    {
        StartCoroutine(PullNearbyCharacters());
        // The certain-death line plays only when a player is among the characters being pulled.
        if (m_nearbyCharacters.Where(c => c.Stats.CharacterType == CharacterTypes.Player).Count() > 0)
        {
            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_certaindeath", -1, true);
        }
    }

    private IEnumerator PullNearbyCharacters()
    {
        List<NearbyCharacter> startPositions = new();

        foreach (Character character in m_nearbyCharacters)
        {
            startPositions.Add(new NearbyCharacter() { startPos = character.transform.position, obj = character.gameObject });
        }

        float moveCounter = 0f;
        // The pull stops early once neither an attack nor a surprise catch is in progress.
        // moveCounter grows by 5 per second, so a full pull takes about 0.2 s, roughly 12 frames
        // at 60 fps.
        while ((m_attack != null || m_damagable.Invincible) && moveCounter < 1f)
        {
            moveCounter += Time.deltaTime * 5f;
            foreach (NearbyCharacter characterPos in startPositions)
            {
                characterPos.obj.transform.position = Vector2.Lerp(characterPos.startPos, transform.position, moveCounter);
            }

            yield return null;
        }
    }

    private IEnumerator DamagedCoroutine()
    {
        // The sleeper stays down until WaitForHit clears m_gotHit, then wakes and attacks at once
        // if a player is in range.
        yield return new WaitUntil(() => !m_gotHit);
        WakeSleeper();
        m_damaged = null;
    }

    private IEnumerator NothingCaughtCoroutine()
    {
        // If no hit lands within m_vulnerableTime, the sleeper closes up and wakes again,
        // attacking immediately if the player is still in range.
        yield return new WaitForSeconds(m_vulnerableTime);

        m_animator.SetBool("Vulnerable", false);
        m_vulnerable = false;
        m_eat = null;
        WakeSleeper();
    }

    private IEnumerator EatCoroutine()
    {
        // If no hit cancels this within m_vulnerableTime, the meal ends in endless sleep with
        // health refilled.
        yield return new WaitForSeconds(m_vulnerableTime);

        m_animator.SetBool("Vulnerable", false);
        m_eat = null;
        m_eating = false;
        SleeperEndlessSleep();
    }

    private IEnumerator AttackCoroutine()
    {
        m_almostCaught = false;
        yield return new WaitUntil(() => !m_gotHit);
        // Loops once per frame for about m_attackTime seconds. With the default of 2 s, a player
        // still near after the first second counts as almost caught.
        for (float i = 0f; i <= m_attackTime; i += Time.deltaTime)
        {
            if (i > m_attackTime / 2f && m_nearbyCharacters.Contains(Player.CurrentPlayer))
            {
                m_almostCaught = true;
            }

            // WaitForSurpriseAttack sets Invincible straight away, so further Action presses in
            // this loop start no second surprise catch.
            if (Player.CurrentPlayer != null && m_playerInAttackRange && !m_damagable.Invincible && Player.CurrentPlayer.PlayerInput.GetButtonDown((int)Inputs.Action))
            {
                StartCoroutine(WaitForSurpriseAttack());
            }

            yield return null;
        }

        // Waits out any surprise catch before resolving.
        yield return new WaitUntil(() => !m_damagable.Invincible);

        if (m_nearbyCharacters.Count == 1 && m_nearbyCharacters[0].Stats.CharacterType == CharacterTypes.Player && m_nearbyCharacters[0].Stats.CurrentArmor != m_nearbyCharacters[0].Stats.NudeArmorItem)
        {
            m_nearbyCharacters[0].Actions.AddForce(new Vector2(m_nearbyCharacters[0].Utilities.LastDirection.x, 0.25f) * 12f * m_nearbyCharacters[0].Components.Rigidbody.mass, true, true);
            Debug.Log("caught just the player with armor");
            m_nearbyCharacters[0].Actions.UnequipArmor();
            Destroy(m_nearbyCharacters[0].Stats.LastDroppedItem.gameObject);
            SleeperCaughtNothing();
            m_removedCharacters.Add(m_nearbyCharacters[0]);
            m_animator.SetBool("Vulnerable", true);
            m_animator.SetBool("Attack", false);
            ClearNearbyCharacters();
        }
        else if (m_nearbyCharacters.Count == 0)
        {
            Debug.Log($"caught nothing with {m_nearbyCharacters.Count} characters close");
            m_animator.SetBool("Vulnerable", true);
            m_animator.SetBool("Attack", false);
            SleeperCaughtNothing();
        }
        else
        {
            int index = -1;
            foreach (Character c in m_nearbyCharacters)
            {
                if (c.Stats.CharacterType == CharacterTypes.Player && c.Stats.CurrentArmor != c.Stats.NudeArmorItem)
                {
                    c.Actions.AddForce(new Vector2(c.Utilities.LastDirection.x, 0.25f) * 12f * c.Components.Rigidbody.mass, true, true);
                    Debug.Log("caught the player with armor");
                    c.Actions.UnequipArmor();
                    Destroy(c.Stats.LastDroppedItem.gameObject);
                    index = m_nearbyCharacters.IndexOf(c);
                    m_removedCharacters.Add(c);
                }
                else
                {
                    Debug.Log("sleeper caught " + c.name);
                }
            }

            if (index != -1)
            {
                m_nearbyCharacters.RemoveAt(index);
            }

            m_animator.SetBool("Vulnerable", true);
            m_animator.SetBool("Attack", false);
            SleeperEat();
        }

        // Moving the player to index 0 makes the reverse loop below handle it after every other
        // character. Without the player on the list, a near miss plays the almost-killed line
        // instead.
        if (m_nearbyCharacters.Contains(Player.CurrentPlayer))
        {
            m_nearbyCharacters.Remove(Player.CurrentPlayer);
            m_nearbyCharacters.Insert(0, Player.CurrentPlayer);
        }
        else if (m_almostCaught)
        {
            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("sleeper_almostkilled");
        }

        for (int i = m_nearbyCharacters.Count - 1; i > -1; i--)
        {
            m_nearbyCharacters[i].Stats.Health = 0;

            if (m_nearbyCharacters[i].Stats.CharacterType == CharacterTypes.Player && GameManager.Instance.RespawnSettings.Respawn)
            {
                m_nearbyCharacters[i].Components.Animator.Duplicate(DamageOnTouch.DamageAnimationTypes.Destruction);
            }

            Destroy(m_nearbyCharacters[i].gameObject);
        }
        ClearNearbyCharacters();

        m_nearbyCharacters.AddRange(m_removedCharacters);
        m_removedCharacters.Clear();

        // Cleared only after the catch has fully resolved, so SleeperAttack cannot start a new
        // attack halfway through.
        m_attack = null;
    }


    private void OnTriggerEnter2D(Collider2D collision)
    {
        Character c = collision.GetComponent<Character>();
        if (c != null)
        {
            m_nearbyCharacters.Add(c);
            if (c.Stats.CharacterType == CharacterTypes.Player)
            {
                m_playerInAttackRange = true;
            }
        }

        // Only an awake, alive sleeper outside its vulnerable phase attacks. Any character
        // entering re-runs this check while a player is in range.
        if (!m_dead && m_awake && m_playerInAttackRange && !m_vulnerable)
        {
            SleeperAttack();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        Character c = collision.GetComponent<Character>();
        if (c != null)
        {
            m_nearbyCharacters.Remove(c);
        }

        // The in-range flag drops only once no player remains among the tracked characters.
        if (m_nearbyCharacters.Where(c => c.Stats.CharacterType == CharacterTypes.Player).ToList().Count == 0)
        {
            m_playerInAttackRange = false;
        }
    }
}
