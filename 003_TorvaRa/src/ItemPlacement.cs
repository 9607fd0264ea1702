/*
 * Runs the furniture placement and edit mode for the current room, as a single scene-wide
 * instance. A new item enters through PlaceFurnitureItem, and a press-and-hold on existing
 * furniture enters through EditTouchStarted, Update's hold timer, EditTouchComplete and
 * EditAllFurnitureItems. Both paths switch the house state machine, hide the normal HUD and build
 * an ItemPlacementGuide for every loaded furniture item. Update then turns touches into guide
 * selection, camera edge-panning and grid-snapped moves, and FurnitureChanged re-evaluates button
 * validity. FinaliseItems saves or discards the new item, saves the room, tears down or deselects
 * guides, restores the HUD and the cat-visit lock, and on completion runs FinaliseItemIE for
 * callbacks and state exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TorvaRa;
using UnityEngine;
using Utils;

public class ItemPlacement : MonoBehaviour {
	public delegate void ItemPlacementDelegate(FurnitureItem item);
	public event ItemPlacementDelegate onItemPlaced;

	public delegate void EditModeEnteredDelegate();
	public event EditModeEnteredDelegate onEditModeEntered;

	public delegate void FurnitureMovedDelegate();
	public event FurnitureMovedDelegate onFurnitureMoved;

	public delegate void FurniturePlacementDelegate();
	public event FurniturePlacementDelegate onFurniturePlacement;

	public delegate void FurniturePlacedDelegate();
	public event FurniturePlacedDelegate onFurniturePlaced;

	/// <summary>
	/// Unlike the events above, this is a plain public delegate field; DonePressed invokes it once
	/// and then clears it.
	/// </summary>
	public delegate void OnDonePressedDelegate();
	public OnDonePressedDelegate onDonePressed;

	/// <summary>
	/// Assigned in Awake, so any Awake of another script that runs earlier sees null.
	/// </summary>
	public static ItemPlacement Instance { get; private set; }

	public ItemPlacementGuide CurrentlySelectedFurniture {
		get { return currentlySelectedFurniture; }
	}

	public List<ItemPlacementGuide> PlacementGuides {
		get { return placementGuides; }
	}

    public EditModes CurrentEditMode {
		get { return currentEditMode; }
	}

	/// <summary>
	/// Enables the periodic tutorial hand over the confirm button in Update; setting it also writes
	/// a log line.
	/// </summary>
	public bool ShowHandOnDone {
		get { return showHandOnDone; }
		set { 
			showHandOnDone = value;
			MKLog.Log("SETTING SHOW HAND ON DONE TO: " + value, "green");
		}
	}

    /// <summary>
    /// Same as ShowHandOnDone but for the buy button; the done hand wins when both buttons qualify,
    /// because they share one timer.
    /// </summary>
    public bool ShowHandOnBuy {
        get { return showHandOnBuy; }
        set {
            showHandOnBuy = value;
            MKLog.Log("SETTING SHOW HAND ON BUY TO: " + value, "green");
        }
    }

    public enum EditHoldStates {
		Null,
		Waiting,
		Holding
	}

	public EditHoldStates EditHoldState {
		get { return editHoldState; }
	}

	/// <summary>
	/// Passed to CreatePlacementGuide as hideSwapRoomAndRemoveItem for the next new item, and reset
	/// to false there once all tutorial groups are completed.
	/// </summary>
	public bool ForceBuyNextShow {
        get { return forceBuyNextShow; }
        set { forceBuyNextShow = value; }
    }

    public bool LockFurnitureRemoval {
        get { return lockFurnitureRemoval; }
        set { lockFurnitureRemoval = value;}
    }

    public bool LockFurnitureDone {
        get { return lockFurnitureDone; }
        set { lockFurnitureDone = value;}
    }

    public bool LockFurnitureAdd {
        get { return lockFurnitureAdd; }
        set { lockFurnitureAdd = value;}
    }

    public bool LockInteractionOnPlacement {
        get { return lockInteractionOnPlacement; }
        set { lockInteractionOnPlacement = value;}
    }

    public bool LockFurnitureEditing { get; set ;}
  
	#region Variables
	[SerializeField]
	private FurnitureItem testPropPrefab = null;

	[SerializeField] private GameObject placementGuidePrefab = null;
	[SerializeField] private GameObject editPopupPrefab = null;
	/// <summary>
	/// Starts at MinValue so the first tutorial hand in Update plays on the first qualifying frame
	/// instead of waiting three seconds.
	/// </summary>
	DateTime lastHandShowTime = DateTime.MinValue;

	[SerializeField] private Canvas moveCanvas = null;

	private bool allowDragBegin = true;
	/// <summary>
	/// Cat-visit lock as it was before edit or placement began; FinaliseItems writes it back when
	/// it leaves the mode.
	/// </summary>
	private bool lockVisitStatusBeforeEdit;
	private bool lockXPStatusBeforeEditFurniture;

	private ItemPlacementGuide currentlySelectedFurniture = null;
 
	/// <summary>
	/// World-space offset from the guide's interaction point to where the finger first hit it,
	/// subtracted while dragging so the item does not jump to sit under the finger.
	/// </summary>
	private Vector3 dragFingerOffset;

	private List<ItemPlacementGuide> placementGuides;

	/// <summary>
	/// Guide of the item currently being bought; it is not yet in the room's saved furniture until
	/// FinaliseItems adds it.
	/// </summary>
	private ItemPlacementGuide newItemBeingPlacedPlacementGuide = null;

	public enum EditModes {
        None,
		Placing,
		Editing,
        SwappingRooms // this indicates the furniture editor is active but disabling certain editing functions
	}

	private EditModes currentEditMode = EditModes.None;

	private bool showHandOnDone = false;
	private bool showHandOnBuy = false;

	/// <summary>
	/// Set once any guide is created and on touch release; Update ignores drag input until then.
	/// </summary>
	private bool editIsReady = false;
	private bool dragging = false;

	private bool switchRooms = false;
	/// <summary>
	/// Press-and-hold state: Waiting until editHoldWaitTime has passed, then Holding with a fill
	/// popup until editHoldTimeRequirement more has passed, so edit mode starts after 0.55 s in
	/// total.
	/// </summary>
	private EditHoldStates editHoldState = EditHoldStates.Null;
	private float editHoldTime = 0.0f;
	private const float editHoldTimeRequirement = 0.4f;
	private const float editHoldWaitTime = 0.15f;
	private FurnitureItem editHeldItem = null;
	private FurnitureEditPopup editPopup = null;
	private Vector3 editTouchStartPos = Vector3.zero;



	public delegate void OnCompleteDelegate();

	private OnCompleteDelegate onCompleteCallback = null;
	public OnCompleteDelegate onFurnitureEditComplete;
	private bool forceBuyNextShow = false;
    private bool lockFurnitureRemoval = false;
    private bool lockFurnitureDone = false;
    private bool lockFurnitureAdd = false;
    private bool lockInteractionOnPlacement = false;

    private const string moveFurnitureClipName = "shifting furniture";

    private KittyButton cancelButton;
    private KittyButton confirmButton;
    private KittyButton buyButton;
    private KittyButton shopButton;

	private TutorialHand tutorialHand;

	#endregion

	#region Init & Teardown
	/// <summary>
	/// Create the guide list here rather than in Start so callers that run between Awake and Start
	/// can already add guides.
	/// </summary>
	private void Awake() {
		Instance = this;
		placementGuides = new List<ItemPlacementGuide>();
	}

	/// <summary>
	/// Button references are cached once from the HUD panel; if the panel is missing they stay
	/// null, and Update, SetupButtons and DelayFurnitureChangedCheck use them without checks.
	/// </summary>
	private void Start() {
		var panel = PanelManager.Instance.GetPanel<HUDPanel>();
		if (panel != null)
        {
            cancelButton = panel.FurnitureCancelButton;
            confirmButton = panel.FurnitureConfirmButton;
            buyButton = panel.FurniturePurchasePopup.BuyButton;
            shopButton = panel.FurnitureShopButton;
		}
	}

	/// <summary>
	/// Returns the current tutorial hand to PawManager and forgets it, so at most one hand is shown
	/// by this class at a time.
	/// </summary>
	private void KillHand() {
		if (tutorialHand != null) {
			PawManager.Instance.CleanupHand(tutorialHand);
			tutorialHand = null;
		}
	}


	/// <summary>
	/// One-shot: the listener is dropped after it runs, so each caller must re-register before the
	/// next press.
	/// </summary>
	public void DonePressed() {
		if (onDonePressed != null) {
			onDonePressed();
		}
		onDonePressed = null;
	}

	/// <summary>
	/// Kills any existing hand first, so repeated calls move the hand rather than stacking hands.
	/// </summary>
	private void PlayTapHandOnUI(RectTransform rectTransform, bool looping = false) {
		KillHand();
		tutorialHand = PawManager.Instance.PlayTapHandOnUI(rectTransform);
		tutorialHand.Looping = looping;
	}

	#endregion

	#region Input handling

	/// <summary>
	/// Hand prompts: both blocks share lastHandShowTime, so when the done block fires it resets the
	/// timer and the buy block sees under 3 s on the same frame; the done hand therefore has
	/// priority.
	/// </summary>
	void Update() {
		if ((currentEditMode != EditModes.None) && confirmButton.Interactable && showHandOnDone) {
			if ((DateTime.Now - lastHandShowTime).TotalSeconds > 3) {
				lastHandShowTime = DateTime.Now;
				PlayTapHandOnUI(confirmButton.transform as RectTransform);
			}
		}

		if ((currentEditMode != EditModes.None) && buyButton.Interactable && showHandOnBuy) {
			if ((DateTime.Now - lastHandShowTime).TotalSeconds > 3) {
				lastHandShowTime = DateTime.Now;
				PlayTapHandOnUI(buyButton.transform as RectTransform);
			}
		}

		// The hold timer needs exactly one touch; with zero or several touches the time simply
		// stops accumulating until DelayCleanupEditPopup resets the state.
		if (editHoldState == EditHoldStates.Waiting && MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Room) {
			if (InputHelper.touches.Length == 1) {
				editHoldTime += Time.deltaTime;
				if (editHoldTime >= editHoldWaitTime) {
					editHoldState = EditHoldStates.Holding;
					EditTouchEnteredHoldingState();
				}
			}
		}
		else if (editHoldState == EditHoldStates.Holding) {
			if (InputHelper.touches.Length == 1) {
				editHoldTime += Time.deltaTime;
				// Holding time excludes the wait phase: at editHoldTime 0.35 the fill is (0.35 -
				// 0.15) / 0.4 = 0.5, and completion fires at 0.55.
				float trueHoldTime = editHoldTime - editHoldWaitTime;
				editPopup.SetFill(trueHoldTime / editHoldTimeRequirement);
				if (trueHoldTime >= editHoldTimeRequirement) {
					editHoldState = EditHoldStates.Null;
					EditTouchComplete();
				}
			}
		}

		// A drag continues every frame while any finger is down, and ends only when all touches
		// lift; a new drag cannot start over UI or on the touch that began a hold.
		if (currentEditMode != EditModes.None) {
			if (InputHelper.touches.Length > 0) {
				if (editIsReady) {
					Vector2 touchPos = InputHelper.touches[0].position;
					if (dragging) {
						DragFurnitureItem(touchPos);
					} else if (!InputHelper.IsPointerOverUIObject() && allowDragBegin) {
						CheckForDragBegin(touchPos);
					}
				}
			} else {
				dragging = false;
			}
		}

		// Clearing allowDragBegin only when no finger is down makes the touch that started an edit
		// hold unable to also begin a drag.
		if (InputHelper.touches.Length == 0) {
			allowDragBegin = true;
		}
	}

	/// <summary>
	/// Pans the placement camera when the finger is far from screen centre, then moves the selected
	/// item under it.
	/// </summary>
	void DragFurnitureItem(Vector2 touchPos, float edge = 0.25f) {
		Vector2 touchDist = touchPos - new Vector2(Screen.width, Screen.height) * 0.5f;
		// The OR makes the effective threshold the smaller of the two: on 1920x1080 with edge 0.25
		// the limits are 480 and 270 px, so panning starts beyond 270 px.
		if (touchDist.magnitude > Screen.width * edge || touchDist.magnitude > Screen.height * edge) {
			// The pixel offset is turned into a horizontal vector and rotated by the camera, so
			// dragging toward the screen's top edge pans in the camera's facing direction; speed
			// scales with distance from centre and deltaTime.
			Vector3 moveDir = MasterCamera.Instance.MainCam.transform.rotation * new Vector3(touchDist.x, 0.0f, touchDist.y);
			MasterCamera.Instance.MoveRoomPlacementCam(moveDir * Time.deltaTime);
		}
		CheckPlacement(touchPos);
	}

	#endregion

	#region Item placement & edit

	/// <summary>
	/// Ends or suspends a placement or edit session. Note ignoreSavingNewItem defaults to true, so
	/// a default call with complete set removes the new item rather than keeping it.
	/// </summary>
	public void FinaliseItems(bool complete = true, bool swapRooms = false, bool returnCurrentItemToInventory = false, bool fromPopup = false, bool ignoreSavingNewItem = true) {
		MKLog.Log("FINALISING ITEMS. COMPLETE: " + complete);
		if (complete || swapRooms) {
			ShowPlacementGrid(false);
		}

		var panel = PanelManager.Instance.GetPanel<HUDPanel>();

		panel.ShowKittyVisitTimer();

		if (complete) {
			panel.ShowFurniturePurchasePopup (false, null);
		}

		if (complete) {
		    shopButton.gameObject.SetActive(false);
		}
      
        // Keeping the new item: it becomes room furniture, is marked placed in the inventory and
        // the placed event fires.
        if (currentEditMode == EditModes.Placing && newItemBeingPlacedPlacementGuide != null && !ignoreSavingNewItem) {
            HouseController.Instance.CurrentRoom.RoomFurniture.AddItemToRoom(newItemBeingPlacedPlacementGuide.Item);
			ItemManager.Instance.SetItemPlaced(newItemBeingPlacedPlacementGuide.Item.Data, true);
			if (onItemPlaced != null && !switchRooms) {
				onItemPlaced(newItemBeingPlacedPlacementGuide.Item);
			}

			// change opacity back to fully opaque
			newItemBeingPlacedPlacementGuide.Item.SetTransparent(false, false);

			// As soon as a new furniture item has been placed make sure we have cats searching for that new item.
			if (HouseController.Instance.CurrentRoom != null) {
				// Only the first eligible kitty is sent to the new item, because the loop breaks
				// after one MoveToSetProp; visiting kitties and kitties on a prop walk that cannot
				// be cancelled are skipped.
				if (!lockInteractionOnPlacement || StoryMomentManager.Instance.AllTutorialGroupsCompleted()) {
					foreach (KittyController kitty in HouseController.Instance.CurrentRoom.RoomKitties.KittiesInRoom) {
						if (kitty == null || kitty.Attributes == null || kitty.Attributes.isVisiting) {
							continue;
						}

						if (kitty.CurrentAction == KittyController.CurrentActions.Idle || kitty.CurrentAction == KittyController.CurrentActions.WalkingToProp || kitty.CurrentAction == KittyController.CurrentActions.WalkingToRandom) {
							if (kitty.CurrentAction == KittyController.CurrentActions.WalkingToProp && !kitty.CanKittyPropWalkBeCancelled()) {
								continue;
							}

							kitty.MoveToSetProp(newItemBeingPlacedPlacementGuide.Item);
							break;
						}
					}
				}
			}			
		} else if (currentEditMode == EditModes.Placing && newItemBeingPlacedPlacementGuide != null && complete) {
		    RemoveItem(newItemBeingPlacedPlacementGuide);
		}

		// Saves after the new item has been added or removed, so the room record matches what is
		// on screen.
		HouseController.Instance.CurrentRoom.RoomFurniture.SaveItemsForRoom();

		// Returning to inventory keeps the guides alive but deselected so another guide can be
		// selected below; otherwise every guide is destroyed.
		if (returnCurrentItemToInventory) {
			DeselectAllGuides();
		} else {
			CleanUpGuides();
		}

        if (complete) {
            StartCoroutine(FinaliseItemIE(false));
        }

		if (returnCurrentItemToInventory) {
			if (placementGuides.Count > 0) {
				// From the popup, picks another guide of the same shop item as the one selected;
				// otherwise any guide in the list.
				ItemPlacementGuide pickedItem = fromPopup ? RandomPlacementGuide(currentlySelectedFurniture.Item.Data) : placementGuides.RandomItem();
				currentlySelectedFurniture = pickedItem;
				currentlySelectedFurniture.SelectItem();
			}
		}
		else {
			Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowButtons();

            LockdownManager.Instance.LockCatVisits = lockVisitStatusBeforeEdit;
			  
            Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(true, true);
            currentEditMode = (swapRooms ? EditModes.SwappingRooms : EditModes.None);
		}
	}

	/// <summary>
	/// Collects non-null guides whose item shares the given ItemId and returns one at random;
	/// Random.Range with int arguments excludes the upper bound, so every index 0..Count-1 is
	/// possible.
	/// </summary>
	private ItemPlacementGuide RandomPlacementGuide(ShopItem item) {
		List<ItemPlacementGuide> itemGuides = new List<ItemPlacementGuide>();
		foreach (ItemPlacementGuide guide in placementGuides) {
			if (guide != null && guide.Item.Data.ItemId == item.ItemId) {
				itemGuides.Add(guide);
			}
		}
		return itemGuides[UnityEngine.Random.Range(0, itemGuides.Count)];
	}


    /// <summary>
    /// Runs after a delay in scaled time, so camera gestures and furniture adding stay blocked for
    /// half a second after completion.
    /// </summary>
    private IEnumerator FinaliseItemIE(bool cancelled = false, float delay = 0.5f) {
        yield return new WaitForSeconds(delay);
        if (MasterCamera.Instance != null) {
            MasterCamera.Instance.PauseGestures = false;
        }
        lockFurnitureAdd = false;

        if (!cancelled) {
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.FurniturePlaced);

            if (onFurniturePlaced != null) {
                onFurniturePlaced();
            }
        }

        // The completion callback is one-shot and cleared after it runs, while
        // onFurnitureEditComplete stays registered.
        if (onCompleteCallback != null) {
            onCompleteCallback();
            onCompleteCallback = null;
        }

        if (onFurnitureEditComplete != null) {
            onFurnitureEditComplete();
        }

        // Exits the furniture placement state only if it is still the current one, so a state
        // change made meanwhile is not exited.
        if (HouseController.Instance.StateMachine.IsState(typeof(FurniturePlacementState))) {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }

        KillHand();
    }

	/// <summary>
	/// Destroys a guide and its furniture item, and keeps the room data and inventory in step; a
	/// null guide is ignored.
	/// </summary>
	public void RemoveItem(ItemPlacementGuide itemGuide) {
      
		if (itemGuide == null) {
			return;
		}

        FurnitureItem item = itemGuide.Item;
		placementGuides.Remove(itemGuide);
		itemGuide.CleanUpSelf();

        // The new item was never added to the room, so only the reference is cleared; existing
        // furniture is marked unplaced and removed from the room's list.
        if (currentEditMode == EditModes.Placing && itemGuide == newItemBeingPlacedPlacementGuide) {
			newItemBeingPlacedPlacementGuide = null;
		} else {
			ItemManager.Instance.SetItemPlaced(item.Data, false);
			HouseController.Instance.CurrentRoom.RoomFurniture.RemoveItemFromRoom(item, false);

		}




		// Destruction is deferred to the end of the frame; the item is moved far off screen
		// meanwhile so it is not seen.
		StartCoroutine(DestroyAtEndOfFrame(item));
		item = null;
        // Only recompute the price while the purchase popup is open, since the removed item may
        // have been part of it.
        if (Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.gameObject.activeInHierarchy) {
			Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.CalculateFurnitureCost();
		}
       
    }

	private IEnumerator DestroyAtEndOfFrame(FurnitureItem itemToDestroy) {
		if (itemToDestroy != null) {
			itemToDestroy.transform.position = Vector3.left * 500;  // Move item right off screen.
			yield return new WaitForEndOfFrame();
			Destroy(itemToDestroy.gameObject);
		}
	}

	/// <summary>
	/// Removes the item being bought, if any, and closes the purchase popup; outside Placing mode
	/// only the popup closes.
	/// </summary>
	public void CancelPurchase() {		
		if (currentEditMode == EditModes.Placing) {
            // An item in an invalid spot is hidden first so it is not visible for the frame before
            // deferred destruction.
            if (newItemBeingPlacedPlacementGuide != null && !newItemBeingPlacedPlacementGuide.IsValid) {
                newItemBeingPlacedPlacementGuide.gameObject.SetActive(false);
            }
			RemoveItem(newItemBeingPlacedPlacementGuide);  // remove new item
		}
		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowFurniturePurchasePopup(false, null);
	}

	/// <summary>
	/// While the exploration furniture panel is active, a null callback does not overwrite a stored
	/// one; otherwise any value, null included, replaces it.
	/// </summary>
	public void SetCompletionDelegate(OnCompleteDelegate onComplete) {
		if (Singleton<PanelManager>.Instance.IsPanelActive<ExplorationFurniturePanel>() && onComplete != null) {
			onCompleteCallback = onComplete;
		} else if(!Singleton<PanelManager>.Instance.IsPanelActive<ExplorationFurniturePanel>()) {
			onCompleteCallback = onComplete;
		}
	}

    /// <summary>
    /// Starts buying mode for a shop item; ignored with no current room, while already placing or
    /// editing, or while the camera type is the enum's zero value.
    /// </summary>
    public void PlaceFurnitureItem(ShopFurnitureItem furnitureData, bool purchaseMode = false) {
        if (HouseController.Instance.CurrentRoom == null ) {
            return;
        }

        if (currentEditMode == EditModes.Placing || currentEditMode == EditModes.Editing) {
            return;
        }

        if (MasterCamera.Instance != null && MasterCamera.Instance.CurrentCamType == default(CameraNode.CameraNodeTypes)) {
            return;
        }

        currentEditMode = EditModes.Placing;
        HouseController.Instance.StateMachine.ChangeState(new FurniturePlacementState());

        HideNonEditModeUI();
        SetupButtons();
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowFurniturePurchasePopup(true, furnitureData, purchaseMode);

        // Guides for existing furniture are built before the new item is created, so the new item
        // gets its own guide with placing behaviour below.
        GenerateGuidesForExistingFurniture(LockFurnitureRemoval);

        // The new item starts at the room bounds centre, snapped to whole units on x and z at
        // ground height.
        FurnitureItem itemBeingPlaced = RoomFurnitureLoader.Instance.CreateFurnitureItem(furnitureData, HouseController.Instance.CurrentRoom.transform, SnapToGrid(HouseController.Instance.CurrentRoom.GetBounds().center));

        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.FurnitureItems.Add(itemBeingPlaced);

        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted()) {
            forceBuyNextShow = false;
        }
        newItemBeingPlacedPlacementGuide = CreatePlacementGuide(itemBeingPlaced, true, forceBuyNextShow);
        itemBeingPlaced.SetTransparent(true, true);
        placementGuides.Add(newItemBeingPlacedPlacementGuide);

        newItemBeingPlacedPlacementGuide.FurniturePlacementCanvas.DisableSwapRoom(false);
        // The new guide was appended last, so it becomes the selection.
        currentlySelectedFurniture = placementGuides[placementGuides.Count - 1];

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.FurniturePlacementStarted);

        if (onFurniturePlacement != null) {
            onFurniturePlacement();
        }

        // Cat visits stay locked during placement; the previous setting is kept so FinaliseItems
        // can restore it.
        lockVisitStatusBeforeEdit = LockdownManager.Instance.LockCatVisits;
        LockdownManager.Instance.LockCatVisits = true;
        CentreOnFurnitureItem(currentlySelectedFurniture.Item);
        // Runs the deferred validity check so confirm, buy and shop buttons reflect the new item's
        // starting spot.
        FurnitureChanged();
    }

    private void HideNonEditModeUI() {  
        PanelManager.Instance.GetPanel<HUDPanel>().HideButtons();
        PanelManager.Instance.GetPanel<HUDPanel>().ShowFurnitureButtons(true);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(false, true);
    }

	/// <summary>
	/// Shop needs both removal and adding unlocked; cancel only needs removal unlocked.
	/// </summary>
	private void SetupButtons() {
		shopButton.Interactable = LockFurnitureRemoval || LockFurnitureAdd ? false : true;;
		cancelButton.Interactable = LockFurnitureRemoval ? false : true;;
	}

	/// <summary>
	/// Aborts the current session and hands the guide's item to the room-selection flow; on confirm
	/// the item is placed in the chosen room, on cancel the camera returns to the previous room.
	/// </summary>
	public void SwapFurnituresRoom(ItemPlacementGuide guide) {
		if (guide == null) {
			return;
		}

		// The new item's guide is left for CancelPurchase to remove, so it is not removed twice.
		if (guide != newItemBeingPlacedPlacementGuide) {
			RemoveItem(guide);
		}

		CancelPurchase();
		ResetFurniturePositions();
        // swapRooms set means guides are cleaned, the grid hidden and mode set to SwappingRooms,
        // with no completion coroutine since complete is false.
        FinaliseItems(false, true, false, false, true);

        if (MasterCamera.Instance != null) {
			MasterCamera.Instance.PauseGestures = false;
		}
		// Captured before the selection so the cancel callback can restore it.
		RoomManager prevRoom = HouseController.Instance.CurrentRoom;
		HouseController.Instance.SwapFurnitureRoomSelection(guide.Item, 
			(room) => {
                if (MasterCamera.Instance != null) {
                    MasterCamera.Instance.PauseGestures = true;
                }
                HouseController.Instance.CurrentRoom = room;
				currentEditMode = EditModes.None;
				// The coroutine runs on MasterCamera rather than on this component.
				MasterCamera.Instance.StartCoroutine(HouseController.Instance.PlaceFurnitureItem(room, guide.Item.Data));
			}, 
			() => { 
                if (MasterCamera.Instance != null) {
                    MasterCamera.Instance.PauseGestures = false;
                }
                currentEditMode = EditModes.None;
				HouseController.Instance.CurrentRoom = prevRoom;
				CancelPurchase();
				StartCoroutine(ReturnToRoom(prevRoom));
			}
		);
	}

	/// <summary>
	/// Waits until the end of the frame before moving the camera back; a null room does nothing.
	/// </summary>
	private IEnumerator ReturnToRoom(RoomManager room) {
		if (room == null) {
			yield break;
		}
		yield return new WaitForEndOfFrame();
		MasterCamera.Instance.EnterRoomCam(room);
	}

	public void ResetFurnitureEditMode() {
		currentEditMode = EditModes.None;
	}

	/// <summary>
	/// Enters edit mode for all furniture in the current room; ignored unless the mode is None and
	/// the camera type is not the enum's zero value.
	/// </summary>
	public void EditAllFurnitureItems(RoomManager room, FurnitureItem initiallySelectedItem = null) {
		if (currentEditMode != EditModes.None) {
			return;
		}

		if (MasterCamera.Instance != null && MasterCamera.Instance.CurrentCamType == default(CameraNode.CameraNodeTypes)) {
			return;
		}

		currentEditMode = EditModes.Editing;
		// Records the cat-visit lock for FinaliseItems to restore; unlike placement, edit mode
		// does not set the lock itself.
		lockVisitStatusBeforeEdit = LockdownManager.Instance.LockCatVisits;
        HouseController.Instance.StateMachine.ChangeState(new FurniturePlacementState());

		HideNonEditModeUI();
		SetupButtons();
		GenerateGuidesForExistingFurniture (LockFurnitureRemoval);

		if (initiallySelectedItem != null) {
			foreach (ItemPlacementGuide guide in PlacementGuides) {
				if (guide != null && guide.Item == initiallySelectedItem) {
					currentlySelectedFurniture = guide;
					guide.ShowCanvas();
					guide.ClampBounds(guide.Item.transform);
					guide.SelectItem();
					break;
				}
			}
		}

		// With no matching initial item, the camera centres on whichever guide was selected
		// before.
		CentreOnFurnitureItem(currentlySelectedFurniture.Item);

		if (onEditModeEntered != null) {
			onEditModeEntered();
		}
	}
	#endregion

	#region Placement functions
	private void ShowPlacementGrid(bool show) {
		var room = HouseController.Instance.CurrentRoom;
		if ( room == null) {
			return;
		}

		room.ShowGrid(show);
	}

	/// <summary>
	/// Each guide is parented to its item, so moving the item moves the guide; every call also
	/// shows the grid, pauses gestures and enters the furniture camera.
	/// </summary>
	private ItemPlacementGuide CreatePlacementGuide(FurnitureItem item, bool placingItem, bool hideSwapRoomAndRemoveItem = false, bool alwaysHideMoveToStorage = false) {
		if (item == null) {
            return null;
		}

		ShowPlacementGrid(true);
		GameObject guideObj = GameObject.Instantiate(placementGuidePrefab, item.gameObject.transform, false);
		ItemPlacementGuide guide = guideObj.GetComponent<ItemPlacementGuide>();
		guide.Configure(item, placingItem, hideSwapRoomAndRemoveItem, alwaysHideMoveToStorage);

		editIsReady = true;

		Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().ShowKittyVisitTimer(false);

		if (MasterCamera.Instance != null) {
			MasterCamera.Instance.PauseGestures = true;
		}

		MasterCamera.Instance.EnterFurnitureCam(HouseController.Instance.CurrentRoom);

		// Only the item being placed clamps its bounds now; existing items keep their saved spot.
		if (placingItem) {
			guide.ClampBounds(item.transform);
		}

        if (lockFurnitureRemoval) {
            guide.FurniturePlacementCanvas.DisableSwapRoomAndRemoveItem(true);
        }
		return guide;
	}

	/// <summary>
	/// Runs on HouseController with zero delay, so the camera moves on a following frame.
	/// </summary>
	private void CentreOnFurnitureItem(FurnitureItem item) {
		if (item == null) {
			return;
		}

		HouseController.Instance.StartCoroutine(MovePlacementCam(item, 0.0f));
	}

	/// <summary>
	/// Realtime wait, so the delay is unaffected by the time scale; the target sits 4 units toward
	/// negative z from the item and is clamped into the room's placement camera bounds.
	/// </summary>
	private IEnumerator MovePlacementCam(FurnitureItem item, float delay = 0.1f) {
		yield return new WaitForSecondsRealtime(delay);

		if (item == null) {
			yield break;
		}

		Vector3 pos = item.transform.position + new Vector3(0.0f, 0.0f, -4.0f);
        CameraNode node = HouseController.Instance.CurrentRoom.RoomFurniturePlacementNode;
		MasterCamera.Instance.CamFollowObject.transform.position = node.Bounds.ClosestPoint(pos);
	}
		
	/// <summary>
	/// Existing furniture gets guides in non-placing mode; items added by the current purchase
	/// popup hide the move-to-storage option.
	/// </summary>
	private void GenerateGuidesForExistingFurniture(bool lockSwapRoom = false) {
		if (HouseController.Instance.CurrentRoom == null) {
			return;
		}

		foreach (FurnitureItem item in HouseController.Instance.CurrentRoom.RoomFurniture.LoadedItems) {
			bool movable = false;
			bool hideMoveToStorage = false;
			if (Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.FurnitureItems.Contains (item)) {
				hideMoveToStorage = true;
		    }
			ItemPlacementGuide guide = CreatePlacementGuide(item, movable, false, hideMoveToStorage);
			if (guide != null) {
				placementGuides.Add(guide);
				if (lockSwapRoom) {
					guide.FurniturePlacementCanvas.DisableSwapRoom(lockSwapRoom);
				}
			}
		}
	}

	/// <summary>
	/// Destroys every guide and empties the list, so later validity checks see no guides.
	/// </summary>
	public void CleanUpGuides() {
		foreach (ItemPlacementGuide guide in placementGuides) {
			if (guide != null) {
				guide.CleanUpSelf ();
			}
		}
		placementGuides.Clear();
	}

	/// <summary>
	/// Keeps the guides but clears their selection.
	/// </summary>
	public void DeselectAllGuides() {
		foreach (ItemPlacementGuide guide in placementGuides) {
			if (guide == null) {
				continue;
			}
			guide.DeselectItem();
		}
	}


	#region Editing
	/// <summary>
	/// Begins a press-and-hold on an item; only in Room camera view, outside any edit mode, and
	/// when editing is not locked.
	/// </summary>
	public void EditTouchStarted(FurnitureItem item) {
        if (LockFurnitureEditing) {
            return;
        }

        if (currentEditMode != EditModes.None || MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room) {
			return;
		}
		allowDragBegin = false;
		editHoldTime = 0.0f;
		editHoldState = EditHoldStates.Waiting;
		editHeldItem = item;
	}

	/// <summary>
	/// Shows the hold-progress popup one unit above the held item's buffer bounds centre; without a
	/// prefab the hold still completes, but Update's SetFill then has no popup.
	/// </summary>
	private void EditTouchEnteredHoldingState() {
		if (editPopupPrefab == null) {
			return;
		}
		GameObject editPopupObject = Instantiate(editPopupPrefab);
		if (editPopupObject != null) {
			editPopup = editPopupObject.GetComponent<FurnitureEditPopup>();
			if (editPopup != null) {
				editPopup.SetPos(editHeldItem.FurnitureBuffer.bounds.center + new Vector3(0.0f, 1.0f, 0.0f));
			}
		}
	}

	/// <summary>
	/// Release also marks edit input ready, so dragging may start on a later touch.
	/// </summary>
	public void EditTouchReleased() {
		CleanupEditPopup();

		editIsReady = true;
	}

	public void EditTouchExited() {
		CleanupEditPopup();
	}

	public void EditTouchMoved() {
		CleanupEditPopup();
	}

	/// <summary>
	/// Edit mode starts before cleanup, and cleanup waits for the end of frame, so editHeldItem is
	/// still set when EditAllFurnitureItems reads it.
	/// </summary>
	public void EditTouchComplete() {
		EditAllFurnitureItems(HouseController.Instance.CurrentRoom, editHeldItem);
		CleanupEditPopup();
	}

	private void CleanupEditPopup() {
		StartCoroutine(DelayCleanupEditPopup());
	}

	/// <summary>
	/// Deferred to end of frame; it resets the hold state to Null, ending any Waiting or Holding
	/// that Update was tracking.
	/// </summary>
	private IEnumerator DelayCleanupEditPopup() {
		yield return new WaitForEndOfFrame();

		editHoldState = EditHoldStates.Null;
		editHeldItem = null;
		if (editPopup != null) {
			Destroy(editPopup.gameObject);
			editPopup = null;
		}
	}

	/// <summary>
	/// Casts the touch ray onto a horizontal plane at the room's ground height, snaps the hit to
	/// the grid and clamps it with the guide's bounds.
	/// </summary>
	private void CheckPlacement(Vector3 position) {
		if (HouseController.Instance.CurrentRoom == null) {
			return;
		}

		Ray ray = Camera.main.ScreenPointToRay(position);
		Plane plane = new Plane(Vector3.up, Vector3.up * HouseController.Instance.CurrentRoom.GroundHeight(true));
		float hitSurface;
		if (plane.Raycast(ray, out hitSurface)) {
			Vector3 guessPosition = ray.origin + (ray.direction * hitSurface);
			Vector3 virginPosition = currentlySelectedFurniture.Item.transform.position;
			currentlySelectedFurniture.Item.transform.position = DragGridPosition(guessPosition);

			currentlySelectedFurniture.ClampBounds(currentlySelectedFurniture.Item.transform);
			// Check for actual movement rather than position of pointer on the screen.
			if (virginPosition != currentlySelectedFurniture.Item.transform.position) {
				// If the furniture item has been moved, release the kitties interacting with it.
				currentlySelectedFurniture.Item.PurgeInteractingKitties();
                MKAudioManager.Play(moveFurnitureClipName, "Sounds");

				if (onFurnitureMoved != null) {
					onFurnitureMoved();
				}
			}
		}
	}

	/// <summary>
	/// Looks for guides under the touch up to 60 units; the current selection wins if it is among
	/// the hits, otherwise the first entry of RaycastAll's unsorted results is selected.
	/// </summary>
	private void CheckForDragBegin(Vector3 position) {
		Ray ray = Camera.main.ScreenPointToRay(position);

		RaycastHit[] hits = Physics.RaycastAll(ray, 60.0f, LayerMask.GetMask(LayerMasks.PlacementGuide));
		if (hits.Length == 0) {
			return;
		}

		// a current piece of furniture is already selected
		if (currentlySelectedFurniture != null) {
			foreach (RaycastHit hit in hits) {
				var hitPlacementGuide = hit.transform.GetComponent<ItemPlacementGuide>();
				if (hitPlacementGuide == currentlySelectedFurniture) {
					currentlySelectedFurniture = hit.transform.GetComponent<ItemPlacementGuide>();
					dragFingerOffset = hit.point - hit.transform.GetComponent<ItemPlacementGuide>().InteractionPoint.position;
					currentlySelectedFurniture.SelectItem();
					dragging = true;
					return;
				}
			}
		}

        if (currentlySelectedFurniture != null) {
			currentlySelectedFurniture.DeselectItem();
		}

        // Switching selection: the previous guide was deselected above before the new one takes
        // over.
        currentlySelectedFurniture = hits[0].transform.GetComponent<ItemPlacementGuide>();
		dragFingerOffset = hits[0].point - hits[0].transform.GetComponent<ItemPlacementGuide>().InteractionPoint.position;
		currentlySelectedFurniture.SelectItem();
		dragging = true;
    }

	/// <summary>
	/// Snaps the finger point minus the grab offset, then shifts by the interaction point's
	/// horizontal offset from the item pivot. Example: offset (0.3,0,0.1) and ground hit
	/// (4.4,0,5.2) snap to (4,y,5); with the interaction point 1 unit along x from the pivot, the
	/// item goes to (3,y,5).
	/// </summary>
	private Vector3 DragGridPosition(Vector3 position) {
		Vector3 interactionDist = currentlySelectedFurniture.InteractionPoint.position - currentlySelectedFurniture.Item.transform.position;
		Vector3 finalPosition = SnapToGrid(position - dragFingerOffset);

		return finalPosition - new Vector3(interactionDist.x, 0.0f, interactionDist.z);
	}

    /// <summary>
    /// Mathf.RoundToInt rounds halves to even, so 2.5 snaps to 2 and 3.5 to 4; the height comes
    /// from GroundHeight(false), not the raycast plane's GroundHeight(true).
    /// </summary>
    private Vector3 SnapToGrid(Vector3 position) {
        return new Vector3(Mathf.RoundToInt(position.x), HouseController.Instance.CurrentRoom.GroundHeight(false), Mathf.RoundToInt(position.z));
    }

	/// <summary>
	/// Restores every guide's item to the position and rotation recorded on its guide, used before
	/// a room swap.
	/// </summary>
	public void ResetFurniturePositions() {
		foreach (ItemPlacementGuide guide in placementGuides) {
			if (guide != null) {
				guide.Item.transform.position = guide.FurnitureStartPosition;
				guide.Item.transform.eulerAngles = guide.FurnitureStartRotation;
			}
		}
	}

	public void FurnitureChanged() {
		StartCoroutine(DelayFurnitureChangedCheck());
	}

	/// <summary>
	/// Waits to the end of frame so guide validity reflects this frame's moves. Invalid Edit-mode
	/// guides block saving and buying; invalid guides of other modes only block buying.
	/// </summary>
	private IEnumerator DelayFurnitureChangedCheck() {
		yield return new WaitForEndOfFrame();

		bool saveRoomValid = true;
        bool buyValid = true;
        foreach (ItemPlacementGuide guide in placementGuides) {
			if (guide != null) {
                if (!guide.IsValid) {
                    if (guide.ItemPlacementMode == ItemPlacementGuide.PlacementMode.Edit) {
                        saveRoomValid = false;
                    } else {
                        buyValid = false;
                    }
                }
            }
		}

		confirmButton.Interactable = saveRoomValid && !lockFurnitureDone;
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().FurniturePurchasePopup.SetBuyButtonStatus(buyValid && saveRoomValid);

        // The shop also needs the room to be valid and both removal and adding unlocked.
        shopButton.Interactable = (lockFurnitureRemoval || !saveRoomValid || lockFurnitureAdd) ? false : true;
        ChangeAllFurniturePlacementCanvasSwapButtons(!saveRoomValid, lockFurnitureRemoval);
	}

	/// <summary>
	/// Returns false at the first invalid guide; an empty list counts as valid.
	/// </summary>
	public bool AllValidPositionsCheck() {
		foreach (ItemPlacementGuide guide in PlacementGuides) {
			if (!guide.IsValid) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Applies the same swap-room button state to every guide.
	/// </summary>
	private void ChangeAllFurniturePlacementCanvasSwapButtons(bool disable, bool lockFurnitureRemoval) {
		foreach (ItemPlacementGuide guide in placementGuides) {
			if (disable) {
				guide.FurniturePlacementCanvas.DisableSwapRoom(false);
			}
			else {
				guide.FurniturePlacementCanvas.EnableSwapRoom(lockFurnitureRemoval);
			}
		}
	}
	#endregion
	#endregion
}
