using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Holds information for an individual Room, such as number/type, furniture, cat spawn points, unlock requirements, etc.
/// </summary>
[RequireComponent(typeof(RoomUnlock))]
[RequireComponent(typeof(RoomFurniture))]
[RequireComponent(typeof(RoomKitties))]
public class RoomManager : MonoBehaviour
{
	[Serializable]
	public struct CatLevelUnlock
	{
		public int numberOfCats;
		public int levelRequired;
	}


	private const float RANDOM_POS_SHRINKAGE = 4f;

	private const float MIN_SCALE = 0.012f; // The minimum scale for the number of cats label
	private const float MAX_SCALE = 0.015f; // The maximum scale for the number of cats label
	
	[SerializeField]
	[Header("Room Details")]
	private string roomNumber;
	[SerializeField]
	private string roomName;
	[SerializeField]
	private Vector2 roomSize; // (X, Z) dimensions in Unity float

	private int navMeshMask; // Navmesh area

	// Camera nodes for nav
	[SerializeField]
	private CameraNode roomCameraNode;
	[SerializeField]
	private CameraNode roomFurniturePlacementNode;
	
	// Room info
	private RoomFurniture roomFurniture;
	[Header("Kitties")]
	private RoomKitties roomKitties;
	[Header("Unlocks")]
	private RoomUnlock roomUnlock;

	// Selector overlay
	[SerializeField]
	private RoomSelectionOverlay roomSelectionOverlay;

	// Rooms data
	[SerializeField]
	private GameObject renovateInfoPrefab;
	private RenovateInfo renovateInfo;
	[SerializeField]
	private KeepsakeItem keepsake;
	private Suitcase keepsakeSuitcase;

	[SerializeField]
	private RoomCountPopup roomCountPopupPrefab; // Instantiated Room Pop filter
	private RoomCountPopup roomCountGO;
	[SerializeField]
	private RevealPopup revealPopupPrefab;

	[SerializeField]
	private GameObject grid;
	[SerializeField]
	public RoomInfoPanel RoomInfoPanel;

	private RevealPopup revealPopup;

	public List<CatLevelUnlock> catLevelUnlock;

	[SerializeField]
	private Transform groundMesh;

	[SerializeField]
	private Collider[] dragRangeColliders;

	[SerializeField]
	private Transform keepsakeAnchor;

	/// <summary>
	/// Room Number.
	/// </summary>
	public string RoomNumber 
	{ 
		get { return roomNumber; }
	}

	/// <summary>
	/// Localised name of the room
	/// </summary>
	public string Name 
	{
		get { return Translation.Get("Rooms/{0}/Name", RoomNumber); }
	}

	/// <summary>
	/// Returns the room size (X, Z) dimensions in Unity float
	/// </summary>
	/// <value>The size of the room.</value>
	public Vector2 RoomSize
	{
		get { return roomSize; }
	}

	/// <summary>
	/// Returns NavMesh mask area to constrain the Cats in this room
	/// </summary>
	public int NavMeshMask 
	{ 
		get { return navMeshMask; }
	}

	/// <summary>
	/// Return the camera node for all the cats to nav around in the room
	/// </summary>
	public CameraNode RoomCameraNode 
	{
		get { return roomCameraNode; }
	}

	/// <summary>
	/// Return the camera node for the player to nav around in the room to drag-drop furniture
	/// </summary>
	public CameraNode RoomFurniturePlacementNode
	{
		get { return roomFurniturePlacementNode; }
	}

	/// <summary>
	/// Returns the room furniture
	/// </summary>
	public RoomFurniture RoomFurniture 
	{
		get { return roomFurniture; }
	}

	/// <summary>
	/// Returns the RoomKitties component of the room
	/// </summary>
	public RoomKitties RoomKitties 
	{
		get { return roomKitties; }
	}

	/// <summary>
	/// Returns the RoomUnlock component of the room
	/// </summary>
	public RoomUnlock RoomUnlock 
	{
		get { return roomUnlock; }
	}

	/// <summary>
	/// Get the component for testing if mouse is over room
	/// </summary>
	public RoomSelectionOverlay RoomSelectionOverlay 
	{
		get { return roomSelectionOverlay; }
	}

	/// <summary>
	/// Reference to a KeepsakeItem, normally found in the room.
	/// </summary>
	/// <value>The keepsake.</value>
	public KeepsakeItem Keepsake
	{
		get { return keepsake; }
	}

	/// <summary>
	/// Reference to a spawned Suitcase, for the keepsake.
	/// </summary>
	/// <value>The keepsake suitcase.</value>
	public Suitcase KeepsakeSuitcase
	{
		get { return keepsakeSuitcase; }
	}

	/// <summary>
	/// Component for setting remaining time, and confirming to purchase rooms.
	/// </summary>
	public RenovateInfo RenovateInfo 
	{
		get { return renovateInfo; }
	}

	/// <summary>
	/// View of the grid in the scene, that isn't a shader or on the floor.
	/// </summary>
	/// <value>The grid.</value>
	public GameObject Grid 
	{
		get { return grid; }
	}

	/// <summary>
	/// Accessor for Room Loading screen
	/// </summary>
	public RevealPopup RevealPopup {
		get { return revealPopup; }	
	}

	/// <summary>
	/// Is the room a shed or terrace?
	/// </summary>
	/// <value><c>true</c> if is outside room; otherwise, <c>false</c>.</value>
	public bool IsOutsideRoom 
	{
		get { return RoomNumber.StartsWith("FY"); }
	}

	/// <summary>
	/// Are we an inside room?
	/// </summary>
	/// <value><c>true</c> if is inside room; otherwise, <c>false</c>.</value>
	public bool IsInsideRoom
	{
		get { return RoomNumber.Contains("R"); }
	}
	
	/// <summary>
	/// Checks the house controller for renovation information, used in UI components
	/// </summary>
	public bool IsRenovated
	{
		get { return HouseController.Instance.RoomsRenovated.Contains(this); }
	}

	/// <summary>
	/// Returns true if the room has the total number of kitties + additional number of kitties in it
	/// </summary>
	/// <value><c>true</c> if this instance is full room; otherwise, <c>false</c>.</value>
	public bool IsFullRoom 
	{
		// A room counts as full once its total reaches the default capacity plus the extra
		// capacity. Exploring cats and placed visiting-quest cats count towards it.
		get { return GetTotalKittiesFromRoom() >= this.roomKitties.TotalNumberOfCats + this.roomKitties.AdditionalNumberOfCats; }
	}

    /// <summary>
    /// A room that is renovated, and not full. Used to determine when to show a radiating glow.
    /// </summary>
    public bool HasAvailableRoom 
	{
        get 
		{
			if (!IsRenovated)
			{
				return false;
			}

			// All rooms need to be full, before allowing players to paw more cats into a room
			return !IsFullRoom;
		}
    }

	/// <summary>
	/// Anchor where the keepsake suitcase is placed.
	/// </summary>
	public Transform KeepsakeAnchor
	{
		get { return keepsakeAnchor; }
	}

	/// <summary>
	/// Persisted number of extra cats allowed in this room.
	/// </summary>
	public ObservablePrefInt AdditionalNumberOfCats
	{
		get { return additionalNumberOfCats; }
		set { additionalNumberOfCats = value; }
	}

	/// <summary>
	/// Caches the room components, configures them and spawns the renovation info.
	/// </summary>
	private void Awake()
	{
		// Create the NavMesh mask relevant to this room
		this.navMeshMask = 1 << NavMesh.GetAreaFromName(this.RoomNumber);

		// Cache the RoomFurniture component
		this.roomFurniture = GetComponent<RoomFurniture>();

		// Cache the RoomKitties component
		this.roomKitties = GetComponent<RoomKitties>();

		// Cache the RoomUnlock component
		this.roomUnlock = GetComponent<RoomUnlock>();

		/* Run configurations for each component */
		// Configure the furniture system for this room
		this.roomFurniture.SetUpRoom(this);

		// Configure the kitties system for this room
		this.roomKitties.SetRoom(this);

		// Configure for the unlocks for this room
		this.roomUnlock.SetRoom(this);

		// The grid stays hidden until furniture placement turns it on.
		this.ShowGrid(false); // Disable Grid by default, so not seen until actually exploring furniture placement

		if (this.roomSelectionOverlay != null)
		{
			this.roomSelectionOverlay.Room = this;
		}

		// No renovation info is spawned while a friend's house is shown, so renovateInfo stays
		// null there and callers must check it.
		if (this.renovateInfoPrefab != null && FriendHouseController.Instance == null) 
		{
			// Instantiate room info
			var roomInfoGo = Instantiate(this.renovateInfoPrefab, new Vector3(transform.position.x - this.RoomSize.x / 2f, this.PopupHeight(), transform.position.z - this.RoomSize.y / 2f), this.renovateInfoPrefab.transform.rotation, this.transform);
        
			// Grab component from spawned prefab
			if (roomInfoGo != null)
			{
				this.renovateInfo = roomInfoGo.GetComponent<RenovateInfo>();
			}
		}
	}

	private ObservablePrefInt additionalNumberOfCats;
	private const string additionalNumberOfCatsKey = "RoomManager_AdditionalNumberOfCats_";

	void Start()
	{
		// The pref key is the fixed prefix plus the room number, so "R01" reads and writes
		// "RoomManager_AdditionalNumberOfCats_R01". This runs in Start, after every Awake, so
		// AdditionalNumberOfCats is null until then.
		this.additionalNumberOfCats = new ObservablePrefInt(string.Format("{0}{1}", additionalNumberOfCatsKey, RoomNumber), 0);
		this.roomKitties.AdditionalNumberOfCats = this.additionalNumberOfCats;
	}

	private Vector3 GetRoomPopupScale()
	{
		if (this.roomCountGO == null)
		{
			// Without a popup there is nothing to measure, so the larger scale is the default.
			return Vector3.one * MAX_SCALE;
		}
		var cameraPosition = Camera.main.WorldToScreenPoint(this.roomCountGO.transform.position);
		// This is the screen offset of the popup from the screen centre.
		var cameraMagnitude = cameraPosition - new Vector3(Screen.width, Screen.height, 0f) * 0.5f;
		// A popup more than a quarter of the screen height from the centre shrinks. On a 1080
		// pixel high screen, anything over 270 pixels away uses MIN_SCALE.
		return Vector3.one * ((cameraMagnitude.magnitude > Screen.height * 0.25f) ? MIN_SCALE : MAX_SCALE);
	}

	private bool CanShowInfoPanel()
	{
		return MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Pan &&
			this.IsRenovated &&
		    PassiveRewardsManager.Instance.PassiveRewardsCollection.Count == 0 &&
		    !Singleton<RoomSelectionManager>.Instance.IsSelectingRoom &&
		    StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU();
	}

	private void Update()
	{
		if (MasterCamera.Instance == null || this.RoomInfoPanel == null)
		{
			return;
		}
		
		// The panel is toggled every frame, so it hides as soon as any condition in
		// CanShowInfoPanel fails.
		this.RoomInfoPanel.gameObject.SetActive(this.CanShowInfoPanel());
		if (this.roomCountGO != null)
		{
			// A new half-second scale tween starts every frame. Each one heads for whichever of
			// the two scales applies now.
			roomCountGO.transform.DOScale(GetRoomPopupScale(), 0.5f);
		}
	}

	#region Accessor Methods
	/// <summary>
	/// Gets all cats from explorations, + ExploringQuests + NormalQuests + RoomCats, so we can get all cats in room
	/// </summary>
	/// <returns>The total kitties from room.</returns>
	public int GetTotalKittiesFromRoom()
	{
		// Cats out exploring still belong to this room and count towards its capacity.
		List<CustomKittyAttributes> expCats = ExplorationManager.Instance.GetExploringCatsFromRoom(this.RoomNumber);

		int visitingCats = 0;
		foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.KittiesOnVisitingQuests)
		{
			if (kitty == null)
			{
				continue;
			}
			// Visiting-quest cats count only once they are placed in this room. Null entries in
			// the list are skipped.
			if (kitty.placed && kitty.roomNumber == this.RoomNumber)
			{
				visitingCats += 1;
			}
		}

		return this.RoomKitties.KittiesInRoom.Count + expCats.Count + visitingCats;
	}

	public string RoomCountDescription()
	{
		return string.Format("[{0}] current: {1} default: {2} added: {3}", roomNumber, GetTotalKittiesFromRoom() ,this.RoomKitties.TotalNumberOfCats, this.RoomKitties.AdditionalNumberOfCats);
	}

	public bool CanUnlockRoomWithCatLevels()
	{
		// With no cat-level rule set, the room can never be unlocked this way.
		if (catLevelUnlock.Count == 0)
		{
			return false;
		}
		// Only the first rule is checked, and any further entries are ignored. Example: with {3,
		// 5}, three cats at level 5 or above are needed.
		CatLevelUnlock unlock = catLevelUnlock[0];
		var cats = Singleton<CatLevelManager>.Instance.CatsAtOrAboveLevel(unlock.levelRequired);
		return cats.Count >= unlock.numberOfCats;
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Toggles the room count popup.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public void ShowRoomCountPopup(bool show = true)
	{
		if (this.roomCountPopupPrefab == null)
		{
            return;
		}

		// Get our starting position
        if (this.roomCountGO == null)
        {
			// Instantiate room fill kitty counter - small/minimal
            this.roomCountGO = Instantiate(this.roomCountPopupPrefab, new Vector3(transform.position.x - roomSize.x / 2f, this.RoomCountPopupHeight(), transform.position.z - roomSize.y / 2f), this.roomCountPopupPrefab.transform.rotation, this.transform);
		}

		// Update room info
		this.roomCountGO.Configure(this);
		this.roomCountGO.gameObject.SetActive(show);
	}

	public void AllowAdditionalCats()
	{
		var panel = Singleton<PanelManager>.Instance.GetPanel<AdditionalCatsPanel>();
        if (panel != null)
        {
			panel.ShowForRoom(this);
        }
	}
    #endregion

    #region Private Methods
	/// <summary>
	/// Returns the ground height, optionally raised slightly to avoid z-fighting with the floor
	/// </summary>
	public float GroundHeight(bool addZFlightOffset = true) {

		if (addZFlightOffset) {
			return groundMesh.position.y + 0.01f;
		}

		return groundMesh.position.y;
	}

	private float PopupHeight()
	{
		return this.roomSelectionOverlay == null ? 0f : this.roomSelectionOverlay.transform.position.y + 0.1f;
	}

	private float RoomCountPopupHeight()
	{
		
		if (this.roomSelectionOverlay == null)
		{
			return 0f;
		}

		if (this.IsOutsideRoom)
		{
			return this.roomSelectionOverlay.transform.position.y + 3f;
		}
		return this.roomSelectionOverlay.transform.position.y + 0.1f;
	}
	#endregion

	#region Reveal Popup controls
	/// <summary>
	/// Shows a room that needs renovation popup in world space
	/// </summary>
	public void ShowRevealPopup(bool show = true)
	{
		// The reveal panel shows only once all tutorial groups are complete. The camera returns to
		// panning over the last unlocked room.
		if (show && this.revealPopupPrefab != null)
		{
			// Show the reveal panel once all tutorials are completed
			if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
			{
				var revealPopup = Singleton<PanelManager>.Instance.GetPanel<RevealPanel>();
				if (revealPopup != null)
				{
					revealPopup.ShowForRoom(this.RoomNumber);
				}
			}

			RoomManager lastUnlockedRoomManager = PlayerLevel.Instance.GetUnlockedRoomManager();
			if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Pan && lastUnlockedRoomManager != null)
			{
				MasterCamera.Instance.ReturnToPan(false);
				MasterCamera.Instance.SetPassiveCamPosition(lastUnlockedRoomManager.RoomCameraNode.cameraPosition.position, false);
			}
		}
		// This line also runs when show is false, so revealPopupPrefab and RoomInfoPanel must be
		// set even then. The RoomInfo canvas stays disabled until Entered turns it back on.
		this.revealPopupPrefab.gameObject.SetActive(true);
		this.RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = false;
	}
    #endregion

	#region Renovate Info
	public void UpdateBadgeVisibility()
	{
		if (renovateInfo == null)
		{
			return;
		}
		if (this.renovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked)
		{
			this.renovateInfo.UnlockedImage.SetActive(PassiveRewardsManager.Instance.PassiveRewardsCollection.Count == 0);
		}
	}

	public void UpdateRenovationVisibilty(bool active)
	{
		if (this.renovateInfo == null)
		{
			return;
		}
		this.roomSelectionOverlay.gameObject.SetActive(active);

		// Debris and the overlay follow the active flag, and the construction timer shows only
		// while renovating.
		if (active) {
			this.roomUnlock.ShowDebris();
		} else 
		{
			this.roomUnlock.RemoveDebris();
		}

		if (this.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Renovating) {
			this.renovateInfo.ConstructionTimer.SetActive(active);
		}

		if (active && this.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked) 
		{
			this.UpdateBadgeVisibility();
		}
		else if (!active && PassiveRewardsManager.Instance.PassiveRewardsCollection.Count == 0 
				&& this.RenovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked) 
		{
			this.renovateInfo.UnlockedImage.SetActive(false);
		}
	}

	/// <summary>
	/// public for triggering the suitcase for keepsake system
	/// </summary>
	/// <param name="isOpen">If set to <c>true</c> is open.</param>
	/// <param name="keepsake">Keepsake.</param>
	public Suitcase AddKeepsakeSuitcase(bool isOpen = false, KeepsakeItem keepsake = null)
	{
		// Catch for existing suitcase
		if (this.keepsakeSuitcase != null)
		{
			Destroy(this.keepsakeSuitcase.gameObject);
			keepsakeSuitcase = null;
		}
		// Create suitcase
		var suitcasePrefab = isOpen ? KeepsakesManager.Instance.OpenSuitcasePrefab : KeepsakesManager.Instance.ClosedSuitcasePrefab;
		this.keepsakeSuitcase = Instantiate(suitcasePrefab, transform);
		this.keepsakeSuitcase.Configure(this, keepsake);
		// The suitcase uses the keepsake anchor, or falls back to the room camera node. The living
		// room always uses the anchor, and there it must be assigned.
		this.keepsakeSuitcase.transform.position = (this.keepsakeAnchor != null ? this.keepsakeAnchor : this.roomCameraNode.cameraPosition).position;
		if (this.RoomNumber == HouseController.Instance.LivingRoomR01Identifier) {
			this.keepsakeSuitcase.transform.position = keepsakeAnchor.position;
		}
		if (isOpen) 
		{
        	KittyQuestManager.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.KeepsakeFound);
		}
		return this.keepsakeSuitcase;
	}

	/// <summary>
	/// Adds the room's hero cat (Boots, Custard or Taco) to the collection when it is not adopted yet.
	/// </summary>
	/// <param name="roomNumber">Room number.</param>
	void AddHeroCat(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return;
		}

		if (roomNumber == HouseController.Instance.MasterBedroomR02Identifier) 
		{
			// Make sure we do not skip this check, when coming back from a dream
			if(!PlayerKitties.Instance.AdoptedCollection.Contains(KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.BootsIdentifier).Attributes)) 
			{
				// Create boots
				PlayerKitties.Instance.AddBoots(true);
			}
		} 
		else if (roomNumber == HouseController.Instance.TerracedGardenFY02Identifier) 
		{
			// Make sure we do not skip this check, when coming back from a dream
			if(!PlayerKitties.Instance.AdoptedCollection.Contains(KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.CustardIdentifier).Attributes)) 
			{
				// Create custard
				PlayerKitties.Instance.AddCustard(true);
			}
		} 
		else if (roomNumber == HouseController.Instance.BallroomR04Identifier) 
		{
			// Make sure we do not skip this check, when coming back from a dream
			if(!PlayerKitties.Instance.AdoptedCollection.Contains(KittyManager.Instance.GetKittyItem(PlayerKitties.Instance.TacoIdentifier).Attributes)) 
			{
				// Create Taco
				PlayerKitties.Instance.AddTaco(true);
			}
		}
	}

	void CheckKeepsakeStatus()
	{
		if (this.keepsake == null)
		{
			return;
		}

		// The suitcase is spawned closed, and only while the keepsake is missing from the
		// inventory.
		if (!KeepsakeInventory.Instance.GetItems().Contains(this.keepsake.ID))
		{
			this.AddKeepsakeSuitcase(false, keepsake);
		}
	}

	/// <summary>
	/// Updates the overlay, renovation info and debris for the current renovation status of the room
	/// </summary>
	public void CheckRenovatedStatus()
	{
		// Check if this room is renovated, as this may have been set in update
		if (this.IsRenovated)
		{
			this.roomSelectionOverlay.Hide();
			this.renovateInfo.Configure(this, RenovateInfo.RenovateStatus.Ready);
			this.roomUnlock.RemoveDebris();
			this.CheckKeepsakeStatus();
			this.AddHeroCat(this.RoomNumber);
		}
        else if (HouseController.Instance.IsRoomLocked(this.RoomNumber))
		{
			this.roomSelectionOverlay.Hide();
            // Outside rooms never show the locked overlay.
            if (!this.IsOutsideRoom)
            {
				this.roomSelectionOverlay.ShowLocked();
			}
			this.renovateInfo.Configure(this, RenovateInfo.RenovateStatus.Locked);
		}
		else if (HouseController.Instance.GetRenovationStartTime(this.RoomNumber) != DateTime.MinValue)
		{
			this.roomSelectionOverlay.Hide();
			this.renovateInfo.Configure(this, RenovateInfo.RenovateStatus.Renovating);
		}
		else
		{
			this.roomSelectionOverlay.ShowValid();
			this.renovateInfo.Configure(this, RenovateInfo.RenovateStatus.Unlocked);
		}
	}

	public void LockedRoomTapped()
	{
		if(Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>().gameObject.activeInHierarchy)
		{
			return;
		}

		if (FriendHouseController.Instance != null)
		{
			return;
		}

		// Check if this room is within a story moment, and is a locked room
		if (HouseController.Instance.IsRoomRenovated(this.RoomNumber))
		{
			return;
		}
		if (!HouseController.Instance.IsRoomLocked(RoomNumber)) 
		{
			// Must have a renovation for the room to continue below logic
			if (renovateInfo == null)
			{
				return;
			}

			// The renovate panel opens only for rooms that are unlocked and not yet renovating.
			if(renovateInfo.CurrentStatus == RenovateInfo.RenovateStatus.Unlocked)
			{
				RenovatePanel panel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
				if (panel != null)
				{
					panel.Configure(this);
				}
				Singleton<PanelManager>.Instance.ShowPanel(typeof(RenovatePanel), false);
			}
		}
		else if (renovateInfo != null)
		{
			renovateInfo.ShowLocked();
		}
	}
	#endregion

	#region Furniture and Props checks
	/// <summary>
	/// Sleep the kitties on available props in the room.
	/// </summary>
	public void SetSleepingKitties()
	{
		if (this.roomFurniture == null || this.roomFurniture.LoadedItems == null)
		{
			return;
		}
		
		foreach (FurnitureItem fItem in this.roomFurniture.LoadedItems)
		{
			// Catch for errors, where this fItem doesn't exist.
			if (fItem == null)
			{
                // One null item ends the whole pass, so later props get no sleepers.
                return;
			}

			if (this.roomKitties == null || this.roomKitties.KittiesInRoom == null)
			{
                return;
			}

			// Check if the prop can be slept at
			if (string.IsNullOrEmpty(fItem.SleepingTrigger) || this.roomKitties.KittiesInRoom.Count <= 0) 
			{
				continue;
			}

			// Available
			// Set a random cat into this prop
			int randomCat = UnityEngine.Random.Range(0, this.roomKitties.KittiesInRoom.Count);
			KittyController roomKitty = this.roomKitties.KittiesInRoom[randomCat];
			if (roomKitty != null)
			{
				roomKitty.SleepOnProp(fItem);
			}
		}
	}

	/// <summary>
	/// Returns a random FurnitureItem that is sleepable, available and not ignoreItemId - created for background cat placement
	/// </summary>
	/// <param name="ignoreItemId">Ignore item identifier.</param>
	public FurnitureItem GetRandomUnusedProp(string ignoreItemId = null)
	{
		if (this.roomFurniture.LoadedItems == null || this.roomFurniture.LoadedItems.Count == 0)
		{
			return null;
		}

		// Available props
		List<FurnitureItem> availableItems;
		if (ignoreItemId != null)
		{
			// The random pick is drawn before the empty check. With an empty list Range(0, 0)
			// returns 0, and the check returns null instead.
			availableItems = this.roomFurniture.LoadedItems.Where(item => item.IsAvailable && item.Data.ItemId != ignoreItemId).ToList();
		}
		else
		{
			availableItems = this.roomFurniture.LoadedItems.Where(item => item.IsAvailable).ToList();
		}

		// Return random prop
		int pick = UnityEngine.Random.Range(0, availableItems.Count);
		return availableItems.Count > 0 ? availableItems[pick] : null;
	}

	public Vector3 GetRandomLocation()
	{
		// The spread is shrunk by 4 units on each axis. A room of 10 by 8 samples a 6 by 4 area,
		// offset 2 units in from the room origin towards negative X and Z.
		Vector3 roomSize = new Vector3(this.RoomSize.x - RANDOM_POS_SHRINKAGE, 1, this.RoomSize.y - RANDOM_POS_SHRINKAGE);
		Vector3 relative = new Vector3(UnityEngine.Random.Range(0f, roomSize.x), 0, UnityEngine.Random.Range(0f, roomSize.z));
		Vector3 offset = new Vector3(RANDOM_POS_SHRINKAGE, 0f, RANDOM_POS_SHRINKAGE) * 0.5f;
		// The room's transform sits at its max X/Z corner, so positions are subtracted from it.
		return transform.position - offset - relative;
	}
	#endregion
	
	#region Room Details Accessors
	public Bounds GetBounds(bool subtractWallWidth = false)
	{

		if (!subtractWallWidth) {
			// The bounds are centred half a room back from the transform and are 3 units tall. The
			// wall option trims 0.6 from each of width and depth.
			return new Bounds(transform.position - new Vector3(RoomSize.x / 2f, 0, RoomSize.y / 2f), new Vector3(RoomSize.x, 3, RoomSize.y));
		}
		return new Bounds(transform.position - new Vector3(RoomSize.x / 2f, 0, RoomSize.y / 2f), new Vector3(RoomSize.x - 0.6f, 3, RoomSize.y - 0.6f));
	}

    /// <summary>
    /// Gets a list of all FurnitureItem loaded in this room
    /// </summary>
    /// <returns>List of loaded furniture in this room</returns>
    public List<FurnitureItem> GetLoadedFurniture()
    {
        return roomFurniture.LoadedItems;
    }

	#region Furniture lookup by id (null-safe while furniture reloads)
    /// <summary>
    /// Returns the FurnitureItem in the specified room by the furniture id, This has no ownership or availability checks
    /// </summary>
    /// <returns>FurnitureItem found - Can be null</returns>
    public FurnitureItem GetFurnitureWithId(string furnitureId)
    {
		if (string.IsNullOrEmpty(furnitureId))
		{
			return null;
		}

		// Null check is done on the returned item, because we can't use BuyData on currenlty placing furniture, as it's null
		return GetLoadedFurniture().FirstOrDefault(item => item != null && item.Data.ItemId.Equals(furnitureId));
    }
	#endregion

	/// <summary>
	/// Toggles the room grid, for dragging furniture placement
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public void ShowGrid(bool show)
	{
		if (this.grid != null)
		{
			this.grid.SetActive(show);
		}
	}

	/// <summary>
	/// Handle the arrival to a new room via a panned move/pinch.
	/// </summary>
	public void Entered()
	{
		if(revealPopupPrefab != null)
		{
			revealPopupPrefab.OnClicked();
			if (this.RoomInfoPanel != null)
			{
				// Re-enable the RoomInfo canvas hidden by ShowRevealPopup()
				this.RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = true;
			}
		}
	}

	/// <summary>
	/// Returns the closest point to the given position on any of the drag range colliders, falling back to the grid collider.
	/// </summary>
	public Vector3 GetClosestDragPos(Vector3 position)
	{
		if (this.dragRangeColliders == null || this.dragRangeColliders.Length == 0) 
		{
			// With no drag colliders assigned, the grid collider is cached in their place, and the
			// grid must then have a collider.
			this.dragRangeColliders = new Collider[] { this.grid.GetComponent<Collider>() };
		}

		Vector3 closestPoint = this.dragRangeColliders[0].ClosestPoint(position);
		// Squared distances are compared so no square roots are needed.
		float closestDist = (position - closestPoint).sqrMagnitude;

		for (int i = 1; i < this.dragRangeColliders.Length; i++) 
		{
			Vector3 currentPointOnSurface = this.dragRangeColliders[i].ClosestPoint(position);
			var currentPointDist = (position - currentPointOnSurface).sqrMagnitude;
			if (currentPointDist < closestDist) 
			{
				closestDist = currentPointDist;
				closestPoint = currentPointOnSurface;
			}
		}

		return closestPoint;
	}

	public bool IsCatInRoom(string catID)
	{
		if (string.IsNullOrEmpty(catID))
		{
			return false;
		}

		if (this.roomKitties != null)
		{
			return this.roomKitties.ContainsCat(catID);
		}
		return false;
	}

	public List<KittyController> GetAllCatsWithRarity(KittyController.Rarity rarity)
	{
		if (this.RoomKitties == null || this.RoomKitties.KittiesInRoom == null)
		{
			return new List<KittyController>();
		}
		return this.RoomKitties.KittiesInRoom.Where(kitty => kitty != null && kitty.Attributes.rarity == rarity).ToList();
	}
	#endregion

	#region Mono Debug Methods
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		// Add extra point for keepsake anchor
		Gizmos.DrawSphere((this.keepsakeAnchor != null ? this.keepsakeAnchor : roomCameraNode.cameraPosition).position, 0.35f);
		Gizmos.color = Color.white;
	}

	private void OnDrawGizmosSelected()
	{
		// Render nav window
		Gizmos.color = Color.cyan;
		Vector3 roomSize = new Vector3(this.RoomSize.x - RANDOM_POS_SHRINKAGE, 1, this.RoomSize.y - RANDOM_POS_SHRINKAGE);
		Gizmos.DrawWireCube(transform.position - (roomSize * 0.5f) - (new Vector3(RANDOM_POS_SHRINKAGE, 0f, RANDOM_POS_SHRINKAGE) * 0.5f), roomSize);
		Gizmos.color = Color.white;
	}
	#endregion Mono Debug Methods
}
