/*
 * Holds one room's renovation coin cost, shed upgrade cost, unlock time, required materials and
 * debris objects. SetRoom links it to its RoomManager and works out the gem price to rush the
 * unlock; Renovate and GetUnlockedLevel read the room number through that link, so SetRoom must
 * run before them. Unlock and Renovate pass the work to HouseController, and the debris objects
 * are shown or hidden as a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomUnlock : MonoBehaviour
{
	[Serializable]
	public struct RequiredMaterial
	{
		public MaterialItem material;
		public int cost;
	}

	private RoomManager room;
	[SerializeField]
	private int renovationCost;
	[SerializeField]
	private int shedUpgrade;
	[SerializeField]
	private int unlockTimeSeconds;
	private int rushGemRequirement;
	/// <summary>
	/// Each entry pairs a material with the amount HardwareManager must be able to remove before an
	/// upgrade can go ahead.
	/// </summary>
	[SerializeField]
	private List<RequiredMaterial> requiredMaterials;

	[SerializeField]
	private List<Transform> roomDebris;

	public RoomUnlock Instance
	{
		get;
		private set;
	}

	public int RenovationCost
	{
		get { return renovationCost; }
	}

	public int ShedUpgrade
	{
		get { return shedUpgrade; }
	}

	public int UnlockTimeSeconds
	{
		get { return unlockTimeSeconds; }
	}

	public int RushGemRequirement
	{
		get { return rushGemRequirement; }
		set { rushGemRequirement = value; }
	}

	public List<RequiredMaterial> RequiredMaterials
	{
		get { return requiredMaterials; }
	}

	private bool IsShedUpgradeAvailable
	{
		get { return shedUpgrade > 0; }
	}

	private void Awake()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = this;
	}

	public void SetRoom(RoomManager room)
	{
		this.room = room;
		// Float division turns seconds into fractional hours, so 5400 seconds gives 1.5 hours
		// rather than being cut down to 1.
		rushGemRequirement = Utils.Currency.CalculateGemCost(unlockTimeSeconds / 3600f);
	}
		
	/// <summary>
	/// Allow purchase of this specified room
	/// </summary>
	public void Unlock()
	{
		HouseController.Instance.ConfigureRoomStatuses();
	}

	public void Renovate()
	{
		if (room != null) {
			HouseController.Instance.SetRenovatedRoom(room.RoomNumber);
		}
	}

	private bool CanUpgrade()
	{
		// Coins are checked first; any one material that cannot be covered fails the check, and an
		// empty material list passes once the coins do.
		if (!PlayerCurrency.Instance.CanSpendCoins(renovationCost))
		{
			return false;
		}
		foreach (var requiredMaterial in RequiredMaterials)
		{
			if (!HardwareManager.Instance.CanRemoveHardware(requiredMaterial.material, requiredMaterial.cost))
			{
				return false;
			}
		}
		return true;
	}

	public void RemoveDebris() 
	{
		foreach (Transform debris in roomDebris) 
		{
			// Unassigned or destroyed debris entries are skipped instead of throwing.
			if (debris != null)
			{
				debris.gameObject.SetActive(false);
			}
		}

	}

	public void ShowDebris() 
	{
		foreach (Transform debris in roomDebris) 
		{
			if (debris != null)
			{
				debris.gameObject.SetActive(true);
			}		
		}
	}

	public void UpgradeShed()
	{
		// A shed upgrade cost of zero or less spends nothing.
		if (IsShedUpgradeAvailable)
		{
			PlayerCurrency.Instance.SpendCoins(shedUpgrade, 
			                                   PlayerCurrency.SpendTypes.ShedUpgrade, 
			                                   string.Empty, 
			                                   string.Empty);
		}
	}

	/// <summary>
	/// Returns the profile level that unlocks this room - defaults to null if not found. Called from RoomSelect - Add on screen
	/// Uses the levelHouseRooms rather than the RoomUnlock game objects, which change as content is added.
	/// </summary>
	public int? GetUnlockedLevel()
	{
		// Levels are scanned in AllLevelData order, and the first one naming this room wins;
		// entries with no room are skipped, and null is returned when no level matches.
		foreach (var levelData in PlayerLevel.Instance.AllLevelData)
		{
			if (string.IsNullOrEmpty(levelData.roomUnlock))
			{
				continue;
			}

			if (levelData.roomUnlock == this.room.RoomNumber)
			{
				return levelData.level;
			}
		}
		return null;
	}
}
