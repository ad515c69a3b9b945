using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectOutsideScroll : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private ScrollRect scrollRect;
    private bool isMouseOverScrollRect; // 마우스가 스크롤뷰 위에 있는지 여부를 저장하는 변수
    private float scrollSpeed = 0.1f;
    public event Action OutsideScroll;

    private void Update()
    {
        // Mouse ScrollWheel 입력 값과 마우스가 스크롤뷰 위에 있는지 여부 확인
        if (scrollRect != null && scrollRect.content != null && Input.GetAxis("Mouse ScrollWheel") != 0f && !isMouseOverScrollRect && !Global.Instance.commandPostNoticePanelOn && Global.Instance.gameState == Global.GAMESTATE.CommandPost)
        {
            // Mouse ScrollWheel 입력 값에 따라 스크롤 이동
            scrollRect.verticalNormalizedPosition += Input.GetAxis("Mouse ScrollWheel") * scrollSpeed;
            OutsideScroll?.Invoke();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isMouseOverScrollRect = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isMouseOverScrollRect = false;
    }
}
