/*
 * Adds hole state to BaseAnimal for rats: the home hole, whether the rat carries food, whether it
 * is mid wall-exit, and whether it may re-enter its hole yet. RatMovement and RatCheckForFood read
 * and set these flags, while the methods here drive the wall entry and exit animator parameters.
 */
using LuckyTower;
using LuckyTower.CharacterSystem;
using LuckyTower.RoomGeneration;
using UnityEngine;

public class Rat : BaseAnimal
{
    protected HoleInWall m_homeHole;
    public HoleInWall HomeHole
    {
        get { return m_homeHole; }
        set { m_homeHole = value; }
    }

    protected bool m_hasFood;
    public bool HasFood
    {
        get { return m_hasFood; }
        set { m_hasFood = value; }
    }

    protected bool m_exitingWall;
    public bool ExitingWall
    {
        get { return m_exitingWall; }
        set { m_exitingWall = value; }
    }

    protected bool m_blockedFromHole;
    public bool BlockedFromHole
    {
        get { return m_blockedFromHole; }
        set { m_blockedFromHole = value; }
    }

    protected const string c_ratEntersWallTrigger = "RatGoesIntoWall";
    protected const string c_ratExitsWallBool = "RatComesOutOfWall";

    public void InvokeWallEntryAnimation()
    {
        m_animator.SetTrigger(c_ratEntersWallTrigger);
    }

    public void InvokeStartWallExitAnimation()
    {
        m_animator.SetBool(c_ratExitsWallBool, true);
        // While this is set, RatMovement's DetermineDirection returns zero, so the rat stays put.
        m_exitingWall = true;
    }

    public void InvokeEndWallExitAnimation()
    {
        m_animator.SetBool(c_ratExitsWallBool, false);
        m_exitingWall = false;
    }
}
