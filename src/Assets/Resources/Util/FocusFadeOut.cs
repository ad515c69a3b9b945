/*
 * Pulses an Image's alpha between transparent and opaque for as long as the object stays enabled.
 * OnEnable caches the Image, sets its alpha to zero and starts the fade-in. Each fade coroutine
 * starts the opposite one when it finishes, so the two chain into an endless loop. OnDisable stops
 * both and leaves the image fully opaque.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FocusFadeOut : MonoBehaviour
{
    Image sr;
    public float fadeOutTime = 1f;
    public float fadeInTime = 1f;

    Coroutine coFadeOut;
    public Coroutine coFadeIn;
    public Coroutine CoLoopFade { get; private set; }

    IEnumerator CoFadeIn()
    {
        Color tempColor = sr.color;

        while (tempColor.a < 1f)
        {
            // Alpha changes by frame time divided by fadeInTime; with fadeInTime 1 at 60 fps each
            // frame adds about 0.0167, so reaching 1 takes about a second.
            tempColor.a += Time.deltaTime / fadeInTime;
            sr.color = tempColor;

            if (tempColor.a >= 1f)
            {
                tempColor.a = 1f;
            }
            yield return null;
        }

        // The stored handle is replaced by the new fade-out, so the fields always point at the
        // current step of the chain.
        if (coFadeOut != null) StopCoroutine(coFadeOut);
        coFadeOut = StartCoroutine(CoFadeOut());
    }

    IEnumerator CoFadeOut()
    {
        Color tempColor = sr.color;

        while (tempColor.a > 0f)
        {
            tempColor.a -= Time.deltaTime / fadeOutTime;
            sr.color = tempColor;

            if (tempColor.a <= 0f)
            {
                tempColor.a = 0f;
            }
            yield return null;
        }

        if (coFadeIn != null) StopCoroutine(coFadeIn);
        coFadeIn = StartCoroutine(CoFadeIn());
    }

    void OnEnable()
    {
        if (sr == null)
        {
            sr = gameObject.GetComponent<Image>();
        }

        // 투명
        Color setColor = sr.color;
        setColor.a = 0f;
        sr.color = setColor;

        // Stopping any running fade before restarting keeps a single chain driving the alpha.
        if (coFadeOut != null) StopCoroutine(coFadeOut);
        if (coFadeIn != null) StopCoroutine(coFadeIn);
        coFadeIn = StartCoroutine(CoFadeIn());
    }

    void OnDisable()
    {
        Color setColor = sr.color;
        setColor.a = 1f;
        sr.color = setColor;
        if (coFadeOut != null) StopCoroutine(coFadeOut);
        if (coFadeIn != null) StopCoroutine(coFadeIn);
    }
}
