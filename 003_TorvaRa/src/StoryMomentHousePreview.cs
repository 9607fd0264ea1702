/*
 * A non-UI moment that plays a scripted camera tour over a temporarily swapped house, then
 * restores the player's own house. PrepareMoment shows the vignette and starts RunCameraAnimIE.
 * That waits 5 real seconds and then runs PreparePreviewData, which hides the HUD, empties the
 * rooms, spawns roomFurniturePrefab and replaces PlayerKitties' CatCollection with previewCats. It
 * then resets the camera, starts the animators and hides the suitcase. After 17 seconds,
 * CameraSequenceComplete hides the vignette and ClearPreviewData reloads the real cats, house and
 * furniture before TriggerComplete shows the suitcase again. roomFurnitureObject is created by the
 * preparation coroutine and destroyed by the clearing one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TorvaRa;
using Facebook.MiniJSON;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentPreviewHouse")]
public class StoryMomentHousePreview : StoryMoment
{
	[Serializable]
	public struct CameraPosition
	{
		public Vector3 position;
		public Vector3 rotation;
		public float tweenTime;
		public float delayTime;
	}

	[SerializeField]
	private TextAsset previewCats;
	[SerializeField]
	private TextAsset previewFurnitureData;
	[SerializeField]
	private CameraPosition[] cameraPositions;
	private Transform cameraFollowTarget;
	private int currentCameraPosition = 0;
	[SerializeField]
	private bool skipPreview = false; // Used to skip the preview in certain scenarios where the animation might break things
	[SerializeField]
	private GameObject roomFurniturePrefab;
	private GameObject roomFurnitureObject;

	public override bool IsUIMoment()
	{
		return false;
	}
		
	public override void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		if(prepared)
			return;

		base.PrepareMoment();

		// With skipPreview set, the moment completes during preparation, so no vignette, camera
		// animation or house swap happens. The overridden TriggerComplete still makes the suitcase
		// visible.
		if(skipPreview) {
			TriggerComplete();
			return;
		}

		currentCameraPosition = 0;
		PanelManager.Instance.ShowPanel(typeof(VignettePanel));

		StoryMomentManager.Instance.StartCoroutine(RunCameraAnimIE());
	}

	private IEnumerator PreparePreviewData() {
		PanelManager.Instance.GetPanel<HUDPanel>().gameObject.SetActive(false);
		PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(false);

		Dictionary<string, List<FurnitureAttributes>> previewFurnitureList = new Dictionary<string, List<FurnitureAttributes>>();
		// The cast requires the asset's top-level JSON to be an object; any other shape throws
		// here.
		Dictionary<string, object> previewFurnitureDict = (Dictionary<string, object>)Json.Deserialize(previewFurnitureData.ToString());
		foreach(RoomManager roomManager in HouseController.Instance.AllRooms()) {
			if(roomManager != null)
				roomManager.RoomFurniture.ClearRoom(true);
		}

		// Place preview furniture
		roomFurnitureObject = GameObject.Instantiate(roomFurniturePrefab);

		// Clear rooms, prepare for preview
		foreach(RoomManager roomManager in HouseController.Instance.AllRooms()) {
			// Spawned kitties are destroyed and each list emptied, so only the preview cats loaded
			// below remain. Furniture is cleared again after the prefab was instantiated.
			foreach(KittyController kitty in roomManager.RoomKitties.KittiesInRoom) {
				if(kitty != null)
					Destroy(kitty.gameObject);
			}
			roomManager.RoomKitties.KittiesInRoom.Clear();
			roomManager.RoomFurniture.ClearRoom(true);
		}

		// Last used cat data
		PlayerKitties.Instance.CatCollection = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(previewCats.ToString()));
		// The player's collection has been overwritten with previewCats at this point. Only
		// ClearPreviewData's ClearAllCatsInCollection and LoadCats restore it, so the two
		// coroutines must run as a pair.
		foreach(CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollection) {
			if(kitty == null) { //why does this ever happen? there should never be a null cat in last used cats ever?
				continue;
			}

			// load a rig instead if we are at a rarity that uses one
			GameObject catToLoad;
			// Non-common cats are placed whenever a rig loads, ignoring the owned, placed and
			// exploring flags. Common cats need all three conditions to hold. A null load result
			// places nothing.
			if(kitty.rarity != KittyController.Rarity.Common) { // valid for rigs
				catToLoad = KittyGenerator.Instance.LoadKittyRig(kitty);
				if(catToLoad != null) {
					HouseController.Instance.AddCat(catToLoad, HouseController.Instance.GetRoom(kitty.roomNumber), kitty);
				}
			} else if(kitty.owned && kitty.placed && !kitty.exploring) { // valid for common cats
				catToLoad = KittyGenerator.Instance.LoadKitty(kitty);
				if(catToLoad != null) {
					HouseController.Instance.AddCat(catToLoad, HouseController.Instance.GetRoom(kitty.roomNumber));
				}
			}
		}

		foreach(RoomManager roomManager in HouseController.Instance.AllRooms()) {
			if(roomManager == null)
				continue;

			if(previewFurnitureList.ContainsKey(roomManager.RoomNumber)) {
				roomManager.GetComponent<RoomFurniture>().LoadItemsForFriendsRoom(previewFurnitureList[roomManager.RoomNumber]);
			}
			// Every room is shown as fully unlocked: debris is removed, the selection overlay is
			// hidden and renovate info is set to Ready. ClearPreviewData calls ShowDebris to put
			// the debris back.
			roomManager.RoomUnlock.RemoveDebris();
			roomManager.RoomSelectionOverlay.Hide();
			roomManager.RenovateInfo.Configure(roomManager, RenovateInfo.RenovateStatus.Ready);
		}
		
		// The coroutine finishes at the end of this frame, and RunCameraAnimIE waits for it before
		// resetting the camera.
		yield return new WaitForEndOfFrame();
	}

	private IEnumerator ClearPreviewData() {
		// Realtime waits ignore Time.timeScale, unlike the scaled 17-second wait in
		// RunCameraAnimIE.
		yield return new WaitForSecondsRealtime(1);
		
		PanelManager.Instance.GetPanel<HUDPanel>().gameObject.SetActive(true);
		PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(true);
		foreach(RoomManager roomManager in HouseController.Instance.AllRooms()) {
			if(roomManager == null)
				continue;
			roomManager.RoomUnlock.ShowDebris();
			foreach(KittyController kitty in roomManager.RoomKitties.KittiesInRoom) {
				GameObject.Destroy(kitty.gameObject);
			}
			roomManager.RoomKitties.KittiesInRoom.Clear();
			roomManager.RoomFurniture.ClearRoom(true);
		}
		Destroy(roomFurnitureObject);
		
		// Last used cat data
		PlayerKitties.Instance.ClearAllCatsInCollection(false);
		PlayerKitties.Instance.LoadCats(true);

		// We need to explicitly reload the furniture
		HouseController.Instance.LoadHouse();
		foreach(RoomManager roomManager in HouseController.Instance.AllRooms()) {
			if(roomManager != null)
				roomManager.RoomFurniture.LoadItemsForRoom();
		}

		MasterCamera.Instance.ReturnToPan(true);

		// TriggerComplete comes 1.1 real seconds after ReturnToPan(true). The whole clear-down
		// takes about 2.1 seconds.
		yield return new WaitForSecondsRealtime(1.1f);
		TriggerComplete();
	}

	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}

	protected override void TriggerComplete()
	{
		base.TriggerComplete();
		// Re-shows the suitcase hidden in RunCameraAnimIE; this also runs on the skipPreview path.
		SetSuitcaseVisible(true);
	}

	private IEnumerator RunCameraAnimIE() {
		// Timeline: pan reset, 5 real seconds, preview built, camera zeroed, animators on, then 17
		// seconds of scaled time before cleanup starts.
		MasterCamera.Instance.ReturnToPan(false);

		yield return new WaitForSecondsRealtime(5);
		yield return StoryMomentManager.Instance.StartCoroutine(PreparePreviewData());

		// DOComplete finishes any running tweens on the camera transform, so they cannot overwrite
		// the zeroed position and rotation set next.
		MasterCamera.Instance.MainCam.transform.DOComplete();
		MasterCamera.Instance.MainCam.transform.localPosition = Vector3.zero;
		MasterCamera.Instance.MainCam.transform.eulerAngles = Vector3.zero;
		MasterCamera.Instance.CamFollowObject.GetComponent<Animator>().enabled = true;
		// roomFurnitureObject must already exist from PreparePreviewData, which is why that
		// coroutine is awaited first.
		roomFurnitureObject.GetComponent<Animator>().enabled = true;
		SetSuitcaseVisible(false);
		yield return new WaitForSeconds(17);

		CameraSequenceComplete();
	}

	private void CameraSequenceComplete() {
		PanelManager.Instance.HidePanel(typeof(VignettePanel));
		StoryMomentManager.Instance.StartCoroutine(ClearPreviewData());
	}

	private void SetSuitcaseVisible(bool visible) {
		// Does nothing if the living room or its suitcase is absent.
		RoomManager livingRoomR01 = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
		if(livingRoomR01 != null && livingRoomR01.KeepsakeSuitcase != null) {
			livingRoomR01.KeepsakeSuitcase.gameObject.SetActive(visible);
		}
	}
}
