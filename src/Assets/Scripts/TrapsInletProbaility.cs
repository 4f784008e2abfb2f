/*
 * Fills a platform with randomized traps once per object lifetime, using a difficulty taken from
 * the tower segment the RoomGenerator reports. PlaceElements picks slot indices for inlets,
 * stompers or hooks, and pendulums by difficulty, then spawns prefabs at the matching transforms
 * from the serialized position lists and may add spikes. Every spawn goes through
 * InstantiateElement, which parents it under m_instantiatedElements. Afterwards every Waypoint
 * under that parent is destroyed. Slot fields keep their initial values unless a branch overwrites
 * them, so those defaults are part of the layout.
 */
using System.Collections.Generic;
using UnityEngine;
using LuckyTower.RoomGeneration;
using static LuckyTower.SegmentManager;
using LuckyTower.Utilities;

public class TrapsInletProbaility : MonoBehaviour
{
    [Space]
    [Header("Probaility Flags")]
    [Tooltip("Set difficulty for Inlet Platform, 1-5")]
    [Range(1, 5)]
    [SerializeField]
    private int m_difficulty = 1;

    [SerializeField]
    private float m_crackOffset = 1.2f;

    [Header("Trap Elements")]
    [SerializeField]
    private GameObject m_instantiatedElements;

    [SerializeField]
    private GameObject m_inlet;
    [SerializeField]
    private GameObject m_pendelum;
    [SerializeField]
    private GameObject m_stomper;
    [SerializeField]
    private GameObject m_hook;
    [SerializeField]
    private GameObject m_waveSpike;
    [SerializeField]
    private List<WeightedElement<GameObject>> m_easySpikes;
    [SerializeField]
    private List<WeightedElement<GameObject>> m_hardSpikes;


    [Space]
    [Header("Position Trap Elements")]
    [SerializeField]
    private List<Transform> m_inletTransforms;
    [SerializeField]
    private List<Transform> m_pendulumTransforms;
    [SerializeField]
    private List<Transform> m_stomperTransforms;
    [SerializeField]
    private List<Transform> m_hookerTransforms;
    [SerializeField]
    private List<Transform> m_waveSpikeTransforms;
    [SerializeField]
    private List<Transform> m_spikeTransforms;

    [SerializeField]
    private bool m_noStomper;
    [SerializeField]
    private bool m_noPendel;
    [SerializeField]
    private bool m_noSpikes;

    [Header("Cracks")]
    [SerializeField]
    private GameObject m_crack;

    #region Private Varibles
    private int m_numbOfInlets;

    private int m_posOfInlets;
    /// <summary>
    /// The initial 0, 1, 2 are the slots used whenever a difficulty branch leaves them alone.
    /// </summary>
    private int inlet1Pos;
    private int inlet2Pos = 1;
    private int inlet3Pos = 2;

    private int m_numbOfPendulum;
    private int m_posOfPendulum;
    private int pend1Pos;
    private int pend2Pos = 1;

    private int m_numbOfSpikes = 2;
    private int m_posOfSpikes;

    private int m_posOfStompers;
    private int m_numbOfStompers;
    /// <summary>
    /// These index both m_stomperTransforms and m_hookerTransforms, since each slot holds either a
    /// stomper or a hook.
    /// </summary>
    private int stomp1Pos;
    private int stomp2Pos = 1;
    private int stomp3Pos = 2;

    /// <summary>
    /// Set on the first OnEnable, so re-enabling the object never spawns a second set of traps.
    /// </summary>
    private bool m_setTrap;

    #endregion

    private void OnEnable()
    {
        if (m_setTrap)
            return;

        m_setTrap = true;
        // Unity's integer Random.Range excludes its upper bound, so DungeonOne always gives 1,
        // DungeonTwo 1 to 2, DungeonThree 1 to 3, DungeonFour 1 to 4, and any other segment 1;
        // this replaces the inspector value.
        switch (RoomGenerator.Instance.CurrentSegment)
        {
            case TowerSegment.DungeonOne:
                m_difficulty = Random.Range(1, 2);
                break;

            case TowerSegment.DungeonTwo:
                m_difficulty = Random.Range(1, 3);
                break;

            case TowerSegment.DungeonThree:
                m_difficulty = Random.Range(1, 4);
                break;

            case TowerSegment.DungeonFour:
                m_difficulty = Random.Range(1, 5);
                break;

            default:
                m_difficulty = 1;
                break;
        }
        PlaceElements();
        // Runs after placement, so it also reaches anything just spawned under
        // m_instantiatedElements.
        DeactivateWaypoints(m_instantiatedElements);
    }

    /// <summary>
    /// Makes a weighted pick of difficulty 1 to 5: the weights sum to 1.6, and each weight is
    /// subtracted from rnd until rnd falls below one. For example, rnd 1.2 becomes 0.7, then 0.2,
    /// which is under 0.4 and gives difficulty 3.
    /// </summary>
    private void RandomizeDifficulty()
    {
        float[] probs = new float[5] { 0.5f, 0.5f, 0.4f, 0.1f, 0.1f};
        float total = 0;
        foreach (float elem in probs)
        {
            total += elem;
        }

        float rnd = Random.value * total;

        for (int i = 0; i < probs.Length; i++)
        {
            if (rnd < probs[i])
            {
                m_difficulty = i + 1;
                return;
            }
            else
            {
                rnd -= probs[i];
            }
        }
    }

    private void DeactivateWaypoints(GameObject parent)
    {
        // The true argument includes inactive children; the loop runs backwards and skips null
        // entries, and Destroy takes effect at the end of the frame.
        Waypoint[] waypoints = parent.GetComponentsInChildren<Waypoint>(true);
        for (int i = waypoints.Length - 1; i >= 0; i--)
        {
            if (waypoints[i] != null)
            {
                Destroy(waypoints[i].gameObject);
            }
        }
    }


    /// <summary>
    /// Each difficulty branch sets slot indices and spawns its moving traps, then inlets and spikes
    /// are placed from those indices whatever the branch.
    /// </summary>
    private void PlaceElements()
    {
        ///////////////////////////////////////////////////////////////////////

        #region Setting at position for 'Inlet'
        m_posOfInlets = Random.Range(1, 4);

        // Flag for which build, hook or stomper, will spawn
        bool coinflip_inlet1 = UtilityFunctions.CoinFlip();
        // The first flag decides slot one, the second slot two and the third slot three; true
        // spawns a stomper and false a hook.
        bool coinflip_inlet2 = UtilityFunctions.CoinFlip();
        bool coinflip_inlet3 = UtilityFunctions.CoinFlip();

        // m_posOfInlets, drawn above as 1 to 3, is used as is only by difficulty 1; difficulty 2
        // draws it again.
        switch (m_difficulty)
        {
            case 1:
                // Chooses two of the three slots for both the inlets and the stompers or hooks: 1
                // gives slots 0 and 1, 2 gives 1 and 2, and 3 gives 0 and 2.
                if (m_posOfInlets == 2)
                {
                    stomp1Pos = 1;
                    stomp2Pos = 2;

                    inlet1Pos = 1;
                    inlet2Pos = 2;
                }
                else if (m_posOfInlets == 3)
                {
                    stomp1Pos = 0;
                    stomp2Pos = 2;

                    inlet1Pos = 0;
                    inlet2Pos = 2;
                }
                else
                {
                    stomp1Pos = 0;
                    stomp2Pos = 1;

                    inlet1Pos = 0;
                    inlet2Pos = 1;
                }
                // m_noStomper suppresses hooks as well, since both share these slots.
                if(!m_noStomper)
                { 
                    InstantiateElement(coinflip_inlet1 ? m_stomper : m_hook, coinflip_inlet1 ? m_stomperTransforms[stomp1Pos] : m_hookerTransforms[stomp1Pos]);
                    InstantiateElement(coinflip_inlet2 ? m_stomper : m_hook, coinflip_inlet2 ? m_stomperTransforms[stomp2Pos] : m_hookerTransforms[stomp2Pos]);
                }
                break;
            case 2:
                // Drawn again as 1 or 2; it only matters for a single pendulum, which then shares
                // its slot with the first inlet: 1 gives pendulum 0 with inlets 0 and 1, and 2
                // gives pendulum 1 with inlets 1 and 2.
                m_posOfInlets = Random.Range(1, 3);
                m_numbOfPendulum = Random.Range(1, 3);
                if (m_numbOfPendulum == 1)
                {
                    if (m_posOfInlets == 1)
                    {
                        pend1Pos = 0;

                        inlet1Pos = 0;
                        inlet2Pos = 1;
                    }
                    else if (m_posOfInlets == 2)
                    {
                        pend1Pos = 1;

                        inlet1Pos = 1;
                        inlet2Pos = 2;
                    }
                }
                else
                {
                    // With two pendulums the inlet slots stay at their defaults 0 and 1.
                    pend1Pos = 0;
                    pend2Pos = 1;
                }
                if (!m_noPendel)
                {
                    InstantiateElement(m_pendelum, m_pendulumTransforms[pend1Pos]);
                    if (m_numbOfPendulum == 2)
                        InstantiateElement(m_pendelum, m_pendulumTransforms[pend2Pos]);
                }
                break;
            case 3:
                m_posOfPendulum = Random.Range(1, 3); // This leaves always one free spot to walk around. Quite easy but Skullys are coming up anyway
                if (m_posOfPendulum == 1)
                    pend1Pos = 0;
                else
                    pend1Pos = 1;

                // One or two stompers or hooks; the first lands on slot 0, 1 or 2.
                m_numbOfStompers = Random.Range(1, 3);
                m_posOfStompers = Random.Range(1, 4);
                stomp1Pos = m_posOfStompers - 1;

                if (m_numbOfStompers == 2)
                {
                    // The second always takes a different slot: from 0 it goes to 1 or 2, from 1
                    // to 0 or 2, and from 2 to 1 or 0. For example, stomp1Pos 2 with stom2Lives
                    // false gives 0.
                    bool stom2Lives = Random.Range(0, 2) == 0;
                    if (stomp1Pos == 0)
                    {
                        stomp2Pos = stom2Lives ? stomp1Pos + 1 : stomp1Pos + 2;
                    }
                    else if (stomp1Pos == 1)
                    {
                        stomp2Pos = stom2Lives ? stomp1Pos - 1 : stomp1Pos + 1;
                    }
                    else if (stomp1Pos == 2)
                    {
                        stomp2Pos = stom2Lives ? stomp1Pos - 1 : stomp1Pos - 2;
                    }
                }

                if (!m_noPendel)
                    InstantiateElement(m_pendelum, m_pendulumTransforms[pend1Pos]);

                if (!m_noStomper)
                { 
                    InstantiateElement(coinflip_inlet1 ? m_stomper : m_hook, coinflip_inlet1 ? m_stomperTransforms[stomp1Pos] : m_hookerTransforms[stomp1Pos]);
                    if (m_numbOfStompers != 1)
                        InstantiateElement(coinflip_inlet2 ? m_stomper : m_hook, coinflip_inlet2 ? m_stomperTransforms[stomp2Pos] : m_hookerTransforms[stomp2Pos]);
                }
                break;
            case 4:
                // One to three stompers or hooks; the three-count case sets no indices and uses
                // the defaults 0, 1, 2, so every slot is filled.
                m_numbOfStompers = Random.Range(1, 4);

                if (m_numbOfStompers == 1)
                {
                    m_posOfStompers = Random.Range(1, 4);
                    stomp1Pos = m_posOfStompers - 1;
                }
                else if (m_numbOfStompers == 2)
                {
                    m_posOfStompers = Random.Range(1, 4);
                    stomp1Pos = m_posOfStompers - 1;
                    bool stom2Lives = Random.Range(0, 2) == 0;
                    if (stomp1Pos == 0)
                    {
                        stomp2Pos = stom2Lives ? stomp1Pos + 1 : stomp1Pos + 2;
                    }
                    else if (stomp1Pos == 1)
                    {
                        stomp2Pos = stom2Lives ? stomp1Pos - 1 : stomp1Pos + 1;
                    }
                    else if (stomp1Pos == 2)
                    {
                        stomp2Pos = stom2Lives ? stomp1Pos - 1 : stomp1Pos - 2;
                    }
                }

                if (!m_noStomper)
                {
                    InstantiateElement(coinflip_inlet1 ? m_stomper : m_hook, coinflip_inlet1 ? m_stomperTransforms[stomp1Pos] : m_hookerTransforms[stomp1Pos]);
                    if (m_numbOfStompers >= 2)
                    {
                        InstantiateElement(coinflip_inlet2 ? m_stomper : m_hook, coinflip_inlet2 ? m_stomperTransforms[stomp2Pos] : m_hookerTransforms[stomp2Pos]);
                        if(m_numbOfStompers == 3)
                            InstantiateElement(coinflip_inlet3 ? m_stomper : m_hook, coinflip_inlet3 ? m_stomperTransforms[stomp3Pos] : m_hookerTransforms[stomp3Pos]);
                    }
                }

                // Difficulty 4 always places two pendulums, at the default slots 0 and 1.
                if (!m_noPendel)
                {
                    InstantiateElement(m_pendelum, m_pendulumTransforms[pend1Pos]);
                    InstantiateElement(m_pendelum, m_pendulumTransforms[pend2Pos]);
                }
                break;
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////
        //                  Change prefabs
        ///////////////////////////////////////////////////////////////////////
        if (m_difficulty <= 2)
        {
            // Difficulties 1 and 2 place two inlets at the slots chosen above.
            InstantiateElement(m_inlet, m_inletTransforms[inlet1Pos]);
            InstantiateElement(m_inlet, m_inletTransforms[inlet2Pos]);
        }
        else
        {
            // Higher difficulties use inlet1Pos to inlet3Pos unchanged from their defaults, so
            // each of the three inlet slots gets one.
            InstantiateElement(m_inlet, m_inletTransforms[inlet1Pos]);
            InstantiateElement(m_inlet, m_inletTransforms[inlet2Pos]);
            InstantiateElement(m_inlet, m_inletTransforms[inlet3Pos]);
        }

        ///////////////////////////////////////////////////////////////////////
        if (!m_noSpikes)
        {
            #region Setting for spikes

            // 0, 1 or 2, meaning no spikes, one spike on slot 0 or 1, or one on every spike
            // transform.
            m_numbOfSpikes = Random.Range(0, 3);

            GameObject spikePrefab;
            // The prefab is drawn once, so every spike on this platform uses the same one.
            if (m_difficulty <= 2)
            {
                spikePrefab = WeightedElement<GameObject>.GetRandomElement(m_easySpikes, false);
            }
            else
            {
                spikePrefab = WeightedElement<GameObject>.GetRandomElement(m_hardSpikes, false);
            }

            if (m_numbOfSpikes == 1)
            {
                // m_numbOfSpikes is reused here as the slot index.
                m_numbOfSpikes = Random.Range(0, 2);
                InstantiateElement(spikePrefab, m_spikeTransforms[m_numbOfSpikes]);
            }
            else if (m_numbOfSpikes == 2)
            {
                for (int i = 0; i < m_spikeTransforms.Count; i++)
                {
                    InstantiateElement(spikePrefab, m_spikeTransforms[i]);
                }
            }
            #endregion
        }
    }

    /// <summary>
    /// Spawns under m_instantiatedElements at the anchor's position and rotation, then links
    /// stompers and hooks back to that anchor through ForcedStartPos.
    /// </summary>
    private void InstantiateElement(GameObject rootObject, Transform rootTransform)
    {
        GameObject spawned = Instantiate(rootObject, rootTransform.position, rootTransform.rotation, m_instantiatedElements.transform).gameObject;
        // Matches the prefab asset's name, not the clone's name, which Unity suffixes with
        // "(Clone)".
        if (rootObject.name == "Stomper")
        {
            spawned.GetComponent<Stomper>().ForcedStartPos = rootTransform;
            // Each stomper also gets a crack m_crackOffset units (1.2 by default) straight below
            // its anchor, unrotated and under the same parent.
            Instantiate(m_crack, rootTransform.position + (Vector3.down * m_crackOffset), Quaternion.identity, m_instantiatedElements.transform);
        }
        if (rootObject.name == "Hook")
        {
            spawned.GetComponent<Hook>().ForcedStartPos = rootTransform;
        }
    }
}
