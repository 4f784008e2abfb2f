/*
 * Runs the gambler encounter from the player's side: an introduction, a talk prompt, a cup or card
 * game started once the trigger plate reports an index, and an attack when prizes, valuables or
 * the bone are taken or hit. Lines play through DialogueManager.PlayDialogueRoutine, whose first
 * argument runs after the lines finish, so each step chains into the next through those callbacks.
 * Handler delegates are built in InitializeEvents and stored, so the same instances can be
 * unsubscribed later. Scores, flags and the OnGameEnd chain persist across rounds and are settled
 * in ResetRoutine, which also releases the player and the companions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.CharacterSystem;
using RewiredConsts;
using UnityEngine;
using Action = System.Action;

/// <summary>
/// The Player talks with the Gambler character. Pick a round where lucky tower basically become a choose your own adventure
/// </summary>
public class GamblerDialogue : DialogueTrigger, ITransformReaction
{
    [SerializeField] GamblerBehavior m_gambler;
    [SerializeField] GamblerWeightedStep m_triggerPlate;
    [SerializeField] GameObject m_chairPosition;

    [SerializeField] List<Transform> m_companionPositions;

    [SerializeField] ParticleSystem m_cupFX;

    /// <summary>
    /// Points needed to win a match; CheckState compares both running scores against it, so with
    /// the default of 3 the third point wins.
    /// </summary>
    private int m_targetPoints = 3;

    #region Dialogue Control
    public int TargetPoints { get { return m_targetPoints; } set { m_targetPoints = value; } }

    public bool GameOver
    {
        set
        {
            // Setting true also clears the player's current dialogue type before the flag is
            // stored.
            if (value) LuckyTower.GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue();
            m_gameOver = value;
        }
    }
    #endregion

    #region Game Info
    /// <summary>
    /// Set as soon as the entrance lines start; gates OpenMenu and the room exit handler.
    /// </summary>
    bool m_introduced;
    /// <summary>
    /// Set by AttackPlayer; from then on DialogueLogic and OpenMenu do nothing.
    /// </summary>
    bool m_attacking;
    bool m_gameOver;
    /// <summary>
    /// Set when a game is confirmed in Talk; stops the loiter lines and makes OpenMenu return
    /// without opening a window.
    /// </summary>
    bool m_gambleDone;

    /// <summary>
    /// Running scores for the match, raised only in CheckState.
    /// </summary>
    int m_gamblerPoints;
    int m_playerPoints;

    Coroutine FirstEntrance;
    Coroutine IdleDialogueRoutine;
    /// <summary>
    /// Seconds between loiter lines while no game has been confirmed.
    /// </summary>
    float m_idleDialogueWaitingTime = 12f;
    #endregion

    #region Events
    /// <summary>
    /// Kept as fields so InitializeEvents and CleanupEvents can unsubscribe the exact instances
    /// that were subscribed.
    /// </summary>
    Action OnCupsSwitchedHandler;
    Action OnPlayerEntersFirstHandler;
    Action OnPlayerExitsHandler;
    Action<int> OnWeightChangedHandler;
    /// <summary>
    /// This method is what gets subscribed to the trigger plate, so removing and re-adding it never
    /// stacks duplicates, while OnWeightChangedHandler can be swapped freely behind it.
    /// </summary>
    void OnWeightChanged(int x) => OnWeightChangedHandler?.Invoke(x);
    Action ItemEventHandler;
    /// <summary>
    /// Collects each companion's release action during PlayerConfirmation; ResetRoutine invokes it
    /// once and clears it.
    /// </summary>
    Action OnGameEnd;
    Action<Character> OnPickupPrize;
    Action<PickupItem> OnHitPrize;
    Action<Character> OnPickupBone;
    Action<PickupItem> OnHitBone;
    Action<Character> OnPickupValuable;
    Action<PickupItem> OnHitValuable;
    #endregion

    Dictionary<Transform, List<Character>> m_charactersOnPositions = new Dictionary<Transform, List<Character>>();

    Character ch; // Cached player character.

    //Is called when the instance is loaded.
    public override void Awake()
    {
        base.Awake();
        InitializeEvents();
        ch = GameManager.Instance.Player;
    }

    //Is called when the object is enabled.
    private void OnEnable()
    {
        // Comparing against the cached character means a swapped player gets freshly built
        // handlers before anything is subscribed.
        if (ch != GameManager.Instance.Player) { InitializeEvents(); ch = GameManager.Instance.Player; } // if player has been swapped, re-assign events

        m_gambler.OnCupsSwitchedEvent += OnCupsSwitchedHandler;

        // CurrentRoom may be null, so the exit handler is only attached when a room exists;
        // OnDisable checks the same way before detaching.
        if (GameManager.Instance.CurrentRoom)
            GameManager.Instance.CurrentRoom.OnPlayerExits += OnPlayerExitsHandler;

        // Every enable starts a new loiter timer; OnDisable stops it again.
        StartIdleDialogueRoutine();
    }

    //Is called when the object is disabled.
    private void OnDisable()
    {
        m_gambler.OnCupsSwitchedEvent -= OnCupsSwitchedHandler;

        if (GameManager.Instance.CurrentRoom)
            GameManager.Instance.CurrentRoom.OnPlayerExits -= OnPlayerExitsHandler;


        StopIdleDialogueRoutine();
    }

    /// <summary>
    /// Enters the room and introduces the player to the gambler.
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator DialogueLogic()
    {
        // Only trigger dialogue if player character is Wanst.
        if (GameManager.Instance.Player.CharacterName != LocaDatabase.Characters.Wanst)
            yield break;

        // After the game ends or an attack starts, the entrance trigger does nothing.
        if (m_gameOver || m_attacking)
            yield break;

        // Marks the gambler dialogue as current, which the exit handler checks before resetting
        // it.
        GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue = DialogueManager.DialogueTypes.Gambler;
        
        if (!m_introduced)
        {
            // Stopping before starting keeps only one loiter timer alive, because
            // StartIdleDialogueRoutine overwrites the stored handle.
            StopIdleDialogueRoutine();
            StartIdleDialogueRoutine();
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                // Weight reactions are only switched on after the intro lines finish; the box
                // collider is then moved and widened, keeping its y offset and height.
                OnWeightChangedHandler = (int x) => PlayTriggerReaction(x);
                if (TryGetComponent(out BoxCollider2D a))
                {
                    a.offset = new Vector2(-1f, a.offset.y);
                    a.size = new Vector2(6f, a.size.y);
                }
                CancelThis(true);
            },
            m_audioComponents, GetKeys("enterroom")));
            // Set right away rather than in the callback, so DialogueLogic running again while the
            // intro plays does not replay it.
            m_introduced = true;
            AutoTrigger = false;
        }
    }
    protected override bool OpenMenu()
    {
        // Returns false before the intro or during an attack; once a game is confirmed it returns
        // true without opening a window.
        if (!m_introduced || m_attacking)
            return false;
        else if (m_gambleDone)
            return true;


        StopIdleDialogueRoutine();
        StartIdleDialogueRoutine();
        // All three window buttons share one action, so any choice starts Talk and marks the
        // player as talking.
        Action a = null, b = null, c = null;
        c = b = a = () =>
        {
            Talk();
            DialogueOptions.Talking = true;
        };

        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(a, b, c, TalkState.TalkPrompt, 0f, true, false, true, transform, Vector2.up * 0.5f);
        return true;
    }

    void Talk()
    {
        StopIdleDialogueRoutine();
        Action startGame = null;

        // A plate index of 0 or more leads to the confirmation flow; movement is frozen here and
        // restored in ResetRoutine.
        if (m_triggerPlate.GetIndex() > -1)
        {
            startGame = () => PlayerConfirmation();
            m_gambleDone = true;
            GameManager.Instance.Player.Stats.AllowMovement = false;
        }

        else
        {
            // With no plate index, the "empty" lines play and end the dialogue, and the loiter
            // timer restarts.
            startGame = () =>
                    StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
                    {
                        CancelThis(true);
                    }, m_audioComponents, GetKeys("empty")));
            StartIdleDialogueRoutine();
        }


        // The "address" lines always play first; the chosen startGame runs as their completion
        // callback.
        StartCoroutine(DialogueManager.PlayDialogueRoutine(startGame, m_audioComponents, GetKeys("address")));

    }

    void PlayerConfirmation()
    {
        // Locked here and unlocked again in ResetRoutine, which also calls UpdateWeight on the
        // plate.
        m_triggerPlate.LockPrize = true;
        Action startGame = null;
        startGame =
            () =>
            {
                GameManager.Instance.Player.Utilities.UnFreeze(true);
                // A new list, so the loop below works on a snapshot of the group.
                List<Character> companions = new List<Character>(GameManager.Instance.Player.Stats.GetCurrentPlayerGroup());
                // shuffle companion positions
                for (int i = 0; i < m_companionPositions.Count - 1; i++)
                {
                    // Fisher–Yates shuffle: each slot i swaps with a random slot from i to the
                    // end; the integer Random.Range excludes its maximum, so the index stays in
                    // range.
                    int rnd = UnityEngine.Random.Range(i, m_companionPositions.Count);
                    var temp = m_companionPositions[rnd];
                    m_companionPositions[rnd] = m_companionPositions[i];
                    m_companionPositions[i] = temp;
                }

                // Following companions not on the plate get a shuffled position, wrapping by
                // modulo: with 4 companions and 3 positions the fourth shares the first slot.
                // Following companions on the plate get null. Each returned action is chained onto
                // OnGameEnd.
                for (int i = 0; i < companions.Count; i++)
                {
                    if (companions[i].Stats.Following && !m_gambler.CharactersOnWeightedStep.Contains(companions[i]))
                        OnGameEnd += companions[i].Actions.WaitForPlayerUntil(m_companionPositions[i % m_companionPositions.Count]);


                    else if (companions[i].Stats.Following)
                        OnGameEnd += companions[i].Actions.WaitForPlayerUntil(null);
                }


                // walk the player to the chair first if standing right of it
                if (GameManager.Instance.Player.transform.position.x > m_chairPosition.transform.position.x)
                {
                    // OnTargetReached is set before MoveTo so the arrival is caught, and it is
                    // cleared inside so it fires only once; on arrival the player is nudged 0.2
                    // right of the chair.
                    GameManager.Instance.Player.Utilities.OnTargetReached = () =>
                    {
                        GameManager.Instance.Player.Actions.MoveTo(m_chairPosition.transform.position.x + 0.2f, 0, WalkBehaviours.MoveToPlayer);
                        GameManager.Instance.Player.Utilities.OnTargetReached = null;

                        // reset player position and camera
                        if (m_gambler.GamblerIsFlipped == true)
                        {
                            // The player's x scale is set to match GamblerIsFlipped: -1 when
                            // flipped, 1 otherwise.
                            GameManager.Instance.Player.gameObject.transform.localScale = new Vector3(-1, 1, 1);
                        }

                        else
                        {
                            GameManager.Instance.Player.gameObject.transform.localScale = Vector3.one;
                        }
                        if (m_gambler.m_areaCamera)
                            m_gambler.m_areaCamera.gameObject.SetActive(true);

                        Action introDialogue = null;
                        introDialogue = () =>
                        {
                            m_gambler.StartGambling();
                        };

                        // The rules key combines round count and game type, e.g. RoundsToWin 3
                        // with game Cup gives suffix "rules_3_Cup"; StartGambling runs after those
                        // lines.
                        StartCoroutine(DialogueManager.PlayDialogueRoutine(introDialogue, m_audioComponents, GetKeys("rules_" + m_gambler.RoundsToWin + "_" + m_gambler.game)));
                    };

                    GameManager.Instance.Player.Actions.MoveTo(m_chairPosition.transform.position.x, 0, WalkBehaviours.MoveToPlayer);

                }

                else
                {
                    // A player at or left of the chair skips the walk and the scale reset and goes
                    // straight to the rules.
                    if (m_gambler.m_areaCamera)
                        m_gambler.m_areaCamera.gameObject.SetActive(true);

                    Action introDialogue = null;
                    introDialogue = () =>
                    {
                        m_gambler.StartGambling();
                    };

                    StartCoroutine(DialogueManager.PlayDialogueRoutine(introDialogue, m_audioComponents, GetKeys("rules_" + m_gambler.RoundsToWin + "_" + m_gambler.game)));
                }
            };
        startGame?.Invoke();
    }
    void PlayerCupInput()
    {
        // Set prompt

        Action left, middle, right;

        // Each button marks its cup with the particle effect, plays its confirmation lines, then
        // scores the pick; indices 0, 1 and 2 follow cupArray order.
        left = () =>
        {
            Transform cup = m_gambler.cupArray[0];
            m_cupFX.transform.position = cup.position;
            m_cupFX.Play();
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            StartCoroutine(DecideOutcomeRoutine(0)), m_audioComponents, GetKeys("left")));
        };

        middle = () =>
        {
            Transform cup = m_gambler.cupArray[1];
            m_cupFX.transform.position = cup.position;
            m_cupFX.Play();
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            StartCoroutine(DecideOutcomeRoutine(1)), m_audioComponents, GetKeys("middle")));
        };

        right = () =>
        {
            Transform cup = m_gambler.cupArray[2];
            m_cupFX.transform.position = cup.position;
            m_cupFX.Play();
            StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            StartCoroutine(DecideOutcomeRoutine(2)), m_audioComponents, GetKeys("right")));
        };

        GameManager.Instance.Player.Components.InteractionWindow.OpenWindow(left, middle, right, TalkState.CupGambler, 0f, true, false, false);
    }

    IEnumerator DecideOutcomeRoutine(int pick)
    {

        // The pick is handed to the gambler before scoring; CheckState also raises the running
        // points.
        m_gambler.PlayerChoice = pick;
        GameState result = CheckState(pick, m_gambler.ToothPosition, m_gambler.game);
        // The enum name becomes the dialogue suffix, e.g. GamblerMatch for Wanst looks up
        // "Wanst_gambler_GamblerMatch".
        string[] r = GetKeys(result.ToString());
        // Each scoring result tells the gambler the player picked and waits for the matching
        // lines; Tie and None play nothing and skip PlayerPicked.
        switch (result)
        {
            case GameState.PlayerPoint:
            case GameState.PlayerMatch:
                m_gambler.PlayerPicked();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, m_audioComponents, r));
                break;
            case GameState.GamblerPoint:
            case GameState.GamblerMatch:
                m_gambler.PlayerPicked();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, m_audioComponents, r));
                break;

            case GameState.PlayerWin:
                m_gambler.PlayerPicked();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, m_audioComponents, r));
                break;

            case GameState.GamblerWin:
                m_gambler.PlayerPicked();
                yield return StartCoroutine(DialogueManager.PlayDialogueRoutine(null, m_audioComponents, r));
                break;
        }



    }

    void AttackPlayer(string suffix = "")
    {
        // Stops every coroutine on this behaviour, including the loiter timer and any dialogue in
        // progress.
        StopAllCoroutines();
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeHeavyDamage, 0f, 0f, 0f, gameObject);
        DialogueOptions.MustLookAtTrigger = false;
        m_attacking = true;
        DialogueOptions.Talking = true;
        // An empty suffix skips both the lines and the angry trigger; when lines play, their
        // handle in m_talkRoutine also keeps PlayTriggerReaction silent.
        if (!string.IsNullOrEmpty(suffix))
            m_talkRoutine = StartCoroutine(DialogueManager.PlayDialogueRoutine(() =>
            {
                m_gambler.SetAnimatorTrigger("GamblerAngry");
            }, m_audioComponents, GetKeys(suffix)));
    }
    public void PlayTriggerReaction(int index)
    {
        // Weight reactions stay silent while a talk routine is stored or FirstEntrance is set, and
        // for indices outside 0 to 2.
        if (m_talkRoutine != null)
            return;

        if (FirstEntrance != null)
            return;

        if (index < 0 || index > 2)
            return;

        // For example, index 1 plays the "medium" lines; the range check above means the default
        // arm is never reached.
        string suffix = index switch
        {
            0 => "light",
            1 => "medium",
            2 => "heavy",
            _ => string.Empty
        };

        StartCoroutine(DialogueManager.PlayDialogueRoutine(null, m_audioComponents, GetKeys(suffix)));
    }

    /// <summary>
    /// Card: 0 beats 2, 1 beats 0 and 2 beats 1; equal picks tie and score nothing. Cup: matching
    /// the gambler's position scores for the player, anything else for the gambler. With a target
    /// of 3, a side's first point returns Point, its second Match and its third Win; any other game
    /// returns None.
    /// </summary>
    GameState CheckState(int playerPick, int gamblerPick, GamblerBehavior.Game game)
    {
        switch (game)
        {
            case GamblerBehavior.Game.Card:
                if (playerPick == gamblerPick)
                {
                    return GameState.Tie;
                }
                //Player pick cases that win
                else if (playerPick == 0 && gamblerPick == 2 ||
                        playerPick == 1 && gamblerPick == 0 ||
                        playerPick == 2 && gamblerPick == 1)
                {
                    m_playerPoints++;
                    if (m_playerPoints >= m_targetPoints)
                    {
                        return GameState.PlayerWin;
                    }
                    else if (m_playerPoints == m_targetPoints - 1)
                    {
                        return GameState.PlayerMatch;
                    }

                    return GameState.PlayerPoint;

                }

                else
                {
                    m_gamblerPoints++;
                    if (m_gamblerPoints >= m_targetPoints)
                    {
                        return GameState.GamblerWin;
                    }
                    else if (m_gamblerPoints == m_targetPoints - 1)
                    {
                        return GameState.GamblerMatch;

                    }
                    return GameState.GamblerPoint;
                }

            case GamblerBehavior.Game.Cup:
                if (playerPick == gamblerPick)
                {

                    m_playerPoints++;
                    if (m_playerPoints >= m_targetPoints)
                    {
                        return GameState.PlayerWin;
                    }
                    else if (m_playerPoints == m_targetPoints - 1)
                    {
                        return GameState.PlayerMatch;
                    }

                    return GameState.PlayerPoint;

                }

                else
                {
                    m_gamblerPoints++;
                    if (m_gamblerPoints >= m_targetPoints)
                    {
                        return GameState.GamblerWin;
                    }
                    else if (m_gamblerPoints == m_targetPoints - 1)
                    {
                        return GameState.GamblerMatch;

                    }
                    return GameState.GamblerPoint;
                }

            default:
                break;
        }

        return GameState.None;
    }

    /// <summary>
    /// Match means a side is one point from winning; each name also serves as a dialogue key suffix
    /// through GetKeys.
    /// </summary>
    enum GameState
    {
        None,
        Tie,
        PlayerPoint,
        PlayerMatch,
        PlayerWin,
        GamblerPoint,
        GamblerMatch,
        GamblerWin

    }

    protected override string[] GetKeys(string suffix)
    {
        // Keys follow "<CharacterName>_gambler_<suffix>", e.g. "Wanst_gambler_loiter".
        string keyBase = "gambler";

        string character = GameManager.Instance.Player.CharacterName.ToString();

        string key = character + "_" + keyBase + "_" + suffix;

        string[] charDialogue = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(key);

        if (GameManager.Instance.LocaDatabase.HasReply(key))
        {
            string[] orangeReply = GameManager.Instance.LocaDatabase.GetRandomDialogueKeys(key + "_reply");
            // ef the player character has a personalized reply, then put the orange reply after the character dialogue
            List<string> combined = new List<string>();
            combined.AddRange(charDialogue);
            combined.AddRange(orangeReply);
            charDialogue = combined.ToArray();
        }
        return charDialogue;
    }

    void InitializeEvents()
    {
        // Old handlers are removed by their stored instances before new ones are built, so calling
        // this again after a player swap or a transformation leaves one subscription each.
        m_triggerPlate.OnWeightIncreased -= OnWeightChanged;
        m_gambler.SetPickupEvents -= ItemEventHandler;

        OnCupsSwitchedHandler = () =>
        {

            // Each cup shuffle plays the "newround" lines, then opens the cup choice window.
            StartCoroutine(DialogueManager.PlayDialogueRoutine(PlayerCupInput, m_audioComponents, GetKeys("newround")));
        };
        OnPlayerExitsHandler = () =>
        {
            Debug.LogError("Player Exits Gambler Room!");
            if (m_introduced)
            {
                // Leaving after the intro restores the same state as the intro callback and closes
                // any open window; the dialogue type is only reset if it is still the gambler's.
                OnWeightChangedHandler = (int x) => PlayTriggerReaction(x);
                if (TryGetComponent(out BoxCollider2D a))
                {
                    a.offset = new Vector2(-1f, a.offset.y);
                    a.size = new Vector2(6f, a.size.y);
                }
                GameManager.Instance.Player.Components.InteractionWindow.CloseWindow();

                if (GameManager.Instance.Player.Components.DialogueManager.CurrentDialogue == DialogueManager.DialogueTypes.Gambler)
                {
                    GameManager.Instance.Player.Components.DialogueManager.ResetCurrentDialogue();
                }

                CancelThis(true);

            }
        };
        // When the gambler raises SetPickupEvents, this wires every prize, every valuable and the
        // bone to AttackAndCleanup.
        ItemEventHandler = () =>
        {
            OnPickupPrize = (Character c) =>
            {
                AttackAndCleanup("steal");
            };
            // Hitting a prize is treated as taking it, with Player.CurrentPlayer passed as the
            // taker.
            OnHitPrize = (PickupItem x) =>
            {
                OnPickupPrize?.Invoke(Player.CurrentPlayer);
            };
            OnPickupValuable = (Character c) =>
            {
                // Valuables only provoke an attack while the gambler does not report PlayerWon.
                if (!m_gambler.PlayerWon)
                    AttackAndCleanup("steal");
            };
            OnHitValuable = (PickupItem x) =>
            {
                if (!m_gambler.PlayerWon)
                    AttackAndCleanup("steal");
            };
            OnPickupBone = (Character c) =>
            {
                AttackAndCleanup("bone");
            };
            OnHitBone = (PickupItem x) =>
                {
                    AttackAndCleanup("bone");
                };
            foreach (PickupItem item in m_gambler.PrizeInstances)
            {
                item.OnPickupEvent += OnPickupPrize;
                item.OnGetHitEvent += OnHitPrize;
            }
            foreach (PickupItem item in m_gambler.ValuableInstances)
            {
                item.OnPickupEvent += OnPickupValuable;
                item.OnGetHitEvent += OnHitValuable;
            }
            m_gambler.Bone.OnPickupEvent += OnPickupBone;
            m_gambler.Bone.OnGetHitEvent += OnHitBone;
        };


        m_triggerPlate.OnWeightIncreased += OnWeightChanged;
        m_gambler.SetPickupEvents += ItemEventHandler;
    }

    public void AttackAndCleanup(string type)
    {
        // Unsubscribing first keeps later pickups or hits from starting another attack; the lever
        // is triggered last.
        CleanupEvents();
        AttackPlayer(type);
        m_gambler.Lever.SetTrigger(true);
    }
    protected override void ResetRoutine(bool resetAudioHandler = true)
    {
        base.ResetRoutine(resetAudioHandler);
        // The plate is only unlocked and re-weighed while it is active in the hierarchy.
        if (m_triggerPlate.gameObject.activeInHierarchy)
        {
            m_triggerPlate.LockPrize = false;
            m_triggerPlate.UpdateWeight();

        }
        // Movement frozen in Talk is restored only when GameManager.Instance exists.
        if (GameManager.Instance != null)
            GameManager.Instance.Player.Stats.AllowMovement = true;


        // Releases every companion held by PlayerConfirmation once, then clears the chain so the
        // next game starts empty.
        OnGameEnd?.Invoke();
        OnGameEnd = null;
    }

    private void OnDestroy()
    {
        Debug.LogError("Destroyed Gambler Dialogue script!");
        CleanupEvents();
    }
    /// <summary>
    /// Reverses the subscriptions made by InitializeEvents, OnEnable and the pickup handler, then
    /// ends the dialogue through CancelThis.
    /// </summary>
    public void CleanupEvents()
    {
        if (m_triggerPlate != null)
        {

            m_triggerPlate.OnWeightIncreased -= OnWeightChanged;
        }

        if (m_gambler != null)
        {

            m_gambler.SetPickupEvents -= ItemEventHandler;
            m_gambler.OnCupsSwitchedEvent -= OnCupsSwitchedHandler;
        }
        m_gambler.Bone.OnPickupEvent -= OnPickupBone;

        m_gambler.Bone.OnGetHitEvent -= OnHitBone;


        foreach (PickupItem item in m_gambler.PrizeInstances)
        {
            item.OnPickupEvent -= OnPickupPrize;
            item.OnGetHitEvent -= OnHitPrize;
        }
        foreach (PickupItem item in m_gambler.ValuableInstances)
        {

            item.OnPickupEvent -= OnPickupValuable;
            item.OnGetHitEvent -= OnHitValuable;
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.CurrentRoom.OnPlayerExits -= OnPlayerExitsHandler;
        }

        CancelThis(true);
    }

    #region Transformation
    public override void TransformReaction(TransformTo character)
    {
        // After the base reaction, the handlers are rebuilt and resubscribed.
        base.TransformReaction(character);

        InitializeEvents();

    }
    #endregion






    private void StartIdleDialogueRoutine()
    {
        // Overwrites the stored handle, so callers stop any running timer first.
        IdleDialogueRoutine = StartCoroutine(WaitAndPlayIdleDialogue());
    }
    private void StopIdleDialogueRoutine()
    {
        if (IdleDialogueRoutine != null)
        {
            StopCoroutine(IdleDialogueRoutine);
            IdleDialogueRoutine = null;
        }
    }
    IEnumerator WaitAndPlayIdleDialogue()
    {
        // After 12 seconds by default, a loiter line plays and the routine starts itself again,
        // repeating until a game is confirmed or the timer is stopped.
        yield return new WaitForSeconds(m_idleDialogueWaitingTime);

        if (!m_gambleDone)
        {
            StartCoroutine(DialogueManager.PlayDialogueRoutine(null, m_audioComponents, GetKeys("loiter")));
            StartIdleDialogueRoutine();
        }
    }


}
