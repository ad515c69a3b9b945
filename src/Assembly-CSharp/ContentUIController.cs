/*
 * Shows download progress and install results by listening to ContentEvents. Awake looks up three
 * text labels by object name and a DataDisplay in the scene, then subscribes, and OnDestroy
 * unsubscribes. Any label or display that was not found stays null and is skipped by the handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContentUIController : MonoBehaviour
{
    private TextMeshProUGUI downloadCountText;
    private TextMeshProUGUI downloadStatusText;
    private TextMeshProUGUI downloadPercentText;
    
    private DataDisplay dataDisplay;
    private CommandPostPage commandPostPage;

    void Awake()
    {
        downloadCountText = GameObject.Find("DownloadCountText")?.GetComponent<TextMeshProUGUI>();
        downloadStatusText = GameObject.Find("DownloadStatusText")?.GetComponent<TextMeshProUGUI>();
        downloadPercentText = GameObject.Find("DownloadPercentText")?.GetComponent<TextMeshProUGUI>();
        
        dataDisplay = FindObjectOfType<DataDisplay>();
        commandPostPage = FindObjectOfType<CommandPostPage>();

        ContentEvents.DownloadProgressChanged += OnDownloadProgressChanged;
        ContentEvents.ContentUpdated += OnContentUpdated;
    }

    void OnDestroy()
    {
        ContentEvents.DownloadProgressChanged -= OnDownloadProgressChanged;
        ContentEvents.ContentUpdated -= OnContentUpdated;
    }

    private void OnDownloadProgressChanged(float pct)
    {
        if (downloadPercentText != null)
        {
            // The fraction is scaled and rounded to a whole number: 0.456 gives 45.6, shown as
            // "46%".
            downloadPercentText.text = $"{pct * 100:0}%";
        }
    }

    private void OnContentUpdated(ContentsDataManager.ContentsInfo info)
    {
        if (downloadCountText != null)
        {
            // The content name goes into the count label, and DataDisplay gets a completion line
            // when both it and info exist.
            downloadCountText.text = info.contentName;
        }
        
        if (dataDisplay != null && info != null)
        {
            dataDisplay.AddData($"{info.contentName} 설치 완료!");
        }
    }
}
