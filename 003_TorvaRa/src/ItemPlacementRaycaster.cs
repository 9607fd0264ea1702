/*
 * While exactly one touch is held (mouse button 0 in the editor), with no kitty drag, no camera
 * pan and the pointer off the UI, raycasts into furniture and tells ItemPlacement when the touched
 * item changes; releasing or blocking input ends the touch.
 */
using UnityEngine;

public class ItemPlacementRaycaster : MonoBehaviour 
{
	private FurnitureItem hitTarget;

	private void Update()
	{
		bool isMouseButtonPressed = Application.isEditor ? Input.GetMouseButton(0) : Input.touchCount == 1;

        // Any failed condition, including a pan or drag starting, ends the current touch below.
        if (isMouseButtonPressed && DragKitty.ActiveDrag == null && !MasterCamera.Instance.PanningActive && !InputHelper.IsPointerOverUIObject())
		{
			Vector3 touchDownPos = Application.isEditor ? Input.mousePosition : (Vector3)Input.GetTouch(0).position; 
			Ray testRay = Camera.main.ScreenPointToRay(touchDownPos);
			RaycastHit hit = new RaycastHit();
            // Hits only the float collider and Kitty layers within 1000 units; a miss keeps the
            // previous target.
            if (Physics.Raycast(testRay, out hit, 1000, 1 << LayerMask.NameToLayer(Utils.LayerMasks.FloatCollider) | 1 << LayerMask.NameToLayer(Utils.LayerMasks.Kitty)))
            {
				var item = hit.collider.GetComponentInParent<FurnitureItem>();
				if (item != null)
				{
					if (item != hitTarget)
                    {
						// The previous item's touch is ended before the new one starts.
						if(hitTarget != null)
							ItemPlacement.Instance.EditTouchExited();
						ItemPlacement.Instance.EditTouchStarted(item);
                    }
                    hitTarget = item;
                }        
            }
		}
		else if( hitTarget != null)
		{
			ItemPlacement.Instance.EditTouchExited();
			hitTarget = null;
		}
	}
}
