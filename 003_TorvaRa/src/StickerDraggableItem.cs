using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A sticker placed on the photo being edited; dragging moves it over the photo.
/// </summary>
public class StickerDraggableItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private ManagedImage stickerImage;

    public Camera uiCamera;

    /// <summary>
    /// Order in which the sticker was placed on the photo.
    /// </summary>
    public new int tag;

    public StickerItem Sticker { get; private set; }

    public void SetSticker(StickerItem sticker)
    {
        Sticker = sticker;
        if (stickerImage != null)
        {
            stickerImage.SetSprite(ManagedSprite.GetParameterWrapper(sticker));
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The dragged sticker is drawn over the others.
        transform.SetAsLastSibling();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (uiCamera == null)
        {
            return;
        }

        float depth = transform.position.z - uiCamera.transform.position.z;
        Vector3 world = uiCamera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, depth));
        transform.position = new Vector3(world.x, world.y, transform.position.z);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
