/*
 * Passes drag and scroll-wheel events received on this object on to a separately assigned
 * ScrollRect, so it scrolls as if it had been touched directly. Only the wheel path checks for a
 * missing ScrollRect, and it raises ScrollEvent after forwarding. The drag handlers rely on
 * SetScrollRect or the Inspector having assigned one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
	public ScrollRect scrollRect;

	//이벤트 추가========================================
	public event System.Action ScrollEvent;

    public void SetScrollRect(ScrollRect scrollRect)
    {
		this.scrollRect = scrollRect;
    }

	public void OnBeginDrag(PointerEventData eventData)
	{
		scrollRect.OnBeginDrag(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		scrollRect.OnDrag(eventData);
    }

	public void OnEndDrag(PointerEventData eventData)
	{
		scrollRect.OnEndDrag(eventData);
	}

	//이벤트 추가========================================
	public void OnScroll(PointerEventData eventData)
	{
		if(scrollRect != null)
        {
			scrollRect.OnScroll(eventData);
			ScrollEvent?.Invoke();
		}
	}
}
