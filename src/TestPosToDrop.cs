/*
 * Acts as a drop target: it snaps the dragged element to its own anchored position and marks the
 * drop correct, so TestDragNDrop keeps the element there.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TestPosToDrop : MonoBehaviour, IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag != null)
        {
            eventData.pointerDrag.GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
            eventData.pointerDrag.GetComponent<TestDragNDrop>().IsDropCorrect = true;
        }
    }
}
