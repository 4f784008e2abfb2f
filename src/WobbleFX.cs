/*
 * Animates a distortion strength on the sprite's shared material over a set time while keeping the
 * object centred in front of the main camera, then destroys the object. StartWobble launches the
 * coroutine, which fades the strength in along the curve, or out along its complement, and
 * finishes at the full or zero value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using LuckyTower;

public class WobbleFX : MonoBehaviour
{
    [SerializeField] float endWobbleValue = 3.0f;
    [SerializeField] AnimationCurve wobbleIntensityProgression;
    private Material spriteRenderer;

    void Awake()
    {
        // Because this is the shared material, every renderer using it sees the same strength
        // changes.
        spriteRenderer = GetComponent<SpriteRenderer>().sharedMaterial;
    }

    public void StartWobble(bool fadeIn, float newDuration, float newEndWobbleValue = 0f)
    {
        StartCoroutine(WobbleFXRoutine(fadeIn, newDuration, newEndWobbleValue));
    }

    IEnumerator WobbleFXRoutine(bool fadeIn, float newDuration, float newEndWobbleValue = 0f)
    {
        // Zero means the inspector default is used; for example, StartWobble(true, 2) ramps the
        // strength up to 3 over 2 seconds.
        float wobbleValue = newEndWobbleValue == 0f ? endWobbleValue : newEndWobbleValue;
        float startWobbleValue = fadeIn ? 0.0f : wobbleValue;

        //First we save the end value of the wobble.
        float maxValue = wobbleValue;
        //Then we initialize the timer at the beginning of the wobble.
        float t = 0.0f;

        float duration = newDuration;

        spriteRenderer.SetFloat("_strength", startWobbleValue);
        while (t <= duration)
        {
            // Re-centred every frame on the middle of the screen with z at -3, so the effect stays
            // in view as the camera moves.
            Vector3 pos = CameraManager.Instance.MainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            gameObject.transform.position = new Vector3(pos.x, pos.y, -3);

            //check if we are appyling a fade in or a fade out of the fx.
            if (fadeIn)
                spriteRenderer.SetFloat("_strength", wobbleIntensityProgression.Evaluate(t / duration) * maxValue);
            else
                spriteRenderer.SetFloat("_strength", (1.0f - wobbleIntensityProgression.Evaluate(t / duration)) * maxValue);

            t += Time.deltaTime;
            yield return null;
        }
        wobbleValue = fadeIn ? maxValue : 0;
        spriteRenderer.SetFloat("_strength", wobbleValue);
        Destroy(gameObject);
    }
}
