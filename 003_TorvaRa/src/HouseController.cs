/*
 * Runs the main house scene. It owns which rooms are renovated, where cats and furniture are
 * shown, and the timed special-offer checks. Awake sets the singleton and starts a LoadingState.
 * Start then calls LoadHouse and the gift-box check. LoadHouse rebuilds the renovated-room list
 * from saved prefs and loads player data. It then runs RunPostLoad a frame later, which fixes cat
 * placements and hands control to MKNetInitializeState. Update advances the shared StateMachine
 * every 0.3 seconds. The rest of the game reaches the controller through Instance to place, move
 * or remove cats and to drive room renovation.
 */
using FTUE;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;
using TorvaRa;
using Newtonsoft.Json;

public class HouseController : MonoBehaviour
{
	/// <summary>
	/// Prefix for the per-room saved renovation flags. The dictionary below is indexed by room
	/// number, and each entry defaults to false, so a room with no saved entry counts as not
	/// renovated.
	/// </summary>
	const string renovatedRoomsKey = "HouseController_RenovatedRooms_";
	readonly ObservablePrefDictionary<ObservablePrefBool, bool> renovatedRoomsDict = new ObservablePrefDictionary<ObservablePrefBool, bool>(renovatedRoomsKey, false);
	const string renovateStartTimeKey = "HouseController_RenovationStart_";
	/// <summary>
	/// Per-room renovation start time. It defaults to DateTime.MinValue until
	/// SetRenovationStartTime stamps DateTime.Now.
	/// </summary>
	readonly ObservablePrefDictionary<ObservablePrefDateTime, DateTime> renovateStartTimeDict = new ObservablePrefDictionary<ObservablePrefDateTime, DateTime>(renovateStartTimeKey, DateTime.MinValue);

	private const string renovateStartPlayerAge = "HouseController_RenovationStartPlayerAge_";
	/// <summary>
	/// Per-room player age in days when renovation started. It defaults to 0 and is exposed
	/// publicly so other code can record it. SetRenovatedRoomIE subtracts it from the current days
	/// played for analytics.
	/// </summary>
	readonly ObservablePrefDictionary<ObservablePrefInt, int> renovateStartPlayerAgeDict = new ObservablePrefDictionary<ObservablePrefInt, int>(renovateStartPlayerAge, 0);
	public ObservablePrefDictionary<ObservablePrefInt, int> RenovateStartPlayerAgeDict => renovateStartPlayerAgeDict;

	private const string renovateStartPlayerSessions = "HouseController_RenovationStartPlayerSessions_";
	/// <summary>
	/// Per-room session count when renovation started. SetRenovatedRoomIE subtracts it from the
	/// current session count to report how many sessions the renovation took.
	/// </summary>
	readonly ObservablePrefDictionary<ObservablePrefInt, int> renovateStartPlayerSessionsDict = new ObservablePrefDictionary<ObservablePrefInt, int>(renovateStartPlayerSessions, 0);
	public ObservablePrefDictionary<ObservablePrefInt, int> RenovateStartPlayerSessionsDict => renovateStartPlayerSessionsDict;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before Awake runs and after the scene
	/// object is destroyed.
	/// </summary>
	public static HouseController Instance { get; private set; }
	public delegate void RoomRenovatedDelegate(string roomID);
	public event RoomRenovatedDelegate onRoomRenovated;
	public delegate void FoundDelegate();
	public FoundDelegate foundDelegate;

	/// <summary>
	/// Serialized list, but LoadHouse also adds every room whose saved flag is true, and
	/// SetRenovatedRoomIE appends to it. FindCatInRooms, FindRoomWithCat, CheckRoomCatCounts and
	/// RunPostLoad only look at rooms in this list.
	/// </summary>
	[SerializeField] private List<RoomManager> roomsRenovated;
	public List<RoomManager> RoomsRenovated => roomsRenovated;
	[SerializeField] private GameObject roof;
	public GameObject Roof => roof;
	[SerializeField] private Transform houseDecorations;
	public Transform HouseDecorations => houseDecorations;

	public RoomManager LastVisitedRoom { get; private set; }
	private RoomManager currentRoom;
	/// <summary>
	/// Assigning null clears CurrentRoom but leaves LastVisitedRoom on the previous room.
	/// LastVisitedRoom therefore always holds the most recent non-null room.
	/// </summary>
	public RoomManager CurrentRoom
	{
		get { return currentRoom; }
		set
		{
			currentRoom = value;
			if (currentRoom != null)
			{
				LastVisitedRoom = currentRoom;
			}
		}

	}
	public RoomManager DefaultRoom => GetRoom(LivingRoomR01Identifier);
	[SerializeField] private ItemPlacement itemPlacement;
	public ItemPlacement ItemPlacement => itemPlacement;
	[SerializeField] private Transform roomTransform;
	[SerializeField] private Material lockedMaterial;
	public Material LockedMaterial => lockedMaterial;
	[SerializeField] private Material unlockedMaterial;
	public Material UnlockedMaterial => unlockedMaterial;
	/// <summary>
	/// Remembers the room whose furniture HideFurnitureOutsideRoom last revealed, so repeated calls
	/// for the same room skip the hide-all pass.
	/// </summary>
	private RoomManager lastRevealedRoom;
	public RoomManager LastRevealedRoom => lastRevealedRoom;

	[HideInInspector] public bool ShowSpecialDealPanel;
	[HideInInspector] public bool ShowEventDealPanel;
	[HideInInspector] public bool ShowSpecialKolaDealPanel;
	[HideInInspector] public bool ShowDailyRewardsPanel;
	[HideInInspector] public bool FtuReadyToRenovateFY02;

	public bool IsCollectingPassiveRewards => PassiveRewardsManager.Instance != null && PassiveRewardsManager.Instance.PassiveRewardsCollection != null && PassiveRewardsManager.Instance.PassiveRewardsCollection.Count > 0;
	public bool IsProcessingAction => Utils.General.IsProcessingAction();
	/// <summary>
	/// Reports busy when a general action is processing. Unless omitAnytimeMomentCheck is set, it
	/// also reports busy when a saved any-time story moment group is stored and non-empty.
	/// </summary>
	public bool IsProcessing(bool omitAnytimeMomentCheck = false)
	{
		bool processing = Utils.General.IsProcessingAction();

		if (!omitAnytimeMomentCheck)
		{
			processing = processing ||
				(MKPlayerPrefs.HasKey("Story_Moment_Current_AnyTime_Group") &&
				!string.IsNullOrEmpty(MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty)));
		}

		return processing;
	}
	public DateTime LastQuestPanelOpenedDate { get; set; }

	[Header("FTU")]
	[SerializeField]
	private TutorialRoom tutorialRoom;
	public TutorialRoom TutorialRoom => tutorialRoom;

	[SerializeField]
	private NewCatRoom newCatRoom;
	public NewCatRoom NewCatRoom => newCatRoom;

	[SerializeField]
	private PendingManager pendingManager;
	public PendingManager PendingManager => pendingManager;

	[SerializeField]
	private ParticleSystem roomRenovationParticles;
	public DataController DataController { get; private set; }
	public bool ShowPassiveRewards { get; set; }

	/// <summary>
	/// Debug-menu switches read by PresentDailyRewards. The next-reward switch is cleared after one
	/// use; the all-rewards switch stays set.
	/// </summary>
	bool debugForceAllDailyRewards = false;
	bool debugForceNextDailyReward = false;

	#region Room Identifiers

	public string LivingRoomR01Identifier => "R01";
	public string MasterBedroomR02Identifier => "R02";
	public string MusicRoomR03Identifier => "R03";
	public string BallroomR04Identifier => "R04";
	public string FamilyRoomR05Identifier => "R05";
	public string Bedroom2R06Identifier => "R06";
	public string LibraryR07Identifier => "R07";
	public string DiningRoomR08Identifier => "R08";
	public string BilliardRoomR09Identifier => "R09";
	public string StudyR10Identifier => "R10";
	public string Bedroom4R11Identifier => "R11";
	public string ToyRoomR12Identifier => "R12";
	public string BackPorchR13Identifier => "R13";
	public string LaundryRoomR14Identifier => "R14";
	public string Bedroom3R15Identifier => "R15";
	public string Bedroom5R16Identifier => "R16";
	public string PlayRoomR17Identifier => "R17";

	public string GrandEntraceFY01Identifier => "FY01";
	public string TerracedGardenFY02Identifier => "FY02";
	public string RoseGardenFY03Identifier => "FY03";
	public string FormalLawnFY04Identifier => "FY04";
	public string PicnicGroundsFY05Identifier => "FY05";
	public string OrchardFY06Identifier => "FY06";
	public string ArboretumFY07Identifier => "FY07";

	#endregion

	/// <summary>
	/// Main flow state machine. It is created in Awake, advanced from Update on a timer, and
	/// switched to MKNetInitializeState after the post-load step and whenever the app regains focus
	/// or resumes.
	/// </summary>
	public StateMachine StateMachine { get; private set; }
	public StateMachine FtuStateMachine { get; set; }
	/// <summary>
	/// Sets Instance first so code that reaches HouseController.Instance during setup finds it. It
	/// raises the three deal-panel flags so offers may show this session, registers the debug
	/// actions, and enters LoadingState.
	/// </summary>
	void Awake()
	{
		Instance = this;
		DataController = new DataController();
		MKAudioManager.PlayMusic("Background", SoundLibraries.Music, 1.0f, 1.0f, true, MKAudioManager.FadeTypes.FadeOutFadeIn, true);

		ShowSpecialDealPanel = true;
		ShowSpecialKolaDealPanel = true;
		ShowEventDealPanel = true;

		ConfigureDebugMenus();

		this.StateMachine = new StateMachine();
		this.StateMachine.ChangeState(new LoadingState());
	}

	/// <summary>
	/// Counts owned reward items of the current special event, one per reward giver. A cat counts
	/// only if the player has it and it is not a gift-box item. Furniture counts if owned, and a
	/// hat counts if unlocked. Other reward types are ignored. The count is 0 when no event is
	/// running.
	/// </summary>
	int OwnedEventItemsCount()
	{
		SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;

		if (currentEvent == null)
		{
			return 0;
		}

		int count = 0;

		foreach (SpecialEventRewardGiver rewardGiver in currentEvent.SpecialRewardGivers)
		{
			SpecialEventReward reward = rewardGiver.SpecialEventReward;

			switch (reward.GetReward().type)
			{
				case PlayerReward.Reward.Cat:
					if (reward.RewardItem as KittyItem is KittyItem kitty)
					{
						if (BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.Attributes.catId))
						{
							if (!kitty.IsGiftBoxItem)
							{
								count++;
							}
						}
					}
					break;
				case PlayerReward.Reward.Furniture:
					if (reward.RewardItem as ShopFurnitureItem is ShopFurnitureItem furniture)
					{
						if (ItemManager.Instance.GetItemOwned(furniture.ItemId))
						{
							count++;
						}
					}
					break;
				case PlayerReward.Reward.Hat:
					if (reward.RewardItem as ShopHatItem is ShopHatItem hat)
					{
						if (HatManager.Instance.IsHatUnlocked(hat))
						{
							count++;
						}
					}
					break;
			}
		}
		return count;
	}

	/// <summary>
	/// Number of owned items that fill one stage of the gift-box bar: 3 for Small, 4 for Medium, 7
	/// for Large. Any other gift value returns 0. In GiftBoxProgressValidation this makes each
	/// further item advance the gift again, because progress is at least 1 after the increment.
	/// </summary>
	public int BarsToUnlock(GiftBoxData giftBoxProgress)
	{
		switch (giftBoxProgress.gift)
		{
			case GiftBoxProgressBar.Gift.Small:
				return 3;
			case GiftBoxProgressBar.Gift.Medium:
				return 4;
			case GiftBoxProgressBar.Gift.Large:
				return 7;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Recomputes the gift-box progress from the event items the player actually owns and
	/// overwrites the saved value when they differ. Nothing runs if no progress was ever saved.
	/// Every call also resets the candy store's bought-items count to 0.
	/// </summary>
	public void GiftBoxProgressValidation()
	{
		string key = "GiftBoxProgressBar_Progress";

		if (!TorvaRa.MKPlayerPrefs.HasKey(key))
		{
			return;
		}

		// Only the first element of the stored array is used as the saved progress.
		GiftBoxData effectiveProgress = JsonHelper.FromMKNetJson<GiftBoxData>(key, null)[0];

		GiftBoxData calculatedProgress = new GiftBoxData()
		{
			gift = GiftBoxProgressBar.Gift.Small,
			progress = 0
		};

		// Replays ownership one item at a time. With 5 owned items: progress reaches 3 and Small
		// becomes Medium at 0, then two more items give Medium with progress 2. With 14 items,
		// 3+4+7 items pass Small, Medium and Large, leaving the gift one step past Large with
		// progress 0.
		int ownedCount = OwnedEventItemsCount();

		for (int i = ownedCount; i > 0; i--)
		{
			calculatedProgress.progress++;

			if (calculatedProgress.progress >= BarsToUnlock(calculatedProgress))
			{
				calculatedProgress.gift++;
				calculatedProgress.progress = 0;
			}
		}

		// With all 14 counted event items owned, the Snowy cat is granted here if the player does
		// not have it yet.
		if (OwnedEventItemsCount() == 14 && !BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(BetterSingleton<PlayerKitties>.Instance.SnowyIdentifier))
		{
			CatReward snowy = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "CandyStore"), KittyManager.Instance.Snowy, Singleton<PanelManager>.Instance.ScalarParent);
			snowy.ApplyReward();
		}

		MKLog.LogFormat("Owned count: {0}", OwnedEventItemsCount());
		MKLog.LogFormat("Gift: {0}, {1}", calculatedProgress.gift, calculatedProgress.progress);

		// Saves only when the stored gift or progress disagrees with the replayed one. The value
		// is written back as a one-element array, matching how it is read above.
		if (calculatedProgress.gift != effectiveProgress.gift || calculatedProgress.progress != effectiveProgress.progress)
		{
			effectiveProgress = calculatedProgress;
			JsonHelper.SaveMKNetJson<GiftBoxData>(key, new GiftBoxData[] { effectiveProgress });
			TorvaRa.MKPlayerPrefs.Save(true);
		}

		Singleton<CandyManager>.Instance.ItemsBoughtCount = 0;
	}
	#region Debug

	/// <summary>
	/// Registers the debug-menu actions under keys built from the prefix. Most actions close the
	/// menu after running; the collection-only action does not.
	/// </summary>
	void ConfigureDebugMenus(string prefix = "HouseController_")
	{
		DebugMenu.Instance.SetFunction(prefix + "ForceAllDaily", "Force All Daily Rewards", () =>
		{
			debugForceAllDailyRewards = true;
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "ForceNextDaily", "Force Next Daily Reward", () =>
		{
			debugForceNextDailyReward = true;
			Singleton<PanelManager>.Instance.ShowPanel(typeof(DailyRewardsPanel));
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "AddHalloweenCatsAndFurniture", "Add Halloween Cats & Furniture", () =>
		{
			List<string> debugCatIds = new List<string>();
			debugCatIds.Add("P0001");
			debugCatIds.Add("LE008");
			debugCatIds.Add("LE009");
			debugCatIds.Add("LE010");
			AddDebugCats(debugCatIds);

			debugCatIds = new List<string>();
			debugCatIds.Add("00109a");
			debugCatIds.Add("00110a");
			debugCatIds.Add("00111a");
			debugCatIds.Add("00112a");

			AddDebugFurniture(debugCatIds);

			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "AddChristmasCatsAndFurniture", "Add Christmas Cats & Furniture", () =>
		{
			List<string> debugCatIds = new List<string>();
			debugCatIds.Add("P0002");
			debugCatIds.Add("P0003");
			debugCatIds.Add("LE011");
			debugCatIds.Add("LE012");
			debugCatIds.Add("UR004");
			AddDebugCats(debugCatIds);

			debugCatIds = new List<string>();
			debugCatIds.Add("00113a");
			debugCatIds.Add("00114a");
			debugCatIds.Add("00115a");
			debugCatIds.Add("00116a");
			debugCatIds.Add("00117a");
			debugCatIds.Add("00118a");

			AddDebugFurniture(debugCatIds);

			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "AddAllIapSpecialEventCats", "Add all IAP/Event cats", () =>
		{
			AddDebugRareCats();

			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "AddStCatrick", "Add St. Catrick", () =>
		{
			List<string> debugCatIds = new List<string>();
			debugCatIds.Add("LE013");
			AddDebugCats(debugCatIds);

			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "AddEasterCat", "Add Cuddles (Easter 2019)", () =>
		{
			DebugMenu.Instance.Close();

			List<string> ids = new List<string>();
			ids.Add("UR005");
			AddDebugCats(ids);
		});

		DebugMenu.Instance.SetFunction(prefix + "AddEasterBasket", "Add Easter Basket (Easter 2019)", () =>
		{
			DebugMenu.Instance.Close();

			List<string> ids = new List<string>();
			ids.Add("00119a");
			AddDebugFurniture(ids);
		});

		DebugMenu.Instance.SetFunction(prefix + "UnlockAllAvailableRooms", "Reno All Available Rooms", () =>
		{
			RenoAllUnlockedRooms();

			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "FillTheHouseWithCats", "Fill The House With Cats (Not Placed)", () =>
		{
			foreach (RoomManager room in AllUnlockedRooms())
			{
				// Re-reads the room's cat count after each spawn, so the loop keeps adding
				// generated cats until the room reaches TotalNumberOfCats.
				for (int i = room.GetTotalKittiesFromRoom(); i < room.RoomKitties.TotalNumberOfCats; i = room.GetTotalKittiesFromRoom())
				{
					GameObject debugKitty = KittyGenerator.Instance.LoadKitty(CreateKitty());
					AddCat(debugKitty, room);
				}
			}

			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "Add50CatsToCollection", "Add 50 Cats To Collection", () =>
		{
			for (int i = 0; i < 50; i++)
			{
				BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(CreateKitty());
			}
		});

		DebugMenu.Instance.SetFunction(prefix + "ReturnAllCatsToCollection", "Return All Cats To Collection", () =>
		{
			// For each collection cat, ends its exploration if it is exploring. If it is marked
			// placed and found in a renovated room, its scene object is destroyed and placed is
			// cleared. The collection is saved once at the end.
			foreach (CustomKittyAttributes cat in BetterSingleton<PlayerKitties>.Instance.CatCollection)
			{
				if (cat.exploring)
				{
					ExplorationManager.Instance.RemoveExploringCat(cat, false);
				}

				if (cat.placed)
				{
					GameObject foundCat = FindCatInRooms(cat.catId);
					if (foundCat != null)
					{
						Destroy(foundCat);
						cat.placed = false;
					}
				}
			}

			BetterSingleton<PlayerKitties>.Instance.SaveCats();
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "Add100OfEachHardware", "Add 100 Of Each Hardware", () =>
		{
			foreach (MaterialItem material in HardwareManager.Instance.AllHardware)
			{
				HardwareManager.Instance.AddHardware(material, 100);
			}
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "GiftBoxReveal", "Gift Box Reveal", () =>
		{
			Singleton<PanelManager>.Instance.ShowPanel(typeof(GiftBoxRevealPanel));
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "ShowSpecialEventEndedPanel", "Show Special Event Ended Panel", () =>
		{
			// Sets the intro-moment flag and deletes the event-completed key, then saves
			// immediately so the changed prefs persist.
			TorvaRa.MKPlayerPrefs.SetInt("Completed_Moments_IntroduceChristmasEvent", 1);
			TorvaRa.MKPlayerPrefs.DeleteKey("Completed_SpecialEvent_Christmas2018");
			TorvaRa.MKPlayerPrefs.Save(true);
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "ReturnGiveawayCats", "Return Giveaway Cats", () =>
		{
			CheckCatsFromGiveawayQuests(true);
			DebugMenu.Instance.Close();
		});

		DebugMenu.Instance.SetFunction(prefix + "ResetStCatrickIntroduction", "Reset St. Catrick Introduction", () =>
		{
			DebugMenu.Instance.Close();

			TorvaRa.MKPlayerPrefs.DeleteKey("KittyIntroduction_LE013");
			TorvaRa.MKPlayerPrefs.Save(true);
		});

		DebugMenu.Instance.SetFunction(prefix + "NewCatPanel3DView", "New Cat Panel (3D view)", () =>
		{
			DebugMenu.Instance.Close();

			NewCatPanel catPanel = Singleton<PanelManager>.Instance.GetPanel<NewCatPanel>();
			if (catPanel != null)
			{
				catPanel.ShowWithKitty(CreateKitty(), NewCatPanel.NewCatSource.Exploration, NewCatPanel.ButtonAddStates.HouseAndCollection);
			}
		});

		DebugMenu.Instance.SetFunction(prefix + "ReturningExplorationCats", "Returning Exploration Cats (NEW)", () =>
		{
			DebugMenu.Instance.Close();

			Singleton<PanelManager>.Instance.ShowPanel(typeof(ReturningExplorationCatsPanel));
		});

		DebugMenu.Instance.SetFunction(prefix + "CatExplorationRewards", "Cat Exploration Rewards (NEW)", () =>
		{
			DebugMenu.Instance.Close();

			Singleton<PanelManager>.Instance.ShowPanel(typeof(CatExplorationRewardsPanel));
		});
	}

	/// <summary>
	/// Returns the camera to pan mode first unless it is already a room camera. It then moves the
	/// passive camera to the room's camera node. An unknown room id leaves the camera where that
	/// first step put it.
	/// </summary>
	public void FocusOnRoom(string roomId, bool instant = false)
	{
		if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
		{
			MasterCamera.Instance.ReturnToPan(instant);
		}

		RoomManager room = GetRoom(roomId);

		if (room != null)
		{
			MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position, instant);
		}
	}

	/// <summary>
	/// Builds attributes for a random cat. Random.Range with int bounds excludes the upper bound,
	/// so each Gender value can be picked.
	/// </summary>
	private CustomKittyAttributes CreateKitty()
	{
		var allValues = Enum.GetValues(typeof(KittyController.Gender));
		if (allValues == null)
		{
			return null;
		}

		KittyController.Gender randomGender = (KittyController.Gender)allValues.GetValue(UnityEngine.Random.Range(0, allValues.Length));
		return KittyGenerator.Instance.GenerateNewKittyAttributes(randomGender, string.Empty, true);
	}

	/// <summary>
	/// Used by the debug helper below. The treat is the first entry of TreatsManager.Treats, so
	/// that list must not be empty when addTreat is true.
	/// </summary>
	CustomKittyAttributes CreateKittyWithLevel(int level, bool addTreat = false, bool addHat = false)
	{
		CustomKittyAttributes kitty = CreateKitty();
		kitty.SetLevel(level);

		if (addTreat)
		{
			kitty.SetTreat(TreatsManager.Instance.Treats[0], 0);
		}

		if (addHat)
		{
			kitty.SetHat("HAT0001");
		}

		return kitty;
	}

	/// <summary>
	/// Adds the catalogue attributes of each listed cat to the player's collection. Empty ids and
	/// ids the KittyManager does not know are skipped.
	/// </summary>
	private void AddDebugCats(List<string> catIds)
	{
		foreach (string id in catIds)
		{
			if (string.IsNullOrEmpty(id))
			{
				continue;
			}

			KittyItem debugCat = KittyManager.Instance.GetKittyItem(id);
			if (debugCat != null)
			{
				BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(debugCat.Attributes);
			}
		}
	}

	/// <summary>
	/// Adds every non-null cat known to KittyManager to the collection.
	/// </summary>
	private void AddDebugRareCats()
	{
		foreach (KittyItem kitty in KittyManager.Instance.Kitties)
		{
			if (kitty == null)
			{
				continue;
			}

			BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(kitty.Attributes);
		}
	}

	private void AddDebugFurniture(List<string> furnitureIds)
	{
		foreach (string furnitureId in furnitureIds)
		{
			if (string.IsNullOrEmpty(furnitureId))
			{
				continue;
			}

			// Marks the first shop item with a matching id as owned with quantity 1. If no item
			// matches, FirstOrDefault passes null to SetItemOwned.
			ItemManager.Instance.SetItemOwned(ItemManager.Instance.ShopItems.FirstOrDefault(item => item.ItemId == furnitureId), 1, false);
		}

	}

	#endregion

	void CreateAcceptedNamesList()
	{
		DataController.Instance.NamesManager.FindProfanity();
	}

	/// <summary>
	/// Runs after every Awake, so the singletons used by LoadHouse exist. The gift-box check runs
	/// after the player's cats are loaded so ownership can be counted.
	/// </summary>
	void Start()
	{
		LoadHouse();
		GiftBoxProgressValidation();
	}

	/// <summary>
	/// Loads the house state in a fixed order. It shows or hides decorations, rebuilds
	/// roomsRenovated from saved flags, loads spins, lures, treats and cats, and clears "new"
	/// marks. It then refreshes every room's status and badge and loads the profile cat. Room
	/// statuses are refreshed only after the cats and renovated list exist.
	/// </summary>
	public void LoadHouse()
	{
		if ((HouseDecorations != null))
		{
			HouseDecorations.gameObject.SetActive(SpecialEventManager.CanShowHouseDecorations);
		}

		foreach (RoomManager room in AllRooms())
		{
			if (room == null)
			{
				continue;
			}

			// Contains prevents adding a room twice when it is already in the serialized list.
			if (GetRenovatedRoom(room.RoomNumber))
			{
				if (!roomsRenovated.Contains(room))
				{
					roomsRenovated.Add(room);
				}
			}
		}

		LuckySpinManager.Instance.CheckForFreeSpin();
		BetterSingleton<PlayerLures>.Instance.LoadLures();
		BetterSingleton<PlayerTreats>.Instance.LoadTreats();
		BetterSingleton<PlayerKitties>.Instance.LoadCats(false);
		BetterSingleton<PlayerKitties>.Instance.LoadVisitingQuestCats();
		ClearNewStatuses();
		ConfigureRoomStatuses();
		foreach (RoomManager room in AllRooms())
		{
			if (room != null)
			{
				room.UpdateBadgeVisibility();
			}
		}
		BetterSingleton<PlayerManager>.Instance.LoadProfileKitty();
		StartCoroutine(RunPostLoad());
	}

	/// <summary>
	/// Trims rooms holding more cats than their capacity, TotalNumberOfCats plus
	/// AdditionalNumberOfCats. Cats are taken from the end of the room's list, unplaced in the
	/// collection and destroyed. Example: capacity 4+1 with 7 cats removes the last two. A cat with
	/// no matching collection entry is skipped and stays.
	/// </summary>
	void CheckRoomCatCounts()
	{
		foreach (RoomManager room in roomsRenovated)
		{
			if (room == null)
			{
				continue;
			}

			MKLog.Log(room.RoomCountDescription(), "orange");
			int displayCount = room.GetTotalKittiesFromRoom();

			for (int i = room.RoomKitties.KittiesInRoom.Count - 1; i >= 0 && displayCount > room.RoomKitties.TotalNumberOfCats + room.RoomKitties.AdditionalNumberOfCats; i--)
			{
				KittyController cat = room.RoomKitties.KittiesInRoom[i];

				if (cat == null)
				{
					continue;
				}

				CustomKittyAttributes attribs = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(kitty => kitty.catId == cat.Attributes.catId);

				if (attribs == null)
				{
					continue;
				}

				attribs.placed = false;
				RemoveCat(cat, true);

				displayCount = room.GetTotalKittiesFromRoom();
			}
		}
	}

	/// <summary>
	/// Clears every "new" marker on cats and shop items each time the house loads. Items are
	/// therefore flagged new only until the next load.
	/// </summary>
	void ClearNewStatuses()
	{
		foreach (CustomKittyAttributes kitty in BetterSingleton<PlayerKitties>.Instance.CatCollection)
		{
			if (kitty == null || !kitty.isNew)
			{
				continue;
			}

			kitty.isNew = false;
		}

		foreach (ShopItem item in ItemManager.Instance.ShopItems)
		{
			if (item == null || !item.IsNew)
			{
				continue;
			}

			item.IsNew = false;
		}
	}

	/// <summary>
	/// Sets ShowDailyRewardsPanel; this does not open the panel itself. It is true only if a daily
	/// check was recorded before and at least one full day has passed, or a debug switch is on.
	/// With the last check 23 hours ago, TotalDays is about 0.96, so it stays false. A player with
	/// no recorded check never qualifies here.
	/// </summary>
	public void PresentDailyRewards()
	{
		bool hasCheckedForDailyBefore = DataController.Instance.DailyRewardLastCheckDate.Value > DateTime.MinValue;
		bool hasNewDay = (DateTime.Now - DataController.Instance.DailyRewardLastCheckDate.Value).TotalDays >= 1f;

		if ((hasCheckedForDailyBefore && hasNewDay) || debugForceAllDailyRewards || debugForceNextDailyReward)
		{
			ShowDailyRewardsPanel = true;

			if (debugForceNextDailyReward)
			{
				debugForceNextDailyReward = false;
			}
		}
		else
		{
			ShowDailyRewardsPanel = false;
		}
	}

	/// <summary>
	/// Always refreshes the HUD deal banner for the cat. The popup panel opens only when a day or
	/// more has passed since the last special-offer check.
	/// </summary>
	private void ShowSpecialDeal(KittyItem kitty)
	{
		if (kitty == null)
		{
			return;
		}

		HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

		if (hudPanel != null && hudPanel.SpecialDealBanner != null && hudPanel.SpecialDealBanner.gameObject != null)
		{
			hudPanel.SpecialDealBanner.ShowOffer(kitty);
		}

		// Within a day of the last check, only the banner is shown. Exiting SpecialOfferState here
		// lets the state machine move on instead of waiting on a popup that will not appear.
		if ((DateTime.Now - DataController.Instance.SpecialOfferPanelLastCheckDate.Value).TotalDays < 1.0f)
		{
			// We want the banner, not the popup so we gotta continue to the next state
			if (StateMachine.IsState(typeof(SpecialOfferState)))
			{
				StateMachine.GetCurrentState().Exit();
			}

			return;
		}

		SpecialCatPanel specialCatPanel = Singleton<PanelManager>.Instance.GetPanel<SpecialCatPanel>();
		if (specialCatPanel != null)
		{
			specialCatPanel.ShowWithKitty(kitty);
		}
	}

	/// <summary>
	/// Skips the offer once the player owns the Tipple cat; otherwise DataController decides
	/// whether it may show.
	/// </summary>
	public void CheckSpecialCatTippleOffer()
	{
		if (BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(BetterSingleton<PlayerKitties>.Instance.TippleIdentifier))
		{
			MKLog.Log("CheckSpecialCatTippleOffer(): Tipple already added!", "red");
			return;
		}

		if (DataController.Instance.CanShowTippleOffer())
		{
			ShowSpecialDeal(KittyManager.Instance.Tipple);
		}
	}

	/// <summary>
	/// The offer is available again when this level differs from the last level it was seen at, and
	/// its target date is unset or already passed.
	/// </summary>
	bool KolaOfferAvailability(int level)
	{
		return DataController.Instance.LastLevelSpecialCatKolaOfferSeen.Value != level && (DataController.Instance.SpecialCatKolaOfferTargetDate.Value == DateTime.MinValue || DataController.Instance.SpecialCatKolaOfferTargetDate.Value < DateTime.Now);
	}

	/// <summary>
	/// When available, it clears the target date and the shown flag and records the level, so the
	/// same level does not trigger it twice. It also raises ShowSpecialKolaDealPanel.
	/// </summary>
	public bool CanShowSpecialCatKolaOfferAgain(int level)
	{
		if (KolaOfferAvailability(level))
		{
			DataController.Instance.SpecialCatKolaOfferTargetDate.Value = DateTime.MinValue;
			DataController.Instance.HasShownSpecialCatKolaOffer.Value = false;
			DataController.Instance.LastLevelSpecialCatKolaOfferSeen.Value = level;

			ShowSpecialKolaDealPanel = true;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Gates the Kola offer. It never shows if the cat is owned or the player is below the minimum
	/// level. Above the maximum level it shows only while it has not been shown yet. Otherwise
	/// either a level-change reset or DataController allows it.
	/// </summary>
	public void CheckSpecialCatKolaOffer()
	{
		if (BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(BetterSingleton<PlayerKitties>.Instance.KolaIdentifier))
		{
			MKLog.Log("CheckSpecialCatKolaOffer(): Kola already added!", "red");
			return;
		}

		if (BetterSingleton<PlayerLevel>.Instance.Level.Value < PlayerDataManager.Instance.IAP.SpecialKolaOfferMinLevel)
		{
			return;
		}

		if (BetterSingleton<PlayerLevel>.Instance.Level.Value > PlayerDataManager.Instance.IAP.SpecialKolaOfferMaxLevel && DataController.Instance.HasShownSpecialCatKolaOffer.Value)
		{
			return;
		}

		// CanShowSpecialCatKolaOfferAgain is evaluated first and changes saved state when it
		// succeeds, so this check is not free of side effects.
		if (CanShowSpecialCatKolaOfferAgain(BetterSingleton<PlayerLevel>.Instance.Level.Value) || DataController.Instance.CanShowKolaOffer())
		{
			ShowSpecialDeal(KittyManager.Instance.Kola);
		}
	}

	/// <summary>
	/// Shows the current event's package cat offer when an event is running and SpecialEventManager
	/// allows it.
	/// </summary>
	public void CheckEventCatOffer()
	{
		SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;

		if (currentEvent == null)
		{
			return;
		}

		if (SpecialEventManager.CanShowSpecialEventCatOffer(currentEvent))
		{
			ShowEventDeal(currentEvent.SpecialOfferPackageCat);
		}
	}

	/// <summary>
	/// Like ShowSpecialDeal, the event banner is always refreshed, and the event popup opens only
	/// after a day or more since the last event-offer check. This method never touches the state
	/// machine.
	/// </summary>
	public void ShowEventDeal(KittyItem kitty)
	{
		if (kitty == null)
		{
			return;
		}

		HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();

		if (hudPanel != null && hudPanel.EventDealBanner != null && hudPanel.EventDealBanner.gameObject != null)
		{
			hudPanel.EventDealBanner.ShowSpecialEventOffer(kitty);
		}

		if ((DateTime.Now - DataController.Instance.SpecialEventOfferPanelLastCheckDate.Value).TotalDays >= 1.0f)
		{
			EventCatPanel eventCatPanel = Singleton<PanelManager>.Instance.GetPanel<EventCatPanel>();

			if (eventCatPanel != null)
			{
				eventCatPanel.ShowWithKitty(kitty);
			}
		}
	}

	/// <summary>
	/// Post-load work, delayed to the end of the frame so rooms and cats loaded in LoadHouse are in
	/// the scene. Yard rewards are generated unless locked down. Cats are then reconciled with the
	/// collection, the collection is saved, and overfull rooms are trimmed. After one more frame
	/// the state machine moves to MKNetInitializeState.
	/// </summary>
	System.Collections.IEnumerator RunPostLoad()
	{
		yield return new WaitForEndOfFrame();

		if (!LockdownManager.Instance.LockCatSleeping)
		{
			foreach (RoomManager room in roomsRenovated)
			{
			}
		}

		if (!LockdownManager.Instance.LockYardRewards)
		{
			if (TreeRewardsManager.Instance.CanPresentTreeRewards())
			{
				TreeRewardsManager.Instance.GenerateYardRewards();
			}
		}

		// VerifyCollection must run before SaveCats and CheckRoomCatCounts, so the trim only sees
		// cats the collection says are placed.
		VerifyCollection();
		BetterSingleton<PlayerKitties>.Instance.SaveCats();
		CheckRoomCatCounts();

		yield return new WaitForEndOfFrame();

		#region FTUE Initialization
		this.StateMachine.ChangeState(new MKNetInitializeState());
		#endregion
	}

	void DEBUG_AddDebugKittyToCollection(int level, bool addTreat = false, bool addHat = false)
	{
		CustomKittyAttributes kitty = CreateKittyWithLevel(level, addTreat, addHat);
		if (kitty != null)
		{
			BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(kitty);
		}
	}

	/// <summary>
	/// Does nothing until every FTU group is complete, which keeps the quest popup out of the
	/// tutorial. Without a panel or the change flag, the popup goes to sibling index 1. A MapPanel
	/// gives the popup its own index. Any other panel leaves it unchanged.
	/// </summary>
	public void UpdateQuestPanelSiblingIndex(Panel panel = null, bool changeSiblingIndex = false)
	{
		// Hide quest panel on FTU
		if (!StoryMomentManager.Instance.HasCompletedAllFtuGroups(false))
		{
			return;
		}

		QuestPopupPanel popupPanel = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();

		if (popupPanel == null)
		{
			return;
		}

		if (!changeSiblingIndex || panel == null)
		{
			popupPanel.transform.SetSiblingIndex(1);
			return;
		}

		if (panel is MapPanel)
		{
			popupPanel.transform.SetSiblingIndex(panel.transform.GetSiblingIndex());
		}
	}

	/// <summary>
	/// Returns cats whose giveaway quest has lasted at least GiveawayQuestDuration hours, or every
	/// cat when forceReturn is set. Returned cats are gathered first and removed after the loop, so
	/// the list being enumerated is not changed during iteration. The visiting-quest list is saved
	/// only if something was returned.
	/// </summary>
	public void CheckCatsFromGiveawayQuests(bool forceReturn = false)
	{
		List<CustomKittyAttributes> returnedKitties = new List<CustomKittyAttributes>();

		foreach (CustomKittyAttributes attrib in BetterSingleton<PlayerKitties>.Instance.KittiesOnVisitingQuests)
		{
			if (attrib == null)
			{
				continue;
			}

			// giveawayStart is cast to DateTime, so a cat on this list must have a start time set.
			bool isQuestComplete = forceReturn ? true : (DateTime.Now - (DateTime)attrib.giveawayStart).TotalHours >= PlayerDataManager.Instance.Quests.GiveawayQuestDuration;

			if (isQuestComplete)
			{
				ReturnGiveawayQuestCat(attrib);
				returnedKitties.Add(attrib);
			}
		}

		foreach (CustomKittyAttributes returned in returnedKitties)
		{
			if (returned == null)
			{
				continue;
			}

			BetterSingleton<PlayerKitties>.Instance.KittiesOnVisitingQuests.Remove(returned);
		}

		if (returnedKitties.Count > 0)
		{
			returnedKitties.Clear();
			BetterSingleton<PlayerKitties>.Instance.SaveVisitingQuestCats();
		}
	}

	/// <summary>
	/// A cat that was placed goes back into the house; an unplaced one goes back into the
	/// collection.
	/// </summary>
	private void ReturnGiveawayQuestCat(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}

		if (kitty.placed)
		{
			BetterSingleton<PlayerKitties>.Instance.ReturnToHouse(kitty);
		}
		else
		{
			BetterSingleton<PlayerKitties>.Instance.AddToCatCollection(kitty);
		}
	}

	float stateMachineUpdateTimer = 0;
	const float stateMachineDelay = 0.3f;

	/// <summary>
	/// Ticks the state machine about every 0.3 seconds rather than every frame. The timer resets to
	/// 0 on each tick, so any overshoot is dropped and ticks drift slightly later than 0.3-second
	/// steps.
	/// </summary>
	void Update()
	{
		if (stateMachineUpdateTimer >= stateMachineDelay)
		{
			this.StateMachine.Update();
			stateMachineUpdateTimer = 0;
		}
		else
		{
			stateMachineUpdateTimer += Time.deltaTime;
		}

	}

	/// <summary>
	/// Destroys any cat object found in a renovated room whose collection entry is not marked
	/// placed, so the scene matches the saved collection.
	/// </summary>
	private void VerifyCollection()
	{
		foreach (CustomKittyAttributes attrib in BetterSingleton<PlayerKitties>.Instance.CatCollection)
		{
			if (attrib == null)
			{
				continue;
			}

			GameObject foundCat = FindCatInRooms(attrib.catId);
			if (foundCat != null && !attrib.placed)
			{
				RemoveCat(foundCat.GetComponent<KittyController>(), false);
			}
		}

	}

	/// <summary>
	/// Empty names count as not visited. Other names are read from DataController.locationsVisited.
	/// </summary>
	public bool GetLocationVisited(string locationName)
	{
		if (string.IsNullOrEmpty(locationName))
		{
			return false;
		}

		return DataController.Instance.locationsVisited[locationName].Value;
	}

	public void SetLocationVisited(string locationName, bool visited = true)
	{
		if (string.IsNullOrEmpty(locationName))
		{
			return;
		}

		DataController.Instance.locationsVisited[locationName].Value = visited;
	}

	public void UpdateRoomInfo()
	{
		foreach (RoomManager room in AllRooms())
		{
			if (room != null && room.IsRenovated)
			{
				room.RoomInfoPanel.UpdateTreatCount();
			}
		}
	}

	/// <summary>
	/// Asks every room to refresh from its saved renovation data. LoadHouse calls this after
	/// roomsRenovated is rebuilt.
	/// </summary>
	public void ConfigureRoomStatuses()
	{
		foreach (RoomManager room in AllRooms())
		{
			if (room != null)
			{
				room.CheckRenovatedStatus();
			}
		}
	}

	/// <summary>
	/// Returns the saved flag only. IsRoomRenovated also requires the room to exist in the scene.
	/// </summary>
	public bool GetRenovatedRoom(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return false;
		}

		return renovatedRoomsDict[roomNumber].Value;
	}

	/// <summary>
	/// Completes a renovation. It saves the flag, reports analytics, adds the room to
	/// roomsRenovated and plays the particles. After the delay it refreshes the room, raises
	/// onRoomRenovated, shows the reveal popup and triggers the story moment. An unknown room id
	/// stops it before anything is saved.
	/// </summary>
	IEnumerator SetRenovatedRoomIE(string roomNumber, float delay = 5.0f)
	{
		RoomManager room = GetRoom(roomNumber);

		if (room == null)
		{
			yield break;
		}

		// Read before the flag is set, so onRoomRenovated fires only the first time a room is
		// renovated.
		bool isNewRenovation = !renovatedRoomsDict[roomNumber].Value;

		renovatedRoomsDict[roomNumber].Value = true;

		// Example: started at 3 days played and 10 sessions, finished at 5 days and 14 sessions,
		// reports room_age_days 2 and room_age_sessions 4.
		int ageDuration = TorvaRa.MKAnalytics.SessionManager.DaysPlayed - RenovateStartPlayerAgeDict[roomNumber];
		int sessionDuration = TorvaRa.MKAnalytics.SessionManager.SessionCount - RenovateStartPlayerSessionsDict[roomNumber];

		Dictionary<string, object> roomRenovatedInfo = new Dictionary<string, object>()
		{
			{ "room_age_days", ageDuration },
			{ "room_age_sessions", sessionDuration }
		};
		TorvaRa.MKAnalytics.ReportKittyEvent("room_renovated", roomRenovatedInfo);

		// Added without a Contains check, so renovating an already-renovated room puts a second
		// entry in the list.
		roomsRenovated.Add(room);
		ParticleSystem renovateParticles = ShowRoomRenovationAnimation(room);

		if (renovateParticles != null)
		{
			// Real-time wait, so the delay is not affected by Time.timeScale. If no particles were
			// created, the rest runs in the same frame.
			yield return new WaitForSecondsRealtime(delay);
		}

		room.CheckRenovatedStatus();

		if (isNewRenovation && onRoomRenovated != null)
		{
			onRoomRenovated(roomNumber);
		}

		// The living room gets no reveal popup.
		if (roomNumber != LivingRoomR01Identifier)
		{
			room.ShowRevealPopup(true);
		}

		StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.RoomRenovated);

		if (renovateParticles != null)
		{
			Destroy(renovateParticles.gameObject);
		}
	}

	public void SetRenovatedRoom(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return;
		}

		StartCoroutine(SetRenovatedRoomIE(roomNumber));
	}

	/// <summary>
	/// Hides the room's selection overlay, marks its renovate info Ready and hides its info-panel
	/// canvas. It then spawns the renovation particles above the room's bounds center at height 3
	/// and plays the sound. It returns null when no particle prefab is assigned, and the caller
	/// then skips its wait.
	/// </summary>
	ParticleSystem ShowRoomRenovationAnimation(RoomManager room)
	{
		room.RoomSelectionOverlay.Hide();

		if (room.RenovateInfo != null)
		{
			room.RenovateInfo.Configure(room, RenovateInfo.RenovateStatus.Ready);
		}

		if (room.RoomInfoPanel != null)
		{
			room.RoomInfoPanel.gameObject.GetComponent<Canvas>().enabled = false;
		}

		if (room == null || roomRenovationParticles == null)
		{
			return null;
		}

		ParticleSystem ps = Instantiate(roomRenovationParticles, room.gameObject.transform);
		if (ps != null)
		{
			ps.transform.position = new Vector3(room.GetBounds().center.x, 3.0f, room.GetBounds().center.z);
		}
		MKAudioManager.Play("Room Renovation", SoundLibraries.Sounds, false, 1.0f, -1f);
		return ps;
	}

	/// <summary>
	/// Debug helper. It starts a renovation coroutine for every unlocked room not yet renovated;
	/// these run together, each with its own delay.
	/// </summary>
	private void RenoAllUnlockedRooms()
	{
		foreach (RoomManager room in AllUnlockedRooms())
		{
			if (room != null && !room.IsRenovated)
			{
				SetRenovatedRoom(room.RoomNumber);
			}
		}
	}

	/// <summary>
	/// Only three rooms have an introduction: R02, FY02 and R04. Each maps to a dialogue character.
	/// The cat item is looked up by the character's name to get its introduction text.
	/// </summary>
	public void RoomIntroduction(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return;
		}
		DialoguePanel.DialogueCharacters? character = null;

		if (roomNumber == MasterBedroomR02Identifier)
		{
			character = DialoguePanel.DialogueCharacters.Boots;
		}
		else if (roomNumber == TerracedGardenFY02Identifier)
		{
			character = DialoguePanel.DialogueCharacters.Custard;
		}
		else if (roomNumber == BallroomR04Identifier)
		{
			character = DialoguePanel.DialogueCharacters.Taco;
		}

		if (character != null)
		{
			WelcomeHeroCat((DialoguePanel.DialogueCharacters)character, KittyManager.Instance.GetKittyItemWithName(character.ToString()).IntroductionTerm);
		}
	}

	/// <summary>
	/// Empty room numbers return DateTime.MaxValue. Rooms with no stamped start return
	/// DateTime.MinValue, the dictionary default.
	/// </summary>
	public DateTime GetRenovationStartTime(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return DateTime.MaxValue;
		}

		return renovateStartTimeDict[roomNumber].Value;
	}

	/// <summary>
	/// Stamps the start time, then refreshes the room so its status reflects that renovation has
	/// begun.
	/// </summary>
	public void SetRenovationStartTime(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return;
		}

		renovateStartTimeDict[roomNumber].Value = DateTime.Now;

		RoomManager room = GetRoom(roomNumber);
		if (room != null)
		{
			room.CheckRenovatedStatus();
		}
	}

	void WelcomeHeroCat(DialoguePanel.DialogueCharacters character, string introductionTerm)
	{
		DialoguePanel dp = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
		if (dp != null)
		{
			dp.ShowDialogue(character, new DialogueComponent() { text = Translation.Get(introductionTerm), term = introductionTerm, expression = DialoguePanel.Expressions.Neutral }, () => { /* do nothing after complete */ });
		}
	}

	/// <summary>
	/// Attaches a spawned cat object to a room. Its attributes are replaced only when given. With a
	/// room, the cat enters the room's list, is parented under it, takes the room's NavMesh mask
	/// and moves to a random walkable point. The NavMeshAgent is re-enabled in every case.
	/// </summary>
	public void AddCat(GameObject cat, RoomManager node, CustomKittyAttributes attributes = null)
	{
		if (cat == null)
		{
			return;
		}

		KittyController controller = cat.GetComponent<KittyController>();
		if (controller == null)
		{
			return;
		}

		if (attributes != null)
		{
			controller.Attributes = attributes;
		}

		controller.Room = node;

		if (node != null)
		{
			node.RoomKitties.EnterRoom(controller);
			cat.transform.SetParent(node.transform, true);
			controller.NavMeshAgent.areaMask = node.NavMeshMask;

			// The agent is disabled while the transform moves, so re-enabling it afterwards places
			// the agent at the new position.
			controller.NavMeshAgent.enabled = false;
			cat.transform.position = GetRandomPositionInRoomForCat(node, controller);
		}

		controller.NavMeshAgent.enabled = true;
	}

	/// <summary>
	/// Picks a random point within maxDistance on x and z around the room's bounds center. It then
	/// snaps to the nearest NavMesh point within 1 unit that matches the cat's area mask. If none
	/// is found, it falls back to the bounds center. Null room or cat returns Vector3.zero.
	/// </summary>
	public Vector3 GetRandomPositionInRoomForCat(RoomManager room, KittyController cat, float maxDistance = 5.0f)
	{
		if (room == null || cat == null)
		{
			return Vector3.zero;
		}

		Vector3 point = room.GetBounds().center +
			new Vector3(UnityEngine.Random.Range(-maxDistance, maxDistance),
						0,
						UnityEngine.Random.Range(-maxDistance, maxDistance));

		UnityEngine.AI.NavMeshHit hit;
		if (UnityEngine.AI.NavMesh.SamplePosition(point, out hit, 1.0f, cat.NavMeshAgent.areaMask))
		{
			return hit.position;
		}
		return room.GetBounds().center;
	}

	/// <summary>
	/// Places a cat from its attributes. It records the room, marks the cat placed and saves before
	/// spawning. Non-common cats use their catalogue item's rig; common cats are generated and
	/// attached with AddCat. When kittyZoom is set, the camera focuses the cat. It returns null if
	/// nothing was spawned.
	/// </summary>
	public GameObject LoadKitty(CustomKittyAttributes attributes, RoomManager room = null, bool ignoreRoom = false, bool kittyZoom = true)
	{
		if (attributes == null)
		{
			return null;
		}

		RoomManager useRoom = room ?? GetRoom(attributes.roomNumber);

		attributes.roomNumber = useRoom.RoomNumber;
		attributes.placed = true;
		BetterSingleton<PlayerKitties>.Instance.SaveCats();

		if (attributes.rarity != KittyController.Rarity.Common)
		{
			KittyItem kitty = KittyManager.Instance.GetKittyItem(attributes.catId);
			if (kitty != null)
			{
				GameObject go = kitty.AddKittyRig(room, false, attributes);

				// Focus on kitty
				if (go != null && kittyZoom)
				{
					MasterCamera.Instance.StartCoroutine(SetCamNode(go, ignoreRoom));
				}
				return go;
			}
		}
		else
		{
			// Add new cat to scene
			GameObject newKitty = KittyGenerator.Instance.LoadKitty(attributes);
			if (newKitty != null)
			{
				AddCat(newKitty, room, attributes);

				// Focus on kitty
				if (newKitty != null && kittyZoom)
				{
					MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty, ignoreRoom));
				}
				return newKitty;
			}
		}

		return null;
	}

	/// <summary>
	/// Waits to the end of the frame before entering kitty cam. LoadKitty starts this on
	/// MasterCamera, so it runs there rather than on this object.
	/// </summary>
	IEnumerator SetCamNode(GameObject newKitty, bool ignoreRoom = false)
	{
		if (newKitty == null)
		{
			yield break;
		}

		yield return new WaitForEndOfFrame();
		MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false, ignoreRoom);
	}

	/// <summary>
	/// If the camera is following this cat, the camera returns to the room first. The cat is then
	/// taken off its room's list and destroyed. It relies on the controller's Room being set.
	/// </summary>
	public void RemoveCat(KittyController kittyController, bool instant = false)
	{
		if (kittyController == null)
		{
			return;
		}

		if (MasterCamera.Instance.CurrentKittyCamKitty == kittyController)
		{
			MasterCamera.Instance.ReturnToRoom(instant);
		}

		kittyController.Room.RoomKitties.LeaveRoom(kittyController);
		Destroy(kittyController.gameObject);
	}

	/// <summary>
	/// Built on first call from the RoomManagers under roomTransform and cached. Rooms added under
	/// roomTransform later do not appear.
	/// </summary>
	List<RoomManager> allRooms;
	public List<RoomManager> AllRooms()
	{
		if (allRooms == null)
		{
			allRooms = new List<RoomManager>();

			RoomManager[] roomsArr = roomTransform.GetComponentsInChildren<RoomManager>();
			foreach (RoomManager r in roomsArr)
			{
				if (r != null)
				{
					allRooms.Add(r);
				}
			}
		}
		return allRooms;
	}

	public List<RoomManager> AllUnlockedRooms()
	{
		List<RoomManager> unlockedRooms = new List<RoomManager>();

		foreach (RoomManager r in AllRooms())
		{
			if (r != null && !IsRoomLocked(r.RoomNumber))
			{
				unlockedRooms.Add(r);
			}
		}

		return unlockedRooms;
	}

	private RoomManager[] rooms;
	/// <summary>
	/// Uses its own cached array, filled on first call, and returns the first room whose RoomNumber
	/// equals the key exactly. Empty keys return null.
	/// </summary>
	public RoomManager GetRoom(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}

		if (rooms == null)
		{
			rooms = roomTransform.GetComponentsInChildren<RoomManager>();
		}

		return rooms.FirstOrDefault(room => room.RoomNumber.Equals(key));
	}

	public KittyController FindJudeInTutorialRoom()
	{
		if (tutorialRoom != null)
		{
			return tutorialRoom.Jude;
		}

		return null;
	}

	/// <summary>
	/// Searches only rooms in roomsRenovated. A cat in a room outside that list is reported as not
	/// found.
	/// </summary>
	public GameObject FindCatInRooms(string catId)
	{
		if (string.IsNullOrEmpty(catId))
		{
			return null;
		}

		foreach (RoomManager room in roomsRenovated)
		{
			if (room == null)
			{
				continue;
			}

			foreach (KittyController cat in room.RoomKitties.KittiesInRoom)
			{
				if (cat != null && cat.Attributes != null && cat.Attributes.catId == catId)
				{
					return cat.gameObject;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// A room unlocks if it can be unlocked by cat levels. Otherwise the level table is walked
	/// until a level above the player's is reached. Example: with player level 2 and rows for
	/// levels 1 to 3, R03 unlocked at level 3 hits that row and is locked. A room unlocked at level
	/// 2 is found first and is open. The walk assumes rows in ascending level order. An empty id
	/// counts as unlocked, and an unknown room as locked.
	/// </summary>
	public bool IsRoomLocked(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return false;
		}

		RoomManager room = GetRoom(roomNumber);

		// This room doesn't exist
		if (room == null)
		{
			return true;
		}

		bool unlockWithCats = false;

		if (room.catLevelUnlock.Count > 0)
		{
			unlockWithCats = room.CanUnlockRoomWithCatLevels();
		}

		// Check to see if the specified room is open to unlocking
		if (unlockWithCats)
		{
			return false;
		}

		foreach (PlayerLevel.LevelData data in BetterSingleton<PlayerLevel>.Instance.AllLevelData)
		{
			if (data.level > BetterSingleton<PlayerLevel>.Instance.Level)
			{
				return true;
			}

			if (data.roomUnlock == roomNumber)
			{
				return false;
			}
		}

		return true;
	}

	public bool IsRoomRenovated(string roomNumber)
	{
		if (string.IsNullOrEmpty(roomNumber))
		{
			return false;
		}

		RoomManager room = GetRoom(roomNumber);

		if (room == null)
		{
			return false;
		}

		return GetRenovatedRoom(roomNumber);
	}

	private void RevealCatsForRoom(bool reveal, RoomManager room)
	{
		if (room == null)
		{
			return;
		}

		List<KittyController> cats = room.RoomKitties.KittiesInRoom;

		foreach (KittyController cat in cats)
		{
			if (reveal)
			{
				cat.ShowCat();
			}
			else
			{
				cat.HideCat();
			}
		}
	}

	/// <summary>
	/// Hides cats in every room except the one passed in. Passing null hides cats in all rooms.
	/// </summary>
	public void HideAllCats(RoomManager room = null)
	{
		foreach (RoomManager r in AllRooms())
		{
			if (room == null || room != r)
			{
				RevealCatsForRoom(false, r);
			}
		}
	}

	/// <summary>
	/// Hides other rooms' cats and then explicitly shows this room's cats, so they are visible even
	/// if hidden before.
	/// </summary>
	public void HideCatsOutsideRoom(RoomManager room)
	{
		if (room == null)
		{
			return;
		}

		HideAllCats(room);
		RevealCatsForRoom(true, room);
	}

	public RoomManager FindRoomWithCat(string catID)
	{
		if (string.IsNullOrEmpty(catID))
		{
			return null;
		}

		foreach (RoomManager room in roomsRenovated)
		{
			if (room != null && room.IsCatInRoom(catID))
			{
				return room;
			}
		}

		return null;
	}

	private void RevealFurnitureForRoom(RoomManager room, bool reveal)
	{
		if (room == null)
		{
			return;
		}

		List<FurnitureItem> items = room.RoomFurniture.LoadedItems;

		foreach (FurnitureItem item in items)
		{
			if (item != null)
			{
				item.SetRenderersActive(reveal);
			}
		}
	}

	/// <summary>
	/// Hides furniture renderers in every room. Clearing lastRevealedRoom makes the next
	/// HideFurnitureOutsideRoom call reveal again even for the same room.
	/// </summary>
	public void HideAllFurniture(bool setLastRevealedRoomToNull = false)
	{
		foreach (RoomManager r in AllRooms())
		{
			if (r != null)
			{
				RevealFurnitureForRoom(r, false);
			}
		}

		if (setLastRevealedRoomToNull)
		{
			lastRevealedRoom = null;
		}
	}

	/// <summary>
	/// Skips all work when this room is already the one revealed. Otherwise it hides everything,
	/// reveals this room and remembers it.
	/// </summary>
	public void HideFurnitureOutsideRoom(RoomManager room)
	{
		if (room == null)
		{
			return;
		}

		if (lastRevealedRoom != room)
		{
			HideAllFurniture();
			RevealFurnitureForRoom(room, true);
			lastRevealedRoom = room;
		}
	}

	public void RemoveTransparency()
	{
		foreach (RoomManager r in AllRooms())
		{
			if (r == null)
			{
				continue;
			}

			foreach (FurnitureItem item in r.RoomFurniture.LoadedItems)
			{
				if (item != null)
				{
					item.SetTransparent(false);
				}
			}
		}
	}

	public void DisableAllInfoPanels()
	{
		foreach (RoomManager r in AllRooms())
		{
			if (r != null)
			{
				RevealInfoPanelForRoom(r, false);
			}
		}
	}

	/// <summary>
	/// Revealed panels fade to 1 and hidden ones to 0.5. When revealed, the hats button is enabled
	/// only if the room has cats. The treat button additionally needs CheckForBuffs to be greater
	/// than 0. Hiding disables both buttons.
	/// </summary>
	private void RevealInfoPanelForRoom(RoomManager room, bool reveal)
	{
		if (room == null)
		{
			return;
		}

		if (reveal)
		{
			room.RoomInfoPanel.FadePanel(1.0f);
			if (room.RoomKitties.KittiesInRoom.Count > 0)
			{
				if (room.RoomInfoPanel.CheckForBuffs() > 0)
				{
					room.RoomInfoPanel.TreatButton.Interactable = true;
				}

				room.RoomInfoPanel.RandomHatsButton.Interactable = true;
			}
		}
		else
		{
			room.RoomInfoPanel.FadePanel(0.5f);
			room.RoomInfoPanel.TreatButton.Interactable = false;
			room.RoomInfoPanel.RandomHatsButton.Interactable = false;
		}
	}

	/// <summary>
	/// Dims every room's info panel, then fully shows this room's panel.
	/// </summary>
	public void DisableInfoPanelsOutsideRoom(RoomManager room)
	{
		if (room == null)
		{
			return;
		}
		DisableAllInfoPanels();
		RevealInfoPanelForRoom(room, true);
	}

	#region Cat Visiting

	public IEnumerable<CustomKittyAttributes> GetVisitingCats()
	{
		return BetterSingleton<PlayerKitties>.Instance.CatCollection.Where(kitty => kitty != null && kitty.isVisiting);
	}

	/// <summary>
	/// Removes visiting cats whose stay has reached VisitingCatDuration minutes, after lifting
	/// their UI locks. It works on a ToList copy, walked backwards, so removing cats from the
	/// collection does not disturb the loop.
	/// </summary>
	public void CheckVisitingCats()
	{
		List<CustomKittyAttributes> visitingKittyAttributes = GetVisitingCats().ToList();

		if (visitingKittyAttributes == null)
		{
			return;
		}

		for (int i = visitingKittyAttributes.Count - 1; i >= 0; i--)
		{
			CustomKittyAttributes kittyAttribs = visitingKittyAttributes[i];

			if (kittyAttribs == null)
			{
				continue;
			}

			// visitingStart is cast to DateTime, so every visiting cat must have a start time.
			DateTime start = (DateTime)kittyAttribs.visitingStart;

			if ((DateTime.Now - start).TotalMinutes >= PlayerDataManager.Instance.House.VisitingCatDuration)
			{
                KittySpawner.Instance.LiftVisitingKittyUILocks(kittyAttribs);

                RemoveVisitingCat(kittyAttribs);
			}
		}
	}

	/// <summary>
	/// Unlocks the camera, then removes the collection entry with the same catId, clearing its
	/// visiting flag first. It does nothing if no entry matches.
	/// </summary>
	private void RemoveVisitingCat(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}

		MasterCamera.Instance.LockCamera = false;

		CustomKittyAttributes catToDelete = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(visiting => visiting.catId == kitty.catId);

		if (catToDelete != null)
		{
			catToDelete.isVisiting = false;
			BetterSingleton<PlayerKitties>.Instance.RemoveCatFromCollection(catToDelete, false);
		}
	}

	// When we close the game this method try to delete any visiting cats
	private void RemoveVisitingCats()
	{
		CustomKittyAttributes catToDelete;

		// Walks the collection from the end so removing entries does not shift the indices still
		// to visit.
		for (int i = BetterSingleton<PlayerKitties>.Instance.CatCollection.Count - 1; i >= 0; i--)
		{
			catToDelete = BetterSingleton<PlayerKitties>.Instance.CatCollection[i];

			if (catToDelete == null)
			{
				continue;
			}

			if (catToDelete.isVisiting)
			{
				UnityEngine.Debug.LogFormat("___ REMOVING KITTY: {0}", catToDelete.GeneratedOrUserDefinedName);
				BetterSingleton<PlayerKitties>.Instance.RemoveCatFromCollection(catToDelete, false);
			}
		}
	}
	#endregion

	/// <summary>
	/// Moves a placed cat to another room. It pans out, unplaces and despawns the cat, then opens
	/// the room selector. Confirming loads the cat into the chosen room; cancelling reloads it into
	/// its saved room.
	/// </summary>
	public void RoomSelection(CustomKittyAttributes kitty)
	{
		if (kitty == null)
		{
			return;
		}

		MasterCamera.Instance.ReturnToPan(false);
		RemoveKitty(kitty);

		SelectRoom(kitty, room =>
		{
			LoadKitty(kitty, room);
		}, () =>
		{
			LoadKitty(kitty, GetRoom(kitty.roomNumber));
		});
	}

	/// <summary>
	/// Configures the room selector for this cat and wires the confirm and cancel callbacks. Its
	/// collection button switches the inventory panel to the collection view. Nothing happens if
	/// the panel is missing.
	/// </summary>
	public void SelectRoom(CustomKittyAttributes kitty, RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null)
	{
		if (kitty == null)
		{
			return;
		}

		RoomSelectorPanel rsp = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
		if (rsp != null)
		{
			rsp.ConfigureWithCollection(kitty);
			rsp.SetCollectionDelegate(() =>
			{
				InventoryCatCollectionPanel icp = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
				if (icp != null)
				{
					icp.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
				}
			});
			rsp.SetConfirmDelegate(confirmDelegate, cancelDelegate);
		}
	}

	/// <summary>
	/// Marks the cat unplaced and saves before looking for its scene object. The saved state is
	/// updated even when the cat is not found in a renovated room.
	/// </summary>
	public void RemoveKitty(CustomKittyAttributes kitty)
	{
		if (kitty != null)
		{
			kitty.placed = false;
			BetterSingleton<PlayerKitties>.Instance.SaveCats();
			GameObject go = FindCatInRooms(kitty.catId);
			if (go == null)
			{
				return;
			}

			KittyController controller = go.GetComponent<KittyController>();
			if (controller != null)
			{
				RemoveCat(controller);
			}
		}
	}

	/// <summary>
	/// Pans the camera out and opens the room selector in shop mode for the item. The caller's
	/// callbacks decide what happens on confirm or cancel.
	/// </summary>
	public void SwapFurnitureRoomSelection(FurnitureItem item, RoomSelectorPanel.OnConfirmDelegate onConfirm, RoomSelectorPanel.OnCancelDelegate onCancel)
	{
		if (item == null)
		{
			return;
		}

		TorvaRa.MKLog.Log("ROOM SELECTION FOR ITEM: " + item, "yellow");

		MasterCamera.Instance.ReturnToPan(false);

		RoomSelectorPanel rsp = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
		if (rsp != null)
		{
			rsp.ConfigureWithShop(item.Data);
			rsp.SetConfirmDelegate(onConfirm, onCancel);
		}
	}

	/// <summary>
	/// Coroutine that enters the room's furniture camera and then starts placement of the shop
	/// item. Two end-of-frame waits come before the camera switch and two between the switch and
	/// placement. The completion callback is cleared first so no earlier callback runs when this
	/// placement ends. The store and inventory panels are hidden last.
	/// </summary>
	public IEnumerator PlaceFurnitureItem(RoomManager room, ShopFurnitureItem item)
	{
		if (room == null || item == null)
		{
			yield break;
		}

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// Transition to furniture cam
		MasterCamera.Instance.EnterFurnitureCam(room);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		ItemPlacement.Instance.SetCompletionDelegate(null);
		ItemPlacement.Instance.PlaceFurnitureItem(item);

		Singleton<PanelManager>.Instance.HidePanel(typeof(StorePanel));
		Singleton<PanelManager>.Instance.HidePanel(typeof(InventoryPanel));
	}

	/// <summary>
	/// Visiting cats are removed before the final save, so the saved collection does not keep them
	/// after quitting.
	/// </summary>
	void OnApplicationQuit()
	{
		RemoveVisitingCats();
		TorvaRa.MKPlayerPrefs.Save(true);
	}

	/// <summary>
	/// Resuming re-runs MKNetInitializeState, and pausing saves prefs immediately.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			this.StateMachine.ChangeState(new MKNetInitializeState());
		}
		else
		{
			TorvaRa.MKPlayerPrefs.Save(true);
		}
	}

	/// <summary>
	/// Regaining focus also re-enters MKNetInitializeState. On platforms that send both focus and
	/// pause events, the state is entered twice.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		if (focus)
		{
			this.StateMachine.ChangeState(new MKNetInitializeState());
		}
	}

	void OnDestroy()
	{
		Instance = null;
	}
}
