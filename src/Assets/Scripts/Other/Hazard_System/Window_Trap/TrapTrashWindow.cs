/*
 * Runs a window that sometimes throws trash, driven by animation events. DecideIfTrash rolls the
 * chance each idle cycle and fires the throw trigger. InstantiateTrash spawns a random prefab held
 * at the spawn point, and ThrowTrash then releases it with gravity and force. Between those two
 * events the trash is parented, weightless, masked behind the window and harmless. Only one piece
 * exists at a time, because no roll succeeds while the previous trash object is still alive.
 */
using LuckyTower;
using LuckyTower.Items;
using System.Collections;
using UnityEngine;

public class TrapTrashWindow : MonoBehaviour
{
    [SerializeField]
    private Transform m_trashSpawnPos;

    [SerializeField]
    private GameObject[] m_trashprefabs;  

    [SerializeField]
    [MinMaxSlider(0, 1)]
    private Vector2 m_spawnTrashProbability = new Vector2(0.1f, 0.3f);
    private float m_trashProbability;

    private Animator m_animator;

    /// <summary>
    /// Non-null while the last thrown trash is alive. Unity's destroyed-object check makes it read
    /// as false once that object is destroyed.
    /// </summary>
    private GameObject currentTrash;

    //caching components
    private Collider2D c_damageOnTouchCollider;
    private Rigidbody2D c_rigidBody;
    private AddForceOnEnable c_addForce;
    private SpriteRenderer c_spriteRenderer;
    private DamageOnTouch c_damageOnTouch;


    private const string m_throwTrashTrigger = "ThrowTrash";
    private const string m_platformsLayer = "Platforms";
    private const string m_frontWallsLayer = "FrontWalls";

    private void Start()
    {
        m_animator = GetComponent<Animator>();

        // Rolled once per window, so a range of (0.1, 0.3) might give 0.22, which is then used for
        // every later roll.
        m_trashProbability = Random.Range(m_spawnTrashProbability.x, m_spawnTrashProbability.y);
    }
 
    /// <summary>
    /// call this function in the idle animation, so we roll the chance of trash being draw out of the window
    /// </summary>
    private void DecideIfTrash()
    {
        if (UtilityFunctions.RollChance(m_trashProbability) && !currentTrash)
        {
            m_animator.SetTrigger(m_throwTrashTrigger);
        }
    }

    private void InstantiateTrash(int isThrowingLeft)
    {
        // The integer Random.Range excludes its maximum, so any prefab index from 0 to Length - 1
        // can be picked.
        currentTrash = Instantiate(m_trashprefabs[Random.Range(0, m_trashprefabs.Length)]);

        // The components are cached because ThrowTrash, a later animation event, works on the same
        // piece.
        c_damageOnTouchCollider = currentTrash.GetComponentInChildren<CollisionCheck>().GetComponent<Collider2D>();
        c_rigidBody = currentTrash.GetComponent<Rigidbody2D>();
        c_addForce = currentTrash.GetComponent<AddForceOnEnable>();
        c_spriteRenderer = currentTrash.GetComponentInChildren<SpriteRenderer>();
        c_damageOnTouch = currentTrash.GetComponentInChildren<DamageOnTouch>(true);

        currentTrash.transform.SetParent(m_trashSpawnPos);
        currentTrash.transform.localPosition = new Vector3(0, 0, 0);

        c_rigidBody.gravityScale = 0;

        //don't throw them behind the walls
        c_spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
        c_spriteRenderer.sortingLayerName = m_platformsLayer;

        //deactivate until it gets thrown
        c_damageOnTouch.gameObject.SetActive(false);

        //timer to disable collider because the animation throws it directly after, big gamebreaking error
        StartCoroutine(DisableCollider(0.5f, c_damageOnTouchCollider));

        // Animation events pass an int, so 1 means left and any other value throws right.
        if (isThrowingLeft == 1)
        {
            c_addForce.CurrentForceDirection = AddForceOnEnable.ForceDirection.left;
            // The x knockback is mirrored on this fresh instance, so (5, 2) becomes (-5, 2), and
            // it never flips back and forth across throws.
            c_damageOnTouch.DamageCausedKnockbackForce = new Vector2(-c_damageOnTouch.DamageCausedKnockbackForce.x, c_damageOnTouch.DamageCausedKnockbackForce.y);
        }
        else
        {
            c_addForce.CurrentForceDirection = AddForceOnEnable.ForceDirection.right;
        }
    }

    /// <summary>
    /// Requires InstantiateTrash to have run first, since it uses currentTrash and the cached
    /// components.
    /// </summary>
    private void ThrowTrash()
    {
        currentTrash.transform.SetParent(null);

        c_rigidBody.gravityScale = 1;

        c_addForce.AddForce();

        //make them fly in the front again
        c_spriteRenderer.maskInteraction = SpriteMaskInteraction.None;
        c_spriteRenderer.sortingLayerName = m_frontWallsLayer;

        //set active to do damage
        c_damageOnTouch.gameObject.SetActive(true);
    }

    private IEnumerator DisableCollider(float timeUntilEnable, Collider2D colliderToDisable)
    {
        colliderToDisable.enabled = false;
        yield return new WaitForSeconds(timeUntilEnable);
        colliderToDisable.enabled = true;
    }
}
