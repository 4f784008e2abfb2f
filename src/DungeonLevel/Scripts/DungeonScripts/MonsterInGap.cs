/*
 * Wakes a monster once, plays its wake-up animation, then uses a coroutine to play the move-down
 * animation and, after a second delay, the move-up animation. Waking also scares every
 * IHonkHandler within m_screamEffectRadius, except objects that carry a MonsterInGapTrigger on
 * themselves or a child. m_monsterBusy blocks repeat wake-ups until ResetMonster clears it.
 * Enabling the object resets the monster and returns the animator to the sleep state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonsterInGap : MonoBehaviour
{
    #region FIELDS
    [SerializeField] private Animator m_monsterInGapAnim;
    [SerializeField] float m_waitTillMonsterMoveDown = 2f;
    [SerializeField] float m_waitTillMonsterMoveUp = 5f;
    [SerializeField] float m_screamEffectRadius = 10f;

    bool m_monsterBusy = false;
    Coroutine m_moveMonsterCoroutine;
    Coroutine m_moveMonsterUpCoroutine;

    const string SLEEP_ANIM = "monsterInGap_sleep";
    const string WAKEUP_ANIM = "monsterInGap_wakeup";
    const string MOVEDOWN_ANIM = "monsterInGap_moveDown";
    const string MOVEUP_ANIM = "monsterInGap_moveUp";
    const string FALLASLEEP_ANIM = "monsterInGap_fallasleep";
    #endregion
    #region UNITY METHODS
    private void Start()
    {

    }

    private void Update()
    {

    }
    #endregion

    #region METHODS

    public void WakeUpMonster()
    {
        // A second trigger during the sequence neither restarts the animations nor screams again.
        if (m_monsterBusy)
            return;

        m_monsterBusy = true;

        if (m_monsterInGapAnim != null)
            m_monsterInGapAnim.Play(WAKEUP_ANIM);

        ScreamHonkEffect();

        m_moveMonsterCoroutine = StartCoroutine(MoveMonsterCoroutine());

    }

    public void ScreamHonkEffect()
    {
        // check if honk handler in col
        // get col
        Collider2D[] affectedByScreamHonk = Physics2D.OverlapCircleAll(transform.position, m_screamEffectRadius);

        foreach (Collider2D col in affectedByScreamHonk)
        {
            // check if honk handler in children, parent, and oneself
            IHonkHandler honkHandler = col.gameObject.GetComponent<IHonkHandler>();

            if (honkHandler != null)        // monster detected, dont scare it
            {
                // MonsterInGapTrigger is itself an IHonkHandler whose reaction fires its trigger
                // event, so it is excluded from the scream.
                if(col.gameObject.GetComponentInChildren<MonsterInGapTrigger>() != null || col.gameObject.GetComponent<MonsterInGapTrigger>()!=null)
                {
                    continue;
                }

                honkHandler.HonkReaction(transform.position);
            }
        }

        return;

    }

    IEnumerator MoveMonsterCoroutine()
    {
        // With the default values, move-down starts 2 s after waking and move-up 5 s after that, 7
        // s in total.
        yield return new WaitForSeconds(m_waitTillMonsterMoveDown);
        if (m_monsterInGapAnim != null)
            m_monsterInGapAnim.Play(MOVEDOWN_ANIM);


        yield return new WaitForSeconds(m_waitTillMonsterMoveUp);
        if (m_monsterInGapAnim != null)
            m_monsterInGapAnim.Play(MOVEUP_ANIM);



    }

    public void ResetMonster()
    {
        // Stopping the stored coroutine keeps an old sequence from playing move-down or move-up
        // after the monster has been put back to sleep.
        if (m_moveMonsterCoroutine != null)
            StopCoroutine(m_moveMonsterCoroutine);

        m_monsterBusy = false;
    }

    #endregion

    private void OnEnable()
    {
        // The reset runs only when an animator is assigned, so without one the busy flag is not
        // cleared here.
        if (m_monsterInGapAnim != null)
        {
            ResetMonster();
            m_monsterInGapAnim.Play(SLEEP_ANIM);
        }

    }
}
