/*
 * Stores the latest UI drag delta, clamped to -1..1 on each axis; nothing here resets it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MobileDragForCameraController : MonoBehaviour, IDragHandler
{
    public Vector2 TouchDragMovement = Vector2.zero;

    public void OnDrag(PointerEventData eventData)
    {
        TouchDragMovement.x = Mathf.Clamp(eventData.delta.x, -1f, 1f);
        TouchDragMovement.y = Mathf.Clamp(eventData.delta.y, -1f, 1f);
    }
}
