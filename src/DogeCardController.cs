/*
 * Makes a UI card draggable and shows a hover preview through the shared CardActivationManager.CM.
 * Hovering copies the card's sprite into the shared preview image and enlarges the card. Dragging
 * moves it under the placeholder, fades it and turns off its raycasts. Ending a drag restores
 * alpha, raycasts and size, snaps it back unless isDropCorrect is set, and returns it to the card
 * holder unless isDropDone is set. While IsCardDraging is true, hover events on every card are
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DogeCardController : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    private RectTransform _rectTransform;
    /// <summary>
    /// Read when the drag ends: if true, the card keeps its dropped position and the flag is
    /// cleared for the next drag.
    /// </summary>
    public bool isDropCorrect;
    /// <summary>
    /// When true, the card stays under its new parent and no longer grows on hover.
    /// </summary>
    public bool isDropDone;
    CanvasGroup _canvasGroup;
    Vector2 _startPos;
    Vector2 _startSize;

    bool _isDraging = false;

    Image _cardImage; 

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _canvasGroup = GetComponent<CanvasGroup>();
        // Captured once so restores go back to the original size. For example, 100x140 grows to
        // 130x182 on hover and resets to 100x140.
        _startSize = _rectTransform.sizeDelta;
        _cardImage = GetComponent<Image>();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        CardActivationManager.CM.IsCardDraging = true;
        CardActivationManager.CM.activeCardInfo.enabled = false;
        _isDraging = true;
        // Lets drop targets under the card receive pointer events during the drag.
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.alpha = 0.6f;
        _startPos = _rectTransform.anchoredPosition;
        transform.parent = CardActivationManager.CM.activeCardPlaceholder;


    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isDropCorrect == false)
        {
            // A drag that was not accepted returns the card to where it started.
            _rectTransform.anchoredPosition = _startPos;
        }
        else
        {
            isDropCorrect = false;
        }
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.alpha = 1f;
        _isDraging = false;
        _rectTransform.sizeDelta = _startSize;
        CardActivationManager.CM.IsCardDraging = false;

        if (isDropDone == false)
        {
            transform.parent = CardActivationManager.CM.cardHolder;
        }




    }

    public void OnDrag(PointerEventData eventData)
    {
        // Adds the pointer's per-frame movement straight to the anchored position.
        _rectTransform.anchoredPosition += eventData.delta;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(CardActivationManager.CM.IsCardDraging == true)
        {
            return;
        }
        CardActivationManager.CM.activeCardInfo.enabled = true;
        CardActivationManager.CM.activeCardInfo.sprite = _cardImage.sprite;
        if (isDropDone == false)
        {
            // Grows from the current size, and exit resets to _startSize.
            _rectTransform.sizeDelta *= 1.3f;

        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (CardActivationManager.CM.IsCardDraging == true)
        {
            return;
        }
        if (_isDraging == false)
        {
            _rectTransform.sizeDelta = _startSize;

        }
        CardActivationManager.CM.activeCardInfo.enabled = false;
    }
}
