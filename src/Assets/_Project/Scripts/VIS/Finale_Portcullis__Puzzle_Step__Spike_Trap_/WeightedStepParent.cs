/*
 * Tracks which weighted objects rest on a pressure step, sums their weight, drives an animator
 * integer from it and raises OnWeightReached or OnWeightNotReached when the sum crosses
 * m_activationWeight. Objects arrive through 2D trigger events or AddItem and RemoveItem. All of
 * these go through HandleCollision, which updates m_allObjects, recomputes the sum in CheckWeight,
 * fires OnWeightChanged and then StartAnimation. Blocking freezes the animator at its top state
 * and stops transitions until UnblockWeightedStep recomputes everything. Subclasses hook in
 * through Init, the two weight callbacks and by overriding StartAnimation.
 */
using System;
using System.Collections.Generic;
using LuckyTower;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class WeightedStepParent : MonoBehaviour
{
    [SerializeField] protected int m_activationWeight = 53;
    [SerializeField] protected bool m_reactToPlayer = true;
    /// <summary>
    /// Objects currently counted; only pickups with positive weight and characters are ever added.
    /// </summary>
    [SerializeField, ReadOnly] protected List<GameObject> m_allObjects = new();

    protected bool m_active;
    protected bool m_enabled = false;
    protected bool m_blocked = false;
    protected bool m_playerInArea = false;

    protected int m_currentWeight = 0;

    Animator m_animator;

    protected Action OnWeightChanged;

    /// <summary>
    /// Animator weight states run from 0 to 5, and StartAnimation scales the sum so that reaching
    /// m_activationWeight maps to state 5.
    /// </summary>
    protected const int c_animatorWeightStates = 6;
    protected const string m_weightParam = "currentWeight";
    protected const int m_playerLayer = 9;

    /// <summary>
    /// In the base flow this is true after OnWeightReached and false after OnWeightNotReached.
    /// </summary>
    public bool Active { get => m_active; set => m_active = value; }
    protected Animator Animator
    {
        get
        {
            // OnEnable runs before Start and already reaches this getter through UpdateWeight, so
            // the type check here usually picks the animator: those two subtypes use their own,
            // and all others search upward from this object.
            if (m_animator == null)
            {
                if (this is ContactSpikesWeightedStep || this is IndianaWeightedStep)
                    m_animator = GetComponent<Animator>();
                else
                    m_animator = GetComponentInParent<Animator>();
            }
            return m_animator;
        }
    }

    protected virtual void Start()
    {
        if (m_animator == null)
            m_animator = GetComponentInParent<Animator>();
        Init();
    }

    protected virtual void OnEnable()
    {
        m_enabled = true;
        UnblockWeightedStep();
    }

    protected virtual void OnDisable()
    {
        m_enabled = false;
        // Disabling still recomputes from the current list, because HandleCollision ignores enters
        // and exits while m_enabled is false.
        UnblockWeightedStep();
    }

    public void BlockWeightedStep()
    {
        m_blocked = true;
        // Forces the top state (6 - 1 = 5), so the step looks fully pressed whatever the weight.
        Animator.SetInteger(m_weightParam, c_animatorWeightStates - 1);
    }

    public void UnblockWeightedStep()
    {
        m_blocked = false;
        UpdateWeight();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Player objects are skipped only when m_reactToPlayer is false and both the tag and the
        // layer in m_playerLayer match.
        if (collision.tag == "Player" && collision.gameObject.layer == m_playerLayer && !m_reactToPlayer)
            return;

        // Ignores objects more than 0.4 units below the step's origin. Exits have no such filter,
        // but removing an unlisted object is a no-op.
        if (collision.transform.position.y < transform.position.y - 0.4f)
            return;

        HandleCollision(collision.gameObject, true);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        HandleCollision(collision.gameObject, false);
    }

    public void AddItem(GameObject obj)
    {
        HandleCollision(obj, true);
    }

    public void RemoveItem(GameObject obj)
    {
        HandleCollision(obj, false);
    }

    public void UpdateWeight()
    {
        CheckWeight();
        StartAnimation();
    }

    protected void HandleCollision(GameObject obj, bool add)
    {
        if (!m_enabled)
            return;

        // && binds tighter than ||, so this rejects adding an object that is already listed and
        // removing one that is not. Repeated trigger calls therefore never double count.
        if (add && m_allObjects.Contains(obj) || !add && !m_allObjects.Contains(obj))
            return;

        UpdateList(obj, add);

        CheckWeight();
        OnWeightChanged?.Invoke();
        StartAnimation();
    }

    void UpdateList(GameObject obj, bool add)
    {
        obj.TryGetComponent(out PickupItem pickup);
        obj.TryGetComponent(out LuckyTower.CharacterSystem.Character character);
        obj.TryGetComponent(out SpecialWeightTrigger swt);

        // Gold sacks and stools get a back-reference to this step on entry and lose it on exit,
        // even when they add no weight.
        if (obj.TryGetComponent(out LuckyTower.Items.GoldSack goldSack))
        {
            goldSack.WeightedStep = (add) ? this : null;
        }
        if (obj.TryGetComponent(out Stool stool))
        {
            stool.WeightedStep = (add) ? this : null;
        }

        // A pickup with zero or negative weight is never listed, so its SpecialWeightTrigger never
        // fires here.
        if ((pickup != null && pickup.Weight > 0) || character != null)
        {
            if (add)
            {
                m_allObjects.Add(obj);
                if (pickup != null)
                    pickup.OnTriggerPlate = true;
                if (character != null)
                    character.Stats.OnTriggerPlate = true;
            }
            else
            {
                m_allObjects.Remove(obj);
                if (pickup != null)
                    pickup.OnTriggerPlate = false;
                if (character != null)
                    character.Stats.OnTriggerPlate = false;
            }
            if (swt != null)
                swt.OnTriggerPlate?.Invoke();
        }
    }

    void CheckWeight()
    {
        m_currentWeight = 0;
        // Iterates over a copy because destroyed objects compare equal to null and are removed
        // from the list inside the loop.
        foreach (GameObject obj in m_allObjects.ToArray())
        {
            if (obj == null)
            {
                m_allObjects.Remove(obj);
                continue;
            }

            // An object that has both a pickup and a character counts only its pickup weight.
            obj.TryGetComponent(out PickupItem pickup);
            if (pickup != null)
            {
                m_currentWeight += pickup.Weight;
            }
            else
            {
                obj.TryGetComponent(out LuckyTower.CharacterSystem.Character character);
                if (character != null)
                {
                    m_currentWeight += character.Stats.Weight;
                }
            }
        }

        // This is an exact type match, so subclasses of IndianaWeightedStep skip it. The flag is
        // set opposite to the result, and in the base StartAnimation that makes the matching
        // callback run on every update instead of only on a change.
        if (this.GetType() == typeof(IndianaWeightedStep))
        {
            if (IsWeightReached())
            {
                m_active = false;
            }
            else
            {
                m_active = true;
            }
        }
    }

    public virtual void StartAnimation(int weight = -1)
    {
        if (m_blocked)
            return;

        // Example with the default 53: a weight of 30 gives (5 / 53) * 30 ≈ 2.83, truncated to 2;
        // a weight of 53 gives 5; and 80 gives 7, above the top state. A caller can pass weight to
        // force a state.
        int intendedWeightState = (weight == -1) ? (int)((5f / m_activationWeight) * m_currentWeight) : weight;

        Animator.SetInteger(m_weightParam, intendedWeightState);
        // Callbacks fire only when m_active flips, so repeated updates on the same side of the
        // threshold raise nothing.
        if (IsWeightReached())
        {
            if (!m_active)
            {
                OnWeightReached();
                m_active = true;
            }
        }
        else
        {
            if (m_active)
            {
                OnWeightNotReached();
                m_active = false;
            }
        }
    }

    [ContextMenu("IsWeightReached?")]
    protected virtual bool IsWeightReached()
    {
        return m_currentWeight >= m_activationWeight;
    }

    protected virtual void OnWeightReached()
    {
    }

    protected virtual void OnWeightNotReached()
    {
    }

    protected virtual void Init()
    {
    }
}
