/*
 * On key press, lets a character that is grounded or hidden, and is neither sliding nor grabbing,
 * enter an overlapping door or toggle hiding in an overlapping hideout, with doors checked first.
 * Overlaps are collected into the shared m_results list through two layer filters built once in
 * the constructor, and both action methods read that list, so they rely on GetKeyDown having just
 * filled it. Door entry first releases living enemies or NPCs the character is carrying where the
 * move calls for it. It then hands the door to GameManager, or runs EnterSpecialDoor to walk to
 * the door, animate and fade before a scene load or segment change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower;
using LuckyTower.Items;
using LuckyTower.RoomGeneration;
using LuckyTower.Village;
using UnityEngine;

public class EnterDoorCommand : Command
{
    LuckyTower.CharacterSystem.Character m_character;
    /// <summary>
    /// Both the fade and the wait in EnterSpecialDoor use twice this value, so the transition takes
    /// 1 second.
    /// </summary>
    float m_fadeDuration = 0.5f;
    List<Collider2D> m_results;
    ContactFilter2D m_doorFilter, m_hideoutFilter;
    const string m_youDidItSceneName = "YouDidIt", m_masterSceneName = "MasterScene", m_villageSceneName = "VillageScene";
    Coroutine m_waitForAction;
    private ArmorItem m_currentArmor;
    private HelmetItem m_currentHelmet;
    private GoldSack m_currentGoldSack;
    private int m_currentGold;

    public EnterDoorCommand(LuckyTower.CharacterSystem.Character character, int key, int modifierId = -1) : base(key, modifierId)
    {
        m_character = character;
        m_results = new List<Collider2D>();
        // Both filters include triggers, so trigger volumes on the door and hideout layers count
        // as overlaps; the layer masks come from the character's components.
        m_doorFilter = new ContactFilter2D() { useLayerMask = true, useTriggers = true, layerMask = character.Components.DoorLayer };
        m_hideoutFilter = new ContactFilter2D() { useLayerMask = true, useTriggers = true, layerMask = character.Components.HideOutLayer };
    }

    public override void GetKeyDown()
    {
        if (!m_character.Components.DialogueManager.DialogueRework)
        {
            m_character.Components.DialogueManager.RestartIdleRoutine(true);	
        }

        // HiddenInHideout lets a character that is already hidden use the key to leave even when
        // the grounded check fails.
        if ((m_character.Utilities.IsGrounded() || m_character.Stats.HiddenInHideout) && !m_character.Components.Animator.GetAnimationBool("Sliding") && !m_character.Components.Animator.GetAnimationBool("Grab"))
        {
            // OverlapCollider fills m_results and returns the count. Doors take precedence, so
            // when a door and a hideout both overlap, only the door is used.
            if (m_character.Components.Collider.OverlapCollider(m_doorFilter, m_results) > 0)
            {
                DoorDownAction();

            }
            else if (m_character.Components.Collider.OverlapCollider(m_hideoutFilter, m_results) > 0)
            {
                // A hit on the hideout layer counts only when a collider carries the HideOut tag.
                if (m_results.Any(a => a.CompareTag("HideOut")))
                {
                    HideDownAction();
                }
            }
        }
    }

    public override void GetKeyUp()
    {
    }

    /// <summary>
    /// Toggles hiding: if already hidden it calls UnHide on the first tagged hideout; otherwise it
    /// stores that hideout as CurrentHideOut, hides the character and sets HiddenInHideout. Hiding
    /// behind a held item is ended first so both states aren't active together.
    /// </summary>
    void HideDownAction()
    {
        if (m_character.Stats.HiddenBehindItem)
        {
            m_character.Stats.CurrentWeapon.GetComponentInChildren<HideoutSpecialItem>().UnHide(m_character);
        }

        var hideOut = m_results.First(a => a.CompareTag("HideOut")).GetComponent<HideOut>();
        if (m_character.Stats.HiddenInHideout)
        {
            hideOut.UnHide();
        }
        else
        {
            m_character.Stats.CurrentHideOut = hideOut;
            hideOut.Hide(m_character);
            m_character.Stats.HiddenInHideout = true;
        }
    }

    void DoorDownAction()
    {
        if (m_character.Stats.HiddenBehindItem)
        {
            m_character.Stats.CurrentWeapon.GetComponentInChildren<HideoutSpecialItem>().UnHide(m_character);
        }        
        
        // Only the first overlapping collider is used. Entry proceeds only for an enabled Door
        // while GameManager isn't already handling an entry, so repeated presses during a
        // transition do nothing.
        Door door = m_results[0].GetComponent<Door>();
        if (door != null && door.enabled && !GameManager.Instance.InEnterDoor)
        {
            // A living enemy in the main hand is always released; a living enemy in the back hand
            // is first swapped to the front before SetWeaponFreeImmediately is called.
            if (m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.Enemy && m_character.Stats.CurrentWeapon.IsAlive)
            {

                m_character.Actions.SetWeaponFreeImmediately();
            }

            if (m_character.Stats.ItemInSecondHand != null && m_character.Stats.ItemInSecondHand.ItemWeapon.IsAlive && m_character.Stats.ItemInSecondHand.GetComponent<LuckyTower.CharacterSystem.Enemy>() != null)
            {
                m_character.Actions.SwapItemsInHand(false);
                m_character.Actions.SetWeaponFreeImmediately();
            }

            // Living NPCs are released here only for a move from one balcony room to another,
            // judged by the RoomType flags of the current and target rooms.
            if (m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.NPC && m_character.Stats.CurrentWeapon.IsAlive &&
                GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.Balcony) && door.TargetRoom.RoomType.HasFlag(RoomType.Balcony))
            {
                m_character.Actions.SetWeaponFreeImmediately();
            }
            if (m_character.Stats.ItemInSecondHand != null && m_character.Stats.ItemInSecondHand.ItemWeapon.IsAlive && m_character.Stats.ItemInSecondHand.GetComponent<LuckyTower.CharacterSystem.Enemy>() != null && 
                GameManager.Instance.CurrentRoom.RoomType.HasFlag(RoomType.Balcony) && door.TargetRoom.RoomType.HasFlag(RoomType.Balcony))
            {

                m_character.Actions.SwapItemsInHand(false);
                m_character.Actions.SetWeaponFreeImmediately();
            }

            // A drop still waiting in WaitForDrop is finished by swapping here, so the hand
            // contents are settled before the animator item visuals are refreshed below.
            if (m_character.Stats.WaitForSwap != null)
            {
                m_character.Actions.SwapItemsInHand(false);
            }
            // Animator visuals for both hands are reset from current stats: the main hand from
            // ItemName and TwoHanded, the back hand from ItemName.
            if (m_character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.None)
            {
                m_character.Components.Animator.SwitchItem(m_character.Stats.CurrentWeapon.GetComponent<PickupItem>().ItemName, m_character.Stats.CurrentWeapon.GetComponent<PickupItem>().TwoHanded);
            }
            if (m_character.Stats.ItemInSecondHand != null)
            {
                m_character.Components.Animator.SwitchBackItem(m_character.Stats.ItemInSecondHand.ItemName);
            }
            // There are three outcomes. A door with a TargetDoor goes through
            // GameManager.EnterDoor. A non-zero LoadSceneName, or any door in endgame mode, runs
            // action2 after EnterSpecialDoor. A NewSegmentDoor plays EnterSpecialDoor with no
            // follow-up. AllActionsDone is set even when none of these applies.
            if (door.TargetDoor != null)
            {
                GameManager.Instance.EnterDoor(door);
            }
            else if (door.LoadSceneName != 0 || GameManager.Instance.Player.Stats.EndgameMode)
            {
                // action2 runs at the end of EnterSpecialDoor. For village scenes it passes an
                // onSceneLoaded callback that teleports companions to the player and starts the
                // village cut-scene. In endgame mode it exits the room, reinitialises
                // SegmentManager and calls into GameManager instead of loading a scene.
                Action action2 = () =>
                {
                    Action onSceneLoaded = null;
                    if (door.LoadSceneName == VillageManager.LoadScene.VillageRegular || door.LoadSceneName == VillageManager.LoadScene.VillageCave)
                    {
                        
                        onSceneLoaded = () =>
                        {
                            m_character.Utilities.TeleportCompanionsToPlayer(ElementDirection.Any, 0);
                            m_character.Utilities.VillageCutScene();
                        };
                    }

                    if (GameManager.Instance.Player.Stats.EndgameMode)
                    {
                        GameManager.Instance.CurrentRoom.ExitRoom();
                        SegmentManager.Instance.Initialize();
                        GameManager.Instance.DoTowerVerseShit();
                        return;
                    }
                    SceneLoader.LoadSceneByName(door.LoadSceneName, onSceneLoaded);
                };

                // Before moving to a village scene or MasterScene, living NPCs in either hand are
                // released and the character and each companion are kept with DontDestroyOnLoad.
                // The target scene is also stored in Stats.LoadScene, run time tracking is stopped
                // and PlayerPrefs are written.
                if (door.LoadSceneName == VillageManager.LoadScene.VillageRegular || door.LoadSceneName == VillageManager.LoadScene.VillageCave || door.LoadSceneName == VillageManager.LoadScene.MasterScene)
                {
                    if (m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.NPC && m_character.Stats.CurrentWeapon.IsAlive)
                    {

                        m_character.Actions.SetWeaponFreeImmediately();
                    }

                    if (m_character.Stats.ItemInSecondHand != null && m_character.Stats.ItemInSecondHand.ItemWeapon.IsAlive && m_character.Stats.ItemInSecondHand.GetComponent<LuckyTower.CharacterSystem.NPC>() != null)
                    {
                        m_character.Actions.SwapItemsInHand(false);
                        m_character.Actions.SetWeaponFreeImmediately();
                    }

                    LootLog.Instance.WriteEndOfSegmentDebug();
                
                    UnityEngine.Object.DontDestroyOnLoad(m_character);
                    m_character.Stats.LoadScene = door.LoadSceneName;
                    

                    if (m_character.Stats.GetCurrentPlayerGroup().Count > 0)
                    {
                        foreach (LuckyTower.CharacterSystem.Character companion in m_character.Stats.GetCurrentPlayerGroup())
                        {
                            UnityEngine.Object.DontDestroyOnLoad(companion.gameObject);
                        }
                    }
                    RunTimeTracker.Instance.StopRunTime();
                    PlayerPrefs.Save();
                }

                if (door.LoadSceneName == VillageManager.LoadScene.YouDidIt)
                {
                    GameManager.Instance.SaveStatisticString();
                }

                // Endgame mode passes regular = false, so EnterSpecialDoor waits on the
                // EnterBubble bool instead of EnterDoor.
                if (GameManager.Instance.Player.Stats.EndgameMode)
                {
                    m_character.StartCoroutine(EnterSpecialDoor(door, action2,false));
                }
                else
                {
                    m_character.StartCoroutine(EnterSpecialDoor(door, action2));
                }
            }
            else if (door.NewSegmentDoor)
            {
                m_character.StartCoroutine(EnterSpecialDoor(door, null));
            }
            AllActionsDone = true;
        }
        else
        {
            // When entry isn't allowed, a TrapFakeDoor on the first collider only plays its
            // animation; otherwise nothing happens.
            if (m_results[0].TryGetComponent<TrapFakeDoor>(out var fakedoor))
            {
                fakedoor.PlayAnimation();
            }
        }


    }


    private bool CheckForDelayedAction()
    {
        var pickupItem = m_character.Utilities.CheckForPickupItem();

        if (m_waitForAction == null)
        {
            if (m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.Helmet || m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.Armor 
                || m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.Potion
                || (m_character.Stats.CurrentWeaponType == LuckyTower.CharacterSystem.WeaponType.Gold && ((m_character.Stats.CurrentArmor != m_character.Stats.NudeArmorItem && (m_character.Stats.CurrentGoldSack == null || m_character.Stats.CurrentGoldSack.CurrentGold < 20)) || 
                (pickupItem != null && (pickupItem.GetComponent<Armor>() != null || pickupItem.GetComponent<Helmet>() != null || pickupItem.GetComponent<GoldSack>() != null)))) ||
                (pickupItem != null && (pickupItem.GetComponent<Armor>() != null || pickupItem.GetComponent<Helmet>() != null || pickupItem.GetComponent<GoldSack>() != null || (m_character.Stats.CurrentGoldSack != null && pickupItem.tag == "Coin"))))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Walks to the door centre's x on the current layer and waits until no movement target
    /// remains. It then freezes the character, starts the entry animation, moves companions and
    /// fires both door events. Next it opens the door animator and fades over 1 second, then waits
    /// for the EnterDoor or EnterBubble bool to clear. Finally it unfreezes companions and invokes
    /// action, which is null for a segment door.
    /// </summary>
    private IEnumerator EnterSpecialDoor(Door door, Action action, bool regular = true)
    {
        m_character.Actions.MoveTo(door.DoorCenter.transform.position.x, m_character.Stats.CurrentLayer, LuckyTower.CharacterSystem.WalkBehaviours.MoveToPlayer);
        yield return new WaitUntil(() => !m_character.Stats.HasMovementTarget);
        m_character.Utilities.Freeze();
        m_character.Actions.EnterDoorAnimation(regular);
        m_character.Utilities.MoveCompanionsToDoor(true);
        m_character.Actions.OnEnterDoor?.Invoke(door);
        door.OnEnterDoor?.Invoke();
        if (door.Animator != null)
        {
            door.Animator.SetBool("Open", true);
        }
        if (door.UseFade)
        {
            if (door.FadeWhite)
            {
                CameraManager.Instance.FadeOutWhite(m_fadeDuration * 2);
            }
            else
            {
                CameraManager.Instance.FadeOut(m_fadeDuration * 2);
            }
        }
        yield return new WaitForSeconds(m_fadeDuration * 2f);
        UIManager.Instance.InSceneFade = true;
        if (regular)
        {
            yield return new WaitUntil(() => (!m_character.Components.Animator.GetAnimationBool("EnterDoor")));
        }
        else
        {
            yield return new WaitUntil(() => (!m_character.Components.Animator.GetAnimationBool("EnterBubble")));
        }
        m_character.Utilities.FreezeCompanions(false);
        action?.Invoke();
        
    }

    private IEnumerator WaitForAction()
    {
        yield return new WaitForSeconds(GameManager.Instance.EnterDoorWaitTime);
        m_waitForAction = null;
        if (m_character.Stats.CurrentArmor == m_currentArmor && m_character.Stats.CurrentHelmet == m_currentHelmet && !m_character.Components.Animator.GetAnimationBool("Drink"))
        {
            if (m_character.Stats.CurrentGoldSack == m_currentGoldSack && m_character.Stats.CurrentGoldSack == null && m_character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.Gold ||
                (m_currentGoldSack != null && m_character.Stats.CurrentGoldSack == m_currentGoldSack && m_character.Stats.CurrentWeaponType != LuckyTower.CharacterSystem.WeaponType.Gold && m_currentGold == m_character.Stats.CurrentGoldSack.CurrentGold) ||
                (m_character.Stats.CurrentWeapon.GetComponent<GoldSack>() != null && m_character.Stats.CurrentWeapon.GetComponent<GoldSack>().CurrentGold == m_currentGold)
                )
            {
                DoorDownAction();
            }
        }
    }
}
