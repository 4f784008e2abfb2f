/*
 * Makes door lights appear only during lights-out. LightsOut shows DoorLightObject and fades all
 * of its child Light2D intensities up from zero, while LightsOn and disabling hide the object and
 * zero the intensities again. The child lights are collected once in OnEnable and reused by every
 * handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LuckyTower;

public class DoorLightEvents : MonoBehaviour, ILightsOutHandler
{
    public GameObject DoorLightObject;
    public float maxIntensity = 3f;
    public float fadeTime = 1.5f;

    UnityEngine.Rendering.Universal.Light2D[] lights;

    public GameObject LightsOutMask { get; set; }

    private void OnEnable()
    {
        DoorLightObject.SetActive(false);
        lights = DoorLightObject.transform.GetComponentsInChildren<UnityEngine.Rendering.Universal.Light2D>();
    }

    public void LightsOn()
    {
        DoorLightObject.SetActive(false);

        foreach (var light in lights)
        {
            light.intensity = 0f;
        }
    }
    public void LightsOut()
    {
        DoorLightObject.SetActive(true);

        StartCoroutine(LightsOutFade());
    }

    IEnumerator LightsOutFade()
    {
        float t = 0;
        while(t < fadeTime)
        {
            yield return null;
            t += Time.deltaTime;
            foreach (var light in lights)
            {
                // Intensity follows elapsed time linearly. With fadeTime 1.5 and maxIntensity 3,
                // each light is at 1.5 after 0.75 seconds, and a final frame that overshoots
                // fadeTime is clamped to 3.
                light.intensity = Mathf.Lerp(0, maxIntensity, t / fadeTime);
            }
        }
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        DoorLightObject.SetActive(false);

        foreach (var light in lights)
        {
            light.intensity = 0f;
        }
    }
}
