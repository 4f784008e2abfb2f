/*
 * Tracks the player and companion characters as they enter and leave this object's 2D trigger, and
 * drives three things from that: eye targets, the dialogue system's visible-object list, and a
 * one-time encounter one-liner. On enter, any Player-tagged collider points the player's eyes
 * here, and companion characters are collected in m_companion and pointed here too. Only a
 * Player-tagged collider on the AudioTrigger layer adds m_key to DialogueManager.VisibleObjects
 * and attempts the one-liner. Exit undoes each of these. ObjectDies renames the key with a
 * "corpse" suffix and clears the encounter latch, so a death line can play on the next entry.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using System.Collections.Generic;
using UnityEngine;

public class AudioTrigger : MonoBehaviour
{
    [SerializeField]
    private LocaDatabase.ObjectType m_type;
    [SerializeField]
    private bool m_useItemName = true;
    [SerializeField]
    private string m_key = string.Empty;
    [SerializeField]
    private int m_chance = 30;
    [SerializeField]
    private bool m_force;
    [SerializeField]
    private float m_max = 3.0f;
    [SerializeField]
    private bool m_stopLookAt;
    [SerializeField]
    private bool m_moveEyes;
    [SerializeField]
    private bool m_stopMoveEyes;
    [SerializeField]
    private bool m_dontPlayAudio;
    [SerializeField]
    private bool m_isCompanion;
    /// <summary>
    /// Written to the character's Utilities.Delay: m_delaySet when a character enters, m_delayReset
    /// when it leaves.
    /// </summary>
    private float m_delaySet = 0.2f;
    private float m_delayReset = 0.3f;
    private Coroutine setEyeCorotine;
    /// <summary>
    /// True only while m_key sits in VisibleObjects, so exit and death remove only an entry this
    /// trigger actually added.
    /// </summary>
    private bool m_inList;
    private bool m_encountered;

    /// <summary>
    /// Companion characters currently inside the trigger; each is given this object as
    /// ObjectNearCharacter and removed again on exit.
    /// </summary>
    private List<Character> m_companion = new List<Character>();

    private const string m_audioTriggerLayer = "AudioTrigger";
    private const string m_playerTag = "Player";
    private const string m_companionTag = "Companion";
    private const string m_lookAtPickupTag = "LookAtPickupRange";

    public LocaDatabase.ObjectType Type { get => m_type; set => m_type = value; }
    public string Key { get => m_key; set => m_key = value; }
    public bool MoveEyes { get => m_moveEyes; set => m_moveEyes = value; }
    public bool StopMoveEyes { get => m_stopMoveEyes; set => m_stopMoveEyes = value; }

    /// <summary>
    /// Runs before any trigger event, so a pickup's item name is the key that VisibleObjects and
    /// the one-liner lookup receive from the start.
    /// </summary>
    private void Awake()
    {
        //if the item is a lootable, overwrite the key by the item name
        if (m_useItemName && GetComponentInParent<PickupItem>() != null)
        {
            m_key = GetComponentInParent<PickupItem>().ItemName;
        }
    }


    private void EncounterOneliner()
    {

        // m_encountered is set to the return value of PlayActionOneliner, so a call that plays
        // nothing leaves it false and the next entry tries again; ObjectDies resets it to false.
        if (m_encountered)
        {
            // To prevent echo sound while breaking an object for example
            return;
        }

        // The player's one-liner target is replaced only outside dialogue, but the one-liner is
        // attempted either way.
        if (!Player.CurrentPlayer.Components.DialogueManager.InDialogue)
        {
            Player.CurrentPlayer.Utilities.OneLinerObject = gameObject;
        }


        // This is to play the encounter oneliners of objects or enemies
        m_encountered = GameManager.Instance.Player.Components.DialogueManager.PlayActionOneliner(LocaDatabase.ActionType.Encounter, gameObject, m_chance, null, m_force);
    }

    /// <summary>
    /// Example: an Enemy keyed "Rat" becomes EnemyCorpse keyed "Ratcorpse". If it is currently
    /// listed, VisibleObjects swaps "Rat" for "Ratcorpse". Types other than Enemy keep their type
    /// but still gain the suffix.
    /// </summary>
    public void ObjectDies(bool force = false)
    {
        if (Type == LocaDatabase.ObjectType.Enemy)
        {
            Type = LocaDatabase.ObjectType.EnemyCorpse;
        }
            
        if (m_inList)
        {
            GameManager.Instance.Player.Components.DialogueManager.VisibleObjects.Remove(m_key);
            // The suffix is built from m_key before Key is changed on the next line, so the
            // removed and added entries match the old and new keys.
            GameManager.Instance.Player.Components.DialogueManager.VisibleObjects.Add(m_key + "corpse");
        }
        Key += "corpse";
        m_encountered = false;
        m_force = force;

        //reset the player's oneliner object
        if (Player.CurrentPlayer != null)
        {
            Player.CurrentPlayer.Utilities.OneLinerObject = null;
        }
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Runs for any Player-tagged collider, before the layer check below, so eye tracking does
        // not depend on the AudioTrigger layer.
        if (collision.tag == m_playerTag && MoveEyes && !StopMoveEyes)
        {
            Player.CurrentPlayer.Utilities.Delay = m_delaySet;
            Player.CurrentPlayer.Utilities.ObjectNearPlayer = gameObject;
        }

        // Companion triggers never track companions. Colliders tagged LookAtPickupRange are
        // ignored, and the Character is looked up in the collider's parents.
        if (Player.CurrentPlayer != null && collision.tag != m_lookAtPickupTag && !m_isCompanion && UtilityFunctions.TryGetComponentInParent(collision.gameObject, out Character companion)
               && companion.tag == m_companionTag && !StopMoveEyes)
        {
            m_companion.Add(companion);
        }

        // Reapplied to every tracked companion whenever anything enters, not only to the one just
        // added.
        if (m_companion.Count > 0 && m_companion[0] != null && MoveEyes && !m_isCompanion)
        {
            for (int i = 0; i < m_companion.Count; i++)
            {
                m_companion[i].Utilities.Delay = m_delaySet;
                m_companion[i].Utilities.ObjectNearCharacter = gameObject;
            }
        }


        // Everything below is reached only by a Player-tagged collider on the AudioTrigger layer.
        if (collision.gameObject.layer != LayerMask.NameToLayer(m_audioTriggerLayer) || collision.gameObject.tag != m_playerTag)
        {
            return;
        }
        if (!string.IsNullOrEmpty(m_key))
        {
            GameManager.Instance.Player.Components.DialogueManager.VisibleObjects.Add(m_key);
            m_inList = true;
        }
        // Setting the latch first makes EncounterOneliner return at once, while the key is still
        // registered as visible.
        if (m_dontPlayAudio)
        {
            m_encountered = true;
        }

        EncounterOneliner();
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == m_playerTag && MoveEyes && Player.CurrentPlayer != null)
        {
            Player.CurrentPlayer.Utilities.Delay = m_delayReset;
            // The target is cleared only if it still points here, so a trigger the player entered
            // later keeps its claim.
            if (Player.CurrentPlayer.Utilities.ObjectNearPlayer == gameObject)
            {
                if (setEyeCorotine != null)
                {
                    StopCoroutine(setEyeCorotine);
                }
                Player.CurrentPlayer.Utilities.ObjectNearPlayer = null;
            }
            // With StopMoveEyes set, eye movement happens on the first visit only.
            if (StopMoveEyes)
            {
                MoveEyes = false;
            }
        }
        if (Player.CurrentPlayer != null && m_companion.Count > 0 && UtilityFunctions.TryGetComponentInParent(collision.gameObject, out Character companion) &&
            companion.gameObject.tag == m_companionTag && m_companion[0] != null && MoveEyes)
        {
            companion.Utilities.Delay = m_delayReset;
            companion.Utilities.ObjectNearCharacter = null;
            m_companion.Remove(companion);
        }
        // Without a prior add there is nothing to remove from VisibleObjects.
        if (!m_inList)
        {
            return;
        }

        if (collision.gameObject.layer != LayerMask.NameToLayer(m_audioTriggerLayer) || !collision.gameObject.CompareTag(m_playerTag))
        {
            return;
        }

        // GameManager may already be gone when exit fires during teardown.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.Player.Components.DialogueManager.VisibleObjects.Remove(m_key);
        }

        m_inList = false;
    }
}
