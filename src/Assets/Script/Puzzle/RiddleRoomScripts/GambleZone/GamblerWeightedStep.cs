/*
 * Tracks the weight resting on the gambler's weighted step, turns it into a threshold index,
 * mirrors that index into animator flags and, after a delay, asks the sibling GamblerBehavior to
 * put up the prize for that index. Start wires the base OnWeightChanged event so that
 * GamblerBehavior always holds the Character components currently on the step. It also subscribes
 * to the room's player-exit event to remember the index reached. StartAnimation is the per-change
 * entry point: it recomputes the index, raises OnWeightIncreased and OnTriggerChanged, updates the
 * animator and restarts the prize coroutine unless LockPrize is set.
 */
using LuckyTower;
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using LuckyTower.Items;
using UnityEngine;

public class GamblerWeightedStep : WeightedStepParent
{
    [Header("References to other objects and scripts")]
    public GameObject wagerInputParent;
    [SerializeField] private bool m_lockPrize;

    [Tooltip("How long does the gambler wait to put your prize on the table.")]
    [SerializeField] private float changePrizeTime = 1f;

    private GamblerBehavior m_gamblerBehaviour;

    /// <summary>
    /// m_lastIndex stays -1 until the player leaves the room, when it copies m_currentIndex;
    /// OnEnable reads it to decide whether to replay the reached state.
    /// </summary>
    private int m_lastIndex = -1;
    private int m_currentIndex = -1;

    private Animator m_thisAnimator;

    /// <summary>
    /// Must be ascending, because GetIndex scans from the end and returns the first threshold met;
    /// PuzzleMonsterGamble replaces these defaults through WeightThreshholds.
    /// </summary>
    private float[] m_weigthThreshholds = { 1f, 3f, 5f };

    public Action<int> OnWeightIncreased;
    public Action OnTriggerChanged;

    private Action OnPlayerExitHandler;

    private const string m_powderKegTag = "PowderKeg";

    private Coroutine m_prizeRoutine;

    public float[] WeightThreshholds
    {
        set => m_weigthThreshholds = value;
    }

    public bool LockPrize
    {
        get => m_lockPrize;
        set => m_lockPrize = value;
    }
    public int CurrentWeight
    {
        get => m_currentWeight;
        set => m_currentWeight = value;
    }

    public bool ContainsPlayer => m_allObjects.Contains(GameManager.Instance.Player.gameObject);

    public Animator ThisAnimator
    {
        get
        {
            if (m_thisAnimator == null)
            {
                m_thisAnimator = GetComponent<Animator>();
            }

            return m_thisAnimator;
        }
    }

    #region Initialization

    //Start gets called after Awake. Awake is getting called before the Gambler ReferenceObject is set so we do it in Start
    private void Start()
    {
        // Searched from the parent, so a GamblerBehavior on a sibling object is found.
        m_gamblerBehaviour = transform.parent.GetComponentInChildren<GamblerBehavior>();
        if (m_thisAnimator == null)
        {
            m_thisAnimator = GetComponent<Animator>();
        }

        // Rebuilds the whole list on every weight change, skipping destroyed entries and objects
        // without a Character component.
        OnWeightChanged += () => { m_gamblerBehaviour.CharactersOnWeightedStep = m_allObjects.Where((GameObject a) => a != null && a.GetComponent<Character>() != null).Select((GameObject b) => b.GetComponent<Character>()).ToList(); };
        OnPlayerExitHandler = () => m_lastIndex = m_currentIndex;
        GameManager.Instance.CurrentRoom.OnPlayerExits += OnPlayerExitHandler;
    }
    #endregion

    #region WeightedStep Methods

    public override void StartAnimation(int weight = -1)
    {
        int index = GetIndex();
        // Fires only on a rise: going from -1 to 1 passes 1, while a drop raises only
        // OnTriggerChanged.
        if (index > m_currentIndex)
        {
            OnWeightIncreased?.Invoke(index);
        }

        if (index != m_currentIndex)
        {
            OnTriggerChanged?.Invoke();
        }

        m_currentIndex = index;
        SetAnimatorVariables();
        if (m_lockPrize) return;
        // Cancels a pending selection so the wait starts over and only the latest change leads to
        // a SelectNewPrize call.
        if (m_gamblerBehaviour != null && m_prizeRoutine != null)
        {
            StopCoroutine(m_prizeRoutine);
        }
        m_prizeRoutine = StartCoroutine(SelectPrize());
    }

    #endregion

    #region Prize Methods

    /// <summary>
    /// Returns the index of the highest weight threshold reached by the current weight, or -1 if none is reached.
    /// </summary>
    public int GetIndex()
    {
        // With thresholds {1, 3, 5} and weight 4, index 2 fails (4 < 5) and index 1 succeeds, so 1
        // is returned; weight 0 meets none and returns -1.
        for (int i = m_weigthThreshholds.Length - 1; i >= 0; i--)
        {
            if (m_currentWeight >= m_weigthThreshholds[i])
            {
                return i;
            }
        }

        return -1;
    }
    
    public void SetAnimatorVariables()
    {
        
        // Flags are cumulative: every index at or below the current one is true, and any index
        // outside 0 to 2 clears all three.
        if (m_currentIndex == 2)
        {
            ThisAnimator.SetBool("weight2_reached", true);
            ThisAnimator.SetBool("weight1_reached", true);
            ThisAnimator.SetBool("weight0_reached", true);
        }
        else if (m_currentIndex == 1)
        {
            ThisAnimator.SetBool("weight2_reached", false);
            ThisAnimator.SetBool("weight1_reached", true);
            ThisAnimator.SetBool("weight0_reached", true);
        }
        else if (m_currentIndex == 0)
        {
            ThisAnimator.SetBool("weight2_reached", false);
            ThisAnimator.SetBool("weight1_reached", false);
            ThisAnimator.SetBool("weight0_reached", true);
        }
        else
        {
            ThisAnimator.SetBool("weight2_reached", false);
            ThisAnimator.SetBool("weight1_reached", false);
            ThisAnimator.SetBool("weight0_reached", false);
        }
    }

    public void DestroyWagers()
    {
        CameraManager.Instance.AddCameraShake(GameManager.Instance.CamShakeLibrary.ShakeMediumDamage, 0f, 0f, 0f, gameObject);
        // Objects earlier in the list than a powder keg are already moved when the keg's
        // DestroyTower call ends the loop; objects after it are left untouched.
        for (int i = 0; i < m_allObjects.Count; i++)
        {
            if (m_allObjects[i].CompareTag(m_powderKegTag))
            {
                m_allObjects[i].GetComponentInChildren<SpecialItemPowderKeg>().DestroyTower();
                return;
            }
            // Wagers lose gravity and are reparented under wagerInputParent, so they move with it.
            m_allObjects[i].GetComponent<Rigidbody2D>().gravityScale = 0;
            m_allObjects[i].transform.parent = wagerInputParent.transform;
        }
    }

    /// <summary>
    /// Waits and then lets the gambler select the prize matching the current weight index.
    /// </summary>
    private System.Collections.IEnumerator SelectPrize()
    {
        // m_currentIndex is read after the wait, so the prize matches the weight at that moment
        // rather than when the coroutine started.
        yield return new WaitForSeconds(changePrizeTime);
        if (m_gamblerBehaviour != null)
        {
            m_gamblerBehaviour.SelectNewPrize(m_currentIndex);
        }
    }
    #endregion

    protected override void OnEnable()
    {
        base.OnEnable();
        // Sets onEnable only if some threshold was reached when the player last left the room;
        // ResetAnimator clears it again.
        if (m_lastIndex > -1)
        {
            ThisAnimator.SetBool("onEnable", true);
        }
    }

    private void OnDestroy()
    {
        // Guards against GameManager already being gone during teardown before removing the
        // handler added in Start.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.CurrentRoom.OnPlayerExits -= OnPlayerExitHandler;
        }
    }
    public void ResetAnimator()
    {
        ThisAnimator.SetBool("onEnable", false);
    }
}
