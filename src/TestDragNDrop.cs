/*
 * Lets a UI element be dragged by the pointer and sends it back to its starting anchored position
 * unless a drop target set IsDropCorrect during the drag. While dragging, it is faded and lets
 * raycasts pass through so the target beneath can receive OnDrop. A correct drop clears the flag
 * for the next drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestDragNDrop : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    
    public bool IsDropCorrect;

    private Vector2 _startPos;
    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        _startPos = rectTransform.anchoredPosition;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = .6f;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
        
        if (!IsDropCorrect)
        {
            rectTransform.anchoredPosition = _startPos;
            return;
        }

        IsDropCorrect = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        rectTransform.anchoredPosition += eventData.delta;
    }
}
