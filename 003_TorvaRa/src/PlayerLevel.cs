/*
 * Tracks the player's level and XP as two persisted observable ints and reads per-level rewards
 * and unlocks from the serialized levelData table. AddXP adds XP, clamping it below the next
 * threshold while XP is locked, then calls CheckLevelProgress. CheckLevelProgress raises the level
 * by at most one per call, subtracts the threshold and sets shouldLevel. Update then shows the
 * level-up panel. If the map panel is open, the map is hidden and the panel is shown at once.
 * Otherwise the panel waits until no action has been processing for 0.3 seconds. The unlock
 * getters all read the levelData entry at index level - 1.
 */
using System;
using System.Linq;
using Facebook.Unity;
using System.Collections.Generic;
using DG.Tweening;
using TorvaRa;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

public class PlayerLevel : BetterSingleton<PlayerLevel>
{
    #region Obsevables

    /// <summary>
    /// The level is 1-based and saved under levelPref, starting at 1. Because it is 1-based, the
    /// current level's row is levelData[level - 1] and the next threshold is levelData[level].
    /// </summary>
    private Observable<int> level = null;
    public Observable<int> Level { get { return level; } }

    /// <summary>
    /// XP is the progress inside the current level, saved under xpPref and starting at 0.
    /// CheckLevelProgress takes the threshold off it on each level-up.
    /// </summary>
    private Observable<int> xp = null;
    public Observable<int> XP { get { return xp; } }

#endregion

    #region PREFS

    private const string levelPref = "PlayerManager_Level";
    private const string xpPref = "PlayerManager_XP";
    
    /// <summary>
    /// Start sets this from the purchase record. In this class only IncreaseXP reads it, doubling
    /// the XP it grants.
    /// </summary>
    public bool HasXPDoubler { get; set; }

    #endregion

    /// <summary>
    /// Each entry describes one level. The level field is matched against the current level by the
    /// room, lure and location queries, while the other lookups index the list by position.
    /// </summary>
    [System.Serializable]
    public struct LevelData
    {
        public int level;
        public int pointsNeeded;
        public string roomUnlock;
        public int coinReward;
        public int gemReward;
        public ToyItem toy;
        public LocationItem exploreLocation;
        public KeepsakeItem keepsake;
        public string lureUnlock;
    }

    [SerializeField]
    private List<LevelData> levelData = new List<LevelData>();

    public List<LevelData> AllLevelData { get { return levelData; } }

    /// <summary>
    /// CheckLevelProgress sets this flag and only ProcessLevelUp clears it. Because it is a bool,
    /// several level-ups that happen before the panel appears still produce one panel.
    /// </summary>
    bool shouldLevel = false;

    /// <summary>
    /// Frame time builds up here while no action is processing, and it resets to zero whenever one
    /// is. The panel appears once it reaches CleanWaitTimeRequired.
    /// </summary>
    float cleanWaitTimePassed = 0f;
    const float CleanWaitTimeRequired = .3f;

    bool HasReachedMaxLevel { get { return level >= levelData.Count; } }

    Panel activePanel = null;

    /// <summary>
    /// Runs before Start, so the level and XP observables exist before anything reads them.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        level = new ObservablePrefInt(levelPref, 1);
        xp = new ObservablePrefInt(xpPref, 0);

        ConfigureDebug();

        // Starts true. Each level-up sets it false, and other code can set it back through the
        // public setter.
        LevelUpPanelShown = true;
    }


    #region Shortcuts
    public int MaxLevel { get { return levelData.Count; } }

    /// <summary>
    /// Both properties return -1 when the index is outside the table. For example, at level 3 they
    /// read the pointsNeeded of entries 2 and 3.
    /// </summary>
    public int PointsForCurrentLevel { get { return PointsForLevel(level - 1); } }
    public int PointsForNextLevel { get { return PointsForLevel(level); } }

    /// <summary>
    /// These rewards index the list directly, so a level above the table size throws instead of
    /// returning a default.
    /// </summary>
    public int CoinsReward { get { return levelData[level - 1].coinReward; } }
    public int GemsReward { get { return levelData[level - 1].gemReward; } }

	public bool LevelUpPanelShown { get; set; }
    #endregion
    
	#region Debug

	private void ConfigureDebug(string prefix = "PlayerLevel_")
    {
		DebugMenu.Instance.SetFunction(prefix + "LevelUp", "Level Up", DebugLevelUp);
		DebugMenu.Instance.SetFunction(prefix + "LevelUpToMax", "Level Up To Max", DebugMaxLevelUp);

    }
#endregion

    void Start()
    {
        // The XP doubler is read once from the purchase record. A purchase made later is not seen
        // here unless other code sets the property.
        HasXPDoubler = MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID);
    }
    
    void Update()
    {
        // A pending level-up jumps the queue when the map panel is active: the map is hidden and
        // the panel is shown on the same frame, with no wait.
        if (shouldLevel)
        {
            activePanel = PanelManager.Instance.GetActivePanel();

            if (activePanel != null && activePanel is MapPanel)
            {
                PanelManager.Instance.HidePanel(typeof(MapPanel));

                ProcessLevelUp();
                return;
            }
        }

        // Every other frame goes through the delayed path, which does nothing while no level-up is
        // pending.
        CheckDelayedPanelEvent();
    }

    //A level up was achieved but the player was not in a safe state to show it, try again after the player has returned to a safe state
    void ProcessLevelUp()
    {
        // The flag and timer are cleared before the panel is shown, so a level-up that is already
        // pending is shown only once.
        shouldLevel = false;
        cleanWaitTimePassed = 0f;
        
        PanelManager.Instance.ShowPanel(typeof(LevelUpPanel));

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.PlayerLevelUp);

        TriggerFreePlayMoment();

    }

    /// <summary>
    /// Levels 2, 3 and 4 advance their matching first-time-user quest triggers. Every other level
    /// triggers nothing here.
    /// </summary>
    void TriggerFreePlayMoment()
    {
        switch (Level.Value)
        {
            case 2:
                FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.ReachLevelTwo);
                break;
            case 3:
                FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.ReachLevelThree);
                break;
            case 4:
                FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.ReachLevelFour);
                break;
        }
    }
    
    void CheckDelayedPanelEvent()
    {
        if (!shouldLevel)
            return;

        // The wait must pass without interruption. For example, 0.2 s idle followed by an action
        // restarts the count from zero.
        if (!General.IsProcessingAction())
        {
            if (cleanWaitTimePassed >= CleanWaitTimeRequired)
            {
                ProcessLevelUp();
            }
            else
            {
                cleanWaitTimePassed += Time.deltaTime;
            }
           
        }
        else
        {
            cleanWaitTimePassed = 0f;
        }
    }

    public enum XPSources
    {
        PassiveReward,
        QuestReward,
        Debug,
        XPReward,
        FurnitureInteraction,
        TutorialForceLevelUp
    }

    /// <summary>
    /// The source and the raw xpToAdd go to analytics even when the lock clamps the amount actually
    /// stored.
    /// </summary>
    public void AddXP(int xpToAdd, XPSources source, bool overrideLock = false)
    {
        int oldXP = XP.Value;
        int newXP = oldXP + xpToAdd;

        if (LockdownManager.Instance.LockXP && !overrideLock)
        {
            // For example, with a threshold of 100 and XP 90, adding 50 stores 99, so no level-up
            // can happen while locked. A negative total is clamped to 0.
            newXP = Mathf.Clamp(newXP, 0, PointsForNextLevel - 1);
        }

        XP.Value = newXP;

		MKAnalytics.SessionManager.XPGained (source, xpToAdd);

        // The XP held before the addition is passed on so the HUD bar can animate from the old
        // value.
        CheckLevelProgress(oldXP);
    }

    public void CheckLevelProgress(int currentXP)
    {
        // At the top level, nothing changes and the HUD is not updated.
        if (level >= MaxLevel)
            return;

        // The threshold is read before the level is raised, so the XP spent is the cost of the
        // level just gained.
        int pointsForCurrentLevel = PointsForNextLevel;

        bool newLevel = XP.Value >= pointsForCurrentLevel;

        if (newLevel && !HasReachedMaxLevel)
        {
            //increase the level
            Level.Value++;

            LevelUpPanelShown = false;

            // This runs after the increment, so rooms are matched against the new level.
            CheckNewlyUnlockedRooms();
			
			Dictionary<string, object> dict = new Dictionary<string, object>
			{
				{"new_level_index", Level.Value},
				{"total_coins", BetterSingleton<PlayerCurrency>.Instance.Coins.Value},
				{"total_gems", BetterSingleton<PlayerCurrency>.Instance.Gems.Value},
				{"total_furniture_owned", ItemManager.Instance.TotalItemsOwned()},
				{"total_cats", BetterSingleton<PlayerKitties>.Instance.CatCollection.Count()}
			};

			MKAnalytics.ReportKittyEvent("level_up", dict);

            newLevel = true;
            shouldLevel = true;
        }

        // For example, at level 1 with a threshold of 100 and XP 130, the level becomes 2 and XP
        // becomes 30. Any surplus beyond the next threshold waits for the next call, because only
        // one level is gained per call.
        int calculatedRemainingXP = XP.Value - pointsForCurrentLevel;

        if (calculatedRemainingXP >= 0)
        {
            XP.Value = calculatedRemainingXP;
        }

        //update the HUD
        PanelManager.Instance.GetPanel<HUDPanel>().UpdateLevelBarProgress(currentXP, XP.Value, newLevel);

    }

    /// <summary>
    /// Every table row whose level field equals the new level and which names a room records the
    /// current days-played and session count under that room name. Each such row also sends an
    /// analytics event.
    /// </summary>
    void CheckNewlyUnlockedRooms()
    {
        //check if there's a newly unlocked room
        foreach (LevelData leveledItem in levelData)
        {
            if (leveledItem.level == level && !string.IsNullOrEmpty(leveledItem.roomUnlock))
            {
                HouseController.Instance.RenovateStartPlayerAgeDict[leveledItem.roomUnlock].Value = MKAnalytics.SessionManager.DaysPlayed;
                HouseController.Instance.RenovateStartPlayerSessionsDict[leveledItem.roomUnlock].Value = MKAnalytics.SessionManager.SessionCount;

                Dictionary<string, object> analyticsDic = new Dictionary<string, object>
                {
                    {"hardware", JsonConvert.SerializeObject(HardwareManager.Instance.GetHardwareDictionary())},
                    {"level_index", Level.Value},
                    {"room_name", leveledItem.roomUnlock}
                };
                MKAnalytics.ReportKittyEvent("hardware_when_room_unlocked", analyticsDic);
            }
        }
    }

    /// <summary>
    /// The index is 0-based into levelData. A negative or too-large index gives null instead of
    /// throwing, and the callers turn that null into -1 or null.
    /// </summary>
    public LevelData? DataForLevel(int level)
    {
        if (level >= 0 && level < levelData.Count)
        {
            return levelData[level];
        }
        else
        {
            return null;
        }
    }

    int PointsForLevel(int level)
    {
        var data = DataForLevel(level);
        return data != null ? data.Value.pointsNeeded : -1;
    }

    #region Unlocks
    public string GetUnlockedRoom()
    {
        // Entry level - 1 is the row for the level just reached. A null result here also makes
        // GetUnlockedRoomManager pass null to GetRoom.
        var data = DataForLevel(level - 1);
        return data != null ? data.Value.roomUnlock : null;
    }

    public RoomManager GetUnlockedRoomManager()
    {
        return HouseController.Instance.GetRoom(GetUnlockedRoom());
    }

    public LocationItem GetUnlockedLocation()
    {
        var data = DataForLevel(level - 1);
        return data != null ? data.Value.exploreLocation : null;
    }

    public ToyItem GetUnlockedToy()
    {
        var data = DataForLevel(level - 1);
        return data != null ? data.Value.toy : null;
    }

    public KeepsakeItem GetUnlockedKeepsake()
    {
        var data = DataForLevel(level - 1);
        return data != null ? data.Value.keepsake : null;
    }

    List<LevelData> GetLureLevels()
    {
        // This keeps rows that name a lure and whose level field is at or below the current level.
        // Lures therefore accumulate: all lures unlocked so far are returned, in table order.
        return AllLevelData.Where(data => !string.IsNullOrEmpty(data.lureUnlock) && !(data.level > level)).ToList();
    }

    public List<string> GetUnlockedLures()
    {
        List<string> unlockedLures = new List<string>();
        List<LevelData> lureData = GetLureLevels();

        foreach (LevelData item in lureData)
        {
            unlockedLures.Add(item.lureUnlock);
        }

        return unlockedLures;
    }

    /// <summary>
    /// Returns the level field of the first row whose explore location matches. It returns -1 for a
    /// null location or when no row matches.
    /// </summary>
    public int GetLevelForLocation(LocationItem location)
    {
        if (location == null)
        {
            return -1;
        }

        if (levelData != null)
        {
            foreach (LevelData item in levelData)
            {
                if (item.exploreLocation == location)
                {
                    return item.level;
                }
            }
        }

        return -1;
    }
    #endregion Unlocks

    #region DEBUG

    void IncreaseXP(XPSources source)
    {
        //calculate the xp for the next level
        int xpToAdd = DataForLevel(Level).Value.pointsNeeded;

        //if there's a booster, then double the XP
        if (HasXPDoubler)
        {
            xpToAdd *= 2;
        }

        AddXP(xpToAdd, source);
    }

    void DebugLevelUp()
    {
        if (DataForLevel(level) == null)
        {
            MKLog.Log("Not a valid level to level up to","green");
            return;
        }

        // XP is zeroed before the grant so the threshold is met exactly. With the doubler, XP
        // still ends at one threshold after the level-up, because 2p - p = p.
        XP.Value = 0;
        IncreaseXP(XPSources.Debug);
        DebugMenu.Instance.Close();
    }

    void DebugMaxLevelUp()
    {
        // This runs only when a next-level row exists and every tutorial group is complete.
        if (DataForLevel(level) == null || !StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            return;
        }

        // Each pass raises the level by one until it equals the table size. The room statuses are
        // then refreshed once at the end.
        while (level < MaxLevel)
        {
            DebugLevelUp();
        }

        HouseController.Instance.ConfigureRoomStatuses();
    }

    #endregion
}
