using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;

// Class representing the instance of a Furniture Canvas in an Item Placement Guide
public class FurniturePlacementCanvas : MonoBehaviour
{
	#region FIELDS
	/// <summary>
	/// Buttons and helper text that follow a furniture placement guide. The canvas sorting order
	/// changes while covering panels are open.
	/// </summary>
	[SerializeField] private Canvas canvas;

	[SerializeField, Header("Buttons")] private KittyButton finaliseButton;
	[SerializeField] private KittyButton rotateButton; //NOT USED
	[SerializeField] private KittyButton swapRoomButton;
	[SerializeField] private KittyButton returnButton;

	[SerializeField, Header("Placement")] private Vector3 offset;
	[SerializeField] private RectTransform buttonParent;
	[SerializeField] private RectTransform canvasRect;

	[HideInInspector] public Transform followObject;
	private Camera mainCamera;

    [SerializeField] private ItemPlacementGuide itemPlacementGuide;
    [SerializeField] private Transform costContainer;

    [SerializeField, Header("Text")]
    private TextMeshProUGUI swapRoomText;
    [SerializeField] private TextMeshProUGUI returnText;
    [SerializeField] private TextMeshProUGUI rotateText;
    [SerializeField] private TextMeshProUGUI furnitureCost;

    bool settingsPanelActive = false;
    bool shopCurrencyPanelActive = false;
    bool shopPanelActive = false;

    private bool FTULockdown = false;
    #endregion

    // On reference received
    private void Awake()
	{
		mainCamera = MasterCamera.Instance.MainCam;

		canvas.renderMode = RenderMode.ScreenSpaceCamera;

        // Needs an object named "UICamera" in the scene, or this line throws.
        canvas.worldCamera = GameObject.Find("UICamera").GetComponent<Camera>();

		//Put new furniture UI on top of other UI elements when in FTU
		if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
		{
			canvas.sortingOrder = 2;
			canvas.planeDistance = Mathf.Lerp(canvas.worldCamera.nearClipPlane, canvas.worldCamera.farClipPlane, 0.1f);
		}
		else
		{
			canvas.sortingOrder = 1;
			canvas.planeDistance = Mathf.Lerp(canvas.worldCamera.nearClipPlane, canvas.worldCamera.farClipPlane, 0.8f);
		}

		// Stays hidden until Update has a followObject, so it never shows in the wrong place for a
		// frame.
		canvasRect.gameObject.SetActive(false);
	}

    private FurnitureItem GetFurnitureItem()
    {
        return itemPlacementGuide.GetComponentInParent<FurnitureItem>();
    }

    private void OnEnable()
    {
        // Helper labels show for a set time from each enable. Realtime waiting keeps this
        // independent of time scale.
        StartCoroutine(ShowHelperText(PlayerDataManager.Instance.Furniture.DescriptionDuration));

        var furnitureItem = GetFurnitureItem();
        // The cost shown is the full price even when a spare copy would make it free.
        if (furnitureItem != null)
        {
            furnitureCost.text = $"<sprite name=\"Coin\">{furnitureItem.Data.ItemCost.CostAmount.ToString("n0")}";
        }
    }

    private System.Collections.IEnumerator ShowHelperText(float time)
    {
        swapRoomText.gameObject.SetActive(true);
        returnText.gameObject.SetActive(true);
        rotateText.gameObject.SetActive(true);

        yield return new WaitForSecondsRealtime(time);

        swapRoomText.gameObject.SetActive(false);
        returnText.gameObject.SetActive(false);
        rotateText.gameObject.SetActive(false);
    }


    public void ChangeCanvasSortingOrder()
    {
        if (settingsPanelActive ||
            shopCurrencyPanelActive ||
            shopPanelActive)
        {
            // Drops below the panel whenever any of the three panels is flagged as open.
            canvas.sortingOrder = 1;
        }
        else
        {
            canvas.sortingOrder = 2;
        }
    }

    public void ShowCostContainer(bool show = true)
	{
		costContainer.gameObject.SetActive(show);
	}

	public void ShowMoveToStorage(bool show = true)
	{
		returnButton.gameObject.SetActive(show);
	}

	// Rotates the current item
	public void RotatePressed()
	{
		itemPlacementGuide.Rotate(false);
	}

	// Disables the Swap Room Button
	public void DisableSwapRoom(bool FTU = false)
	{
        // Blocks EnableSwapRoom(true) calls until a call with FTU false lifts the block.
        FTULockdown = true;
		swapRoomButton.Interactable = false;
	}

	// Cycle the item between rooms
	public void SwapRoomPressed()
	{
		//If player was previously in Edit Mode and then goes to Shop, the item prefab will be null in ItemPlacement.SelectedItem
		if (itemPlacementGuide == null)
			return;

		ItemPlacement.Instance.SwapFurnituresRoom(itemPlacementGuide);
	}
	
	// Remove item and return it in the inventory
	public void ReturnToInventoryPressed()
	{
		if (itemPlacementGuide == null)
			return;
	
		ItemPlacement.Instance.RemoveItem(itemPlacementGuide);

		// Finalise items but never return to the room unless it's the last placement guide to be removed
		if (ItemPlacement.Instance.PlacementGuides.Count == 0)
		{
			ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
			MasterCamera.Instance.ReturnToRoom(false);
		}
		else
			ItemPlacement.Instance.FinaliseItems(false, false, true, false, true);
	}

	// Cancel new furniture placement and return to room
	public void CancelFurniturePressed()
	{
		ItemPlacement.Instance.CancelPurchase();
	}

    /// <summary>
    /// Checks against how many are placed vs how many are purchased
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    private bool IsFreeItem(ShopFurnitureItem item)
    {
        // Free when fewer copies are placed than owned.
        return ItemManager.Instance.GetItemPlacedCount(item) < ItemManager.Instance.GetItemOwnedCount(item);
	}

	// Processes a piece of furniture in the editor
	private void ProcessFurnitureItem (ShopFurnitureItem item)
	{
		// Dismiss the Edit Pop-up
		if (item.Quantity == 1 || !StoryMomentManager.Instance.AllTutorialGroupsCompleted())
		{
			ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);
			MasterCamera.Instance.ReturnToRoom(false);
		}
		// Finalise without returning to the room
		else
		{
			ItemPlacement.Instance.FinaliseItems(true, false, false, false, true);

			// Auto shelve more than one cat ID item
			ItemPlacement.Instance.PlaceFurnitureItem(item, false);
		}
	}

	// A new furniture piece has been placed in the room and is being confirmed by the player & processed
	public void ConfirmFurniturePressed()
	{
    }

	#region BUTTON MANAGEMENT
	// Enables the Finalise Item Button
	public void EnableFinalise()
    {
        if (finaliseButton != null) finaliseButton.Interactable = true;
    }

    // Enables the Swap Room Button
    public void EnableSwapRoom(bool FTU = false)
    {
        if (FTULockdown && FTU) return;

        FTULockdown = false;
        swapRoomButton.Interactable = true;
    }

    // Disables the Finalise Button
    public void DisableFinalise()
    {
        if (finaliseButton != null) finaliseButton.Interactable = false;
    }

    public void DisableSwapRoomAndRemoveItem(bool force = true)
    {
        swapRoomButton.Interactable = !force;
        returnButton.Interactable = !force;
    }

	#endregion

	private void Update()
	{
		if (followObject == null)
			return;

		// The offset z has no effect, because the result goes into a Vector2 anchoredPosition.
		buttonParent.anchoredPosition = GetScreenCoordsFromObject(followObject, true) + offset;

        // Change settings button sorting order to 1 if the settings panel is active
        // Only change the sorting order if it hasn't been changed yet
        if (PanelManager.Instance.GetActivePanel() == PanelManager.Instance.GetPanel<SettingsPanel>() && !settingsPanelActive)
        {
            //Change the boolean to true
            settingsPanelActive = true;
            ChangeCanvasSortingOrder();
        }
        else if (PanelManager.Instance.GetActivePanel() == PanelManager.Instance.GetPanel<ShopCurrencyPanel>() && !shopCurrencyPanelActive)
        {
            //Change the boolean to true
            shopCurrencyPanelActive = true;
            ChangeCanvasSortingOrder();
        }
        else if (PanelManager.Instance.GetActivePanel() == PanelManager.Instance.GetPanel<StorePanel>() && !shopPanelActive)
        {
            //Change the boolean to true
            shopPanelActive = true;
            ChangeCanvasSortingOrder();
        }
        else if (PanelManager.Instance.GetActivePanel() != PanelManager.Instance.GetPanel<SettingsPanel>() && settingsPanelActive)
        {
            settingsPanelActive = false;
            ChangeCanvasSortingOrder();
        }
        else if (PanelManager.Instance.GetActivePanel() != PanelManager.Instance.GetPanel<ShopCurrencyPanel>() && shopCurrencyPanelActive)
        {
            shopCurrencyPanelActive = false;
            ChangeCanvasSortingOrder();
        }
        else if (PanelManager.Instance.GetActivePanel() != PanelManager.Instance.GetPanel<StorePanel>() && shopPanelActive)
        {
            shopPanelActive = false;
            ChangeCanvasSortingOrder();
        }

        if (!canvasRect.gameObject.activeSelf)
			canvasRect.gameObject.SetActive(true);
	}

	public Vector3 GetScreenCoordsFromObject(Transform worldObj, bool clamped)
	{
		GameObject worldObject = worldObj.gameObject;
		// Uses the camera cached in Awake, so a camera change after that is not seen here.
		Vector2 ViewportPosition = mainCamera.WorldToViewportPoint(worldObject.transform.position);
		if (clamped)
			ViewportPosition = new Vector2(Mathf.Clamp01(ViewportPosition.x), Mathf.Clamp01(ViewportPosition.y));

		Vector2 screenPos = new Vector2(
			((ViewportPosition.x * canvasRect.sizeDelta.x) - (canvasRect.sizeDelta.x * 0.5f)),
			((ViewportPosition.y * canvasRect.sizeDelta.y) - (canvasRect.sizeDelta.y * 0.5f)));

        // Clamp the button position to the canvas boundaries
        float minButtonPosX = (-canvasRect.sizeDelta.x / 2) + ((buttonParent.sizeDelta.x / 2) + offset.x);
		// The same clamping as FurnitureEditPopup. Here the offset is also added after clamping,
		// so the final position can go past the bounds by the offset.
		float maxButtonPosX = (canvasRect.sizeDelta.x / 2) - ((buttonParent.sizeDelta.x / 2) + offset.x);
		screenPos.x = Mathf.Clamp(screenPos.x, minButtonPosX, maxButtonPosX);

		float minButtonPosY = (-canvasRect.sizeDelta.y / 2) + ((buttonParent.sizeDelta.y / 2) + offset.y);
		float maxButtonPosY = (canvasRect.sizeDelta.y / 2) - ((buttonParent.sizeDelta.y / 2) + offset.y);
		screenPos.y = Mathf.Clamp(screenPos.y, minButtonPosY, maxButtonPosY);

		return screenPos;
	}
}
