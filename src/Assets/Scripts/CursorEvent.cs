using UnityEngine;

/// <summary>
/// 커서(샷 포인트) 오브젝트 관리. 페이지가 열릴 때 커서를 그 페이지의 Canvas 안 맨 위로 넣고,
/// 페이지가 닫힐 때 원래 부모로 돌려 놓는다. (NoticePanel.NoticeInput / NoticeParentInit 과 같은 방식)
/// </summary>
public class CursorEvent : MonoBehaviour
{
    public static CursorEvent Instance;

    [SerializeField] private GameObject cursor;

    // 커서가 원래 들어있던 부모 (CursorParentInit 때 돌아갈 곳)
    private Transform homeParent;

    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (cursor == null)
        {
            cursor = gameObject;
        }
        homeParent = cursor.transform.parent;
    }

    /// <summary>
    /// 커서를 Canvas 안으로 집어 넣을 때 사용 (다른 UI 위에 그려지도록 마지막 자식으로)
    /// </summary>
    /// <param name="canvas"></param>
    public void CursorInput(Canvas canvas)
    {
        if (canvas == null || cursor == null)
        {
            Debug.LogWarning("[CursorEvent] CursorInput: canvas or cursor is missing");
            return;
        }

        cursor.transform.SetParent(canvas.transform);
        cursor.transform.SetAsLastSibling();
        cursor.transform.localScale = Vector3.one;
    }

    public void CursorParentInit()
    {
        if (cursor == null)
        {
            Debug.LogWarning("[CursorEvent] CursorParentInit: cursor is missing");
            return;
        }

        cursor.transform.SetParent(homeParent);
    }
}
