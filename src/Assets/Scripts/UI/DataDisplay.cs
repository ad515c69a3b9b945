using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DataDisplay : MonoBehaviour
{
    [Header("Notification Entry")]
    [Tooltip("알림 목록에 붙일 하나의 표시용 프리팹 (TextMeshProUGUI가 붙어 있어야 함)")]
    [SerializeField] GameObject entryPrefab;

    [Header("Scroll Content Root")]
    [Tooltip("ScrollRect.content 역할을 하는 RectTransform")]
    [SerializeField] RectTransform contentRoot;

    // 현재 붙어 있는 항목들을 추적
    readonly List<GameObject> entries = new();

    /// <summary>
    /// 알림 리스트에 새 항목 추가
    /// </summary>
    public void AddData(string message)
    {
        // 항목 프리팹 인스턴스 생성 & content 아래에 부착
        GameObject go = Instantiate(entryPrefab, contentRoot);

        // 프리팹 하위의 TMP_Text 컴포넌트를 찾아서 메시지 설정
        TMP_Text txt = go.GetComponentInChildren<TMP_Text>();
        // A prefab without TMP_Text is still added and tracked, just left with its default text.
        if (txt != null)
        {
            // 폰트 크기와 텍스트 적용
            txt.fontSize = 30;
            txt.text = message;
        }
        else
        {
            Debug.LogWarning("Entry prefab에 TMP_Text 컴포넌트가 없습니다.");
        }

        // 목록에 추가
        entries.Add(go);
    }

    /// <summary>
    /// 리스트 전체 비우기 (필요시 버튼 등에 연결)
    /// </summary>
    public void ClearData()
    {
        // Destroy takes effect at frame end, so the objects linger until then; the list empties at
        // once.
        foreach (var go in entries)
            Destroy(go);

        entries.Clear();
    }
}
