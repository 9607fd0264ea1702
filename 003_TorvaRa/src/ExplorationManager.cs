/*
 * Runs the cat exploration loop: it records cats sent to a location together with a return date,
 * saves that list to player prefs, and on each frame in the game state checks whether finished
 * cats can come home. A returning cat is removed from the exploring list, its exploring flags are
 * cleared on the player's collection, and it is respawned in its room. Its rewards are then either
 * shown in a panel or handed back to the caller. Rewards come from forced rewards when any are
 * set; otherwise they come from a chain of random rolls whose odds scale with location bonus and
 * lure modifiers, and whose find counters and dates are kept in player prefs and reset once
 * cooldowns pass. Collaborators are reached through singletons, so StoryMomentManager,
 * PlayerDataManager, PanelManager and HouseController must exist before Update and reward
 * generation run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;

public class ExplorationManager : MonoBehaviour {
    /// <summary>
    /// Player-prefs key under which SaveExploringCats writes the exploring list as JSON and from
    /// which LoadExploringCats restores it at Start.
    /// </summary>
    private const string prefsKey = "ExplorationManager_Collection";
    /// <summary>
    /// Player-prefs key for the hardware reward flag; once it holds true, the
    /// HardwareRewardsEnabled getter no longer consults the tutorial state.
    /// </summary>
    private const string hardwareRewardsEnabledKey = "ExplorationManager_HardwareRewardsEnabled";
    /// <summary>
    /// Shared signature for both exploration events: the cat that left or returned, and the
    /// location it was sent to.
    /// </summary>
    public delegate void ExplorationDelegate(CustomKittyAttributes kitty, LocationItem location);

    // Event that triggers when a cat has been sent on exploration
    // Useful for allowing other classes/managers to react when a cat has been sent on exploration
    public event ExplorationDelegate onCatExplorationStart;
    // Event that triggers when a cat has returned home from exploration
    // Useful for allowing other classes/managers to react when a cat returns, eg: update locations
    public event ExplorationDelegate onCatExplorationEnd;

    /// <summary>
    /// Singleton instance of the exploration manager
    /// </summary>
    public static ExplorationManager Instance { get; private set; }

    /// <summary>
    /// All the cats that are currently exploring.
    /// It exists so that we can persist data between Unity sessions.
    /// </summary>
    public List<CustomKittyAttributes> ExploringCats{
        // Returns the live list rather than a copy, so changes made by callers affect what Update
        // processes and what SaveExploringCats writes.
        get { return exploringCats; }
    }

    /// <summary>
    /// The cats that are returning home from exploration.
    /// </summary>
    public List<CustomKittyAttributes> RewardKitties {
        // AddExploringCat appends to this list, ProcessReturningCats replaces it with the cats
        // whose exploration has finished, and RemoveExploringCat drops a cat once its rewards have
        // been handled.
        get { return rewardKitties; }
    }

    /// <summary>
    /// Gets all exploring kitties only found on islands. 
    /// This is used for determining which cats to show when the user opens the island section of the journal
    /// </summary>
    public List<CustomKittyAttributes> ExploringMysteryIslandCats {
        // Builds a new list on every read by resolving each cat's stored location name through
        // LocationManager and keeping only cats whose location is an IslandLocationItem; cats
        // whose location name resolves to nothing are left out.
        get { 
            List<CustomKittyAttributes> list = new List<CustomKittyAttributes>();
            foreach (var cat in exploringCats)
            {
                var location = LocationManager.Instance.GetLocationWithName(cat.location);
                if(location != null && location as IslandLocationItem != null)
                {
                    list.Add(cat);
                }
            }
            return list;
        }
    }

    public LocationItem.LureCombo LureCombo { get; set; }

    /// <summary>
    /// Written by GetChestTypeFromIslandLure when its checkLure argument is true; otherwise that
    /// method reuses whatever lure was last stored here to pick a chest size.
    /// </summary>
    public LuresManager.Lure Lure { get; set; }

    /// <summary>
    /// The length of exploration time in minutes
    /// </summary>
    public int SessionLength {
        get {
            // Backed by an inspector value; nothing in this class writes it.
            return sessionLengthInMins;
        }
    }

    /// <summary>
    /// Shares its backing field with ForceNextRewards. While the list is non-empty,
    /// GenerateRewardsForKitty returns it unchanged instead of rolling random rewards.
    /// </summary>
    public List<BaseReward> ForcedExplorationRewards {
        get {
            return forcedRewards;
        } set {
            forcedRewards = value;
        }
    }

    /// <summary>
    /// Reference to the special unlock panel from the Cat Returning panel
    /// </summary>
    public UnlockSpecialPanel CatUnlockSpecialPanel { get; set; }

    /// <summary>
    /// The maximum amount of rewards a player can obtain through exploration.
    /// This excludes cat unlock rewards and other 'major generated' rewards
    /// </summary>
    private int MaxRewardsFoundThroughExploration {
        get {
            // Cap used by RandomisedRewards: coin, candy, challenge item and ribbon rewards are
            // counted first, and only the remaining slots are filled from cat, furniture, hat, XP,
            // gem and hardware rewards. For example, a coin and a candy reward leave 4 - 2 = 2
            // slots.
            return 4;
        }
    }

    public static bool HardwareRewardsEnabled {
        get {
            // The stored flag defaults to false. On the first read after every tutorial group is
            // complete, the getter writes true through the setter, so later reads return the
            // stored value without asking StoryMomentManager again.
            bool value = TorvaRa.MKPlayerPrefs.GetBool(hardwareRewardsEnabledKey, false);
            // On Versions prior to enabling hardware rewards, we want to grant the ability to show hardware rewards after all tutorials has been completed
            if (!value) {
                if (StoryMomentManager.Instance.AllTutorialGroupsCompleted()) {
                    HardwareRewardsEnabled = true;
                    return true;
                }
            }
            return value;
        }
        set {
            // Assignment persists true under hardwareRewardsEnabledKey.
            TorvaRa.MKPlayerPrefs.SetBool(hardwareRewardsEnabledKey, true);
        }
    }
    /// <summary>
    /// Serialized so the inspector can seed the list; LoadExploringCats replaces it only when a
    /// saved list exists in player prefs.
    /// </summary>
    [Header("Collections")]
    [SerializeField] private List<CustomKittyAttributes> exploringCats;
    /// <summary>
    /// Cats awaiting reward handling; AddExploringCat creates this list if it is null.
    /// </summary>
    [SerializeField] private List<CustomKittyAttributes> rewardKitties;
    List<BaseReward> rewards;
    /// <summary>
    /// Exposed read-only through SessionLength.
    /// </summary>
    [SerializeField] private int sessionLengthInMins;

    /// <summary>
    /// Inspector settings for a rolled reward: percentage is the threshold for the 0 to 99 roll,
    /// and min and max bound the amount.
    /// </summary>
    [Serializable]
    private struct RandomisedRewardData {
        [Range(0, 100)]
        [SerializeField] private int percentage;
        [SerializeField] private int min;
        [SerializeField] private int max;

        public int Percentage {
            get {
                return percentage;
            }
        }

        public int Value {
            get {
                // Unity's integer Random.Range excludes max, so min 5 and max 10 yield 5 to 9.
                // Each read rolls again, so callers read Value once and reuse the result for both
                // the reward and its pending info.
                return UnityEngine.Random.Range(min, max);
            }
        }
    }
    [Header("Randomised Rewards")]
    [SerializeField] private RandomisedRewardData hardwareRewardData;
    [SerializeField] private RandomisedRewardData gemRewardData;

    /// <summary>
    /// Quest-driven odds: FindBoost is added to the base percentage, and SpecificPercentage is a
    /// second roll that picks the quest's own item instead of a random one.
    /// </summary>
    [Serializable]
    private struct QuestOddsBoost {
        [SerializeField]
        [Range(0, 100)]
        [Tooltip("% Boost in chance to find item type on top of normal % chance.")]
        private int findBoost;

        [Tooltip("% chance of immediately selecting the required item instead of using random selection.")]
        [SerializeField]
        [Range(0, 100)]
        private int specificPercentage;

        public int FindBoost {
            get {
                return findBoost;
            }
        }

        public int SpecificPercentage {
            get {
                return specificPercentage;
            }
        }
    }

    /// <summary>
    /// The hardware boost is applied only while a hardware request quest is active.
    /// GetFurnitureRewards reads only SpecificPercentage from the furniture boost.
    /// </summary>
    [Header("Quest Boosts")]
    [SerializeField] private QuestOddsBoost hardwareQuestBoost;
    [SerializeField] private QuestOddsBoost furnitureQuestBoost;

    /// <summary>
    /// Null or empty means rewards are rolled. ShowExplorationRewardPanel sets this back to null
    /// after configuring its panel.
    /// </summary>
    List<BaseReward> forcedRewards;

    // These keys are being kept the same for backward compatibility
    const string rareCatsFoundKey = "ExplorationManager_RareCatsFound";
    const string commonCatsFoundKey = "ExplorationManager_CommonCatsFound";
    const string furnitureFoundKey = "ExplorationManager_FurnitureFound";
    const string hatsFoundKey = "ExplorationManager_HatsFound";
    
    /// <summary>
    /// Find counters persisted through ObservablePrefInt. They are created in Awake, so they stay
    /// null on an instance that returns early there.
    /// </summary>
    public ObservablePrefInt rareCatsFound;
    public ObservablePrefInt commonCatsFound;
    public ObservablePrefInt furnitureFound;
    public ObservablePrefInt hatsFound;

    // These keys are being kept the same for backward compatibility
    const string rareCatsFoundDateKey = "ExplorationManager_RareCatsFoundDate";
    const string commonCatsFoundDateKey = "ExplorationManager_CommonCatsFoundDate";
    const string furnitureFoundDateKey = "ExplorationManager_FurnitureFoundDate";
    const string hatsFoundDateKey = "ExplorationManager_HatsFoundDate";
    
    /// <summary>
    /// DateTime.MaxValue marks that no find has been recorded. With that value, DateTime.Now minus
    /// the date is negative, so the reset checks cannot pass until a find stamps a real date.
    /// </summary>
    public ObservablePrefDateTime rareCatsFoundDate;
    public ObservablePrefDateTime commonCatsFoundDate;
    public ObservablePrefDateTime furnitureFoundDate;
    public ObservablePrefDateTime hatsFoundDate;

    /// <summary>
    /// Remaining coin rolls that skip the bonus multiplier. GetCoinBonusRollMultiplier decrements
    /// it and refills it after a successful bonus roll.
    /// </summary>
    public ObservablePrefInt repeatExplorationWaitCount;
    const string repeatExplorationWaitCountKey = "ExplorationManager_RepeatExplorationWaitCount";

    #region Awake
    /// <summary>
    /// Sets the singleton and creates every persisted counter, so Awake must run before Start,
    /// Update or any reward call reads them.
    /// </summary>
    void Awake() {

        // Enforce singleton pattern to reduce chance of multiple instances if accessed too early
        if (Instance != null) {
            // A later instance returns here and leaves its counters unset and its debug toggle
            // unregistered.
            return;
        } else {
            Instance = this;
        }
        
        rareCatsFound = new ObservablePrefInt(rareCatsFoundKey, 0);
        commonCatsFound = new ObservablePrefInt(commonCatsFoundKey, 0);
        furnitureFound = new ObservablePrefInt(furnitureFoundKey, 0);
        hatsFound = new ObservablePrefInt(hatsFoundKey, 0);

        rareCatsFoundDate = new ObservablePrefDateTime(rareCatsFoundDateKey, DateTime.MaxValue);
        commonCatsFoundDate = new ObservablePrefDateTime(commonCatsFoundDateKey, DateTime.MaxValue);
        furnitureFoundDate = new ObservablePrefDateTime(furnitureFoundDateKey, DateTime.MaxValue);
        hatsFoundDate = new ObservablePrefDateTime(hatsFoundDateKey, DateTime.MaxValue);

        repeatExplorationWaitCount = new ObservablePrefInt(repeatExplorationWaitCountKey, 0);

        // The cooldown starts enabled. It is set before ConfigureDebug because the debug toggle is
        // created with the current value.
        toggleCooldown = true;

        ConfigureDebug();
    }

    void ConfigureDebug(string prefix = "ExplorationManager_") {
        // Registers a debug-menu switch. Turning it off makes the three CanResetFind checks return
        // true, so CheckRewardDates clears those counters on every game-state frame.
        DebugMenu.Instance.SetToggle(prefix + "ResetRewardsCooldown", "Rewards Cooldown", toggleCooldown, toggle => {
            toggleCooldown = toggle;
            ToggleRewardsCooldown(toggle);
        });
    }
    #endregion

    void Start() {
        // Runs after Awake. It first restores the exploring list and then the count of cats sent
        // out, which CanFindStCatrick compares against.
        LoadExploringCats();

        // A missing key and a stored zero both give a count of 0.
        if (!TorvaRa.MKPlayerPrefs.HasKey(exploringCatsCountPrefsKey)) {
            numberOfCatsSentExploring = 0;
        } else {
            numberOfCatsSentExploring = TorvaRa.MKPlayerPrefs.GetInt(exploringCatsCountPrefsKey, 0);
        }
    }

    /// <summary>
    /// True only when some panel is active and it is not the map, dialogue or daily rewards panel,
    /// which lets the tutorial step below close the map behind other panels.
    /// </summary>
    private bool CanHideMap() {
        Panel activePanel = Singleton<PanelManager>.Instance.GetActivePanel();
        return activePanel != null && activePanel != Singleton<PanelManager>.Instance.GetPanel<MapPanel>() && activePanel != Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>() && activePanel != Singleton<PanelManager>.Instance.GetPanel<DailyRewardsPanel>();
    }

    void Update() {
        // During the tutorial moment FTURushExplorationTwo, the map panel is hidden on every frame
        // in which CanHideMap allows it. This happens only while tutorial groups remain incomplete
        // and a current group exists.
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted() && StoryMomentManager.Instance.CurrentGroup(false) != null) {
            if (StoryMomentManager.Instance.CurrentGroup(false).GetCurrentMoment() != null) {
                if (StoryMomentManager.Instance.CurrentGroup(false).GetCurrentMoment().MomentId == "FTURushExplorationTwo" && CanHideMap()) {
                    Singleton<PanelManager>.Instance.GetPanel<MapPanel>().Hide();
                }
            }
        }

        // Check for returning cats only when UI and game classes are set to their correct states
        if (HouseController.Instance.StateMachine.IsState(typeof(GameState))) {
            // Cooldown resets and returning-cat checks run only in GameState, so cats are not
            // returned while the house is in another state.
            CheckRewardDates();
            CheckDelayedPanelEvent();
        }
    }

    #region Editor Methods
    /// <summary>
    /// Read by all three CanResetFind checks; true keeps the count-and-duration cooldown, false
    /// resets counters without waiting.
    /// </summary>
    bool toggleCooldown;
    void ToggleRewardsCooldown(bool toggle) {
        toggleCooldown = toggle;
    }
    #endregion

    /// <summary>
    /// Returns true when the pref is absent or holds an empty string. With the check included,
    /// IsReadyToProcess therefore waits while any group name is stored.
    /// </summary>
    bool CheckForActiveAnytimeGroup(string key = "Story_Moment_Current_AnyTime_Group") {
        return !TorvaRa.MKPlayerPrefs.HasKey(key) || string.IsNullOrEmpty(TorvaRa.MKPlayerPrefs.GetString(key, string.Empty));
    }

    /// <summary>
    /// Check to see if an action is currently being processed
    /// </summary>
    /// <param name="omitAnytimeGroupCheck">If true, the check wil not take into consideration if anytime story group is in progress</param>
    /// <returns></returns>
    bool IsReadyToProcess(bool omitAnytimeGroupCheck = true) {
        // Ready only when no action is being processed and the camera is not on a kitty node. The
        // default omitAnytimeGroupCheck of true skips the anytime story group test.
        bool isReadToRun = !Utils.General.IsProcessingAction()
                            && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Kitty;

        if (!omitAnytimeGroupCheck) {
            return isReadToRun && CheckForActiveAnytimeGroup();
        }
        return isReadToRun;
    }

    float cleanWaitTimePassed = 0f;
    /// <summary>
    /// Seconds of uninterrupted readiness required before returning cats are processed.
    /// </summary>
    const float cleanWaitTimeRequired = 0.7f;
    /// <summary>
    /// Check to see if there are any cats to return and process them from this class
    /// </summary>
    void CheckDelayedPanelEvent() {
        if (IsReadyToProcess()) {
            // Readiness must hold for 0.7 seconds of frame time in a row; one unready frame resets
            // the timer. At 60 frames per second that is about 42 frames. After processing, the
            // timer restarts, so processing happens at most once per 0.7 seconds.
            if (cleanWaitTimePassed >= cleanWaitTimeRequired) {
                ProcessReturningCats();
                cleanWaitTimePassed = 0f;

            } else {
                cleanWaitTimePassed += Time.deltaTime;
            }

        } else {
            cleanWaitTimePassed = 0f;
        }
    }

    /// <summary>
    /// False both when the list is null and when it is empty.
    /// </summary>
    public bool HasReturningKitties() {
        return rewardKitties != null && rewardKitties.Count > 0;
    }

    /// <summary>
    /// Process any returning cats if they should be returning and the player can view the Returning Cats Panel
    /// <param name="instantReturn">If true, all exploring kitties are automatically returned to the house, rewards are not given.</param>
    /// </summary>
    public void ProcessReturningCats(bool instantReturn = false) {
        // With instantReturn, rewardKitties is not rebuilt and the ready check is skipped.
        // Finished cats are still returned through CompleteCatExploration with rewards allowed.
        if (instantReturn) {
            ReturnExploringKittiesToHouse();
            return;
        } 

        // Replaces rewardKitties with the cats whose return time has passed; if none have, nothing
        // is returned this time.
        rewardKitties = ExploringKittiesReadyToReturn(false);
        if (HasReturningKitties()) {
            ReturnExploringKittiesToHouse();
        }
    }

    public void ReturnExploringKittiesToHouse(bool forceHome = false) {
        // Selects cats again rather than reusing rewardKitties. Each cat goes through
        // CompleteCatExploration, which removes it from exploringCats.
        List<CustomKittyAttributes> allReturningCats = ExploringKittiesReadyToReturn(forceHome);
        foreach (var kitty in allReturningCats) {
            if (kitty != null) {
                CompleteCatExploration(kitty, true);
            }
        }
    }

    /// <summary>
    /// Null list entries and cats still exploring are skipped; a null exploringCats gives an empty
    /// list.
    /// </summary>
    private List<CustomKittyAttributes> ExploringKittiesReadyToReturn(bool forceHome = false) {
        List<CustomKittyAttributes> kitties = new List<CustomKittyAttributes>();
        if(exploringCats == null) {
            return kitties;
        }

        if (forceHome) { return exploringCats; }

        foreach (var kitty in exploringCats) {
            if (kitty != null && kitty.HasFinishedExploring()) {
                kitties.Add(kitty);
            }
        }

        return kitties;
    }

    /// <summary>
    /// Editor helper: opens the returning panel, then clears flags on every exploring cat and
    /// respawns it without rewards, events or per-cat removal. The whole list is cleared and saved
    /// at the end.
    /// </summary>
    [ContextMenu("Show returning cats panel")]
    void EDITOR_ShowCatExplorationStatus() {
        Singleton<PanelManager>.Instance.ShowPanel(typeof(ReturningExplorationCatsPanel), false);
        foreach (var kitty in exploringCats) {
            if (kitty == null) { continue; }
            var playerKitty = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(x => x.catId == kitty.catId);
            playerKitty.exploring = false;
            playerKitty.placed = true;
            playerKitty.location = null;

            RoomManager room = HouseController.Instance.GetRoom(playerKitty.roomNumber);
            ReturnExploringKittyToRoom(room, playerKitty);
        }
        BetterSingleton<PlayerKitties>.Instance.SaveCats(false);
        exploringCats.Clear();
        SaveExploringCats();
    }

    /// <summary>
    /// Editor helper that returns only cats whose exploration has finished, with rewards shown.
    /// </summary>
    [ContextMenu("Bring em Home!")]
    void EDITOR_ReturnExplorers() {
        ReturnExploringKittiesToHouse();
    }

    /// <summary>
    /// The list is used by reference, so later changes made by the caller to the same list affect
    /// the rewards handed out.
    /// </summary>
    public void ForceNextRewards(List<BaseReward> forcedRewards) {
        this.forcedRewards = forcedRewards;
    }

    int numberOfCatsSentExploring = 0;
    bool CanFindStCatrick {
        get {
            // Becomes true once the persisted number of cats sent reaches the configured
            // threshold. AddExploringCat keeps incrementing while the count is at or below that
            // threshold: with a threshold of 5 the count stops at 6, which still passes this
            // check.
            return numberOfCatsSentExploring >= PlayerDataManager.Instance.Exploration.NumberOfCatsSentExploring;
        }
    }

    /// <summary>
    /// Complete an exploration, return the cat, and show the cat's rewards
    /// </summary>
    /// <param name="kitty"></param>
    public void CompleteCatExploration(CustomKittyAttributes kitty, bool allowRewards = true) {
        // Null input is ignored.
        if (kitty == null) { return; }

        // A cat that is no longer flagged as exploring is a stale entry; it is dropped from the
        // list without a room return, rewards or events.
        if (!kitty.exploring) {
            RemoveKittyFromExploringCatsList(kitty);
            return;
        }

        // The map is closed if any tutorial group, the hats tutorial or the mystery island
        // tutorial is incomplete, so the returning cat and reward panel are not hidden behind it.
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted() || !StoryMomentManager.Instance.HasCompletedHatsFtu || !StoryMomentManager.Instance.HasCompletedMysteryIsland) {
            Singleton<PanelManager>.Instance.HidePanel(typeof(MapPanel));
        }

        RemoveExploringCat(kitty, allowRewards);

        // The story trigger and notification update come after the removal, so the notification
        // reflects the shortened exploring list.
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ExplorationComplete, false);
        SetExplorationNotification();
    }

    /// <summary>
    /// Differs from CompleteCatExploration: it returns the rewards instead of showing a panel, does
    /// not touch the map panel, and does not reschedule notifications.
    /// </summary>
    public List<BaseReward> CompleteCatExplorationAndCollectRewards(CustomKittyAttributes kitty) {
        var unifiedPending = new List<BaseReward>();

        if (kitty == null) { return unifiedPending; }

        if (!kitty.exploring) {
            RemoveKittyFromExploringCatsList(kitty);
            return unifiedPending;
        }

        unifiedPending = CollectRewardsAndRemoveExploringCat(kitty);

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.ExplorationComplete, false);
        return unifiedPending;
    }

    /// <summary>
    /// Clears the exploring status on the PlayerKitty
    /// </summary>
    void ClearExplorationStatus(CustomKittyAttributes kitty) {
        // Looks up the player's own collection entry by catId rather than using the passed object,
        // then saves the collection so the cleared flags persist. A cat missing from the
        // collection is skipped.
        CustomKittyAttributes playerKitty = BetterSingleton<PlayerKitties>.Instance.CatCollection.FirstOrDefault(cat => cat.catId == kitty.catId);

        if (playerKitty == null) { return; }

        playerKitty.exploring = false;
        playerKitty.placed = true;
        playerKitty.location = null;
        BetterSingleton<PlayerKitties>.Instance.SaveCats(false);
    }

    /// <summary>
    /// Return an exploring cat from a location back home
    /// This also handles throwing the kitty back in the house as well, as well as triggering any events that are waiting for the cat to return
    /// </summary>
    /// <param name="kitty"></param>
    public void RemoveExploringCat(CustomKittyAttributes kitty, bool allowRewards = true) {
        // The order matters: island lock state, list removal, clearing flags, room respawn, reward
        // panel, end event, then removal from rewardKitties.
        if (kitty == null) { return; }

        // The location is read before ClearExplorationStatus sets location to null on the
        // collection entry, so the reward panel and the end event still receive it.
        LocationItem location = kitty.locationObject;
        if (location as IslandLocationItem != null) {
            LocationManager.Instance.SetIslandLockState(location.Id, true);
        }

        // Removal fails when the cat was already taken off the list, which stops a second return
        // of the same cat from respawning it or granting rewards again.
        if (!RemoveKittyFromExploringCatsList(kitty)) {
            return;
        }

        ClearExplorationStatus(kitty);

        RoomManager room = HouseController.Instance.GetRoom(kitty.roomNumber);

        // If the room is missing or already holds this catId, the method stops here, so no
        // rewards, no end event, and the cat stays in rewardKitties.
        if (!ReturnExploringKittyToRoom(room, kitty)) {
            return;
        }

        // Give the player any rewards they earned previously
        if (allowRewards) {
            // The panel generates rewards through GenerateRewardsForKitty, which uses forced
            // rewards first.
            ShowExplorationRewards(kitty, location);
        } 

        // Fire the cat exploration event
        if (location != null && onCatExplorationEnd != null) {
            onCatExplorationEnd.Invoke(kitty, location);
        }

        // Done last, so the cat leaves rewardKitties only after a successful respawn.
        rewardKitties.Remove(kitty);
    }

    /// <summary>
    /// Used to generate unified rewards for exploring cats, and then remove them spawn them back in their rooms
    /// </summary>
    /// <param name="kitty"></param>
    /// <returns></returns>
    public List<BaseReward> CollectRewardsAndRemoveExploringCat(CustomKittyAttributes kitty) {
        // Follows the same steps as RemoveExploringCat, but the end event fires before rewards are
        // generated and the rewards are returned. Forced rewards are not cleared on this path.
        if (kitty == null) { return new List<BaseReward>(); }

        LocationItem location = kitty.locationObject;
        if (location as IslandLocationItem != null) {
            LocationManager.Instance.SetIslandLockState(location.Id, true);
        }

        if (!RemoveKittyFromExploringCatsList(kitty)) {
            return new List<BaseReward>();
        }

        ClearExplorationStatus(kitty);

        RoomManager room = HouseController.Instance.GetRoom(kitty.roomNumber);

        if (!ReturnExploringKittyToRoom(room, kitty)) {
            return new List<BaseReward>();
        }

        // Fire the cat exploration event
        if (location != null && onCatExplorationEnd != null) {
            // Listeners run before GenerateRewardsForKitty rolls anything, so any location changes
            // they make are already in place when rewards are generated.
            onCatExplorationEnd.Invoke(kitty, location);
        }

        // Give the player any rewards they earned previously
        // Generate rewards for exploration timer only on long visits
        return GenerateRewardsForKitty(kitty, location, (kitty.ExplorationDuration() >= 60));
    }

    /// <summary>
    /// Generates all possible rewards for the given passed in cat and location.
    /// This will first check to see if there are any forced rewards, and if there aren't, it will generate and return a small subset of randomised rewards.
    /// </summary>
    /// <param name="kitty"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    private List<BaseReward> GenerateRewardsForKitty(CustomKittyAttributes kitty, LocationItem location, bool timerChance) {
        // Forced rewards are returned as the same list object, without random rolls and without
        // registering pending items.
        if (CanShowForcedRewards()) {
            return forcedRewards;
        } else {
            return RandomisedRewards(kitty, location, timerChance);
        }
    }

    private bool IsKittyAlreadyInRoom(RoomManager room, CustomKittyAttributes kitty) {
        if (room == null || kitty == null) { return false; }
        // A match on catId counts, so a different object for the same cat also blocks a second
        // spawn.
        return room.RoomKitties.KittiesInRoom.FirstOrDefault(cat => cat.Attributes.catId == kitty.catId) != null;
    }

    /// <summary>
    /// Returns false when the room is missing or already holds the cat; callers treat false as a
    /// reason to stop before rewards.
    /// </summary>
    private bool ReturnExploringKittyToRoom(RoomManager room, CustomKittyAttributes kitty) {
        if (room == null) {
            return false;
        }

        if (IsKittyAlreadyInRoom(room, kitty)) {
            Debug.LogFormat("Already added to room {0}, ignoring attempt", kitty.roomNumber);
            return false;
        } 

        // Cats with a KittyItem get a rig added directly; others are built by KittyGenerator and
        // added through HouseController.
        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
        if (kittyItem != null) {
            kittyItem.AddKittyRig(room, false, kitty);
        } else {
            // Handle cases where KittyItem might be null, like legacy cats, or community cats
            GameObject go = KittyGenerator.Instance.LoadKitty(kitty);
            if(go != null) {
                HouseController.Instance.AddCat(go, room);
            }
        }

        return true;
    }

    /// <summary>
    /// Checks whether there are any forced rewards and we should therefore generate a forced reward.
    /// </summary>
    /// <returns></returns>
    public bool CanShowForcedRewards() {
        // An empty list counts the same as null.
        return forcedRewards != null && forcedRewards.Count > 0;
    }

    /// <summary>
    /// Gets the rewards that match the passed type from the provided list of rewards
    /// </summary>
    /// <param name="rewards"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public List<BaseReward> GetRewardsWithType(List<BaseReward> rewards, PlayerReward.Reward type) {
        // Filters by GetRewardType and returns a new list, which is empty when nothing matches.
        return rewards.Where(reward => reward.GetRewardType() == type).ToList();
    }

    /// <summary>
    /// Organises all passed in rewards into categories based upon their reward type
    /// </summary>
    /// <param name="rewards"></param>
    /// <returns></returns>
    public List<List<BaseReward>> OrganiseRewardsIntoCategories(List<BaseReward> rewards) {
        // Walks the reward enum in declaration order, so groups come out in that order and types
        // with no rewards add no empty group.
        List<List<BaseReward>> all = new List<List<BaseReward>>();
        var types = Enum.GetValues(typeof(PlayerReward.Reward));
        foreach (PlayerReward.Reward type in types) {
            var allOfType = GetRewardsWithType(rewards, type);
            if (allOfType == null || allOfType.Count == 0) {
                continue;
            }
            all.Add(allOfType);
        }

        return all;
    }

    /// <summary>
    /// Displays a panel with the relevant rewards listed for player acception
    /// </summary>
    void ShowExplorationRewards(CustomKittyAttributes kitty, LocationItem location) {
        // Nothing is shown when either the cat or the location is missing.
        if (kitty == null || location == null) { return; }

        ShowExplorationRewardPanel(kitty, location);
    }
    void ShowExplorationRewardPanel(CustomKittyAttributes kitty, LocationItem location) {
        if (kitty == null || location == null) { return; }

        // The panel is created under the scalar parent, and rewards are generated at this point
        // rather than at the time the cat was sent.
        var panel = PanelManager.CreatePanelInstance<ExplorationPanel>(Singleton<PanelManager>.Instance.ScalarParent);

        if (panel != null) {
            panel.Configure(location, kitty, GenerateRewardsForKitty(kitty, location, kitty.ExplorationDuration() >= 60));
            // Clears forced rewards only when a panel was created, so a failed panel creation
            // leaves them in place for the next return.
            forcedRewards = null;
        }
    }

    /// <summary>
    /// Saves immediately after removal, so the saved exploring list matches memory. The bool result
    /// lets callers detect a cat that was already removed.
    /// </summary>
    public bool RemoveKittyFromExploringCatsList(CustomKittyAttributes kitty) {
        if (kitty == null) { return false; }
        if (exploringCats.Contains(kitty)) {
            exploringCats.Remove(kitty);
            SaveExploringCats();
            return true;
        }

        return false;
    }

    #region Rare Cats
    bool CanResetFindRareCatTimer() {
        // Evaluates as (toggleCooldown && count reached && hours elapsed) || !toggleCooldown. For
        // example, with a find count of 3, a duration of 24 and the toggle on, 3 finds stamped 25
        // hours ago reset the counter, while 2 finds never do.
        return toggleCooldown && rareCatsFound >= PlayerDataManager.Instance.Exploration.RareCatFindCount && (DateTime.Now - rareCatsFoundDate).TotalHours >= PlayerDataManager.Instance.Exploration.RareCatFindDuration || !toggleCooldown;
    }

    bool CanResetFindCommonCatTimer() {
        return toggleCooldown && commonCatsFound >= PlayerDataManager.Instance.Exploration.CommonCatFindCount && (DateTime.Now - commonCatsFoundDate).TotalHours >= PlayerDataManager.Instance.Exploration.CommonCatFindDuration || !toggleCooldown;
    }

    bool CanResetFindFurnitureTimer() {
        return toggleCooldown && furnitureFound >= PlayerDataManager.Instance.Exploration.FurnitureFindCount && (DateTime.Now - furnitureFoundDate).TotalHours >= PlayerDataManager.Instance.Exploration.FurnitureFindDuration || !toggleCooldown;
    }

    /// <summary>
    /// Each reset sets the counter to 0 and the date back to DateTime.MaxValue, so the next reset
    /// needs fresh finds.
    /// </summary>
    void CheckRewardDates() {
        if (CanResetFindRareCatTimer()) {
            rareCatsFound.Value = 0;
            rareCatsFoundDate.Value = DateTime.MaxValue;
        }

        if (CanResetFindCommonCatTimer()) {
            commonCatsFound.Value = 0;
            commonCatsFoundDate.Value = DateTime.MaxValue;
        }

        if (CanResetFindFurnitureTimer()) {
            furnitureFound.Value = 0;
            furnitureFoundDate.Value = DateTime.MaxValue;
        }
    }
    #endregion

    List<SpecialEventReward> GetSpecialEventRewardsOfType(PlayerReward.Reward reward, LocationItem location) 
    {
        // Returns an empty list when the event system is disabled, the location is missing, or no
        // event is current.
        if (SpecialEventManager.IsSpecialEventManagerDisabled || location == null) {
            return new List<SpecialEventReward>();
        }

        SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
        if (currentEvent == null) {
            return new List<SpecialEventReward>();
        }
        return currentEvent.GetRewardsOfType(reward, SpecialEventManager.RewardGiverType.Exploration, location);
    }

    /// <summary>
    /// Walks the event's cat rewards, skipping entries of another type and cats the player already
    /// owns. It returns after the first successful roll, so at most one cat is given.
    /// </summary>
    List<BaseReward> GetSpecialEventCatRewards(LocationItem location, float totalChanceBoost) {
        var catRewards = GetSpecialEventRewardsOfType(PlayerReward.Reward.Cat, location);
        var regularRewards = new List<BaseReward>();
        foreach (var catReward in catRewards) {
            if (catReward == null) { continue; }

            if (catReward.GetEventRewardType() != PlayerReward.Reward.Cat) {
                continue;
            }

            var kitty = catReward.RewardItem as KittyItem;
            var kittyId = kitty.Attributes.catId;
            if (BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kittyId)) {
                continue;
            }

            var reward = SpecialEventManager.GenerateCatReward(catReward);
            if (reward == null) {
                Debug.Log("Unable to generate Cat Reward from Special Reward");
                continue;
            }

            // The boost scales the base chance. For example, a chance of 0.1 with a boost of 0.5
            // becomes 0.1 + 0.05 = 0.15, which is compared against a roll between 0 and 1.
            float currentChance = reward.Chance + (reward.Chance * totalChanceBoost);
            float random = UnityEngine.Random.Range(0.0f, 1.0f);

            if (random <= currentChance) {
                regularRewards.Add(reward);
                return regularRewards;
            }
        }

        return regularRewards;
    }

    List<BaseReward> GetSpecialEventFurnitureRewards(LocationItem location, float totalChanceBoost) {
        var furnitureRewards = GetSpecialEventRewardsOfType(PlayerReward.Reward.Furniture, location);
        var regularRewards = new List<BaseReward>();
        foreach (var furnitureReward in furnitureRewards) {
            if (furnitureReward == null) { continue; }

            if (furnitureReward.GetEventRewardType() != PlayerReward.Reward.Furniture) {
                continue;
            }

            // Same first-success pattern as the cat rewards, but the winning item is marked as
            // owned immediately, before the reward panel shows it.
            var reward = SpecialEventManager.GenerateFurnitureReward(furnitureReward);
            if (reward == null) {
                Debug.Log("Unable to generate Furniture Reward from Special Reward");
                continue;
            }

            float currentChance = reward.Chance + (reward.Chance * totalChanceBoost);
            float random = UnityEngine.Random.Range(0.0f, 1.0f);

            if (random <= currentChance) {
                regularRewards.Add(reward);
                ItemManager.Instance.SetItemOwned(reward.ShopItem, 1);
                return regularRewards;
            }
        }

        return regularRewards;
    }

    List<BaseReward> GetSpecialEventHatRewards(LocationItem location, float totalChanceBoost) {
        List<SpecialEventReward> hatRewards = GetSpecialEventRewardsOfType(PlayerReward.Reward.Hat, location);
        List<BaseReward> regularRewards = new List<BaseReward>();
        HatReward reward;
        float currentChance;
        float random;
        foreach (SpecialEventReward hatReward in hatRewards) {
            if (hatReward == null) { continue; }

            if (hatReward.GetEventRewardType() != PlayerReward.Reward.Hat) {
                continue;
            }

            reward = SpecialEventManager.GenerateHatReward(hatReward);
            if (reward == null) {
                Debug.Log("Unable to generate Hat Reward from Special Reward");
                continue;
            }

            currentChance = reward.Chance + (reward.Chance * totalChanceBoost);
            random = UnityEngine.Random.Range(0.0f, 1.0f);

            // A hat is granted only when the player's level meets the hat's minimum and the roll
            // succeeds, and it is unlocked immediately.
            if (BetterSingleton<PlayerLevel>.Instance.Level >= reward.HatItem.MinimumLevel && random <= currentChance) {
                regularRewards.Add(reward);
                HatManager.Instance.SetHatUnlocked(reward.HatItem);
                return regularRewards;
            }
        }

        return regularRewards;
    }
    List<BaseReward> GetCatRewards(CustomKittyAttributes kitty, LocationItem location, float totalChanceBoost) {
        Debug.LogFormat("GetCatRewards() totalChanceBoost: {0}", totalChanceBoost);

        // Luck only applies while the cat has either treat or hat incomplete and its multiplier is
        // above 1. For example, a boost of 0.4 with luck 1.5 gives 0.6, and the result is clamped
        // to the range 0 to 1.
        if (!kitty.IsTreatComplete() || !kitty.IsHatComplete()) {
            if (kitty.luckMultiplier > 1.0f) {
                totalChanceBoost = Mathf.Clamp01(totalChanceBoost * kitty.luckMultiplier);
            }
        }
        Debug.LogFormat("LUCK GetCatRewards() totalChanceBoost: {0}", totalChanceBoost);

        var rewards = new List<BaseReward>();

        // The check is count > total - 1, the same as count >= total; with a total of 3, a third
        // recorded rare cat stops further rolls.
        if (rareCatsFound > PlayerDataManager.Instance.Exploration.RareCatFindTotal - 1) {
            TorvaRa.MKLog.Log("Rare cat found limit reached");
            return rewards;
        }

        if (location != null) {

            foreach (var catReward in location.LocationKittiesUnfound) {
                var catRewardKitty = catReward.KittyItem;

                // St. Catrick is always skipped while HideStCatrick is set; otherwise it is
                // skipped only until CanFindStCatrick allows it.
                if (KittyManager.Instance.HideStCatrick) {
                    if (catRewardKitty != null && catRewardKitty.Attributes.catId == BetterSingleton<PlayerKitties>.Instance.StCatrickIdentifier) {
                        continue;
                    }
                } else {
                    if (catRewardKitty != null && catRewardKitty.Attributes.catId == BetterSingleton<PlayerKitties>.Instance.StCatrickIdentifier && !CanFindStCatrick) {
                        Debug.LogErrorFormat("St. Patrick cannot be found yet, remaining cats before activation: {0}", PlayerDataManager.Instance.Exploration.NumberOfCatsSentExploring - numberOfCatsSentExploring);
                        continue;
                    }
                }

                // Parent, identifier and pending info are written on every candidate examined,
                // whether or not its roll succeeds.
                catReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
                catReward.GenerateUniqueIdentifier();

                catReward.SetPendingRewardInfo(catReward.KittyItem.Attributes.catId, 1);

                // The chance is scaled by 1 plus the boost. A successful roll raises the rare
                // counter and stamps the date used by the reset timer.
                var currentChance = catReward.Chance + (catReward.Chance * totalChanceBoost);
                float random = UnityEngine.Random.Range(0.0f, 1.0f);

                if (random <= currentChance) {
                    rewards.Add(catReward);

                    rareCatsFound.Value++;
                    rareCatsFoundDate.Value = DateTime.Now;
                }

                // At most one location cat is given per exploration.
                if (rewards.Count > 0) {
                    break;
                }
            }
        }

        return rewards;
    }

    CatReward GetCommonCatReward() {
        var random = UnityEngine.Random.Range(0, 100);
        // Player levels 9 and above use the later chance setting, and earlier levels use the other
        // one.
        var commonChance = BetterSingleton<PlayerLevel>.Instance.Level.Value > 8 ? PlayerDataManager.Instance.Exploration.ChanceFromLevel9Onwards : PlayerDataManager.Instance.Exploration.ChanceBeforeLevel9;

        TorvaRa.MKLog.Log("Common cat rewards");
        // The roll is 0 to 99, so a chance of 30 passes on 30 of 100 values. The limit is checked
        // on the same line, so reaching it also gives null.
        if (random < commonChance && commonCatsFound < PlayerDataManager.Instance.Exploration.CommonCatFindTotal) {
            CatReward newReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "Exploration"), BetterSingleton<PlayerKitties>.Instance.CreateKitty(), Singleton<PanelManager>.Instance.ScalarParent);
            newReward.IsCommon = true;

            newReward.SetPendingRewardInfo(newReward.Kitty.catId, 1);

            commonCatsFound.Value++;

            // The date is stamped only when the counter lands exactly on the total, which starts
            // the reset cooldown.
            if (commonCatsFound == PlayerDataManager.Instance.Exploration.CommonCatFindTotal) {
                commonCatsFoundDate.Value = DateTime.Now;
            }
            return newReward;
        } else {
            TorvaRa.MKLog.Log("Common cat found limit reached");
            return null;
        }
    }

    HardwareReward GetHardwareReward(LocationItem location) {
        // total percent chance of winning item
        var totalPercent = hardwareRewardData.Percentage;
        // Only the first active hardware request quest is used for the boost and the specific
        // item.
        var hardwareRequestQuest = BetterSingleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<HardwareRequestQuestFactory.HardwareRequestQuest>();
        if (hardwareRequestQuest != null) {
            // The boosted percentage is capped at 100.
            totalPercent = Mathf.Min(totalPercent + hardwareQuestBoost.FindBoost, 100);
        }

        // roll for chance to win item
        if (UnityEngine.Random.Range(0, 100) <= totalPercent) {
            MaterialItem materialItem = null;
            // determine item winning
            if (hardwareRequestQuest != null && UnityEngine.Random.Range(0, 100) <= hardwareQuestBoost.SpecificPercentage) {
                materialItem = HardwareManager.Instance.GetHardwareItemWithName(hardwareRequestQuest.HardwareName);
            }
            if (materialItem == null) {
                materialItem = HardwareManager.Instance.AllHardware.RandomItem();
            }
            
            // Read once so the reward and its pending info carry the same amount.
            var amount = hardwareRewardData.Value;
            // generate reward
            HardwareReward hardware = new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, amount, "Exploration"), materialItem, location);
            hardware.SetPendingRewardInfo(materialItem.MaterialKey, amount);
            return hardware;
        }

        return null;
    }

    //Coins reward section
    CoinReward GetCoinReward(CustomKittyAttributes kitty) {
        if (kitty == null) {
            return null;
        }

        int random = UnityEngine.Random.Range(0, 100);

        // The 0 to 99 roll is compared with <= against the configured coin chance.
        if (random <= PlayerDataManager.Instance.Exploration.CoinRewardChance) {
            TorvaRa.MKLog.Log("Player successfull rolled to receive a coin reward", "yellow");

            MinMaxPair<int> baseCoinRange = PlayerDataManager.Instance.Exploration.BaseCoinRange();
            float coinBonusMultiplier = GetCoinBonusRollMultiplier();
            float luresMultiplier = kitty.LuresChanceModifier;
            float treatsMultiplier = kitty.coinMultiplier;

            int randomBaseCoinReward = UnityEngine.Random.Range(baseCoinRange.min, baseCoinRange.max);

            TorvaRa.MKLog.Log($"Min coin: {baseCoinRange.min}. Max coin: {baseCoinRange.max}. Random: {randomBaseCoinReward}", "yellow");
            TorvaRa.MKLog.Log($"coinBonusMultiplier: {coinBonusMultiplier}. luresMultiplier: {luresMultiplier}. treatMultiplier: {treatsMultiplier}", "yellow");

            // Each multiplier adds its own excess over the base amount. For example, a base of 100
            // with a bonus of 2, lures 1.2 and treats 1 gives 100 + 100 + 20 + 0 = 220.
            float coinBonusMultiplierAddition = (randomBaseCoinReward * coinBonusMultiplier) - randomBaseCoinReward;
            float luresMultiplierAddition = (randomBaseCoinReward * luresMultiplier) - randomBaseCoinReward;
            float treatsMultiplierAddition = (randomBaseCoinReward * treatsMultiplier) - randomBaseCoinReward;

            TorvaRa.MKLog.Log($"coinMultiplierAddition: {coinBonusMultiplierAddition}. luresMultiplierAddition: {luresMultiplierAddition}. treatsMultiplierAddition: {treatsMultiplierAddition}", "yellow");

            // The float total is floored before use, so 220.9 becomes 220 coins.
            float totalCoinReward = randomBaseCoinReward + coinBonusMultiplierAddition + luresMultiplierAddition + treatsMultiplierAddition;

            TorvaRa.MKLog.Log("Total Coin Reward: " + Mathf.FloorToInt(totalCoinReward), "yellow");

            CoinReward coins = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, Mathf.FloorToInt(totalCoinReward), "Exploration"));
            coins.SetPendingRewardInfo("Coins", Mathf.FloorToInt(totalCoinReward));
            return coins;
        } else {
            TorvaRa.MKLog.Log("Player FAILED rolled to receive a coin reward", "yellow");
        }

        return null;
    }

    float GetCoinBonusRollMultiplier() {
        float coinBonusMultiplier = 1.0f;
        // While a wait is pending, this return only counts it down and the multiplier stays 1.
        if (repeatExplorationWaitCount > 0) {
            repeatExplorationWaitCount.Value--;
            TorvaRa.MKLog.Log("Player must wait " + repeatExplorationWaitCount + " more explore returns before receiving another bonus", "yellow");
        } else {
            // Every bonus is rolled in list order and a later success overwrites an earlier one,
            // so the last successful entry sets the multiplier. Any success refills the wait
            // count.
            foreach (var coinBonus in PlayerDataManager.Instance.Exploration.RandomExplorationCoinBonuses) {
                float random = UnityEngine.Random.Range(0.0f, 1.0f);
                TorvaRa.MKLog.Log("Random roll for " + coinBonus.Multiplier + "x: " + random, "yellow");
                if (random <= coinBonus.GetChanceForLevel(BetterSingleton<PlayerLevel>.Instance.Level)) {
                    coinBonusMultiplier = coinBonus.Multiplier;
                    TorvaRa.MKLog.Log("Successful roll for " + coinBonus.Multiplier + "x bonus", "yellow");
                    repeatExplorationWaitCount.Value = PlayerDataManager.Instance.Exploration.RandomExplorationCoinBonusMinimumWait;
                }
            }

            if (coinBonusMultiplier == 1.0f) {
                TorvaRa.MKLog.Log("Unsucessful bonus rolls", "yellow");
            }
        }

        return coinBonusMultiplier;
    }

    private GemReward GetGemRewards() {
        // Same <= test on a 0 to 99 roll as hardware; a reward is created only when the roll
        // passes.
        if (UnityEngine.Random.Range(0, 100) <= gemRewardData.Percentage) {
            var value = gemRewardData.Value;
            GemReward gems = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, value, "Exploration"));
            gems.SetPendingRewardInfo("Gems", Mathf.FloorToInt(value));
            return gems;
        }

        return null;
    }


    //Furniture section
    List<BaseReward> GetFurnitureRewards(LocationItem location, float totalChanceBoost, CustomKittyAttributes kitty) {
        TorvaRa.MKLog.Log("GetFurnitureRewards");
        var rewards = new List<BaseReward>();
        TorvaRa.MKLog.Log("GetFurnitureRewards: Quest check");
        // Only the first active furniture quest is considered, and only if this location offers
        // the furniture it asks for.
        var furnitureQuest = BetterSingleton<KittyQuestManager>.Instance.GetFirstActiveQuestOfType<AcquireFurnitureQuestFactory.AcquireFurnitureQuest>();
        if (furnitureQuest != null && location != null) {
            var furnitureReward = location.LocationFurniture.FirstOrDefault(x => x.ShopItem.ItemId == furnitureQuest.FurnitureID);
            if (furnitureReward != null) {
                if (UnityEngine.Random.Range(0, 100) <= furnitureQuestBoost.SpecificPercentage) {
                    furnitureReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
                    furnitureReward.FoundExploring = true;
                    rewards.Add(furnitureReward);
                    furnitureFound.Value += 1;
                    // The date is stamped from the second find onward; a single find leaves it
                    // unset.
                    if (furnitureFound > 1) {
                        furnitureFoundDate.Value = DateTime.Now;
                    }
                }
            }
        }
        TorvaRa.MKLog.Log("GetFurnitureRewards: Quest check complete.");

        // Limit check is count >= total. The quest item above is rolled before this check, so it
        // can still be granted once the limit is reached.
        if (furnitureFound > PlayerDataManager.Instance.Exploration.FurnitureFindTotal - 1) {
            TorvaRa.MKLog.Log("Furniture found limit reached");
            return rewards;
        }

        // A first roll decides whether any furniture is found. A second roll then picks a rarity
        // tier by comparing against the low chance, then the fixed 0.286, then everything above.
        if (location != null && UnityEngine.Random.Range(0f, 1f) <= PlayerDataManager.Instance.Exploration.FurnitureRewardChance) {
            List<FurnitureReward> furniture;

            var random = UnityEngine.Random.Range(0f, 1f);
            // The tier filters the location's furniture by its Chance. For example, with low 0.1
            // and medium 0.3, a roll of 0.2 picks items whose Chance lies above 0.1 and at or
            // below 0.3.
            if (random <= PlayerDataManager.Instance.Exploration.FurnitureLowFindChance) {
                furniture = location.LocationFurniture.Where(x => x.Chance <= PlayerDataManager.Instance.Exploration.FurnitureLowFindChance).ToList();
            } else if (random <= 0.286f) {
                furniture = location.LocationFurniture.Where(x => x.Chance > PlayerDataManager.Instance.Exploration.FurnitureLowFindChance && x.Chance <= PlayerDataManager.Instance.Exploration.FurnitureMediumFindChance).ToList();
            } else {
                furniture = location.LocationFurniture.Where(x => x.Chance > PlayerDataManager.Instance.Exploration.FurnitureMediumFindChance).ToList();
            }

            // An empty tier yields no furniture; other tiers are not tried.
            if (furniture.Count == 0) {
                return rewards;
            }

            if (furniture.Count > 0) {
                var furnitureReward = furniture.RandomItem();
                if (furnitureReward != null) {
                    furnitureReward.Parent = Singleton<PanelManager>.Instance.ScalarParent;
                    furnitureReward.FoundExploring = true;

                    furnitureReward.GenerateUniqueIdentifier();
                    furnitureReward.SetPendingRewardInfo(furnitureReward.ShopItem.ItemId, 1);

                    rewards.Add(furnitureReward);
                    furnitureFound.Value += 1;
                    if (furnitureFound > 1) {
                        furnitureFoundDate.Value = DateTime.Now;
                    }
                }
            }
        }

        return rewards;
    }

    //Candy
    MinMaxPair<int> GetDropRatesFromCandyLure(CustomKittyAttributes kitty, LocationItem location = null) {
        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);

        // Factor in the luresMultipler
        var candyLure = Singleton<CandyManager>.Instance.GetChancesForCandyLure((int)((kitty.LuresChanceModifier - 1.0f) * 100) / 8);
        // The candy lure's chances are cumulative: below small gives the small range, below small
        // plus medium gives the medium range, and anything else gives the large range.
        if (randomValue < candyLure.smallLureChance) {
            return new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.MinSmallCandyDropRate, PlayerDataManager.Instance.Exploration.MaxSmallCandyDropRate);
        } else if (randomValue < candyLure.smallLureChance + candyLure.mediumLureChance) {
            return new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.MinMediumCandyDropRate, PlayerDataManager.Instance.Exploration.MaxMediumCandyDropRate);
        } else {
            return new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.MinLargeCandyDropRate, PlayerDataManager.Instance.Exploration.MaxLargeCandyDropRate);
        }
    }
    public List<BaseReward> GetCandyRewards(CustomKittyAttributes kitty, LocationItem location, float totalChanceBoost) {
        List<BaseReward> candyRewards = new List<BaseReward>();

        // Candy is given only when the event system is on, a location is given, and the current
        // event has met its minimum level and started.
        if (SpecialEventManager.IsSpecialEventManagerDisabled || location == null) {
            return candyRewards;
        }

        SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;

        bool givesStarsReward = SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements(currentEvent)
                                    && SpecialEventManager.IsSpecialEventStarted(currentEvent);

        if (givesStarsReward) {
            MinMaxPair<int> candyDropRates = GetDropRatesFromCandyLure(kitty, location);
            // The +1 makes max inclusive, so a range of 2 to 4 can yield 2, 3 or 4.
            int amount = UnityEngine.Random.Range(candyDropRates.min, candyDropRates.max + 1);

            var candyReward = new CandyReward(new PlayerReward(PlayerReward.Reward.Candy, amount, "Exploration"), amount);
            candyReward.EventCategory = currentEvent.EventCategory;


            candyReward.SetPendingRewardInfo("Candy", amount);
            candyRewards.Add(candyReward);
        }

        return candyRewards;
    }

    // Ribbon
    MinMaxPair<int> GetDropRatesFromRibbonLure(CustomKittyAttributes kitty, LocationItem location) {
        float ribbonChance = 0.05f;
        if (PlayerDataManager.Instance != null) {
            ribbonChance = PlayerDataManager.Instance.RewardRateMinMax.RibbonChance;
        }

        // The chance scales with the lure's excess over 1. For example, 0.05 * (2.0 - 1.0) = 0.05.
        // A modifier of 1.0 gives a chance of 0, and the roll can never be below it.
        var chanceModifer = ribbonChance * (kitty.LuresChanceModifier - 1.0f);
        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);
        if (randomValue < chanceModifer) {
            return MinMaxPair<int>.ValueNotRange(1);
        }
        return MinMaxPair<int>.ValueNotRange(0);
    }

    // Challenge Item
    MinMaxPair<int> GetDropRatesFromChallengeItemLure(CustomKittyAttributes kitty, LocationItem location) {
        // Drop rates come from LureRewardManager, keyed on the cat's lure modifier.
        return BetterSingleton<LureRewardManager>.Instance.GetChallengeItemDropRates(kitty.LuresChanceModifier);
    }

    // Ribbons
    public List<BaseReward> GetRibbonRewards(CustomKittyAttributes kitty, LocationItem location) {

        List<BaseReward> rewards = new List<BaseReward>();

        // Missing input, or a lure modifier of zero or less, gives no ribbon.
        if (location == null || kitty == null || kitty.LuresChanceModifier <= 0.0f) {
            return rewards;
        }

        MinMaxPair<int> ribbonDropRates = GetDropRatesFromRibbonLure(kitty, location);

        // The +1 makes the upper bound inclusive; an amount below 1 produces no reward.
        int amount = UnityEngine.Random.Range(ribbonDropRates.min, ribbonDropRates.max + 1);

        // No ribbon for you!
        if (amount < 1) {
            return rewards;
        }
            
        var ribbonReward = new RibbonReward(
                new PlayerReward(PlayerReward.Reward.Ribbon, amount, "Exploration"), amount
            );

        ribbonReward.SetPendingRewardInfo("Ribbon", amount);
        rewards.Add(ribbonReward);

        return rewards;
    }

    // Challenge Items
    public List<BaseReward> GetChallengeItemRewards(CustomKittyAttributes kitty, LocationItem location) {
        List<BaseReward> rewards = new List<BaseReward>();

        // Missing input gives an empty list.
        if (location == null || kitty == null) {
            return rewards;
        }

        MinMaxPair<int> challengeItemDropRates = GetDropRatesFromChallengeItemLure(kitty, location);
        // The +1 makes the upper bound inclusive, matching the candy and ribbon draws.
        int amount = UnityEngine.Random.Range(challengeItemDropRates.min, challengeItemDropRates.max + 1);

        ChallengeItemReward challengeItemReward = new ChallengeItemReward(
                new PlayerReward(PlayerReward.Reward.ChallengeItem, amount, "Exploration"), amount
            );

        challengeItemReward.SetPendingRewardInfo("ChallengeItem", amount);
        rewards.Add(challengeItemReward);

        return rewards;
    }

    // Chests
    public KittyChestsManager.KittyChestType GetChestTypeFromIslandLure(LocationItem location = null, bool checkLure = false) {
        // One roll picks the size from cumulative lure chances: below small gives Small, below
        // small plus medium gives Medium, and anything else gives Large.
        float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);

        if (checkLure) {
            // With checkLure the location is required; its island lure index selects an entry of
            // LureChances, which is stored in Lure for this roll and for later calls made without
            // checkLure.
            Lure = Singleton<LuresManager>.Instance.LureChances[BetterSingleton<PlayerLures>.Instance.GetLure(location.Id).island];
        }

        if (randomValue < Lure.smallLureChance) {
            return KittyChestsManager.KittyChestType.Small;

        } else if (randomValue < Lure.smallLureChance + Lure.mediumLureChance) {
            return KittyChestsManager.KittyChestType.Medium;

        } else {
            return KittyChestsManager.KittyChestType.Large;
        }
    }
    List<BaseReward> GetChestRewards(LocationItem location, float totalChanceBoost) {
        var rewards = new List<BaseReward>();

        if (location != null) {

            KittyChestsManager.KittyChestType chestType = GetChestTypeFromIslandLure(location, true);
            // The chest reward's amount is 0 while its pending count is 1, because the chest type
            // carries the value.
            ChestReward newReward = new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 0, "Exploration"), chestType, true);

            newReward.SetPendingRewardInfo("KittyChest", 1);
            rewards.Add(newReward);

            // The chest is recorded as found and the map's chest cells are refreshed at the moment
            // of generation, before the player sees the reward.
            Singleton<KittyChestsManager>.Instance.UpdateChest(new KittyChestsManager.KittyChestItem() { chestType = chestType, foundState = KittyChestsManager.ChestFoundStates.Found});
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().UpdateChestCells();
        }

        return rewards;
    }

    //Hat section
    List<BaseReward> GetHatRewards(LocationItem location, float totalChanceBoost, CustomKittyAttributes kitty) {
        TorvaRa.MKLog.Log("GetHatRewards");
        float currentChance, random;
        var rewards = new List<BaseReward>();

        // No hats until both the lucky spin and hats tutorials are complete.
        if (!StoryMomentManager.Instance.HasCompletedLuckySpin || !StoryMomentManager.Instance.HasCompletedHatsFtu) {
            return rewards;
        }

        if (location != null) {
            // Candidates are prepared and rolled in location order; a success stops the loop, so
            // at most one hat is given.
            foreach (var hat in location.LocationHats) {
                if (hat == null || hat.HatItem == null) {
                    continue;
                }

                hat.Parent = Singleton<PanelManager>.Instance.ScalarParent;
                hat.FoundExploring = true;
                hat.GenerateUniqueIdentifier();

                hat.SetPendingRewardInfo(hat.HatItem.ItemId, 1);

                currentChance = hat.Chance + (hat.Chance * totalChanceBoost);
                random = UnityEngine.Random.Range(0f, 1f);

                // Level and roll must both pass; a winning hat is unlocked immediately.
                if (BetterSingleton<PlayerLevel>.Instance.Level >= hat.HatItem.MinimumLevel && random <= currentChance) {
                    rewards.Add(hat);
                    HatManager.Instance.SetHatUnlocked(hat.HatItem);

                    hatsFound.Value++;
                    // As with furniture, the find date is stamped only from the second hat onward.
                    if (hatsFound > 1) {
                        hatsFoundDate.Value = DateTime.Now;
                    }
                }

                if (rewards.Count > 0) {
                    break;
                }
            }
        }

        return rewards;
    }

    XPReward GetXPReward(CustomKittyAttributes kitty) {
        MinMaxPair<int> ribbonDropRates = new MinMaxPair<int>(PlayerDataManager.Instance.Exploration.GetMinXPForLevel(BetterSingleton<PlayerLevel>.Instance.Level.Value),
                                            PlayerDataManager.Instance.Exploration.GetMaxXPForLevel(BetterSingleton<PlayerLevel>.Instance.Level.Value));

        // Integer Random.Range excludes max, so a range of 50 to 100 yields 50 to 99 before the
        // multiplier.
        int randomBaseXP = UnityEngine.Random.Range(ribbonDropRates.min, ribbonDropRates.max);
        // The base is scaled by the cat's XP multiplier and rounded. For example, 80 * 1.25 gives
        // 100.
        int value = Mathf.RoundToInt(randomBaseXP * kitty.xpMultiplier);

        TorvaRa.MKLog.Log($"Min xp: {ribbonDropRates.min}. Max xp: {ribbonDropRates.max}. Random: {randomBaseXP}", "yellow");
        TorvaRa.MKLog.Log($"kitty.xpMultiplier: {kitty.xpMultiplier}", "yellow");

        TorvaRa.MKLog.Log("Total XP Reward: " + Mathf.FloorToInt(value), "yellow");

        XPReward xp = new XPReward(new PlayerReward(PlayerReward.Reward.XP, value, "Exploration"));
        xp.SetPendingRewardInfo("XP", value);

        return xp;
    }

    /// <summary>
    /// Gets all possible rewards for the passed in cat and location.
    /// </summary>
    /// <param name="kitty"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    public List<BaseReward> GetRewards(CustomKittyAttributes kitty, LocationItem location, bool timerChance = false) {
        // Always rolls fresh rewards, ignoring forced rewards, unlike GenerateRewardsForKitty.
        return RandomisedRewards(kitty, location, timerChance);
    }

    /// <summary>
    /// Generates a smaller subset of randomised rewards, that can include any number of possible randomised rewards, including,
    /// - Coin 
    /// - Star Items 
    /// - Candy Items 
    /// - Ribbon Items
    /// - Cat Rewards
    /// - Furniture Rewards
    /// - Hat Rewards
    /// </summary>
    /// <param name="kitty"></param>
    /// <param name="location"></param>
    /// <returns></returns>
    List<BaseReward> RandomisedRewards(CustomKittyAttributes kitty, LocationItem location, bool timerChance = false) {
        var rewards = new List<BaseReward>();

        // The boost is the location's maximum bonus, or 0.5 without a location, times the cat's
        // lure modifier. For example, a bonus of 0.4 and a modifier of 1.5 give 0.6.
        float totalChanceBoost = (location == null ? .5f : location.MaximumChanceBonusPercentage) * kitty.LuresChanceModifier;

        // Island locations give only a chest, returned before any other roll and before
        // AddPendingRewards.
        if (location as IslandLocationItem != null) {
            rewards.AddRange(GetChestRewards(location, totalChanceBoost));
            return rewards;
        }
            
        // COIN REWARDS
        CoinReward reward = GetCoinReward(kitty);
        if (reward != null) {
            rewards.Add(reward);
        }

        // STAR & CANDY REWARDS
        if (SpecialEventManager.CanGiveSpecialEventRewards) {
            rewards.AddRange(GetCandyRewards(kitty, location, totalChanceBoost));
        }

        // Cat Challenge Rewards (challenge items and ribbons)
        if (KittyAdventuresManager.CanGiveChallengeRewards) {
            // CHALLENGE ITEMS
            rewards.AddRange(GetChallengeItemRewards(kitty, location));
            // RIBBON REWARDS
            rewards.AddRange(GetRibbonRewards(kitty, location));
        }

        // Early return if we already have a full set of candy rewards and we will exceed the max rewards
        int maxRewardsLeft = MaxRewardsFoundThroughExploration - rewards.Count;
        // When the uncapped rewards already fill all 4 slots, they are returned here without
        // passing through AddPendingRewards.
        if (maxRewardsLeft <= 0) {
            return rewards;
        }

        var cumulativeRewards = new List<BaseReward>();

        // CAT REWARDS
        List<BaseReward> catRewards = GetCatRewards(kitty, location, totalChanceBoost);
        cumulativeRewards.AddRange(catRewards);
        // A common cat is tried only when no rare cat was found.
        if (catRewards.Count == 0) {
            var commonCatReward = GetCommonCatReward();
            if (commonCatReward != null) {
                cumulativeRewards.Add(commonCatReward);
            }
        }

        // ROOM FURNITURE REWARDS
        cumulativeRewards.AddRange(GetFurnitureRewards(location, totalChanceBoost, kitty));

        // HAT REWARDS
        cumulativeRewards.AddRange(GetHatRewards(location, totalChanceBoost, kitty));

        // XP REWARDS
        cumulativeRewards.Add(GetXPReward(kitty));

        // GEM POUCH REWARDS
        GemReward gems = GetGemRewards();
        if (gems != null) {
            cumulativeRewards.Add(gems);
        }

        // HARDWARE REWARDS
        if (HardwareRewardsEnabled) {
            var hardwareReward = GetHardwareReward(location);
            if (hardwareReward != null) {
                cumulativeRewards.Add(hardwareReward);
            }
        }

        // When too many rewards were collected, a random subset of exactly maxRewardsLeft is kept.
        // For example, with 2 slots and 4 candidates, 2 are chosen by ordering them on random
        // keys.
        if (cumulativeRewards.Count > maxRewardsLeft) {
            System.Random rnd = new System.Random();
            cumulativeRewards = cumulativeRewards.OrderBy(x => rnd.Next()).Take(maxRewardsLeft).ToList();
        }

        rewards.AddRange(cumulativeRewards);

        // Every reward returned from this point is registered with the pending manager under the
        // Exploration type.
        AddPendingRewards(ref rewards);

        return rewards;
    }

    void AddPendingRewards(ref List<BaseReward> rewards) {
        if (rewards == null) { return; }

        foreach (var reward in rewards) {
            if (reward == null) {
                continue;
            }

            // Registration uses each reward's unique identifier, reward identifier and amount,
            // which SetPendingRewardInfo and GenerateUniqueIdentifier set earlier.
            HouseController.Instance.PendingManager.AddPendingItem(reward.UniqueIdentifier, reward.RewardIdentifier, reward.RewardAmount, PendingManager.PendingType.Exploration, reward.GetRewardType());
        }
    }

    List<SpecialEventReward> GetSpecialEventForcedRewardsForLocation(LocationItem location) 
    {
        var specialEventRewards = new List<SpecialEventReward>();
        // Returns an empty list when special events cannot be shown or no event is current.
        if (!BetterSingleton<SpecialEventManager>.Instance.CanShowSpecialEvents()) {
            return specialEventRewards;
        }

        SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
        if (currentEvent == null) {
            return specialEventRewards;
        }

        // The event's forced rewards for this location are converted before being returned.
        specialEventRewards = currentEvent.GetForcedRewards(location, true);
        specialEventRewards = SpecialEventManager.ConvertFromSpecialEventRewards(specialEventRewards);

        return specialEventRewards;

    }

    int AdjustedMultiplier(int amount, float multiplier) {
        // Adds a percentage, rounding the added part up. For example, 10 with 25 gives 10 +
        // ceil(2.5) = 13.
        return amount + Mathf.CeilToInt(amount * (multiplier / 100));
    }
        
    public List<CustomKittyAttributes> GetExploringCatsFromRoom(string roomNumber) {
        // Matches the room number with Equals and returns a new list.
        return exploringCats.Where(x => x.roomNumber.Equals(roomNumber)).ToList();
    }

    /// <summary>
    /// Calculates the date/time when a for an exploring cat to return
    /// </summary>
    /// <param name="location">Location to get a random return time from</param>
    /// <param name="forcedDuration">Optional value to FORCE the exploration duration</param>
    /// <returns></returns>
    DateTime CalculateExplorationReturnDate(LocationItem location, float forcedDuration = 0f) {
        DateTime returnDate = DateTime.MaxValue;

        // A location's random visit time counts as minutes on islands and as seconds elsewhere.
        // For example, 90 means 90 minutes on an island and 90 seconds otherwise.
        if (location is IslandLocationItem) {
            returnDate = DateTime.Now.AddMinutes(location.GetRandomVisitTime());
        } else {
            returnDate = DateTime.Now.AddSeconds(location.GetRandomVisitTime());
        }

        // Used when we want to FORCE the exploration time, usually for debugging or other special cases
        if (forcedDuration > 0f) {
            // Any positive forced duration replaces the random time and is measured in minutes
            // from now.
            returnDate = DateTime.Now.AddMinutes(forcedDuration);
        }
        return returnDate;
    }

    public void AddExploringCat(CustomKittyAttributes kitty, LocationItem location, float forcedExplorationDuration = 0f) {
        // A cat already on the list is ignored, so sending it twice creates no second entry, event
        // or notification.
        if (exploringCats.Contains(kitty)) {
            return;
        }

        var returnDate = CalculateExplorationReturnDate(location, forcedExplorationDuration);

        kitty.placed = false;
        // The cat is unplaced and flagged as exploring with its return date and location before
        // being added to both lists.
        kitty.SetExploring(true, returnDate, location);

        exploringCats.Add(kitty);

        if (rewardKitties == null) {
            rewardKitties = new List<CustomKittyAttributes>();
        }
        rewardKitties.Add(kitty);

        // Both the player's collection and the exploring list are saved, and notifications are
        // rescheduled, before the start event fires.
        BetterSingleton<PlayerKitties>.Instance.SaveCats(false);
        SaveExploringCats();
        SetExplorationNotification();

        if (onCatExplorationStart != null) {
            onCatExplorationStart.Invoke(kitty, location);
        }

        // The count stops growing once it passes the configured threshold and is persisted for
        // CanFindStCatrick.
        if (numberOfCatsSentExploring <= PlayerDataManager.Instance.Exploration.NumberOfCatsSentExploring) {
            numberOfCatsSentExploring++;
            TorvaRa.MKPlayerPrefs.SetInt(exploringCatsCountPrefsKey, numberOfCatsSentExploring);
        }
    }

    void LoadExploringCats() {
        // Without a saved key, the inspector-seeded list is kept as is.
        if (!TorvaRa.MKPlayerPrefs.HasKey(prefsKey)) {
            return;
        }

        CustomKittyAttributes[] catArray = JsonHelper.FromMKNetJson<CustomKittyAttributes>(prefsKey);

        // A failed or empty parse becomes an empty list, so later code can rely on a non-null
        // list.
        exploringCats = catArray == null ? new List<CustomKittyAttributes>() : catArray.ToList();
    }

    void SaveExploringCats() {
        JsonHelper.SaveMKNetJson<CustomKittyAttributes>(prefsKey, exploringCats.ToArray());
    }

    public List<CustomKittyAttributes> GetExploringCatsForLocation(LocationItem location) {
        // Only cats at this location whose exploration has not yet finished are included.
        return exploringCats.Where(kitty => kitty.location != null && kitty.location == location.Id && !kitty.HasFinishedExploring()).ToList();
    }

    #region Output
    const string exploringCatsCountPrefsKey = "ExplorationManager_NumberOfCatsSentExploring";

    public void SetExplorationNotification() {
        // With nothing exploring, only the returning notification is cancelled.
        if (exploringCats == null || exploringCats.Count == 0) {
            if (Notifications.Instance.IsActive) {
                Notifications.Instance.CancelNotification(NotificationID.ExplorationReturningKitty);
            }
            return;
        }

        // The search starts from now, so return times already in the past never move the
        // notification earlier than the present.
        DateTime furthestTimeInFuture = DateTime.Now;
        foreach (var cat in exploringCats) {
            if ((DateTime)cat.explorationReturn > furthestTimeInFuture) {
                furthestTimeInFuture = cat.explorationReturn;
            }
        }

        if (Notifications.Instance.IsActive) {
            Notifications.Instance.CancelNotification(NotificationID.ExplorationReturningKitty);
            // Existing notifications are cancelled before scheduling, so only the one for the
            // latest return time remains.
            Notifications.Instance.ScheduleNotification(furthestTimeInFuture,
                                                        Translation.Get("Notifications/ExplorationReturningKitty/Text"),
                                                        NotificationID.ExplorationReturningKitty);
        }

        if (Notifications.Instance.IsActive) {
            Notifications.Instance.CancelNotification(NotificationID.NoCatsInNeighbourhood);
            // The neighbourhood reminder is placed NoCatsInNeighbourhoodDuration hours after the
            // latest return time.
            Notifications.Instance.ScheduleNotification(furthestTimeInFuture.AddHours(PlayerDataManager.Instance.Exploration.NoCatsInNeighbourhoodDuration),
                                                        Translation.Get("Notifications/NoCatsInNeighbourhood/Text"),
                                                        NotificationID.NoCatsInNeighbourhood);
        }
    }
    #endregion

    /// <summary>
    /// One bonus tier for coin rolls: a whole-number multiplier plus a chance from 0 to 1 for each
    /// player level bracket.
    /// </summary>
    [Serializable]
    public struct RepeatExplorationCoinBonus {
        [SerializeField]
        private int multiplier;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float chanceOneToTen;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float chanceElevenToTwenty;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float chanceTwentyOneToForty;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float chanceFortyOneToSixty;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float chanceSixtyOneToEighty;
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float chanceEightyPlus;

        public int Multiplier {
            get {
                return multiplier;
            }
        }

        public float GetChanceForLevel(int level) {
            // Brackets are inclusive at their upper edge: level 10 uses the first chance, 15 the
            // second, 80 the fifth and 81 the last. Level 0 or below falls in the first bracket.
            if (level <= 10) {
                return chanceOneToTen;

            } else if (level <= 20) {
                return chanceElevenToTwenty;

            } else if (level <= 40) {
                return chanceTwentyOneToForty;

            } else if (level <= 60) {
                return chanceFortyOneToSixty;

            } else if (level <= 80) {
                return chanceSixtyOneToEighty;

            } else {
                return chanceEightyPlus;
            }
        }
    }
}
