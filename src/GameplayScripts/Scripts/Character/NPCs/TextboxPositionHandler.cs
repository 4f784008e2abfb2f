/*
 * Slides a text box up by a fixed offset from its starting local position when a menu opens, and
 * back down when it closes, either at once or through a coroutine. Starting one direction stops
 * the other direction's running coroutine, so only the latest request moves the box.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextboxPositionHandler : MonoBehaviour
{
    
    private float m_menuOpenOffset = 1.35f;

    private Vector2 m_originalTextBoxPos;

    private Coroutine m_openCoroutine;
    private Coroutine m_closeCoroutine;


    private void Awake()
    {
        // Captured once in Awake; both the open and the close targets are measured from this
        // position.
        m_originalTextBoxPos = transform.localPosition;
    }

    public void SetTextBox(bool open, float animationDuration)
    {
        if (open)
        {
            if(m_closeCoroutine != null)
            {
                StopCoroutine(m_closeCoroutine);
                m_closeCoroutine = null;
            }

            // A duration of zero or less snaps straight to the target, which also keeps the
            // coroutine from dividing by zero.
            if(animationDuration > 0f)
            {
                m_openCoroutine = StartCoroutine(OpenMenuTextBox(animationDuration));
            }
            else
            {
                transform.localPosition = m_originalTextBoxPos + Vector2.up * m_menuOpenOffset;
            }
        }
        else
        {
            if(m_openCoroutine != null)
            {
                StopCoroutine(m_openCoroutine);
                m_openCoroutine = null;
            }

            if(animationDuration > 0f)
            {
                m_closeCoroutine = StartCoroutine(CloseMenuTextbox(animationDuration));
            }
            else
            {
                transform.localPosition = m_originalTextBoxPos;
            }
        }
    }

    IEnumerator OpenMenuTextBox(float animationDuration)
    {
        float time = 0f;

        while (time < 1f)
        {
            time += Time.deltaTime / animationDuration;
            // Lerp runs from the current position rather than the start, so the box eases out and
            // lands on the target once time reaches 1; e.g. with a 0.5 s duration at 60 fps, time
            // grows by about 0.033 per frame.
            transform.localPosition = Vector2.Lerp(transform.localPosition, m_originalTextBoxPos + (Vector2.up * m_menuOpenOffset), time);
            yield return null;
        }

        m_openCoroutine = null;
    }

    IEnumerator CloseMenuTextbox(float animationDuration)
    {
        float time = 0f;

        while(time < 1f)
        {
            time += Time.deltaTime / animationDuration;
            transform.localPosition = Vector2.Lerp(transform.localPosition, m_originalTextBoxPos, time);
            yield return null;
        }

        m_closeCoroutine = null;
    }
}
