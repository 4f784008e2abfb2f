/*
 * Runs the gambler NPC's first-to-N wager game against three prizes of rising difficulty. The game
 * is either a three-cup shuffle hiding a tooth or a rock-paper-scissors card duel. Start draws one
 * prize per tier from the loot log, and StartGambler places them on GamblePrize podiums;
 * SelectNewPrize then puts one of them on the table. The methods work with the parent Animator
 * through its parameters: StartGambling begins the bet, SwitchCup shuffles while tracking the
 * tooth, and PlayerPicked or the card methods settle each round. The round counters lead to
 * PlayerWinFinal or GamblerWinFinal, and m_doneGambling plus the win counts are the state these
 * calls share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.Evelius;
using LuckyTower.Items;
using LuckyTower.Traps;
using LuckyTower.Utilities;
using UnityEngine;

public class GamblerBehavior : MonoBehaviour, ILootLocation
{
    public enum Game { None, Card, Cup }

    #region Setup/Destroy

    [Header("References to child objects.")]
    public GameObject [] closes = new GameObject[3];
    public GamblerWeightedStep step;
    public GameObject cardMenu;
    /// <summary>
    /// Slot i receives m_prizePrefabs[i], so slot 0 holds the easy prize, 1 the medium and 2 the
    /// hard one, as filled in Start.
    /// </summary>
    public GamblePrize[] prizes = new GamblePrize[3];
    public GameObject GamblerHeadRegular;
    public GameObject GamblerHeadShocked;
    public GameObject GamblerStool;
    public GameObject GamblerStoolFake;
    public SnapCameraToCollider m_areaCamera;
    public Animator gamblerMarks;
    public Animator playerMarks;
    [SerializeField] private GameObject m_firstToOneMarks;
    [SerializeField] private GameObject m_firstToTwoMarks;
    [SerializeField] private GameObject m_firstToThreeMarks;
    [SerializeField] private SpriteRenderer gamblerCards;
    [SerializeField] private GameObject cups;

    #endregion

    #region Behavior Properties

    [Header("Other")] public Game game = Game.Cup;
    [SerializeField] private Sprite[] cardSprites = new Sprite[3];
    /// <summary>
    /// m_numCupChanges is the live number of swaps per round; PlayerWinRound raises it toward the
    /// second and third values.
    /// </summary>
    private int m_numCupChanges = 5;
    private int m_numCupChanges2 = 5;
    private int m_numCupChanges3 = 5;
    private int m_gamblerChoice;
    private int m_roundsToWin = 3;
    /// <summary>
    /// -1 means no prize is on the table; PodiumReady and SelectNewPrize both test for it.
    /// </summary>
    private int m_indexOfCurrentPrize = -1;
    private int m_playerChoice = -1;
    /// <summary>
    /// Index 0-2 of the cup currently hiding the tooth, kept in step with every swap by SwitchCup.
    /// </summary>
    private int m_toothPosition;
    private int m_numSwitches;
    private int m_playerWins;
    private int m_gamblerWins;
    private bool m_cardMenuOpen;
    private bool m_doneGambling;
    private bool m_playerWon;
    private bool m_gamblerIsFlipped;
    // Animation Params
    private const string m_onEnterRoomParam = "OnEnterRoom";
    private const string m_removingItemNumberParam = "RemovingItemNumber";
    private const string m_puttingOnTableItemNumberParam = "PuttingOnTableItemNumber";
    private const string m_gamblerLooseFinalParam = "gamblerLooseFinal";
    private const string m_gamblerWinFinalParam = "gamblerWinFinal";
    private const string m_gamblerWinRoundParam = "gamblerWinRound";
    private const string m_startBetParam = "startBet";
    private const string m_toothPositionParam = "toothPosition";
    private const string m_playerCupChoiceParam = "PlayerCupChoice";
    private const string m_roundOverParam = "roundOver";
    private const string m_prizeItemNumberParam = "PrizeItemNumber";
    private const string m_switchRightParam = "SwitchRight";
    private const string m_switchLeftParam = "SwitchLeft";
    private const string m_switchOutsideCupsParam = "SwitchOutsideCups";
    private const string m_tieRoundParam = "TieRound";
    private const string m_gamblerSawPlayerCardsParam = "gamblerSawPlayerCards";

    [SerializeField] private PrizeConfig prizeConfiguration;
    private Animator m_animator;
    private Transform m_tooth;
    [SerializeField] private List<PickupItem> m_prizeInstances = new List<PickupItem>();
    [SerializeField] private List<PickupItem> m_valuableInstances = new List<PickupItem>();
    [SerializeField] private List<PickupItem> m_required = new List<PickupItem>();
    public Transform[] cupArray = new Transform[3];
    private PickupItem[] m_prizePrefabs = new PickupItem[3];
    [SerializeField] private PickupItem m_bone;
    [SerializeField] private Lever m_lever;
    [SerializeField] private bool m_dropMultipleRequiredItems;
    [SerializeField] private bool m_forceRequiredItemToDrop;

    // Events
    public Action OnCupsSwitchedEvent;
    public Action SetPickupEvents;
    public Action OnGamblerWin;
    public Action OnPlayerWin;

    // Properties
    public bool PlayerWon => m_playerWon;
    public bool GamblerIsFlipped => m_gamblerIsFlipped;
    public int GamblerChoice => m_gamblerChoice;
    public int NumCupChanges { set => m_numCupChanges = value; }
    public int NumCupChanges2 { set => m_numCupChanges2 = value; }
    public int NumCupChanges3 { set => m_numCupChanges3 = value; }

    public int RoundsToWin
    {
        get => m_roundsToWin;
        set
        {
            m_roundsToWin = value;
            // Only 1, 2 and 3 have a marks object to show; any other value changes the count
            // without showing marks.
            switch (value)
            {
                case 1:
                    m_firstToOneMarks.SetActive(true);
                    break;

                case 2:
                    m_firstToTwoMarks.SetActive(true);
                    break;

                case 3:
                    m_firstToThreeMarks.SetActive(true);
                    break;
            }
        }
    }

    public int PlayerChoice { get => m_playerChoice; set => m_playerChoice = value; }
    public int ToothPosition => m_toothPosition;
    public PickupItem[] PrizePrefabs { get => m_prizePrefabs; set => m_prizePrefabs = value; }
    public PickupItem Bone { get => m_bone; set => m_bone = value; }
    public Lever Lever { get => m_lever; set => m_lever = value; }
    public List<PickupItem> PrizeInstances { get => m_prizeInstances; set => m_prizeInstances = value; }
    public List<PickupItem> ValuableInstances { get => m_valuableInstances; set => m_valuableInstances = value; }
    public List<PickupItem> RequiredObjects { get => m_required; set => m_required = value; }
    /// <summary>
    /// Reading gives null and assigning only logs an error; the gambler keeps no list of items that
    /// always drop.
    /// </summary>
    public List<PickupItem> AlwaysDropObjects { get => null; set => Debug.LogError("Setup to give the gambler an inventory needed"); }
    public List<WeightedElement<PickupItem>> PotentialLootObjects => GetAllPotentialLootObjects();
    public List<Character> CharactersOnWeightedStep { get; set; } = new List<Character>();
    public bool DropMultipleRequired => m_dropMultipleRequiredItems;
    public bool ForceRequiredDrop => m_forceRequiredItemToDrop;
    public bool DroppedRequired { get; set; }

    public string LocationInTower { get; set; } = "Gambler";
    #endregion

    #region Behaviors

    private void Start()
    {
        // Each tier asks the loot log for one item from its curated weighted list and takes the
        // first, and the array index matches the podium slot in prizes.
        m_prizePrefabs[0] = LootLog.Instance.GetItemsToLoot(ItemListCurator.CurateItemWeightedList(prizeConfiguration.EasyPrize), 1, this)[0];
        m_prizePrefabs[1] = LootLog.Instance.GetItemsToLoot(ItemListCurator.CurateItemWeightedList(prizeConfiguration.MediumPrize), 1, this)[0];
        m_prizePrefabs[2] = LootLog.Instance.GetItemsToLoot(ItemListCurator.CurateItemWeightedList(prizeConfiguration.HardPrize), 1, this)[0];
        // StartGambler must run before the next line, because it is what fetches m_animator.
        StartGambler(m_prizePrefabs);

        SetPickupEvents?.Invoke();
        m_animator.keepAnimatorStateOnDisable = true;
    }

    /// <summary>
    /// Starts the gambler with the three prizes he has.
    /// </summary>
    public void StartGambler(PickupItem[] prizePrefabs)
    {
        // The search runs from this object upward, so the Animator may sit on a parent; every
        // later parameter call goes through it.
        m_animator = GetComponentInParent<Animator>();
        m_animator.ResetTrigger(m_onEnterRoomParam);

        // prizePrefabs must be at least as long as prizes, and the instances are stored in slot
        // order so that StartGambling can index them.
        for (int i = 0; i < prizes.Length; i++)
        {
            m_prizeInstances.Add(prizes[i].SetPrize(prizePrefabs[i]));
        }

        if (game == Game.Cup)
        {
            // The cups object must hold the three cups as children 0-2 and the tooth as child 3.
            m_tooth = cups.transform.GetChild(3);
            for (int i = 0; i < 3; i++)
            {
                cupArray[i] = cups.transform.GetChild(i);
            }
        }

        // True only when the parent's x scale is exactly -1, that is, when the whole setup is
        // mirrored.
        m_gamblerIsFlipped = transform.parent.localScale.x == -1;
    }

    public bool PodiumReady()
    {
        // False before any prize is selected (index -1) and after PlayerWinFinal clears the won
        // slot.
        return !(m_indexOfCurrentPrize < 0 || prizes[m_indexOfCurrentPrize] == null);
    }

    /// <summary>
    /// Can be called by an animator to activate the game start. 
    /// </summary>
    public void StartGambling()
    {
        if (!PodiumReady())
            return;
        
        m_animator.SetBool(m_startBetParam, true);
        m_animator.ResetTrigger(m_onEnterRoomParam);

        // for cups, enables all the pickup indicators to let the player know if they pick up the cups they'll know the prize
        for (int i = 0; i < 3; i++)
        {
            // Reads the first three instances, so StartGambler must already have filled them.
            m_prizeInstances[i].DisablePickupIndicator = false;
        }
    }

    private void CloseCardMenu()
    {
        m_cardMenuOpen = false;
        cardMenu.SetActive(false);
        // In the cup game, closing the menu is what settles the round, through PlayerPicked.
        if (game == Game.Cup)
            PlayerPicked();
    }

    public void PlayerPicked()
    {
        // Moves the tooth under the cup that SwitchCup last tracked while keeping its own height
        // and depth, so the reveal shows it under the right cup.
        m_tooth.position = new Vector3(cupArray[m_toothPosition].position.x, m_tooth.position.y, m_tooth.position.z);
        m_animator.SetBool(m_roundOverParam, true);
        m_animator.SetInteger(m_playerCupChoiceParam, m_playerChoice);
        m_animator.SetInteger(m_toothPositionParam, m_toothPosition);
        // Reset so that the next round's shuffle counts its swaps from zero.
        m_numSwitches = 0;

        if (m_toothPosition == m_playerChoice)
            PlayerWinRound();
        else
            GamblerWinRound();
    }

    public void PlayerWinRound()
    {
        m_playerWins++;
        m_animator.SetBool(m_gamblerWinRoundParam, false);
        // Raises the difficulty after each player win. With 3, 5 and 7 set, the first win gives 5
        // (3<5) and the second gives 7 (5==5); later wins keep 7 because it is above the second
        // value.
        if (m_numCupChanges < m_numCupChanges2)
            m_numCupChanges = m_numCupChanges2;
        else if (m_numCupChanges == m_numCupChanges2)
            m_numCupChanges = m_numCupChanges3;
        // Uses >= so the match ends on the win that reaches RoundsToWin.
        if (m_playerWins >= m_roundsToWin)
        {
            m_animator.SetBool(m_gamblerLooseFinalParam, true);
            GamblerHeadRegular.SetActive(false);
            GamblerHeadShocked.SetActive(true);
            OnPlayerWin?.Invoke();
        }
    }

    public void GamblerWinRound()
    {
        m_gamblerWins++;
        m_animator.SetBool(m_gamblerWinRoundParam, true);
        if (m_gamblerWins >= m_roundsToWin)
        {
            // Stay all companions the player lost
            foreach (var character in CharactersOnWeightedStep)
            {
                // Only living companions standing on the weighted step are affected, and each is
                // also removed from the current player's group.
                if (character.Stats.CharacterType == CharacterTypes.Companion && character.Stats.Health > 0)
                {
                    character.Actions.Stay();
                    Player.CurrentPlayer.Stats.RemoveNPCFromPlayerGroup(character as NPC);
                }
            }

            m_animator.SetBool(m_gamblerWinFinalParam, true);
            OnGamblerWin?.Invoke();
        }
    }
    
    public void PlayerWinFinal()
    {
        // Every podium stops following its marker, because GamblePrize.Update returns early when
        // Active is false.
        foreach (var prize in prizes)
        {
            prize.Active = false;
        }
        // Clearing the slot makes PodiumReady false, and m_doneGambling makes SelectNewPrize
        // return early, so the game cannot begin again.
        prizes[m_indexOfCurrentPrize] = null;
        m_doneGambling = true;
        BlindsOpen(false);
        m_playerWon = true;

        AchievementManager.Instance.TrackCupWin();

        GameManager.Instance.Player.Stats.AllowMovement = true;
        if (m_areaCamera)
            m_areaCamera.ReleaseCamera(true);
    }

    public void GamblerWinFinal()
    {
        // This has to run before m_doneGambling is set; once the flag is set, SelectNewPrize
        // returns early and the current prize would not be sent back.
        SelectNewPrize(-1);
        step.DestroyWagers();
        BlindsOpen(false);
        m_doneGambling = true;

        // if the player isn't on the step, allow the player to move again
        if (!step.ContainsPlayer)
        {
            GameManager.Instance.Player.Stats.AllowMovement = true;
            if (m_areaCamera)
                m_areaCamera.ReleaseCamera(true);
        }
    }

    /// <summary>
    /// Destroys all of the pickups on the wager turnstile.
    /// </summary>
    public void DestroyItems()
    {
        Destroy(step.wagerInputParent);
    }

    /// <summary>
    /// Sets the tally marks for the winner each round.
    /// </summary>
    public void SetTallyMarks()
    {
        // Only counts above zero are written, so a side with no wins leaves its marks animator
        // untouched.
        if (m_playerWins > 0)
            playerMarks.SetInteger("win", m_playerWins);
        if (m_gamblerWins > 0)
            gamblerMarks.SetInteger("win", m_gamblerWins);

        if (game == Game.Cup)
        {
            // Clears the cup choice both here and in the animator, so the next round starts with
            // no pick.
            m_playerChoice = -1;
            m_animator.SetInteger(m_playerCupChoiceParam, -1);
            m_animator.SetBool(m_roundOverParam, false);
        }
    }

    /// <summary>
    /// Sets the gambler's choice, so the animator knows which item he chose.
    /// </summary>
    public void SetFinalPrize()
    {
        m_animator.SetInteger(m_prizeItemNumberParam, m_indexOfCurrentPrize);
    }

    /// <summary>
    /// Switches the cups
    /// </summary>
    /// <param name="movement"> 0:HOR1, 1:HOR2, 2:HORDIAG </param>
    public void SwitchCup(int movement)
    {
        m_numSwitches++;
        // The round ends on the call after the last allowed swap: with 5 changes, calls 1-5 swap
        // cups and call 6 sets roundOver and raises OnCupsSwitchedEvent.
        if (m_numSwitches > m_numCupChanges)
        {
            m_animator.SetBool(m_roundOverParam, true);
            OnCupsSwitchedEvent?.Invoke();
        }
        else
        {
            // Each movement exchanges two cup slots and moves the tooth index only if the tooth
            // sits in one of them. With the tooth at 0, movement 2 sends it to 2, then movement 0
            // sends it to 1, then movement 1 sends it back to 0.
            switch (movement)
            {
                // Sets the correct position in the array and triggers the rotations
                case 0:
                    m_animator.SetTrigger(m_switchRightParam);
                    if (m_toothPosition == 1) m_toothPosition = 2;
                    else if (m_toothPosition == 2) m_toothPosition = 1;
                    break;

                case 1:
                    m_animator.SetTrigger(m_switchLeftParam);
                    if (m_toothPosition == 0) m_toothPosition = 1;
                    else if (m_toothPosition == 1) m_toothPosition = 0;
                    break;

                case 2:
                    m_animator.SetTrigger(m_switchOutsideCupsParam);
                    if (m_toothPosition == 0) m_toothPosition = 2;
                    else if (m_toothPosition == 2) m_toothPosition = 0;
                    break;
            }
        }
    }

    /// <summary>
    /// Triggers the play card menu to open.
    /// </summary>
    public void StartPlayingCard()
    {
        cardMenu.SetActive(true);
        m_cardMenuOpen = true;
        // Cleared so that a pick from an earlier round is never compared.
        m_playerChoice = -1;
    }

    public void PlayYourCard_RockPaperScissor()
    {
        CloseCardMenu();
        // Choices use 0 for rock, 1 for paper and 2 for scissors; equal cards are a tie and change
        // neither win count.
        if (m_playerChoice == m_gamblerChoice)
        {
            m_animator.SetTrigger(m_tieRoundParam);
        }
        // Player Wins with rock
        else if ((m_playerChoice == 0 && m_gamblerChoice == 2) ||
                 // Player Wins with paper
                 (m_playerChoice == 1 && m_gamblerChoice == 0) ||
                 // Player Wins with scissors
                 (m_playerChoice == 2 && m_gamblerChoice == 1))
        {
            PlayerWinRound();
        }
        else
        {
            GamblerWinRound();
        }
    }

    /// <summary>
    /// Checks if the player opened the card menu before the gambler (clock accurate). If so the gambler will cheat.
    /// </summary>
    public void CheckPlayedBeforeGambler()
    {
        // Player didn't open menu
        if (!m_cardMenuOpen)
        {
            // play the card that beats the player's card
            m_gamblerChoice = m_playerChoice + 1;
            // The card one past the player's beats it: rock (0) gets paper (1), paper gets
            // scissors (2), and scissors wraps back to rock.
            if (m_gamblerChoice > (int) AnimationEnum.Scissors)
                m_gamblerChoice = (int) AnimationEnum.Rock;
            // The gambler takes the round at once, without the card comparison in
            // PlayYourCard_RockPaperScissor.
            GamblerWinRound();
            m_animator.SetTrigger(m_gamblerSawPlayerCardsParam);
        }
        else
        {
            // Random card
            m_gamblerChoice = UnityEngine.Random.Range(0, 3);
        }

        // cardSprites must be ordered the same way as the choice indices.
        gamblerCards.sprite = cardSprites[m_gamblerChoice];
    }

    /// <summary>
    /// Puts a new prize on the table. Removes the previous prize if there was one already.
    /// </summary>
    /// <param name="index"> 0 - 2 the index of the prize being interacted with. -1 to reset to new another object can be picked up. </param>
    public void SelectNewPrize(int index)
    {
        // Ignores indices past the last slot, any selection after the match is over, and
        // re-selecting the prize already on the table.
        if (index >= prizes.Length || m_doneGambling || index == m_indexOfCurrentPrize)
            return;
        
        // A prize already on the table is sent for removal, and a valid new index is sent to be
        // put down. Going from 1 to 2 sets removing to 1 and putting to 2; going from 2 to -1 sets
        // only removing to 2.
        if (m_indexOfCurrentPrize != -1 && m_indexOfCurrentPrize >= 0 && m_indexOfCurrentPrize < prizes.Length)
        {
            m_animator.SetInteger(m_removingItemNumberParam, m_indexOfCurrentPrize);
        }

        if (index != -1 && index >= 0 && index < prizes.Length)
        {
            m_animator.SetInteger(m_puttingOnTableItemNumberParam, index);
        }


        m_indexOfCurrentPrize = index;
    }

    /// <summary>
    /// Opens the blinds or closes them enough to hide the prize.
    /// </summary>
    /// <param name="open"> If set, gambler should open the blinds. Otherwise, close. </param>
    public void BlindsOpen(bool open)
    {
        for (int i = 0; i < closes.Length; i++)
        {
            // The blinds are shown when closed and hidden when open.
            closes[i].SetActive(!open);
        }
    }

    public void DoneRemoving()
    {
        // Sets the parameter back to -1, a value no valid slot uses.
        m_animator.SetInteger(m_removingItemNumberParam, -1);
    }

    public void DonePutting()
    {
        m_animator.SetInteger(m_puttingOnTableItemNumberParam, -1);
    }

    public void SetAnimatorTrigger(string triggerName)
    {
        m_animator.SetTrigger(triggerName);
    }

    private List<WeightedElement<PickupItem>> GetAllPotentialLootObjects()
    {
        List<WeightedElement<PickupItem>> potentialLoot = new List<WeightedElement<PickupItem>>();
        potentialLoot.AddRange(prizeConfiguration.EasyPrize);

        // Union keeps each equal element only once, so an entry shared between tiers is listed a
        // single time.
        return potentialLoot.Union(prizeConfiguration.MediumPrize).ToList()
            .Union(prizeConfiguration.HardPrize).ToList();
    }

    #endregion

    #region Utilities

    private void OnEnable()
    {
        // Registers with the loot log on every enable, before the animator check.
        LootLog.Instance.AddLootableObjectToLootLog(this, false);

        // m_animator is still null on the first enable because StartGambler, called from Start,
        // fetches it; later enables replay the room-entry state.
        if (!m_animator)
            return;
        
        m_animator.SetTrigger(m_onEnterRoomParam);
        if (m_doneGambling)
        {
            // Restores the finished result, so re-entering the room shows the ending that already
            // happened.
            m_animator.SetBool(m_gamblerLooseFinalParam, m_playerWon);
            m_animator.SetBool(m_gamblerWinFinalParam, !m_playerWon);    
        }

        if (EveliusHunter.OnTheHunt)
            SetAnimatorTrigger("GamblerAngry");

    }
    
    #endregion
}
