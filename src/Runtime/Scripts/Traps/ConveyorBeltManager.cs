/*
 * Changes the walking speed of characters on a conveyor belt according to whether they face along
 * it or against it, and restores the speed when they leave. Detection triggers call
 * AddCharacterToList and DeleteCharacterFromList with an instance ID. A ConveyorProfile keeps the
 * multiplier saved at entry and a count of overlapping triggers, so the speed is restored only
 * when the last trigger is left. Direction and Fast status changes re-run the calculation through
 * subscriptions made on entry. Start also keeps one of two suction pipes and destroys the other.
 */
using System.Collections.Generic;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

/// <summary>
/// Per-character record holding the base multiplier, the number of belt triggers that currently
/// contain the character, and the status handler, which is kept so it can be unsubscribed.
/// </summary>
public class ConveyorProfile : MonoBehaviour
{
    public Character Character;
    public float SavedMultiplier;
    public int ConveyorBeltCounter;
    public System.Action<Status> FastStatusChange;
}
public class ConveyorBeltManager : MonoBehaviour
{
    [Header("for Entrance/Exit conveyor belts")]
    [SerializeField] private bool m_isEntrancePlatform;
    [SerializeField] private GameObject m_SuctionPipeSpawnItem;
    [SerializeField] private GameObject m_SuctionPipeAutomatic;
    private Dictionary<int, ConveyorProfile> m_storedCharacters = new Dictionary<int, ConveyorProfile>();

    private bool m_isMovingRight;
    private bool m_isRoomFlipped;
    private float m_currentDragDirection;
    private float m_characterDragAgainst;
    private float m_characterDragAlong;
    private LevelElement m_levelElement;

    private void Start()
    {
        m_levelElement = GetComponent<LevelElement>();
        m_characterDragAgainst = GetComponentInChildren<ConveyorBeltMovement>().CharacterDragAgainst;
        m_characterDragAlong = GetComponentInChildren<ConveyorBeltMovement>().CharacterDragAlong;

        if (m_levelElement.transform.localScale.x < 0)
        {
            m_isRoomFlipped = true;
        }

        // The belt runs right when the room lies left of x 100, the same rule ConveyorBeltMovement
        // uses for its speed sign.
        if (m_levelElement.Room.transform.position.x < 100)
        {
            m_isMovingRight = true;
        }

        AssignSuctionPipes(m_isEntrancePlatform);
    }

    /// <summary>
    /// Keeps exactly one pipe active and destroys the other. For an entrance, the spawn-item pipe
    /// is kept when the belt runs right in an unflipped room or left in a flipped one; an exit uses
    /// the opposite pairing. Nothing happens if either pipe is unassigned.
    /// </summary>
    private void AssignSuctionPipes(bool isEntrancePlatform)
    {
        if (!m_SuctionPipeAutomatic || !m_SuctionPipeSpawnItem)
        {
            return;
        }

        if (m_isEntrancePlatform)
        {
            if (m_isMovingRight && !m_isRoomFlipped || !m_isMovingRight && m_isRoomFlipped)
            {
                m_SuctionPipeSpawnItem.SetActive(true);
                Destroy(m_SuctionPipeAutomatic);
                return;
            }
            else
            {
                m_SuctionPipeAutomatic.SetActive(true);
                Destroy(m_SuctionPipeSpawnItem);
                return;
            }
        }
        else
        {
            if (m_isMovingRight && m_isRoomFlipped || !m_isMovingRight && !m_isRoomFlipped)
            {
                m_SuctionPipeSpawnItem.SetActive(true);
                Destroy(m_SuctionPipeAutomatic);
                return;
            }
            else
            {
                m_SuctionPipeAutomatic.SetActive(true);
                Destroy(m_SuctionPipeSpawnItem);
                return;
            }
        }

    }

    /// <summary>
    /// Sets the multiplier to saved × drag, using along-drag when the character faces the belt's
    /// direction and against-drag otherwise. Example with the default drags: saved 1, belt moving
    /// right, facing right gives 1.7, and facing left gives 0.7. Unknown IDs are ignored.
    /// </summary>
    private void SetCharacterVelocity(bool isCharacterFacingRight, int characterID)
    {
        if (!m_storedCharacters.ContainsKey(characterID))
        {
            return;
        }

        m_currentDragDirection = m_characterDragAgainst;

        if (!isCharacterFacingRight && !m_isMovingRight || isCharacterFacingRight && m_isMovingRight)
        {
            m_currentDragDirection = m_characterDragAlong;
        }

        m_storedCharacters.TryGetValue(characterID, out ConveyorProfile character);

        character.Character.Stats.MovementSpeedMultiplier = character.SavedMultiplier * m_currentDragDirection;
    }

    /// <summary>
    /// On a Fast status change, the character's current multiplier becomes the new base, and the
    /// drag is then reapplied for its last facing.
    /// </summary>
    private void SetCharacterMultiplier(float newSpeed, int characterID)
    {
        if (!m_storedCharacters.ContainsKey(characterID))
        {
            return;
        }

        m_storedCharacters.TryGetValue(characterID, out ConveyorProfile character);
        character.SavedMultiplier = newSpeed;
        SetCharacterVelocity(character.Character.Utilities.LastDirection.x > 0 ? true : false, characterID);
    }

    /// <summary>
    /// A repeated ID only raises the counter, so overlapping triggers never save an already dragged
    /// multiplier as the base.
    /// </summary>
    public void AddCharacterToList(Character character, int characterID)
    {
        if (m_storedCharacters.ContainsKey(characterID))
        {
            m_storedCharacters.TryGetValue(characterID, out ConveyorProfile characterProfile);
            characterProfile.ConveyorBeltCounter++;
            return;
        }

        ConveyorProfile newCharacterProfile = new ConveyorProfile();
        newCharacterProfile.Character = character;
        newCharacterProfile.SavedMultiplier = character.Stats.MovementSpeedMultiplier;
        newCharacterProfile.ConveyorBeltCounter = 1;
        newCharacterProfile.FastStatusChange = (x) =>
        {
            if (x == Status.Fast)
            {
                SetCharacterMultiplier(newCharacterProfile.Character.Stats.MovementSpeedMultiplier, characterID);
            }
        };
        newCharacterProfile.Character.StatusEffects.OnAddStatus += newCharacterProfile.FastStatusChange;
        newCharacterProfile.Character.StatusEffects.OnRemoveStatus += newCharacterProfile.FastStatusChange;
        newCharacterProfile.Character.Utilities.OnDirectionChange += SetCharacterVelocity;
        m_storedCharacters.Add(characterID, newCharacterProfile);
        // Drag applies at once; a LastDirection.x of 0 counts as facing left.
        SetCharacterVelocity(character.Utilities.LastDirection.x > 0 ? true : false, characterID);
    }

    /// <summary>
    /// Expects a registered ID. When the count reaches zero, the saved multiplier is restored and
    /// the exact handlers added on entry are removed before the profile is dropped.
    /// </summary>
    public void DeleteCharacterFromList(int characterID)
    {
        m_storedCharacters.TryGetValue(characterID, out ConveyorProfile character);
        character.ConveyorBeltCounter -= 1;
        if (character.ConveyorBeltCounter == 0)
        {
            character.Character.Stats.MovementSpeedMultiplier = character.SavedMultiplier;
            character.Character.Utilities.OnDirectionChange -= SetCharacterVelocity;
            character.Character.StatusEffects.OnAddStatus -= character.FastStatusChange;
            character.Character.StatusEffects.OnRemoveStatus -= character.FastStatusChange;
            m_storedCharacters.Remove(characterID);
            Destroy(character);
        }
    }
}
