/*
 * Singleton loading screen with two layouts: a progress layout (background, text, fill bar and
 * side bars) and a content-update layout that shows only one image. SetActiveAndText switches to
 * the progress layout through the main-thread dispatcher, so worker threads can call it.
 * ContentsLoading switches directly, so it must run on Unity's main thread. The bar's fill comes
 * from UpdateProgress or from the StartLoadingProgress coroutine.
 */
using PimDeWitte.UnityMainThreadDispatcher;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingTemp : MonoBehaviour
{
    public static LoadingTemp Instance;
    [SerializeField] private Text loadingtext;
    [SerializeField] private Image loadingImg; //진행바 이미지
    [SerializeField] private Image loadingBgImg; // 백그라운드 이미지
    [SerializeField] private Image contentsLoadingImg; //업데이트로 인한 로딩
    [SerializeField] private GameObject[] sideBars;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        // This also runs for the instance that is kept, so the screen starts hidden until one of
        // the show methods is called.
        this.gameObject.SetActive(false);
    }
    public void UpdateProgress(float progress)
    {
        if (loadingtext != null)
        {
            loadingImg.fillAmount = Mathf.Clamp01(progress);
        }
    }

    public void SetActiveAndText(bool OnOff, string value = "")
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            this.gameObject.transform.position = Vector2.zero;
            this.gameObject.SetActive(OnOff);
            contentsLoadingImg.gameObject.SetActive(false);
            loadingBgImg.gameObject.SetActive(true);
            loadingtext.gameObject.SetActive(true);
            loadingImg.gameObject.SetActive(true);
            for (int i = 0; i < sideBars.Length; i++)
            {
                sideBars[i].SetActive(true);
            }

            // An empty value leaves the previous text in place.
            if (value != "")
            {
                loadingtext.text = value;
            }
        });

    }
    public IEnumerator StartLoadingProgress(float startValue, float endValue, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // 지난 시간 + Time.deltaTime만큼 더해줌 - 이렇게 해야 0~1의 비율을 유지할 수 있음
            elapsed += Time.deltaTime;

            float progress = Mathf.Clamp01(elapsed / duration);
            // Example: with start 0.2, end 1 and duration 2, progress is 0.5 after 1 second and
            // the fill is 0.6. A duration of zero or less skips the loop and leaves the fill
            // unchanged.
            loadingImg.fillAmount = Mathf.Lerp(startValue, endValue, progress);
            yield return null;
        }
    }
    public void ContentsLoading()
    {
        this.gameObject.SetActive(true);
        this.gameObject.transform.position = Vector2.zero;
        contentsLoadingImg.gameObject.SetActive(true);
        loadingBgImg.gameObject.SetActive(false);
        loadingtext.gameObject.SetActive(false);
        loadingImg.gameObject.SetActive(false);
        for (int i = 0; i < sideBars.Length; i++)
        {
            sideBars[i].SetActive(false);
        }
    }
}
