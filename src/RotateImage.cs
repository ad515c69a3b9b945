/*
 * Spins a transform clockwise at 300 degrees per second while enabled; disabling stops the
 * coroutine, and enabling again starts a new one.
 */
using System.Collections;
using UnityEngine;

public class RotateImage : MonoBehaviour
{
    [SerializeField] private Transform image;
    float ft;//StartRotate 코루틴에서 쓰고있음
    private void OnEnable()
    {
        StartCoroutine(StartRotate());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }
    private IEnumerator StartRotate()
    {
        while (true)
        {
            image.Rotate(0, 0, -300 * Time.deltaTime);
            ft += Time.deltaTime;
            yield return null;
        }
    }
}
