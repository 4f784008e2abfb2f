/*
 * Builds a horizontal chase room at Start. A random number of level elements are snapped in a
 * chain from the entrance, each a plain platform or, with trapProbability, a weighted random trap,
 * and each gets one coin. The existing weighted-step platform closes the chain. The running
 * roomLength, the sum of each element's in-to-out span, then drives the ceiling spikes, the camera
 * bounds and the room collider. Start's order matters: CreateLevelElements must run first because
 * the later steps read roomLength and the element count.
 */
using System.Collections.Generic;
using LuckyTower.RoomGeneration;
using LuckyTower.Utilities;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using LuckyTower;
using LuckyTower.Items;

/// <summary>
/// This object is self-sustainable. It creates a level that is complete upon completion of the game object.
/// </summary>
public class IndianaJonesRoomGenerator : MonoBehaviour
{
    #region Serializable Variables

    [SerializeField]
    private List<WeightedElement<LevelElement>> traps = new List<WeightedElement<LevelElement>>();

    [Header("References")]
    [SerializeField]
    private LevelElement entrance;
    [SerializeField]
    private Transform ceilingSpikeParent;
    [SerializeField]
    private Transform levelElementParent;
    [SerializeField]
    private LevelElement weightedStepPlatform;

    [SerializeField]
    private GameObject ceilingSpikeStartMarker;

    [Header("References to room size")]
    [SerializeField]
    private BoxCollider2D cameraBoundsCollider;
    [SerializeField]
    private GameObject rightBorder;
    

    [Header("Prefabs")]
    [SerializeField]
    LevelElement platform;
    [SerializeField]
    private GameObject ceilingSpikePrefab;
    [SerializeField]
    private PickupItem m_coin;

    [Header("Other")]
    [SerializeField, MinMaxSlider(2,40)]
    private Vector2Int numLevelElements = new Vector2Int(10,15);
    [SerializeField]
    float spikeLength = 1;
    [SerializeField, Range(0,1)]
    float trapProbability = 0.1f;
    #endregion
    float roomLength;

    #region Unity Methods

    // Start is called before the first frame update
    void Start()
    {
        if (traps.Count == 0)
        {
            Debug.LogWarning("There aren't any traps in the Indiana Jones RoomGenerator");
            // Zeroing the probability keeps GetNextLevelElement from ever drawing from the empty
            // trap list.
            trapProbability = 0;
        }
        int numElements = CreateLevelElements();
        SetSpikeSpeed(numElements);
        CreateCeilingSpikes();
        SetCameraBounds();
    }
    #endregion

    #region Create methods
    /// <summary>
    /// Snaps platform prefabs to each other. Randomly swaps a platform with a trap according to the trapProbability and spawns gold on the platforms.
    /// </summary>
    /// <returns>The number of elements snapped together.</returns>
    private int CreateLevelElements()
    {
        // Both ends are inclusive, so the default range gives 10 to 15 elements.
        int numElements = Random.Range(numLevelElements.x, numLevelElements.y + 1);
        LevelElement nextPrefab = entrance;
        for (int i = 0; i < numElements; i++)
        {
            LevelElement levelElement = Instantiate(GetNextLevelElement());
            // Uses local in and out points, so the span does not depend on where the element ends
            // up after snapping.
            roomLength += (levelElement.OutPointLocal.x - levelElement.InPointLocal.x);
            // Each element snaps to the previous one, and the first snaps to the entrance.
            levelElement.SnapToLevelElementAddDepthOffset(nextPrefab, true);
            levelElement.transform.SetParent(levelElementParent);
            nextPrefab = levelElement;

            // The coin lands at a random x between the element's world in and out points, just
            // above its origin.
            Vector2 coinSpawnPoint = new Vector2(Random.Range(levelElement.InPointWorld.x, levelElement.OutPointWorld.x), levelElement.transform.position.y + 0.05f);
            if (m_coin != null)
                Instantiate(m_coin, coinSpawnPoint, Quaternion.identity, levelElementParent.transform);
        }
        // The weighted-step platform is a scene reference, not a copy; it is moved to close the
        // chain and its span is added to roomLength.
        weightedStepPlatform.SnapToLevelElementAddDepthOffset(nextPrefab, true);
        roomLength += weightedStepPlatform.OutPointLocal.x - weightedStepPlatform.InPointLocal.x;
        return numElements;
    }

    /// <summary>
    /// Handles the speed of the ceiling spikes.
    /// </summary>
    /// <param name="numElements">The number of platforms in the game.</param>
    private void SetSpikeSpeed(int numElements)
    {
        float timePerPlatform = 1;
        IndianaJonesSpikes spikes = ceilingSpikeParent.GetComponent<IndianaJonesSpikes>();
        spikes.NumberOfElements = numElements;
        // Spreads Height over one time unit per platform: Height 12 with 10 elements gives a speed
        // of 1.2, so longer rooms get slower spikes.
        spikes.DescendSpeed = spikes.Height / (numElements * timePerPlatform);
    }

    /// <summary>
    /// Creates spikes at the ceiling and places them along the roomLength.
    /// </summary>
    void CreateCeilingSpikes()
    {
        Vector3 spawnPosition = ceilingSpikeStartMarker.transform.position;
        //Adjust start position
        ceilingSpikeParent.transform.localPosition = ceilingSpikeStartMarker.transform.localPosition;
        ceilingSpikeParent.GetComponent<IndianaJonesSpikes>().SetStartValues(ceilingSpikeParent.transform);

        float currentLength = 0;
        // Spikes cover half the room length: with spikeLength 1 and roomLength 20, currentLength
        // runs from 0 to 10, so 11 spikes sit 0 to 10 units right of the marker.
        while (currentLength <= roomLength / 2)
        {
            GameObject currentSpike = Instantiate(ceilingSpikePrefab);
            currentSpike.transform.position = spawnPosition + Vector3.right * spikeLength * currentLength;
            currentSpike.transform.SetParent(ceilingSpikeParent, true);
            currentLength += spikeLength;
        }
    }

    /// <summary>
    /// Handles the camera bounds by setting the trigger at the current length.
    /// </summary>
    void SetCameraBounds()
    {
        // With roomLength 20, the bounds are centered 10 units right of the marker's local
        // position with a 45 by 20 size, and the right border goes 18 units beyond the computed
        // right end at 20.
        Vector3 newCenter = ceilingSpikeStartMarker.transform.localPosition + Vector3.right * (roomLength / 2);
        cameraBoundsCollider.offset = newCenter;
        cameraBoundsCollider.size = new Vector2(roomLength + 25, 20);
        Vector3 rightMostPoint = newCenter + Vector3.right * roomLength / 2;
        rightBorder.transform.position = new Vector3(rightMostPoint.x + 18, rightBorder.transform.position.y, 0);

        Room room = GetComponent<Room>();
        // The room collider copies the camera bounds exactly.
        room.RoomCollider.size = cameraBoundsCollider.size;
        room.RoomCollider.offset = cameraBoundsCollider.offset;

    }

    LevelElement GetNextLevelElement()
    {
        // With ints, Random.Range yields 0 to 100, so trapProbability 0.1 selects a trap for
        // values 0 to 9, which is 10 of 101 outcomes.
        if (Random.Range(0, 101) < trapProbability * 100)
        {
            return WeightedElement<LevelElement>.GetRandomWeightedElement(traps).Element;
        }
        return platform;
    }

    #endregion
}
