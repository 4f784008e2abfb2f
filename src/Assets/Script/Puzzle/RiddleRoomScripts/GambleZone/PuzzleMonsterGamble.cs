/*
 * Sets up the gamble puzzle from its root object. Start finds the child GamblerBehavior,
 * GamblerWeightedStep and GamblerDialogue and hands them the round count, cup-switch counts and
 * weight thresholds. The remaining parameterless methods, grouped as animation events, relay to
 * GamblerBehavior or GamblerDialogue. GamblerAttack strips the gambling components and triggers
 * the PotentialMonster. DestroyGambler runs from that monster's OnBecomeMonster event and swaps
 * the fake stool for the real one.
 */
using System;
using LuckyTower;
using UnityEngine;
using Random = UnityEngine.Random;

public class PuzzleMonsterGamble : MonoBehaviour
{
   
    [Header("Trap Design")]
    [Tooltip("The number of rounds either the gambler or player needs in order to win the game.")]
    public int roundsToWin = 3;
    [Tooltip("For cup switch minigame only: How often does the gambler switch the cups before the player guesses.")]
    public int numCupSwitches = 3;
    public int numCupSwitches2 = 3;
    public int numCupSwitches3 = 3;
    [Tooltip("How much weight is needed on the weighted step to win each of the three prizes(in ascending order.)")]
    public float[] weigthThreshholds = { 5f, 10f, 15f };

    [Header("Prizes")]
    private GamblerBehavior m_gamblerBehavior;
    private GamblerDialogue m_gamblerDialogue;
    private GamblerWeightedStep m_weightedStep;

    #region Initialization

    //Start gets called after Awake
    private void Start()
    {

        m_gamblerBehavior = GetComponentInChildren<GamblerBehavior>();
        m_weightedStep = GetComponentInChildren<GamblerWeightedStep>();
        m_gamblerDialogue = GetComponentInChildren<GamblerDialogue>();
        // Needs a PotentialMonster child; without one this line throws and the rest of setup is
        // skipped.
        GetComponentInChildren<PotentialMonster>().OnBecomeMonster += () => DestroyGambler();
        // The integer Random.Range excludes 4, so rounds are 1 to 3 and the inspector value is
        // always overwritten.
        roundsToWin = Random.Range(1, 4);
        m_gamblerDialogue.TargetPoints = roundsToWin;
        m_gamblerBehavior.RoundsToWin = roundsToWin;
        m_gamblerBehavior.NumCupChanges = numCupSwitches;
        m_gamblerBehavior.NumCupChanges2 = numCupSwitches2;
        m_gamblerBehavior.NumCupChanges3 = numCupSwitches3;
        // The array is handed over by reference and replaces the step's own defaults; it must stay
        // ascending for GamblerWeightedStep.GetIndex.
        m_weightedStep.WeightThreshholds = weigthThreshholds;
    }

    #endregion


    #region Gamble animation events

    void GamblerWinFinal()
    {
        m_gamblerBehavior.GamblerWinFinal();
        m_gamblerDialogue.GameOver = true;

    }

    void DestroyItems()
    {
        m_gamblerBehavior.DestroyItems();
    }

    /// <summary>
    /// Unlike GamblerWinFinal, this path also clears the dialogue's events before marking the game
    /// over.
    /// </summary>
    void GamblerLooseFinal()
    {
        
        m_gamblerBehavior.PlayerWinFinal();
        m_gamblerDialogue.CleanupEvents();
        m_gamblerDialogue.GameOver = true;
    }

    void CountTallyMarks()
    {
        m_gamblerBehavior.SetTallyMarks();
    }

    void SetFinalPrize()
    {
        m_gamblerBehavior.SetFinalPrize();
    }



    void DoneRemoving()
    {
        m_gamblerBehavior.DoneRemoving();
    }
    void DonePutting()
    {
        m_gamblerBehavior.DonePutting();
    }
    #endregion



    void GamblerAttack()
    {
        // Destroy takes effect at the end of the frame, so the dialogue, behaviour and this script
        // remain usable for the rest of this call; the null-conditional call tolerates a missing
        // PotentialMonster.
        gameObject.layer = 0;
        m_gamblerDialogue.CleanupEvents();
        Destroy(m_gamblerDialogue);
        GetComponentInChildren<PotentialMonster>()?.BecomesMonster();
        Destroy(m_gamblerBehavior);
        Destroy(this);
    }

    void DestroyGambler()
    {
        // Each stool is checked separately, so either one may be unassigned.
        if (m_gamblerBehavior.GamblerStool != null)
        {
            m_gamblerBehavior.GamblerStool.SetActive(true);
        }
        
        if (m_gamblerBehavior.GamblerStoolFake != null)
        {
            m_gamblerBehavior.GamblerStoolFake.SetActive(false);
        }
    }



    #region Cups Game Methods
    void SwitchCups()
    {
        // The integer range 0 to 2 picks one of three cups.
        int randomCup = Random.Range(0, 3);
        m_gamblerBehavior.SwitchCup(randomCup);
    }
    #endregion


    #region Rock, Paper, Scissor Methods
    void PlayCard()
    {
        m_gamblerBehavior.PlayYourCard_RockPaperScissor();
    }
    void StartPlayingCard()
    {
        m_gamblerBehavior.StartPlayingCard();
    }

    void CheckPlayedBeforeGambler()
    {
        m_gamblerBehavior.CheckPlayedBeforeGambler();
    }
    #endregion
}
