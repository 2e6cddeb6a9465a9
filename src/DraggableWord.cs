/*
 * Lets a UI word tile be dragged with the pointer and later returned to its starting spot. During
 * a drag the tile moves onto the root canvas, is drawn on top, turns semi-transparent and stops
 * blocking raycasts. On release it rejoins its original parent wherever it was dropped, and
 * ReturnToHome also restores the recorded anchored position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class DraggableWord : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private RectTransform rectTransform;
    private Canvas rootCanvas;
    private CanvasGroup canvasGroup; 

    /// <summary>
    /// This is recorded in Start, so it reflects the position and parent the tile had on its first
    /// frame.
    /// </summary>
    private Vector2 homePosition;
    private Transform homeParent; // 初期の親を記録する

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        rootCanvas = GetComponentInParent<Canvas>();
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    void Start()
    {
        homePosition = rectTransform.anchoredPosition;
        homeParent = transform.parent;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        transform.SetParent(rootCanvas.transform);
        transform.SetAsLastSibling();
        // The tile stops catching pointer raycasts so that whatever lies under the cursor can
        // receive the drop.
        canvasGroup.blocksRaycasts = false;
        canvasGroup.alpha = 0.6f;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Pointer delta is in screen pixels, and dividing by the canvas scale factor converts it
        // to canvas units. For example, a 20-pixel move at scale 2 shifts the tile by 10.
        rectTransform.anchoredPosition += eventData.delta / rootCanvas.scaleFactor;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // まずは親を元の場所に戻す（これが重要）
        transform.SetParent(homeParent);

        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;
    }

    public void ReturnToHome()
    {
        // The parent is restored before the anchored position because anchoredPosition is relative
        // to the parent.
        transform.SetParent(homeParent);
        rectTransform.anchoredPosition = homePosition;
    }
}
