/*
 * Runs a timed darkness trap: when a collider on a target layer enters the trigger and the current
 * character is Wanst, it dims the room's light handlers one by one, fades a plane over the camera,
 * darkens the camera, and then keeps spawning eye monsters that attack the player once the kill
 * timer runs out. An eye touching the player starts a death sequence, and after a respawn the
 * surviving eyes attack again. When the player leaves the room, the plane, handlers, music, fog
 * and camera are restored and every eye is destroyed, unless the player is near death inside the
 * head, in which case death is deferred until the head is exited.
 */
using LuckyTower.RoomGeneration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LuckyTower.CharacterSystem;
using UnityEngine;

namespace LuckyTower.Traps
{
    [RequireComponent(typeof(Collider2D))]
    public class TrapLightsOut : Trap
    {
        [Header("Lights Out")]
        [SerializeField]
        private LayerMask m_targetMask = default;
        [SerializeField]
        private float m_planeMaxAlphaValue = 0.2f;
        [SerializeField]
        private float m_delayDuration = 5f;
        [SerializeField]
        private float m_lightsOutDurationMin = 10f;
        [SerializeField]
        private float m_lightsOutDurationMax = 30f;
        [SerializeField]
        private float m_eyeAppearTime = 2f;
        [SerializeField]
        private float m_eyeDistance = 0.5f;
        [SerializeField]
        private float m_killPlayerTime = 60f;
        [SerializeField]
        private float m_playerSafetyRadius = 2.5f;
        public GameObject lightsOutPlane;
        private SpriteRenderer m_planeRenderer;
        [SerializeField]
        private LightsOutMonster m_eyePrefab;
        [SerializeField]
        private LayerMask m_eyeMask;
         /// <summary>
         /// Pause between switching off successive light handlers, so four live handlers add two
         /// seconds before the plane appears.
         /// </summary>
         float m_handlerDelay = 0.5f;
         float m_lightsOnDuration = 0.1f;
         /// <summary>
         /// Room area bounds for mapping area onto the darkness duration in Initialize.
         /// </summary>
         float m_roomSizeMin = 250;
         float m_roomSizeMax = 2000;

        /// <summary>
        /// Every spawned eye, kept so they can all be told to attack, re-initialised after respawn,
        /// or destroyed together.
        /// </summary>
        List<LightsOutMonster> m_allEyes = new List<LightsOutMonster>();
        List<ILightsOutHandler> m_lightsOutHandlers = new List<ILightsOutHandler>();
        public bool EyesSpawned { get; set; }

        bool m_initialized = false;
        /// <summary>
        /// Stays true from the start of LightsOutRoutine until the lights come back on, so the
        /// trigger cannot start the sequence twice.
        /// </summary>
        bool m_lightsOut = false;
        /// <summary>
        /// Set once the death sequence begins; OnPlayerExits reads it to decide whether death must
        /// still happen after leaving the head.
        /// </summary>
        bool m_almostDead = false;
        float m_lightsOutDuration;
        Camera m_mainCamera;
        const string m_eyeParam = "openEyes";

        Coroutine m_eyeRoutine;
        Coroutine m_deathRoutine;

        Action PlayerExitsHandler;
        /// <summary>
        /// Attached to each eye's OnTouchPlayer; the null check on m_deathRoutine keeps a second
        /// touch from starting another death sequence until the post-respawn action clears it.
        /// </summary>
        Action PlayerDeathHandler;

        private void Start()
        {
            m_planeRenderer = lightsOutPlane.GetComponent<SpriteRenderer>();

            PlayerExitsHandler += () => OnPlayerExits();
            PlayerDeathHandler += () =>
            {
                if (m_deathRoutine == null)
                {
                    m_deathRoutine = StartCoroutine(DeathRoutine());
                }
            };

            EyesSpawned = false;

            // The exit handler is only attached when a current room exists at start-up.
            if (GameManager.Instance.CurrentRoom)
            {
                GameManager.Instance.CurrentRoom.OnPlayerExits += PlayerExitsHandler;

            }
        }

        void Initialize()
        {
            Room room = GetComponentInParent<LevelElement>().Room;

            // Set lights out duration by room size
            float roomSize = room.BoundsLocal.size.x * room.BoundsLocal.size.y;
            // Linear map from area to duration, for example a 10 by 50 room of area 500 gives 10 +
            // 250 * 20 / 1750, about 12.86 seconds with the default limits.
            m_lightsOutDuration = m_lightsOutDurationMin + ((roomSize - m_roomSizeMin) * (m_lightsOutDurationMax - m_lightsOutDurationMin) / (m_roomSizeMax - m_roomSizeMin));
            // Areas under 250 or over 2000 would fall outside the range, so the result is held
            // between the minimum and maximum durations.
            m_lightsOutDuration = Mathf.Clamp(m_lightsOutDuration, m_lightsOutDurationMin, m_lightsOutDurationMax);
            m_lightsOutHandlers = GameManager.Instance.CurrentRoom.GetComponentsInChildren<ILightsOutHandler>().ToList();

            m_mainCamera = CameraManager.Instance.MainCamera;
            m_almostDead = false;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (!m_initialized)
            {
                Initialize();
            }

            // Only Wanst can set off the trap; other characters pass through with no effect.
            if(GameManager.Instance.Player.CharacterName != LocaDatabase.Characters.Wanst)
                return;

            // OR-ing the layer bit into the mask leaves it unchanged only when that bit is already
            // set, so equality means the layer is targeted.
            if (!m_lightsOut && m_targetMask == (m_targetMask.value | 1 << collision.gameObject.layer))
            {
                LightsOut();
            }
        }

        private void OnPlayerExits()
        {
            ResetPlaneColor();
            // The plane is moved onto the camera while dark, so it is brought back under the trap
            // before being hidden.
            if (lightsOutPlane.transform.parent != gameObject.transform)
                lightsOutPlane.transform.parent = gameObject.transform;
            lightsOutPlane.SetActive(false);

            if (VonWanstHeadManager.Instance.InHead || VonWanstHeadManager.Instance.EnteringHead)
            {
                // Leaving the room while near death inside the head defers death until the head is
                // exited; the handler removes itself so it fires once, and the return leaves the
                // darkness and eyes in place.
                if (m_almostDead)
                {
                    Action<int> exitHeadHandler = null;
                    exitHeadHandler = (int x) =>
                    {
                        VonWanstHeadManager.Instance.OnExitHead -= exitHeadHandler;
                        m_deathRoutine = StartCoroutine(DeathRoutine());
                    };
                    VonWanstHeadManager.Instance.OnExitHead += exitHeadHandler;
                    return;
                }
            }

            // Stops the darkness, spawning and death coroutines before the lights are restored.
            StopAllCoroutines();

            m_lightsOut = false;
            AudioManager.Instance.ReactivateMainTrack();

            // Iterating a copy allows null entries to be removed from the original list inside the
            // loop.
            foreach (var handler in m_lightsOutHandlers.ToList())
            {
                if (handler != null)
                {
                    if (handler.LightsOutMask != null)
                    {
                        if (handler.LightsOutMask.TryGetComponent<Animator>(out var r))
                        {
                            r.Play("torchMaskSprites");
                        }
                    }

                    handler.LightsOn();
                }
                else
                {
                    m_lightsOutHandlers.Remove(handler);
                }
            }

            if (UberFogSystem.Instance)
            {
                UberFogSystem.Instance.LightsOnPlayerOccluders();

            }

            // Camera light and fade both use the short restore time so the room returns almost at
            // once.
            CameraManager.Instance.LightsOn(m_lightsOnDuration);
            CameraManager.Instance.FadeIn(m_lightsOnDuration);

            KillAllEyes();
        }

        private void LightsOut()
        {
            StartCoroutine(LightsOutRoutine());
        }

        void KillAllEyes()
        {
            foreach (var eye in m_allEyes)
            {
                Destroy(eye.gameObject);
            }
            m_allEyes.Clear();
        }

        private IEnumerator LightsOutRoutine()
        {
            m_lightsOut = true; 
            // The music fade spans both the warning delay and the darkness time.
            AudioManager.Instance.FadeMusic(AudioManager.Instance.MusicTrack.clip, false, m_delayDuration + m_lightsOutDuration);

            if (UberFogSystem.Instance)
            {
                UberFogSystem.Instance.LightsOutPlayerOccluders();
               
            }

            foreach (var handler in m_lightsOutHandlers.ToList())
            {
                if (handler != null)
                {
                    handler.LightsOut();
                    if (handler.LightsOutMask != null)
                    {
                        if (handler.LightsOutMask.TryGetComponent<Animator>(out var r))
                        {
                            r.Play("LightsOut");
                        }
                    }
                    // Each live handler waits before the next one goes dark, giving a staggered
                    // shutdown; null entries are dropped without a wait.
                    yield return new WaitForSeconds(m_handlerDelay);
                }
                else
                {
                    m_lightsOutHandlers.Remove(handler);
                }
            }
            
            if (Player.CurrentPlayer != null)
            {
                Player.CurrentPlayer.Components.ColorReplacer.LightsOut();
            }
            
            lightsOutPlane.SetActive(true);
            lightsOutPlane.GetComponent<SpriteRenderer>().enabled = true;
            // Parenting to the camera at local z of 1 keeps the plane in front of the view
            // wherever the camera moves.
            lightsOutPlane.transform.SetParent(m_mainCamera.transform);
            lightsOutPlane.transform.localPosition = new Vector3(0, 0, 1);
            // The alpha is zeroed first so the fade always climbs from transparent to
            // m_planeMaxAlphaValue.
            ResetPlaneColor();
            StartCoroutine(PlaneFadeInCoroutine());
            DebugX.Log("Started plane coroutine", DebugX.Team.Emil);

            // The warning delay matches the plane fade, so the plane is fully opaque when the
            // camera darkens.
            yield return StartCoroutine(UtilityFunctions.Wait(m_delayDuration));

            if (Player.CurrentPlayer != null)
            {
                Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("lightsout_encounter");
            }

            CameraManager.Instance.LightsOut(m_lightsOutDuration);

            yield return StartCoroutine(UtilityFunctions.Wait(m_lightsOutDuration));

            // Eyes begin appearing only after the full darkness duration has passed.
            m_eyeRoutine = StartCoroutine(SpawnEye());
            EyesSpawned = true;

            // The player has m_killPlayerTime seconds of spawning eyes before spawning stops and
            // every eye attacks.
            yield return StartCoroutine(UtilityFunctions.Wait(m_killPlayerTime));

            // An eye kills the player
            StopCoroutine(m_eyeRoutine);
            foreach (var eye in m_allEyes)
            {
                eye.AttackPlayer();
            }

        }

        /// <summary>
        /// Freezes the player, plays the death line, fades fog and camera over two seconds and then
        /// kills the player; one frame later it either clears everything when respawn is off or
        /// arranges for the eyes to attack again after respawn.
        /// </summary>
        IEnumerator DeathRoutine()
        {
            m_almostDead = true;
            GameManager.Instance.Player.Utilities.Freeze();
            Player.CurrentPlayer.Components.DialogueManager.PlayActionOneliner("lightsout_certaindeath", -1, true);
            if (UberFogSystem.Instance)
            {
                UberFogSystem.Instance.FadeFogIntoPlayer();
                UberFogSystem.Instance.ShowTransitionFog();

            }
            CameraManager.Instance.FadeOut(2f);

            yield return StartCoroutine(UtilityFunctions.Wait(2f));

            GameManager.Instance.Player.Actions.Die();

            // Waits one frame after Die before reading the respawn setting.
            yield return null;

            if (!GameManager.Instance.RespawnSettings.Respawn)
            {
                StopAllCoroutines();
                KillAllEyes();
            }
            else
            {
                // After respawn the guard is cleared so a later touch can start another death
                // sequence, and each stored eye is re-initialised and sent to attack.
                GameManager.Instance.Player.Actions.PostRespawnAction += () =>
                {
                    m_deathRoutine = null;
                    CameraManager.Instance.FadeIn(0.1f);

                    foreach (var eye in m_allEyes)
                    {
                        eye.Initialize();
                        eye.AttackPlayer();
                    }
                };
            }
        }

        IEnumerator SpawnEye()
        {
            // Each eye appears m_eyeAppearTime seconds after the previous one, since the routine
            // restarts itself at the end.
            yield return StartCoroutine(UtilityFunctions.Wait(m_eyeAppearTime));

            Vector3 position = RandomOnScreenPosition();
            Vector3 playerPos = GameManager.Instance.Player.transform.position + new Vector3(0, 1, 0);

            // Find new position if out of bounds
            int counter = 100;
            // Rerolls while the spot overlaps the eye mask or lies within the safety radius of a
            // point one unit above the player.
            while (Physics2D.OverlapCircle(position, m_eyeDistance, m_eyeMask) || Vector3.Distance(playerPos, position) < m_playerSafetyRadius)
            {
                position = RandomOnScreenPosition();
                // Once the counter reaches zero, the last random position is used without checking
                // it.
                if (counter == 0)
                {
                    Debug.Log("Tried 100 invalid positions, picking a truely random one");
                    break;
                }
                counter--;
            }

            LightsOutMonster eye = Instantiate(m_eyePrefab, position, Quaternion.identity, transform);
            eye.OnTouchPlayer += PlayerDeathHandler;
            eye.GetComponent<Animator>().SetBool(m_eyeParam, true);
            m_allEyes.Add(eye);

            if (GameManager.Instance)
            {
                // Replaces the stored routine with the next spawn so that the stop in
                // LightsOutRoutine targets the live one.
                m_eyeRoutine = StartCoroutine(SpawnEye());
            }
        }

        IEnumerator PlaneFadeInCoroutine()
        {
            float elapsedTime = 0f;
            Color color = m_planeRenderer.color;
            float startAlpha = color.a;

            while (elapsedTime < m_delayDuration)
            {
                elapsedTime += Time.deltaTime;
                // Alpha rises linearly over m_delayDuration; with the defaults, at 2.5 seconds it
                // is halfway from 0 to 0.2, which is 0.1.
                float newAlpha = Mathf.Lerp(startAlpha, m_planeMaxAlphaValue, elapsedTime / m_delayDuration);
                m_planeRenderer.color = new Color(color.r, color.g, color.b, newAlpha);
                yield return null;
            }

            // Sets the exact final alpha, since the last frame's time step can overshoot the Lerp
            // ratio.
            m_planeRenderer.color = new Color(color.r, color.g, color.b, m_planeMaxAlphaValue);
        }

        /// <summary>
        /// Clears only the alpha and keeps the plane's tint.
        /// </summary>
        void ResetPlaneColor()
        {
            var current = m_planeRenderer.color;
            m_planeRenderer.color = new Color(current.r, current.g, current.b, 0f);
        }

        Vector3 RandomOnScreenPosition()
        {
            // Picks a world point between the screen's left and right edges and between its bottom
            // and top, at z 0.
            float x = UnityEngine.Random.Range(m_mainCamera.ScreenToWorldPoint(new Vector2(0, 0)).x, m_mainCamera.ScreenToWorldPoint(new Vector2(Screen.width, 0)).x);
            float y = UnityEngine.Random.Range(m_mainCamera.ScreenToWorldPoint(new Vector2(0, 0)).y, m_mainCamera.ScreenToWorldPoint(new Vector2(0, Screen.height)).y);

            return new Vector3(x, y, 0);
        }
    }
}
