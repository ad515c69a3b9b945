/*
 * Spins a loading image about its z axis at 300 degrees per second, clockwise, scaled by
 * Time.deltaTime. StartLoading shows the image and runs the endless RotateImage coroutine, keeping
 * its handle so that a second call is ignored. StopLoading stops that coroutine, hides the image
 * and resets its rotation. RotateForSeconds and RotateUntil are handed back to callers to start
 * themselves, and they only spin the image without showing or hiding it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour
{
    [SerializeField] private Image loadingImg;
    Coroutine rotateCoroutine;
    private bool isRotating = false; // 회전 상태를 저장하는 변수
    public IEnumerator RotateForSeconds(float duration)
    {
        isRotating = true;
        float elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            // The angle scales with frame time, so a deltaTime of 0.016 turns the image -4.8
            // degrees that frame.
            loadingImg.transform.Rotate(0, 0, -300 * Time.deltaTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        isRotating = false;
    }

    //화살표가 그냥 회전함
    //이 함수의 인자로 화살표를 끄는(코루틴을 멈추는) 조건을 넘겨주면 됨.
    public IEnumerator RotateUntil(Func<bool> stop, float timeout)
    {
        isRotating = true;
        float elapsedTime = 0f;

        while (elapsedTime < timeout)
        {
            // The stop condition is checked before each frame's turn, and a null stop simply runs
            // until timeout.
            if (stop != null && stop())
                break;

            loadingImg.transform.Rotate(0, 0, -300 * Time.deltaTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        isRotating = false;
    }

    public void StartLoading()
    {
        // 화살표가 회전중임을 의미
        if (rotateCoroutine != null)
            return;

        loadingImg.gameObject.SetActive(true);
        rotateCoroutine = StartCoroutine(RotateImage());
    }

    public IEnumerator RotateImage()
    {
        isRotating = true;
        float elapsedTime = 0f;
        while (true)
        {
            loadingImg.transform.Rotate(0, 0, -300 * Time.deltaTime);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
    }
    public void StopLoading()
    {

        if (rotateCoroutine != null)
        {
            StopCoroutine(rotateCoroutine);
            rotateCoroutine = null;
        }
        loadingImg.gameObject.SetActive(false);
        loadingImg.transform.rotation = Quaternion.identity;
    }
}
