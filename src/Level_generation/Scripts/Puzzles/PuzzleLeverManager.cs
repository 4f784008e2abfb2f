/*
 * Runs a lever-sequence puzzle. Start picks a lever count, shuffles a secret pull order and works
 * out the allowed mistakes, then CreateChildren spawns the levers in a centred row and sets up the
 * ceiling spikes. Each lever reports pulls to LeverActivated, which advances a shared count on a
 * correct pull; a wrong pull spends an attempt, may fire the last-chance or spike events, and
 * WrongChoice resets the levers and steps the spikes down. Completing the order fires
 * TriggerElements and onPuzzleSolve and marks the trap Cleared.
 */
using System.Collections;
using System.Collections.Generic;
using LuckyTower.Traps;
using UnityEngine;
using UnityEngine.Events;

namespace LuckyTower.Traps
{
    public class PuzzleLeverManager : Trap, IElementSender
    {
        [Header("Puzzle variables")]
        [SerializeField, MinMaxSlider(2, 8)] private Vector2Int leverNumberOptions = new Vector2Int(3, 5);
        [Header("Pitches and Positions")]
        [SerializeField] private float minPitch = 0.3f;
        [SerializeField] private float maxPitch = 1f;
        [SerializeField] private float spikeHeight = 4.4f;
        [SerializeField] private float distanceBetweenLevers = 2f;
        [SerializeField, MinMaxSlider(0, 2), Tooltip("defines the min and max speed value of the first and last lever")] private Vector2 speedRange;
        /// <summary>
        /// Number of levers pulled in the right order so far, which is also the index into
        /// leverOrder of the lever expected next.
        /// </summary>
        private int count = 0;
        private int numLevers;
        private float movementStep = 0;
        /// <summary>
        /// leverOrder[k] is the index of the lever that must be pulled k-th. It is always a
        /// permutation of 0 to numLevers-1 because it is built only by swaps.
        /// </summary>
        [SerializeField] private int[] leverOrder;
        private Vector2 minLeverPosOnGround;
        private PuzzleLever[] leverArray;
        private int attemptsAvailable = 3;
        [Header("Prefabs and Refereneces")]
        [SerializeField] private GameObject leverPrefab;
        [SerializeField] private PuzzleCeilingSpikes[] spikeArray;
        [Header("UnityEvents")]
        [SerializeField] private UnityEvent onLastChance;
        [SerializeField] private UnityEvent onPuzzleSolve;
        [SerializeField] private UnityEvent onSpikesFall;
        private bool m_dismantled = false;
        /// <summary>
        /// After CreateChildren sets this flag, Start skips choosing the count, order and tries, so
        /// calling Start again keeps the current puzzle.
        /// </summary>
        private bool m_dontDoStart = false;
        private bool m_leversCreated = false;
        public bool Blocked { get; set; }
        public System.Action<bool> TriggerElements { get; set; }
        GameObject IElementSender.gameObject => gameObject;

        public float MovementStep { get => movementStep; set => movementStep = value; }
        public Vector2 SpeedRange { get => speedRange; set => speedRange = value; }

        private void Start()
        {
            if (!m_dontDoStart)
            {
                // The int Random.Range excludes its upper bound, so the +1 makes both slider ends
                // reachable; the default (3, 5) gives 3, 4 or 5 levers.
                numLevers = Random.Range(leverNumberOptions.x, leverNumberOptions.y + 1);

                // Splits speedRange evenly across the gaps between levers; for example, a range of
                // 0.5 to 1.5 with 5 levers gives a step of 0.25.
                movementStep = (speedRange.y - speedRange.x) / (numLevers - 1);
                SetRandomLeverOrder();
                attemptsAvailable = CalculateTries(numLevers);

                minLeverPosOnGround = transform.position;
            }

            CreateChildren();
        }

        private void OnEnable()
        {
            // Re-enabling a dismantled puzzle sends the solved signal to linked elements again.
            if (m_dismantled)
            {
                TriggerElements(true);
            }
        }

        /// <summary>
        /// Returns 1 + (n-1) + ... + 1 - (n-2). For example, 3 levers give 4 - 1 = 3 tries, 4
        /// levers give 7 - 2 = 5, and 5 levers give 11 - 3 = 8.
        /// </summary>
        private int CalculateTries(int n)
        {
            int sum = 1;
            for (int i = n - 1; i > 0; i--)
            {
                sum += i;
            }

            sum -= (n - 2);
            return sum;
        }

        private void SetRandomLeverOrder()
        {
            leverOrder = new int[numLevers];

            for (int i = 0; i < numLevers; i++)
            {
                leverOrder[i] = i;
            }

            // Swaps each slot with a random slot anywhere in the array, so an entry can move more
            // than once.
            for (int i = 0; i < numLevers; i++)
            {
                int randomIndex = Random.Range(0, numLevers);
                int tmp = leverOrder[i];
                leverOrder[i] = leverOrder[randomIndex];
                leverOrder[randomIndex] = tmp;
            }
        }

        private void CreateChildren()
        {
            // Set first, so any later Start call only reaches this method and reuses the existing
            // order and levers.
            m_dontDoStart = true;
            if (!m_leversCreated)
            {
                // Reads the parent's x scale, so the manager needs a parent transform; lever
                // spacing grows with that scale.
                float localScale = transform.parent.localScale.x;

                for (int i = 0; i < spikeArray.Length; ++i)
                {
                    spikeArray[i].SetHeightAndTries(spikeHeight, attemptsAvailable);
                }

                leverArray = new PuzzleLever[numLevers];

                for (int i = 0; i < numLevers; i++)
                {
                    GameObject leverObject = Instantiate(leverPrefab);
                    PuzzleLever lever = leverObject.GetComponent<PuzzleLever>();

                    // Offsets are centred on the ground point. With 4 levers, spacing 2 and scale
                    // 1, i - 1.5 gives -1.5, -0.5, 0.5 and 1.5, so the levers sit at -3, -1, 1 and
                    // 3.
                    float newLeverPosX = minLeverPosOnGround.x + localScale * (i - (numLevers - 1) / 2f) * distanceBetweenLevers;

                    leverObject.transform.position = new Vector3(newLeverPosX, minLeverPosOnGround.y, 0);
                    leverObject.transform.parent = transform;

                    // The pitch comes from the lever's rank in the secret order, not from its
                    // place in the row.
                    lever.SetUpOrderLever(this, i, GetPitch(i));

                    leverArray[i] = lever;
                }

                m_leversCreated = true;
            }

            // Runs even when the levers already exist, so dismantling an already started puzzle
            // still dismantles each lever.
            if (m_dismantled)
            {
                for (int i = 0; i < numLevers; ++i)
                {
                    leverArray[i].LeverDismantle();
                }
            }
        }

        public void LeverActivated(int index)
        {
            if (count >= numLevers)
            {
                return;
            }
            if (index == leverOrder[count])
            {
                count++;
                if (count >= numLevers)
                {
                    TriggerElements?.Invoke(true);
                    onPuzzleSolve.Invoke();
                    Cleared = true;
                }
            }
            else
            {
                // The events fire only when attempts reach exactly 1 and 0. Later wrong pulls
                // still decrement and reset the levers but fire neither event.
                attemptsAvailable--;
                if (attemptsAvailable == 1)
                {
                    onLastChance.Invoke();
                }
                if (attemptsAvailable == 0)
                {
                    onSpikesFall.Invoke();
                }
                StartCoroutine(WrongChoice());
            }
        }

        private float GetPitch(int index)
        {
            int number = GetNumberInOrder(index);

            if (minPitch > maxPitch)
            {
                Debug.LogError("minPitch must be smaller than maxPitch");
            }

            // Maps rank 0 to minPitch and the last rank to maxPitch; for example, min 0.3, max 1,
            // 5 levers and rank 2 give 0.3 + 0.5 * 0.7 = 0.65.
            return minPitch + (float)number / (numLevers - 1) * (maxPitch - minPitch);
        }

        /// <summary>
        /// Returns the number an Index has in the order
        /// </summary>
        public int GetNumberInOrder(int index)
        {
            int number = -1;
            for (int i = 0; i < numLevers; i++)
            {
                if (leverOrder[i] == index)
                {
                    number = i;
                }
            }

            if (number == -1)
            {
                Debug.LogError("the number in order for spike " + index + " was not found.");
            }

            return number;
        }

        /// <summary>
        /// The levers stay unpullable through the half-second pause. count and the levers are reset
        /// only after it, and then each spike takes one step.
        /// </summary>
        private IEnumerator WrongChoice()
        {
            foreach (var lever in leverArray)
            {
                lever.SetLeverPullable(false);
            }

            yield return new WaitForSeconds(.5f);

            count = 0;

            for (int i = 0; i < numLevers; i++)
            {
                leverArray[i].ResetLever();
            }

            for (int i = 0; i < spikeArray.Length; i++)
            {
                spikeArray[i].TakeStep();
            }
        }

        /// <summary>
        /// Calls Start directly so that a puzzle dismantled before its own Start still gets an
        /// order and levers. CreateChildren then sees m_dismantled and dismantles each lever.
        /// </summary>
        public override void Dismantle()
        {
            base.Dismantle();
            m_dismantled = true;
            Start();
            m_dontDoStart = true;
            foreach (var lever in leverArray)
            {
                lever.SetVisual(true);
                lever.SetLeverPullable(false);
            }
        }
    }
}
