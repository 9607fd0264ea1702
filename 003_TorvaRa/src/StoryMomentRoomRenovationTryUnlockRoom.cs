/*
 * Steers the player into trying to renovate a room that needs exploration first. Once no item is
 * being placed, the renovate panel's close button and hardware purchase are locked and the camera
 * moves to the room. Showing the renovate panel then brings a delayed dialogue. If an exploration
 * slot and a home cat are available, the dialogue completes the moment; otherwise it shortens an
 * exploration and reopens the panel later. Completion triggers the send-exploring moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using KittyKeeper;

[CreateAssetMenu (fileName = "StoryMomentRoomRenovationTryUnlockRoom.asset", menuName = "KittyKeeper/StoryMoments/MomentRoomRenovationTryUnlockRoom")]
public class StoryMomentRoomRenovationTryUnlockRoom : StoryMoment
{
	[SerializeField] string roomId;
	[SerializeField, Tooltip ("float value")] float dialogueDelay = 2;
	[SerializeField] DialogueComponent[] dialogue;
	[SerializeField] DialogueComponent[] waitRequiredDialogue;
	[SerializeField] bool forceFreeExploring;

	LocationItem waverlyPark;
	LocationItem downtown;
	RenovatePanel renovatePanel;

	/// <summary>
	/// Each location is found by name on first access and cached; while the cache is null, each
	/// access repeats the lookup.
	/// </summary>
	LocationItem WaverlyPark
    {
        get
        {
            if (waverlyPark == null)
				waverlyPark = LocationManager.Instance.GetLocationWithName ("Waverly Park");
			return waverlyPark;
        }
    }

	LocationItem Downtown
    {
        get
        {
            if (downtown == null)
				downtown = LocationManager.Instance.GetLocationWithName ("Downtown");
			return downtown;
        }
    }

	RenovatePanel RenovatePanelRef
	{
		get
		{
			if (renovatePanel == null)
				renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();

			return renovatePanel;
		}
	}

	public override bool IsUIMoment ()
	{
		return false;
	}

	public override void PrepareMoment (bool firstMomentAfterRestart = false)
	{
		if (prepared)
			return;

		base.PrepareMoment ();

		// An empty roomId falls back to the garden room identifier and is stored back into the
		// field.
		if (string.IsNullOrEmpty (roomId))
			roomId = HouseController.Instance.TerracedGardenFY02Identifier;

		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;

		StoryMomentManager.Instance.StartCoroutine (WaitForSafeStart ());
	}

	void OnPanelShown (Panel panel)
	{
		if (panel is RenovatePanel)
			StoryMomentManager.Instance.StartCoroutine (ShowDialogue (dialogueDelay));
	}

	IEnumerator WaitForSafeStart ()
	{
		// Polls each frame until no edit mode is active; only then are the panel locks and the
		// camera move applied.
		while (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
		{
			yield return null;
		}

		RenovatePanelRef.LockClose (true);
		RenovatePanelRef.LockHardwarePurchase(true);
		MasterCamera.Instance.ReturnToPan(false);

		RoomManager targetRoomManager = HouseController.Instance.GetRoom (roomId);
		if (targetRoomManager != null)
		{
			MasterCamera.Instance.SetPassiveCamPosition (targetRoomManager.RoomCameraNode.cameraPosition.position, false);
			targetRoomManager.RenovateInfo.PulseMainImage (true);
		}
	}

	public override void TriggerMoment ()
	{
		base.TriggerMoment ();
	}

	IEnumerator ShowDialogue (float delay)
	{
		yield return new WaitForSecondsRealtime (delay);

		if (ReadyToProceedToExploration())
		{
			PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue (DialoguePanel.DialogueCharacters.Jude, dialogue, delegate
				{
					CoroutineHelper.Instance.StartCoroutine (DelayCloseHand ());
					TriggerComplete ();
				});

			if (forceFreeExploring)
				PanelManager.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;
		}
		else
		{
			PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue (DialoguePanel.DialogueCharacters.Jude, waitRequiredDialogue, delegate
				{
					RenovatePanelRef.Hide ();

					CustomKittyAttributes kitty = GetFirstExploringCat ();
					if (kitty != null)
					{
						// A return time five seconds ahead brings the cat home soon. With no
						// common or rare cat at home, that return raises the home count above
						// zero, so WaitForReadyness can pass.
						kitty.explorationReturn = System.DateTime.Now.AddSeconds(5);
					}

					StoryMomentManager.Instance.StartCoroutine (WaitForReadyness());
				});
		}
	}

	int ExploringCatsCountForLocation (LocationItem location)
    {
        if (location == null)
            return 0;

		return ExplorationManager.Instance.GetExploringCatsForLocation(location).Count;
    }

	bool HasAvailableExplorers()
	{
		int commonCatCount = BetterSingleton<PlayerKitties>.Instance.GetHomeCount(KittyController.Rarity.Common);
		int rareCatCount = BetterSingleton<PlayerKitties>.Instance.GetHomeCount(KittyController.Rarity.Rare);
		return (commonCatCount + rareCatCount) > 0;
	}

	bool ReadyToProceedToExploration()
	{
		// Example: 3 cats at Waverly Park and 2 at Downtown pass the location test because
		// Downtown has 2, but with no common or rare cats at home the result is still false.
		return (ExploringCatsCountForLocation(WaverlyPark) <= 2 || ExploringCatsCountForLocation(Downtown) <= 2) && HasAvailableExplorers();
	}

	CustomKittyAttributes GetFirstExploringCat ()
    {
		List<CustomKittyAttributes> exploringCats = ExplorationManager.Instance.GetExploringCatsForLocation(WaverlyPark);
        // Falls back to Downtown only when Waverly Park has no exploring cats, and returns null
        // when both are empty.
        if (exploringCats.Count == 0)
			exploringCats = ExplorationManager.Instance.GetExploringCatsForLocation(Downtown);
        
		if (exploringCats.Count > 0)
			return exploringCats[0];

		return null;
    }

	bool StillProcessing()
	{
		// True while the exploration check fails, an item is being placed, a room is being
		// selected or any panel is active.
		return !ReadyToProceedToExploration() || ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None || RoomSelectionManager.Instance.IsSelectingRoom || PanelManager.Instance.GetActivePanel() != null;
	}

	IEnumerator WaitForReadyness ()
	{
		while (StillProcessing())
		{
			// Rechecks every half second of scaled time, unlike the realtime dialogue delays.
			yield return new WaitForSeconds (0.5f);
		}

		RenovatePanelRef.Configure (HouseController.Instance.GetRoom (roomId));
		RenovatePanelRef.Show ();
	}

	IEnumerator DelayCloseHand ()
	{
		// Waits one frame before freeing and pulsing the close button.
		yield return null;
		RenovatePanelRef.LockClose (false);
		RenovatePanelRef.PulseClose ();
		RenovatePanelRef.ShowCloseHand ();
	}

	protected override void TriggerComplete ()
	{
		// Unsubscribing stops further renovate panel openings from starting the dialogue again.
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup (this);
		base.TriggerComplete ();

		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup (StoryMomentManager.MomentTriggers.RR3_SendExploring);
	}
}
