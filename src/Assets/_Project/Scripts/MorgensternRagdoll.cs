/*
 * Switches the Morgenstern chain between Rigidbody physics and the Animator. An attack event from
 * the Weapon makes the chain bodies kinematic, drops the distance joint and plays the attack clip.
 * An animation event later calls AnimationEnd, which makes the bodies dynamic again, restores the
 * joint and turns the Animator off. Update also reacts to the current player every frame: walking
 * on the ground plays the walk clip, stopping or not holding the weapon returns control to
 * physics, and being airborne pins the first chain link with the joint on.
 */
using UnityEngine;
using LuckyTower.CharacterSystem;

/// <summary>
/// Code for the Ragdoll of the Morgenstern
/// </summary>
public class MorgensternRagdoll : MonoBehaviour
{
    [SerializeField]
    private Collider2D[] m_colliders;
    [SerializeField]
    private Rigidbody2D[] m_rigidBodies;
    [SerializeField]
    private Rigidbody2D m_firstChainPart;
    [SerializeField]
    private DistanceJoint2D m_distanceJoint;
    [SerializeField]
    private Animator m_Animator;
    [SerializeField]
    private Weapon m_weapon;
    bool AnimationPlaying;

    /// <summary>
    /// Replaces any weapon assigned in the inspector with the Weapon on this object, so that
    /// component must exist.
    /// </summary>
    void Start()
    {
        //gets the weapon script and runs the function when the weapon attacks
        m_weapon = GetComponent<Weapon>();
        m_weapon.OnAttackAction += () =>
        {
            //puts the rigidbodies to kinematic to prevent problems with physics after the animation and disables the distance joint to prevent problems with the players range
            PlayAnimation();
        };

        //iterates over all colliders of the chain and disables platform effector
        foreach (var col in m_colliders)
        {
            col.usedByEffector = false;
        }

        //disabling the animator and enabling the chain physics
        m_Animator.enabled = false;
        // The chain starts under physics with the Animator off, the same state AnimationEnd
        // returns to.
        EnableRigidbodies();
        AnimationPlaying = false;
    }

    //fixing a bug with the weapon randomly stoping swining while the attack button is held down
    void Update()
    {
        //enables the Distance Joint if the player is on a platform to keep the weapon on the same height for a small range
        if (Player.CurrentPlayer.Stats.ItemInSecondHand != null && Player.CurrentPlayer.Stats.ItemInSecondHand.gameObject == m_weapon.GameObject) //if weapon is held
        {
            if (!Player.CurrentPlayer.Utilities.IsGrounded()) //and if player is not grounded
            {
                m_distanceJoint.enabled = true; //enable distance joint and use its parameters
                m_firstChainPart.bodyType = RigidbodyType2D.Kinematic; //set the First Rigidbody to kinematic to prevent the chain from rotating around (maybe not used anymore)
                m_firstChainPart.gameObject.transform.localPosition = new Vector3(0, 0, 0); //set its position to the center
            }
            else //if grounded
            {
                m_distanceJoint.enabled = false; //disable distance joint to allow the chain to use is full range
                EnableRigidbodies(); //turn on chain physics
            }
        }

        // Applies when the Morgenstern is the current weapon, while the block above covers the
        // second hand. When airborne it repeats the first block's pinning. When grounded it only
        // makes the first link dynamic again and leaves the joint alone.
        if (Player.CurrentPlayer.Stats.HasWeapon && Player.CurrentPlayer.Stats.WeaponItem.Renderer != null && Player.CurrentPlayer.Stats.CurrentWeapon == m_weapon)
        {
            if (Player.CurrentPlayer.Components.Animator.GetAnimationBool("Walking") && !Player.CurrentPlayer.Components.Animator.GetAnimationBool("MeleeAttack") && Player.CurrentPlayer.Utilities.IsGrounded()) //if Player is walking
            {
                m_Animator.enabled = true; //turn on animator
                m_Animator.Play("Morgenstern_walk"); //plays the walking animation
            }
            if (!Player.CurrentPlayer.Components.Animator.GetAnimationBool("Walking") && !Player.CurrentPlayer.Components.Animator.GetAnimationBool("MeleeAttack") && m_Animator.enabled) //if Player is not walking anymore but animator is still enabled
            {
                m_distanceJoint.enabled = true;
                m_Animator.enabled = false;
                EnableRigidbodies();
            }
            if (!Player.CurrentPlayer.Utilities.IsGrounded())
            {
                m_distanceJoint.enabled = true; //enable distance joint and use its parameters
                m_firstChainPart.bodyType = RigidbodyType2D.Kinematic; //set the First Rigidbody to kinematic to prevent the chain from rotating around (maybe not used anymore)
                m_firstChainPart.gameObject.transform.localPosition = new Vector3(0, 0, 0); //set its position to the center
            }
            else
            {
                // On the ground only the first link goes back to dynamic; the joint state is left
                // to the walking and idle checks above.
                m_firstChainPart.bodyType = RigidbodyType2D.Dynamic;
            }
        }
        else
        {
            //disable animator, enable the distance joint and physics if the player does not have the weapon
            m_Animator.enabled = false;
            m_distanceJoint.enabled = true;
            EnableRigidbodies();
        }
    }

    /// <summary>
    /// allows the chain to pass through platforms
    /// </summary>
    public void EnablePlatformEffector()
    {
        foreach (var col in m_colliders)
        {
            col.usedByEffector = true;
        }
    }

    /// <summary>
    /// disables this so the chain hits platforms as its supposed to
    /// </summary>
    public void DisablePlatformEffector()
    {
        foreach (var col in m_colliders)
        {
            col.usedByEffector = false;
        }
    }

    /// <summary>
    /// disables physics and plays the animation
    /// </summary>
    void PlayAnimation()
    {
        DisableRigidbodies();
        m_distanceJoint.enabled = false;
        m_Animator.enabled = true;
        // Layer 0 and time 0 restart the attack clip from its beginning on every attack, even
        // while a swing is still playing.
        m_Animator.Play("Morgenstern_attack", 0, 0f);
        AnimationPlaying = true;
    }

    /// <summary>
    /// disables physics for the chain (if rigidbodies are enabled the animator cant control the bones)
    /// </summary>
    void DisableRigidbodies()
    {
        //iterates over the bones rigidbodies and sets it to kinematic
        foreach (var rb in m_rigidBodies)
        {
            rb.bodyType = RigidbodyType2D.Kinematic;
        }
    }

    /// <summary>
    /// switches the bodytype to dynamic and enables physics
    /// </summary>
    void EnableRigidbodies()
    {
        //iterates over the bones rigidbodies and sets it to dynamic
        foreach (var rb in m_rigidBodies)
        {
            rb.bodyType = RigidbodyType2D.Dynamic;
        }
    }


    /// <summary>
    ///Function is called at the end of the animation (triggered by animator)
    /// </summary>
    public void AnimationEnd() {
        //animation end is called to enable physics again after the animation finished
        AnimationPlaying = false;
        // Reverses every step of PlayAnimation; on the next frame Update may change the joint or
        // Animator again, depending on the player's state.
        EnableRigidbodies();
        m_distanceJoint.enabled = true;
        m_Animator.enabled = false;
    }


}
