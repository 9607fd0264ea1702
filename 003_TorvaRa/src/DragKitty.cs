using UnityEngine;

/// <summary>
/// Lets the player pick a cat up and drop it on furniture or the ground. ActiveDrag is the cat
/// being dragged, if any.
/// </summary>
public class DragKitty : MonoBehaviour
{
    public static DragKitty ActiveDrag { get; private set; }

    private KittyController kittyController;
    private Vector2 lastTouch;

    private void Awake()
    {
        kittyController = GetComponent<KittyController>();
    }

    public KittyController Kitty { get { return kittyController; } }

    /// <summary>
    /// A single finger moving off the cat picks it up; the cat follows the finger over the ground
    /// and is dropped on the furniture under it, or on the ground, when the finger lifts.
    /// </summary>
    private void Update()
    {
        bool isTouching = Input.touchCount == 1;
        if (isTouching && ActiveDrag == null && !MasterCamera.Instance.LockKittyDrag && Input.GetTouch(0).phase == TouchPhase.Moved
            && UnderFinger<KittyController>(Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition, Utils.LayerMasks.Kitty) == kittyController)
        {
            BeginDrag();
        }

        if (ActiveDrag != this)
        {
            return;
        }

        if (isTouching)
        {
            lastTouch = Input.GetTouch(0).position;
            Ray ray = Camera.main.ScreenPointToRay(lastTouch);
            float distance;
            if (new Plane(Vector3.up, transform.position).Raycast(ray, out distance))
            {
                transform.position = ray.origin + ray.direction * distance;
            }
            return;
        }

        EndDrag();
        kittyController.DropProp(UnderFinger<FurnitureItem>(lastTouch, Utils.LayerMasks.FloatCollider));
        // A drop that was not taken by furniture, a treat or a celebration lands on the ground.
        if (kittyController.CurrentAction == KittyController.CurrentActions.Dragging)
        {
            kittyController.DropGroundBegin();
        }
    }

    private static T UnderFinger<T>(Vector2 position, string layer) where T : Component
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(position);
        return Physics.Raycast(ray, out hit, 1000, 1 << LayerMask.NameToLayer(layer)) ? hit.collider.GetComponentInParent<T>() : null;
    }

    public void BeginDrag()
    {
        if (!enabled)
        {
            return;
        }

        ActiveDrag = this;
        kittyController.PickUp();
    }

    public void EndDrag()
    {
        if (ActiveDrag == this)
        {
            ActiveDrag = null;
        }
    }

    private void OnDisable()
    {
        EndDrag();
    }
}
