using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 포커스 가능한 버튼/패널에 붙는 포커스 이벤트.
/// - 아케이드/키보드 이동: 페이지가 OnFocusEnter()/OnFocusExit()를 직접 호출
/// - 마우스 호버: IPointerEnterHandler/IPointerExitHandler가 같은 함수를 호출
/// OnFocusEntered는 하이라이트를 켜기 전에 발생한다.
/// (페이지 핸들러가 AllFocusOff()로 모든 포커스를 끈 뒤, 이 버튼의 하이라이트만 다시 켜진다)
/// </summary>
public class ButtonEvent : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Focus highlight (child/overlay Image)")]
    [SerializeField] private GameObject focusImage;

    public event Action<ButtonEvent> OnFocusEntered;
    public event Action<ButtonEvent> OnFocusExited;

    private bool isFocused;
    // 핸들러 안에서 같은 버튼을 다시 호출할 때 같은 이벤트의 재발생(무한 반복) 방지
    private bool isRaisingEnter;
    private bool isRaisingExit;

    private void Awake()
    {
        SetHighlight(isFocused);
    }

    public void OnFocusEnter()
    {
        if (!isRaisingEnter)
        {
            isRaisingEnter = true;
            try
            {
                OnFocusEntered?.Invoke(this);
            }
            finally
            {
                isRaisingEnter = false;
            }
        }

        isFocused = true;
        SetHighlight(true);
    }

    public void OnFocusExit()
    {
        if (!isRaisingExit)
        {
            isRaisingExit = true;
            try
            {
                OnFocusExited?.Invoke(this);
            }
            finally
            {
                isRaisingExit = false;
            }
        }

        isFocused = false;
        SetHighlight(false);
    }

    // 마우스 호버 → 포커스
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnFocusEnter();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnFocusExit();
    }

    private void SetHighlight(bool isOn)
    {
        if (focusImage != null && focusImage != gameObject)
        {
            focusImage.SetActive(isOn);
        }
    }
}
