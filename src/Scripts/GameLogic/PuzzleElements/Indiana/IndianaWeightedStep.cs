/*
 * Runs one pedestal of a paired weight puzzle. Init places a randomly chosen prize on the pedestal
 * and sets the activation weight to that prize's weight, so the pedestal starts balanced. Weight
 * changes come in through OnWeightReached and OnWeightNotReached, which set the animator state and
 * drive the shared IndianaJonesSpikes. A wrong weight starts a grace period, after which the
 * spikes descend at a speed based on how empty both pedestals are. The item pedestal links to a
 * gold pedestal and gives it the same activation weight plus matching coins.
 */
using System.Collections; using System.Collections.Generic; using LuckyTower;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;

public class IndianaWeightedStep : WeightedStepParent, ILootLocation
{
    public string LocationInTower { get; set; } = "IndianaJones Room";
    [SerializeField] private List<WeightedElement<PickupItem>> possiblePrizes = new List<WeightedElement<PickupItem>>();

    [SerializeField] private IndianaJonesSpikes jonesSpikes;
    [SerializeField] private GameObject prizePosition;

    [SerializeField] private float m_gracePeriod = 1f;
    
    [SerializeField] private IndianaWeightedStep m_goldPedestal;
    [SerializeField] private IndianaWeightedStep m_otherPedestal;

    [SerializeField] private bool m_forceRequiredItemToDrop;

    /// <summary>
    /// Values passed to DescendSpeed; the more pedestals are empty, the higher the value.
    /// </summary>
    private const float m_superFastDescend = 1f;
    private const float m_fastDescend = 0.68f;
    private const float m_normalDescend = 0.38f;

    private Coroutine m_graceCoroutine;
    
    [SerializeField] private List<PickupItem> requiredItems = new List<PickupItem>();
    public bool IsCorrectWeight { get; set; }
    public bool IsEmpty { get; set; }
    
    public GameObject Prize { get; set; }
    public List<PickupItem> RequiredObjects { get => requiredItems; set => requiredItems = value; }
    public List<PickupItem> AlwaysDropObjects { get => null; set => Debug.LogError("Indiana Jones Room can't have always drop objects"); }
    public List<WeightedElement<PickupItem>> PotentialLootObjects { get => possiblePrizes; }
    public bool DropMultipleRequired { get => false; }
    public bool ForceRequiredDrop { get => m_forceRequiredItemToDrop; }
    public bool DroppedRequired { get; set; }

    private bool m_initialized;

    private PickupItem m_itemPedestalPrize;
    
    protected override void Init()
    {
        GameObject item = LootLog.Instance.GetItemsToLoot(possiblePrizes, 1, this)[0].gameObject;

        item = Instantiate(item);
        item.transform.position = prizePosition.transform.position;
        item.transform.SetParent(this.transform);
        item.name = "prize";
        Prize = item;

        m_itemPedestalPrize = item.GetComponent<PickupItem>();
        if (!m_itemPedestalPrize)
        {
            Debug.LogError("The prize " + item.name + " should have a PickUpItem Component.");
        }

        // Activation equals the prize's own weight, so removing the prize without an equal
        // replacement unbalances the pedestal.
        m_activationWeight = m_itemPedestalPrize.Weight;

        m_itemPedestalPrize.DeactivateBounce(false);

        HandleCollision(item, true);

        if (m_goldPedestal != null)
        {
            StartCoroutine(WaitForGoldPedestal());
        }
        else
        {
            m_initialized = true;
        }
    }

    protected override void OnWeightNotReached()
    {
        IsCorrectWeight = false;
        IsEmpty = false;

        // With activation 3: weight 5 sets "too much", 2 sets "not enough", and 0 sets "no weight"
        // and marks the pedestal empty. Exactly one animator bool ends up true.
        if (m_currentWeight > m_activationWeight)
        {
            Animator.SetBool("too much", true);
            Animator.SetBool("no weight", false);
            Animator.SetBool("not enough", false);
            Animator.SetBool("equilibrium", false);
        }
        else if (m_currentWeight != 0)
        {
            Animator.SetBool("too much", false);
            Animator.SetBool("no weight", false);
            Animator.SetBool("not enough", true);
            Animator.SetBool("equilibrium", false);
        }
        else
        {
            IsEmpty = true;
            Animator.SetBool("too much", false);
            Animator.SetBool("no weight", true);
            Animator.SetBool("not enough", false);
            Animator.SetBool("equilibrium", false);
        }

        foreach(GameObject gObj in m_allObjects)
        {
            gObj.GetComponent<PickupItem>().Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            gObj.GetComponent<PickupItem>().DisableIndicatorDuringAnimation = true;
        }

        // A coroutine cannot start on an inactive object, so the grace period is skipped while
        // inactive.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Restarting the timer keeps at most one grace period pending, counted from the latest
        // change.
        if (m_graceCoroutine != null)
        {
            StopCoroutine(m_graceCoroutine);
        }

        m_graceCoroutine = StartCoroutine(GracePeriod());
    }

    protected override void OnWeightReached()
    {
        if(m_graceCoroutine != null)
        {
            StopCoroutine(m_graceCoroutine);
        }

        IsCorrectWeight = true;
        IsEmpty = false;

        Animator.SetBool("too much", false);
        Animator.SetBool("no weight", false);
        Animator.SetBool("not enough", false);
        Animator.SetBool("equilibrium", true);

        foreach (GameObject gObj in m_allObjects)
        {
            gObj.GetComponent<PickupItem>().Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            gObj.GetComponent<PickupItem>().DisableIndicatorDuringAnimation = true;
        }

        // If the partner is still wrong, the spikes keep descending at the new speed, because
        // MoveSpikesDown reads it every frame. They recede only when both pedestals are correct or
        // there is no partner.
        if (m_otherPedestal != null)
        {
            if (!m_otherPedestal.IsCorrectWeight)
            {
                if (m_otherPedestal.IsEmpty)
                {
                    jonesSpikes.DescendSpeed = m_fastDescend;
                }
                else
                {
                    jonesSpikes.DescendSpeed = m_normalDescend;
                }
            }
            else
            {
                jonesSpikes.SpikesRecede();
            }
        }
        else
        {
            jonesSpikes.SpikesRecede();
        }
    }
    public void EndOfAnimation()
    {
        // States tagged reverse leave the indicators disabled; otherwise every object's indicator
        // is restored.
        if (Animator.GetCurrentAnimatorStateInfo(0).IsTag("reverse"))
        {
            return;
        }

        foreach(GameObject gObj in m_allObjects)
        {
            gObj.GetComponent<PickupItem>().DisableIndicatorDuringAnimation = false;
        }
    }

    protected override bool IsWeightReached()
    {
        // Exact equality, so weights that are too high and too low both count as not reached.
        return m_currentWeight == m_activationWeight;
    }

    protected override void OnEnable()
    {
        m_enabled = true;

        // Only a pedestal linked to a gold pedestal registers itself as a loot location.
        if (m_goldPedestal != null)
        {
            LootLog.Instance.AddLootableObjectToLootLog(this, false);
        }

        StartCoroutine(CheckSpikesOnFloor());
    }

    private IEnumerator CheckSpikesOnFloor()
    {
        yield return null;
        yield return null;
        // After two frames and once initialization is done, the spikes drop straight to the floor
        // if the pedestal is not balanced.
        yield return new WaitUntil(() => m_initialized);

        if (!IsWeightReached())
        {
            jonesSpikes.SetSpikesOnFloor();
        }
    }

    private IEnumerator GracePeriod()
    {
        yield return new WaitForSeconds(m_gracePeriod);

        // After the grace period the speed is 1 if both pedestals are empty, 0.68 if exactly one
        // is empty and 0.38 if neither is. Without a partner the previous speed is kept.
        if (m_otherPedestal != null)
        {
            if (m_currentWeight == 0)
            {
                if (m_otherPedestal.IsEmpty)
                {
                    jonesSpikes.DescendSpeed = m_superFastDescend;
                }
                else
                {
                    jonesSpikes.DescendSpeed = m_fastDescend;
                }
            }
            else
            {
                if (m_otherPedestal.IsEmpty)
                {
                    jonesSpikes.DescendSpeed = m_fastDescend;
                }
                else
                {
                    jonesSpikes.DescendSpeed = m_normalDescend;
                }
            }
        }

        jonesSpikes.StartSpikesMoving();
    }

    private IEnumerator WaitForGoldPedestal()
    {
        yield return new WaitUntil(() => m_goldPedestal.Prize != null);

        m_goldPedestal.m_activationWeight = m_activationWeight;
        // Coins grow with weight: activation weight 3 adds (3 − 1) × 5 = 10 coins.
        m_goldPedestal.Prize.GetComponent<GoldSack>().AddCoin((m_activationWeight - 1) * 5);

        // From here on the gold pedestal is the partner whose state decides spike speed and
        // receding.
        m_otherPedestal = m_goldPedestal;

        AchievementManager.Instance.TrackItemSpawnPedestal(m_itemPedestalPrize, m_goldPedestal.Prize.GetComponent<PickupItem>());

        m_initialized = true;
    }

}
