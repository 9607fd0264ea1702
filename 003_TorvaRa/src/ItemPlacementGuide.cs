/*
 * Guides the placement of one furniture item: a box scaled to the item's buffer footprint counts
 * overlaps with other furniture buffers, turns green, red or light blue each frame, and enables or
 * disables finalising on its placement canvas. Configure must run first; it records the item and
 * mode, sizes the box and, for a purchase, searches for a free starting spot around the current
 * room's centre. Awake caches that centre and the room size from HouseController. ClampBounds and
 * the start-position search move the item and then read this guide's collider bounds. Trigger
 * enter and exit raise and lower a shared collision count under matching mode rules.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemPlacementGuide : MonoBehaviour
{
    /// <summary>
    /// Purchase is set when Configure is called with placingItem true, Edit otherwise.
    /// </summary>
    public enum PlacementMode { Purchase, Edit }

	public Transform InteractionPoint
	{
		get
        {
            return interactionPoint;
        }
	}
	public BoxCollider BoxCollider
	{
		get
        {
            return boxCollider;
        }
	}
	public FurniturePlacementCanvas FurniturePlacementCanvas
    {
		get
        {
            return furniturePlacementCanvas;
        }
    }
    public FurnitureItem Item
	{
		get
        {
            return item;
        }
	}
	public bool IsValid
	{
		get	{ return isValid; }
	}
	public Vector3 FurnitureStartPosition
	{
		get { return furnitureStartPosition; }
	}
	public Vector3 FurnitureStartRotation
	{
		get { return furnitureStartRotation; }
	}
	public PlacementMode ItemPlacementMode
	{
		get { return itemPlacementMode; }
		// Setting the mode also refreshes the Move to Storage button, which is shown only in Edit
		// mode and never when alwaysHideMoveToStorage is set.
		set
        {
            itemPlacementMode = value;
			furniturePlacementCanvas.ShowMoveToStorage(itemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
		}
	}

    private Material mat;
    /// <summary>
    /// Number of overlapping furniture buffers that count under the mode rules in the trigger
    /// handlers; any value above zero makes the guide invalid.
    /// </summary>
    private int collisionCount;
    /// <summary>
    /// When false and there are no collisions, Update shows light blue and does not touch the
    /// finalise button.
    /// </summary>
    private bool selectedItem = true;
    private bool isValid = true;

    private Transform interactionPoint;
	private BoxCollider boxCollider;
	[SerializeField]
	private FurniturePlacementCanvas furniturePlacementCanvas;
	/// <summary>
	/// Room centre rounded to whole units at ground height; the start search offsets from it.
	/// </summary>
	private Vector3 roomCenter;
	/// <summary>
	/// Origin of the fallback grid scan in FindStartingPosition.
	/// </summary>
	private Vector3 roomPos;
	/// <summary>
	/// Rounded RoomSize.x and RoomSize.y, used only as the column and row counts of that scan.
	/// </summary>
	private int roomWidth;
	private int roomHeight;

	private FurnitureItem item;

	private Vector3 furnitureStartPosition;
	private Vector3 furnitureStartRotation;
    private bool alwaysHideMoveToStorage;

    private PlacementMode itemPlacementMode;

    /// <summary>
    /// Reads HouseController.Instance.CurrentRoom, so a current room must exist when the guide is
    /// created.
    /// </summary>
    private void Awake()
    {
		boxCollider = GetComponent<BoxCollider>();
        roomCenter = HouseController.Instance.CurrentRoom.GetBounds().center;
		// Rounding keeps whole-unit search offsets on whole-unit positions, e.g. a bounds centre
		// of (3.4, y, 7.6) becomes (3, ground, 8).
		roomCenter = new Vector3(Mathf.RoundToInt(roomCenter.x), HouseController.Instance.CurrentRoom.GroundHeight(), Mathf.RoundToInt(roomCenter.z));
		roomPos = HouseController.Instance.CurrentRoom.transform.position;
		roomWidth = Mathf.RoundToInt(HouseController.Instance.CurrentRoom.RoomSize.x);
		roomHeight = Mathf.RoundToInt(HouseController.Instance.CurrentRoom.RoomSize.y);
	}

    private void Start()
    {
        // Renderer.material gives this renderer its own material instance, so the colour changes
        // below affect only this guide.
        mat = GetComponent<Renderer>().material;
    }

    private void Update()
    {
        // Collisions outrank selection: any overlap shows red even on a deselected guide.
        if (collisionCount == 0)
        {
            if (!selectedItem)
            {
                mat.color = new Color(0.53f, 0.81f, 0.98f, 1f);
                isValid = true;
                return;
            }

			// A purchase preview is drawn semi-transparent green (alpha 0.6); an edited item is
			// opaque green.
			if(itemPlacementMode == PlacementMode.Purchase)
            {
                mat.color = new Color(0f, 1f, 0f, 0.6f);
            } else
            {
                mat.color = new Color(0f, 1f, 0f, 1f);
            }

            isValid = true;
            furniturePlacementCanvas.EnableFinalise();
        }
        else
        {
            mat.color = new Color(1f, 0f, 0f, 1f);
            isValid = false;
            furniturePlacementCanvas.DisableFinalise();
        }
    }

    private void OnDrawGizmos()
    {
        // Skips drawing outside play mode, where HouseController and boxCollider are not set up.
        if (Application.isEditor && !Application.isPlaying) return;

        float ground = HouseController.Instance.CurrentRoom.GroundHeight();
        var color = Gizmos.color;

        // Same footprint corners and half-unit inward test points that IsClampNeeded checks, drawn
        // so the bounds test can be seen.
        Vector3 topRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.max.z);
        Vector3 topLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.max.z);
        Vector3 botLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.min.z);
        Vector3 botRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.min.z);

        Gizmos.DrawSphere(topRight, 0.2f);
        Gizmos.DrawSphere(topLeft,0.2f);
        Gizmos.DrawSphere(botLeft,0.2f);
        Gizmos.DrawSphere(botRight,0.2f);

        Gizmos.DrawSphere(topRight + new Vector3(-0.5f,0f,-0.5f),0.1f);
        Gizmos.DrawSphere(topLeft + new Vector3(0.5f,0f,-0.5f), 0.1f);
        Gizmos.DrawSphere(botLeft + new Vector3(0.5f,0f,0.5f),0.1f);
        Gizmos.DrawSphere(botRight + new Vector3(-0.5f,0f,0.5f),0.1f);

        //Rotation Point
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(InteractionPoint.position,0.1f);
        
        Gizmos.color = color;
    }

    /// <summary>
    /// A null prop returns immediately and leaves the guide unconfigured.
    /// </summary>
    public void Configure(FurnitureItem prop, bool placingItem = true, bool hideSwapRoomAndRemoveItem = false,
        bool alwaysHideMoveToStorage = false)
	{
		if(prop == null)
        {
            return;
        }

        this.alwaysHideMoveToStorage = alwaysHideMoveToStorage;
        // Goes through the property, which calls the canvas, so furniturePlacementCanvas must
        // already be assigned in the inspector.
        ItemPlacementMode = placingItem ? PlacementMode.Purchase : PlacementMode.Edit;

        item = prop;
        // Captured before FindStartingPosition moves the item, so these hold where the item was
        // when Configure was called.
        furnitureStartPosition = item.transform.position;
        furnitureStartRotation = item.transform.eulerAngles;
        selectedItem = placingItem;
		// Created at the scene root; SetInteractionParentIE parents it to this guide a frame
		// later.
		interactionPoint = new GameObject("InteractionPoint").transform;
		// Detached from the guide, so the canvas does not take the scale set below and has to be
		// destroyed on its own, as CleanUpSelf does.
		furniturePlacementCanvas.transform.parent = null;

		if (!placingItem)
		{
			HideCanvas();
		}

		// Only x and z follow the item's buffer size; the height stays 1.
		transform.localScale = new Vector3(prop.FurnitureBuffer.size.x, 1, prop.FurnitureBuffer.size.z);
        transform.localPosition = new Vector3(0, 0.01f, 1);
		transform.localEulerAngles = Vector3.zero;

		furniturePlacementCanvas.DisableSwapRoomAndRemoveItem(hideSwapRoomAndRemoveItem);

		if (placingItem)
		{
			// FindStartingPosition leaves the item at the position it returns; the value is passed
			// on only to aim the camera.
			Vector3 startPos = FindStartingPosition();
			HouseController.Instance.StartCoroutine(SetPlacementCamera(startPos));
		}
        furniturePlacementCanvas.ShowMoveToStorage(itemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
		// Pivot for Rotate, at the buffer centre rounded to whole units on x and z and at the
		// item's height.
		interactionPoint.position = new Vector3(Mathf.RoundToInt(prop.FurnitureBuffer.bounds.center.x), prop.transform.position.y, Mathf.RoundToInt(prop.FurnitureBuffer.bounds.center.z));
		StartCoroutine(SetInteractionParentIE(prop));
	}

	/// <summary>
	/// Waits in real time, so the delay ignores Time.timeScale, then acts only in an outside room
	/// with a furniture placement node: the follow object goes 4 units towards -z from the start
	/// spot and is pulled back into the node's bounds with ClosestPoint.
	/// </summary>
	IEnumerator SetPlacementCamera(Vector3 pos, float delay = 0.1f)
	{
		yield return new WaitForSecondsRealtime(delay);

		var camFollowObject = MasterCamera.Instance.CamFollowObject;

		if (camFollowObject != null)
		{
			var room = HouseController.Instance.CurrentRoom;
			if (room == null)
			{
				yield break;
			}
			var furnitureNode = room.RoomFurniturePlacementNode;
			if (furnitureNode != null && room.IsOutsideRoom)
			{
				camFollowObject.localPosition = pos + (new Vector3(0, 0, -4));
				camFollowObject.position = furnitureNode.Bounds.ClosestPoint(camFollowObject.position);
			}
		}
	}

	/// <summary>
	/// Moves the item to roomCenter + direction and returns true when that spot is blocked by
	/// another guide, or, with clampCheck, also when the footprint leaves the room grid.
	/// </summary>
	private bool CheckRoomPositionWithDirection(Vector3 direction, bool clampCheck = false)
	{
		item.transform.position = roomCenter + direction;
		var roomFree = CheckForFurnitureCollision();

		if (clampCheck)
		{
			if (CheckForFurnitureCollision() || IsClampNeeded())
			{
                return true;
			}
		}
		return roomFree;
	}

	/// <summary>
	/// Tries the room centre, then rings for i = 1 to distanceFromCenter - 1 (1 to 3 by default) in
	/// the order +x, -x, +z, -z, (+x,+z), (-x,-z), (-x,+z), (+x,-z), then a grid scan, and finally
	/// falls back to the centre. The item is left at whichever spot is returned.
	/// </summary>
	private Vector3 FindStartingPosition(int distanceFromCenter = 4)
	{
        item.transform.position = roomCenter;
        var isRoomFree = !CheckForFurnitureCollision();

		// The centre is accepted on the overlap test alone, without a bounds check.
		if (isRoomFree)
		{
			return item.transform.position;
		}
		else
		{
			for (int i = 1; i < distanceFromCenter; i++)
			{
                item.transform.position = roomCenter;
				item.transform.position += new Vector3(i, 0, 0);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(-i, 0, 0);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(0, 0, i);
                if (!CheckForFurnitureCollision())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(0, 0, -i);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(i, 0, i);
                if (!CheckForFurnitureCollision())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(-i, 0, -i);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(-i, 0, i);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
				{
                    return item.transform.position;
				}

                item.transform.position = roomCenter;
                item.transform.position += new Vector3(i, 0, -i);
                if (!CheckForFurnitureCollision() && !IsClampNeeded())
				{
                    return item.transform.position;
				}
            }

			// Walks roomHeight rows and roomWidth columns towards -x and -z from roomPos; with
			// width 3 and height 2 the order is roomPos plus (0,0,0), (-1,0,0), (-2,0,0),
			// (0,0,-1), (-1,0,-1), (-2,0,-1).
			for (int i = 0; i < roomHeight; i++)
			{
				for (int j = 0; j < roomWidth; j++)
				{
                    item.transform.position = roomPos;
                    item.transform.position += new Vector3(-j, 0, -i);
                    if (!CheckForFurnitureCollision() && !IsClampNeeded())
					{
                        return item.transform.position;
					}
				}
			}
			// Reached only when every candidate failed; the centre is returned even though it is
			// occupied.
			item.transform.position = roomCenter;
			return item.transform.position;
		}
	}

	/// <summary>
	/// Tests bounding-box overlap directly against every other registered guide, so it does not
	/// depend on collisionCount or trigger events; the loop variable here is a guide, not the item
	/// field.
	/// </summary>
	private bool CheckForFurnitureCollision()
	{
        bool result = false;

		foreach (var item in ItemPlacement.Instance.PlacementGuides)
		{
			if (item == this)
				continue;

            if (boxCollider.bounds.Intersects(item.BoxCollider.bounds))
                result = true;
        }

        return result;
	}

	private void HideCanvas()
    {
        furniturePlacementCanvas.gameObject.SetActive(false);
    }

	public void ShowCanvas()
	{	
		furniturePlacementCanvas.gameObject.SetActive(true);
		furniturePlacementCanvas.ShowMoveToStorage(ItemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
    }
 
    public void SelectItem()
    {
        selectedItem = true;
		furniturePlacementCanvas.gameObject.SetActive(true);
		furniturePlacementCanvas.ShowMoveToStorage(ItemPlacementMode == PlacementMode.Edit && !alwaysHideMoveToStorage);
    }

    /// <summary>
    /// Hides the canvas; with no collisions Update then draws the guide light blue.
    /// </summary>
    public void DeselectItem()
    {
        selectedItem = false;
        furniturePlacementCanvas.gameObject.SetActive(false);
    }

	public void Rotate(bool rotateClockwise = false)
	{
		// A true argument turns +90 degrees about world up, which in Unity is clockwise seen from
		// above.
		float rotDir = rotateClockwise ? 90f : -90f;
		item.transform.RotateAround(interactionPoint.position, Vector3.up, rotDir);
		// A quarter turn swaps the footprint's width and depth, so the item may now stick out of
		// the room.
		ClampBounds(item.transform);
    }

	private IEnumerator SetInteractionParentIE(FurnitureItem prop)
	{
		// Parenting waits until the end of the frame; worldPositionStays keeps the pivot where
		// Configure put it.
		yield return new WaitForEndOfFrame();

		interactionPoint.SetParent(transform, true);

        // Child of the guide at the buffer centre, given to the canvas as the object it follows.
        Transform followTarget = new GameObject("FollowTarget").transform;
        followTarget.SetParent(transform);
        followTarget.position = prop.FurnitureBuffer.bounds.center;
		furniturePlacementCanvas.followObject = followTarget;
	}

	/// <summary>
	/// Steps the item towards the room centre until its footprint fits. Each axis steps +1, -1 or 0
	/// depending on which side of the centre the guide's bounds centre lies. The x, z and diagonal
	/// directions are each tried from the same start, and the fewest steps wins.
	/// </summary>
	public void ClampBounds(Transform item)
	{
        ItemPlacement.Instance.FurnitureChanged();
		var boundCenter = boxCollider.bounds.center;

		int xStep = 0;
		if (boundCenter.x < roomCenter.x)
		{
			xStep = 1;
		}
		else if (boundCenter.x > roomCenter.x)
		{
			xStep = -1;
		}

		int zStep = 0;
		if (boundCenter.z < roomCenter.z)
		{
			zStep = 1;
		}
		else if (boundCenter.z > roomCenter.z)
		{
			zStep = -1;
		}

		// Each test puts the item back where it started, so all three measure from the same place.
		var xStepResult = TestStepsToClamp(item, xStep, 0);
		var zStepResult = TestStepsToClamp(item, 0, zStep);
		var xAndZStepResult = TestStepsToClamp(item, xStep, zStep);

		var lowestStepResult = xAndZStepResult;

		// With <= a tie goes to the later test, so x beats z and z beats the diagonal; e.g. x 2, z
		// 3, diagonal 2 picks x.
		if (zStepResult.steps <= lowestStepResult.steps)
		{
            lowestStepResult = zStepResult;
		}

		if (xStepResult.steps <= lowestStepResult.steps)
		{
            lowestStepResult = xStepResult;
		}

        // The winning position is rounded to whole units on every axis.
        item.transform.position = new Vector3(Mathf.RoundToInt(lowestStepResult.finalPos.x), Mathf.RoundToInt(lowestStepResult.finalPos.y), Mathf.RoundToInt(lowestStepResult.finalPos.z));

        ItemPlacement.Instance.FurnitureChanged();
    }

	//Clamp bounds uses the Furniture collider, but the bounds changes when item rotates, so changing back suddenly will just clamp to a different position.
	//Rather than cause jarring shifts to the furniture, Rather if the item is dragged or on startup change the position, check if out of bounds, and clamp if necessary.
	private bool IsClampNeeded()
	{
        float ground = HouseController.Instance.CurrentRoom.GroundHeight();
		Vector3 topRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.max.z);
		Vector3 topLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.max.z);
		Vector3 botLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.min.z);
		Vector3 botRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.min.z);

		var roomCollider = HouseController.Instance.CurrentRoom.Grid.GetComponent<Collider>();

		bool topRightIsInside = IsInside(roomCollider, topRight + new Vector3(-0.5f, 0f, -0.5f));
		bool topLeftIsInside = IsInside(roomCollider, topLeft + new Vector3(0.5f, 0f, -0.5f));
		bool botLeftIsInside = IsInside(roomCollider, botLeft + new Vector3(0.5f, 0f, 0.5f));
		bool botRightIsInside = IsInside(roomCollider, botRight + new Vector3(-0.5f, 0f, 0.5f));

        return !(topRightIsInside && topLeftIsInside && botLeftIsInside && botRightIsInside);
    }

	/// <summary>
	/// Outcome of one clamp test: the position reached and the steps taken, 61 when the step limit
	/// stopped the loop.
	/// </summary>
	private struct ClampTestResult
	{
		public Vector3 finalPos;
		public int steps;

		public ClampTestResult(Vector3 finalPos, int steps)
        {
            this.finalPos = finalPos;
            this.steps = steps;
        }
        public override string ToString()
        {
            return "Steps: " + steps + ". Final Pos: " + finalPos;
        }
    }

    /// <summary>
    /// Snaps the item to the room's closest drag position, rounded, then moves it by (xStep, 0,
    /// zStep) until all four inset corners are over the room grid or 60 moves were made. It records
    /// that spot and restores the original position. Already inside gives 0 steps and the snapped
    /// spot; with both steps 0 and the footprint outside, it runs to 61 and returns the snapped
    /// spot.
    /// </summary>
    private ClampTestResult TestStepsToClamp(Transform item, int xStep, int zStep)
	{
		Collider roomCollider = HouseController.Instance.CurrentRoom.Grid.GetComponent<Collider>();
		var originalPos = item.position;

		Vector3 snapPos = HouseController.Instance.CurrentRoom.GetClosestDragPos(item.position);
		item.position = new Vector3(Mathf.RoundToInt(snapPos.x), Mathf.RoundToInt(snapPos.y), Mathf.RoundToInt(snapPos.z));

		float ground = HouseController.Instance.CurrentRoom.GroundHeight();
		Vector3 topRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.max.z);
		Vector3 topLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.max.z);
		Vector3 botLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.min.z);
		Vector3 botRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.min.z);
		Vector3 itemCenter = boxCollider.bounds.center;

		bool topRightIsInside = IsInside(roomCollider, topRight + new Vector3(-0.5f, ground, -0.5f));
		bool topLeftIsInside = IsInside(roomCollider, topLeft + new Vector3(0.5f, ground, -0.5f));
		bool botLeftIsInside = IsInside(roomCollider, botLeft + new Vector3(0.5f, ground, 0.5f));
		bool botRightIsInside = IsInside(roomCollider, botRight + new Vector3(-0.5f, ground, 0.5f));

		int steps = 0;
		// The count rises before the limit check, so the item moves at most 60 times.
		while (!botRightIsInside || !botLeftIsInside || !topRightIsInside || !topLeftIsInside)
		{
			steps++;
			if (steps > 60)
			{
				break;
			}

			item.transform.position += new Vector3(xStep, 0, zStep);

			topRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.max.z);
			topLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.max.z);
			botLeft = new Vector3(boxCollider.bounds.min.x, ground, boxCollider.bounds.min.z);
			botRight = new Vector3(boxCollider.bounds.max.x, ground, boxCollider.bounds.min.z);
			itemCenter = boxCollider.bounds.center;

			topRightIsInside = IsInside(roomCollider, topRight + new Vector3(-0.5f, 0f, -0.5f));
			topLeftIsInside = IsInside(roomCollider, topLeft + new Vector3(0.5f, 0f, -0.5f));
			botLeftIsInside = IsInside(roomCollider, botLeft + new Vector3(0.5f, 0f, 0.5f));
			botRightIsInside = IsInside(roomCollider, botRight + new Vector3(-0.5f, 0f, 0.5f));
		}

		var finalPos = item.transform.position; 

        item.transform.position = originalPos;

        return new ClampTestResult(finalPos, steps);
	}

	/// <summary>
	/// Casts 10 units down from half a unit above the point against this one collider only; a hit
	/// means the point lies over it.
	/// </summary>
	private static bool IsInside(Collider test, Vector3 point)
	{
		Vector3 direction = Vector3.down;
		Ray ray = new Ray(point + new Vector3(0, 0.5f, 0), direction);
		RaycastHit hit;
		float dist = 10.0f;
		bool isHit = test.Raycast(ray, out hit, dist);
		return isHit;
	}

	void OnTriggerEnter(Collider collider)
	{
		// Counts only buffers on the furniture buffer layer whose parent is not this guide's
		// parent, so the item's own buffer is ignored.
		if ((collider.transform.parent != transform.parent) && (collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.FurnitureBuffer)))
        {
			//Only show the red collison on the furniture buffers, not on the hitboxes of the furniture items.
			//This allows the placement guide to overlap the door and other interactables but only tells the user they cannot place over the other furniture buffers.
			var item = GetItemPlacementGuide(collider);
			// A buffer with no guide beside it always counts as a collision.
			if(item == null)
			{
				collisionCount++;
				PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(false);
				ItemPlacement.Instance.FurnitureChanged();
				return;
			} 
			
			// Two edited items block each other. An edited item overlapping a purchase guide is
			// not counted here; the purchase side counts it.
			if(itemPlacementMode == PlacementMode.Edit && item.ItemPlacementMode == PlacementMode.Edit)
            {
				collisionCount++;
                PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(false);
                ItemPlacement.Instance.FurnitureChanged();
				return;
            } 
			
			// A purchase guide counts every buffer it meets, whatever the other guide's mode.
			if (itemPlacementMode == PlacementMode.Purchase)
            {
				collisionCount++;
				PanelManager.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(false);
                ItemPlacement.Instance.FurnitureChanged();
            }
		}
	}

	void OnTriggerExit(Collider collider)
	{
		if ((collider.transform.parent != transform.parent) && (collider.gameObject.layer == LayerMask.NameToLayer(Utils.LayerMasks.FurnitureBuffer)))
		{
            ProcessTriggerExit(collider);
        }
    }

	/// <summary>
	/// Mirrors the counting rules of OnTriggerEnter so each counted enter is matched by one
	/// decrement.
	/// </summary>
	private void ProcessTriggerExit(Collider collider)
    {
        var item = GetItemPlacementGuide(collider);
        if (item == null)
        {
			DecrementCollisionCounter();
			ItemPlacement.Instance.FurnitureChanged();
            return;
        }

        if (itemPlacementMode == PlacementMode.Edit && item.ItemPlacementMode == PlacementMode.Edit)
        {
			DecrementCollisionCounter();
			ItemPlacement.Instance.FurnitureChanged();
            return;
        }

        if (itemPlacementMode == PlacementMode.Purchase)
        {
            DecrementCollisionCounter();
			ItemPlacement.Instance.FurnitureChanged();
        }
    }

    private void DecrementCollisionCounter()
    {
        // The count is held at zero or above.
        collisionCount = Mathf.Max(collisionCount - 1, 0);
    }

    private ItemPlacementGuide GetItemPlacementGuide(Collider collider)
    {
        if (collider == null || collider.transform.parent == null)
		{
			return null;
        }

        // Looks for a guide among the children of the collider's parent, so a buffer is matched to
        // the guide sharing its parent.
        return collider.transform.parent.GetComponentInChildren<ItemPlacementGuide>();
    }

	public void CleanUpSelf()
    {
        // First makes each overlapping guide run its exit handling, so their counts drop before
        // this guide is destroyed.
        ItemRemovalCollisionCheck();
		if (furniturePlacementCanvas != null)
			Destroy(furniturePlacementCanvas.gameObject);

		Destroy(gameObject);
	}

	public void ResetCollisions()
    {
		collisionCount = 0;
    }

	public void ToggleOffOn()
    {
		gameObject.SetActive(false);
		gameObject.SetActive(true);
    }

	public void ItemRemovalCollisionCheck()
    {
		ItemPlacementGuide guide = null;
		// Walks the registered guides from last to first, skipping null entries and itself.
		for (int i = ItemPlacement.Instance.PlacementGuides.Count - 1; i >= 0; i--)
		{
			guide = ItemPlacement.Instance.PlacementGuides[i];
			if (guide == this || guide == null)
				continue;
			
			if (boxCollider.bounds.Intersects(guide.BoxCollider.bounds))
				guide.ProcessTriggerExit(boxCollider);
		}
	}
}
