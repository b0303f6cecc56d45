/*
 * A drop target that keeps one static instance across scene loads and snaps any card dropped on it
 * into its own centre, flagging the card's controller as dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardActivationManager : MonoBehaviour, IDropHandler
{
    public static CardActivationManager CM;

    public bool IsCardDraging;
    public Transform activeCardPlaceholder;
    public Transform cardHolder;

    public Image activeCardInfo;

    void Awake()
    {
        // The earlier instance stays CM; a newer one removes its own object.
        if (CM != null)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            CM = this;
        }
        
        // Keeps the surviving instance alive through scene loads, so CM stays valid after a scene
        // change.
        DontDestroyOnLoad(this);
    }

    public void OnDrop(PointerEventData eventData)
    {
        // pointerDrag is null when the drop did not start as a drag. The dragged object must have
        // both a RectTransform and a DogeCardController, or the GetComponent calls below throw.
        if (eventData.pointerDrag != null)
        {
            // Reparents the card under this drop zone and zeroes its anchored position. Anchors
            // and pivot are then set to the centre, so the card sits at the zone's middle.
            eventData.pointerDrag.transform.parent = this.transform;
            eventData.pointerDrag.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            // Both flags are set together on every accepted drop.
            eventData.pointerDrag.GetComponent<DogeCardController>().isDropCorrect = true;
            eventData.pointerDrag.GetComponent<DogeCardController>().isDropDone = true;
            eventData.pointerDrag.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            eventData.pointerDrag.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            eventData.pointerDrag.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            
        }
    }
}
