/*
 * Spawns rats from a hole and lets rats vanish back into it. Start may schedule one random rat,
 * and HoleCheckForFood calls FoodInFrontOfHole and FoodWasRemoved to start or cancel a
 * food-triggered spawn. Each spawned rat is pointed at this hole and blocked from re-entering it
 * until it leaves the trigger, unless it carries food.
 */
using LuckyTower;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HoleInWall : MonoBehaviour
{
    [SerializeField]
    [MinMaxSlider(0, 10)]
    private Vector2 m_foodRatDelay = new Vector2(1, 3);

    [SerializeField]
    [Range(0f, 100f)]
    private float m_randomRatChance = 50;

    [SerializeField]
    [MinMaxSlider(0, 60)]
    private Vector2 m_randomRatDelay = new Vector2(5, 20);

    [SerializeField]
    private Rat ratPrefab;

    private HoleCheckForFood checkForFood;

    private Coroutine m_foodRatRoutine;

    private void Start()
    {
        checkForFood = transform.parent.GetComponentInChildren<HoleCheckForFood>();
        // With the default 50, about half of the holes get a random rat 5 to 20 seconds in.
        if (UnityEngine.Random.Range(0f, 100f) < m_randomRatChance)
        {
            StartCoroutine(WaitForRandomRat());
        }
    }

    public void FoodInFrontOfHole()
    {
        // Stored so that FoodWasRemoved can stop the spawn if the food leaves before the delay, 1
        // to 3 seconds by default, runs out.
        m_foodRatRoutine = StartCoroutine(WaitForFoodRat());
    }

    public void FoodWasRemoved()
    {
        if (m_foodRatRoutine != null)
        {
            StopCoroutine(m_foodRatRoutine);
            m_foodRatRoutine = null;
        }
    }

    private IEnumerator WaitForFoodRat()
    {
        float delay = UnityEngine.Random.Range(m_foodRatDelay.x, m_foodRatDelay.y);
        yield return new WaitForSeconds(delay);
        SpawnRat();
    }

    private IEnumerator WaitForRandomRat()
    {
        float delay = UnityEngine.Random.Range(m_randomRatDelay.x, m_randomRatDelay.y);
        yield return new WaitForSeconds(delay);
        SpawnRat();
    }

    private void SpawnRat()
    {
        Transform ratObj = Instantiate(ratPrefab).transform;
        ratObj.position = transform.position;
        ratObj.gameObject.GetComponent<RatMovement>().RatExitWall();
        ratObj.gameObject.GetComponent<Rat>().HomeHole = this;
        ratObj.gameObject.GetComponent<Rat>().BlockedFromHole = true;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Rat rat = collision.GetComponent<Rat>();
        if (rat && rat.CompareTag("Rat"))
        {
            // Enter and Stay both try, so a rat still standing in the hole when its cooldown or
            // block ends is taken in without leaving and re-entering.
            rat.gameObject.GetComponent<RatMovement>().RatEnterWall(this);
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        Rat rat = collision.GetComponent<Rat>();
        if (rat && rat.CompareTag("Rat"))
        {
            rat.gameObject.GetComponent<RatMovement>().RatEnterWall(this);
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        Rat rat = collision.GetComponent<Rat>();
        if (rat && rat.CompareTag("Rat"))
        {
            rat.BlockedFromHole = false;
        }
    }
}
