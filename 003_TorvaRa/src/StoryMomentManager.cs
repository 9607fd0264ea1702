/*
 * Coordinates story groups from a scene singleton. It persists which groups are complete and the
 * ids of the current linear and current anytime groups; an empty id means no group is active.
 * Awake clears ids of groups already completed, and Start resumes the stored linear group or
 * starts the welcome group. TriggerGroup starts the first incomplete group that matches a trigger.
 * The Complete calls pass finished moments to the current group, and its last moment leads back to
 * GroupComplete, which marks the group and clears its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

public class StoryMomentManager : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so other scripts can reach it only after this component has woken.
    /// </summary>
    public static StoryMomentManager Instance { get; private set; }

    /// <summary>
    /// Raised only by CompleteMomentOnCurrentGroup, not by CompleteMomentOnAnytimeGroup.
    /// </summary>
    public static event Action onMomentComplete;

    private const string completedGroupsPref = "Completed_Moment_Groups_";
    /// <summary>
    /// Keyed by GroupId. IsGroupComplete, TriggerGroup and AllTutorialGroupsCompleted read it, and
    /// GroupComplete writes it.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefBool, bool> completedMomentGroups =
        new ObservablePrefDictionary<ObservablePrefBool, bool>(completedGroupsPref);

    private const string currentGroupPref = "Story_Moment_Current_Group";
    private ObservablePrefString currentGroupId;
    public ObservablePrefString CurrentGroupId => currentGroupId;

    private const string currentAnyTimeGroupPref = "Story_Moment_Current_AnyTime_Group";
    private ObservablePrefString currentAnyTimeGroupId;
    public ObservablePrefString CurrentAnyTimeGroupId => currentAnyTimeGroupId;

    /// <summary>
    /// Order matters: TriggerGroup starts the first incomplete group in this list whose trigger
    /// matches.
    /// </summary>
    [SerializeField] private List<StoryMomentGroup> storyMomentGroups;
    public List<StoryMomentGroup> StoryMomentGroups => storyMomentGroups;

    [SerializeField] private StoryMomentGroupAnyTime anytimeStoryMomentGroup;
    public StoryMomentGroupAnyTime AnyTimeStoryMomentGroup => anytimeStoryMomentGroup;

    [SerializeField] private ObjectMomentCamera objectMomentCamera;
    public ObjectMomentCamera ObjectMomentCamera => objectMomentCamera;

    /// <summary>
    /// Handed to the first group continued or moment triggered since load, then cleared, so only
    /// that call sees a restart.
    /// </summary>
    private bool firstMomentAfterRestart = true;

    private void Awake() {
        Instance = this;
        currentGroupId = new ObservablePrefString(currentGroupPref);
        currentAnyTimeGroupId = new ObservablePrefString(currentAnyTimeGroupPref);
        // Clears stored ids that still name groups whose completion key exists, so Start does not
        // resume a finished group. IntroFTU is checked against the linear id, the others against
        // the anytime id.
        CheckIntroFTUReference();
        CheckRoomRenovationReference();
        CheckMysteryIslandReference();
        CheckIntroduceHatReference();
    }

    private void CheckIntroFTUReference() {
        if (HasCompletedIntroFTU && currentGroupId == "IntroFTU") {
            currentGroupId.Value = string.Empty;
        }
    }
    
    public void CheckRoomRenovationReference() {
        if (HasCompletedRoomRenovation && currentAnyTimeGroupId == "RoomRenovation") {
            currentAnyTimeGroupId.Value = string.Empty;
        }
    }

    private void CheckMysteryIslandReference()
    {
        if (HasCompletedMysteryIsland && currentAnyTimeGroupId == "MysteryIsland")
        {
            currentAnyTimeGroupId.Value = string.Empty;
        }
    }

    private void CheckIntroduceHatReference()
    {
        if (HasCompletedHatsFtu && currentAnyTimeGroupId == "IntroduceHats")
        {
            currentAnyTimeGroupId.Value = string.Empty;
        }
    }

    private void Update()
    {
        
    }

    private void Start() {
        // Only the linear list is resumed here. The welcome group is tried only when nothing was
        // resumed and the intro has no completion key.
        if (!ContinueCurrentGroup() && !HasCompletedIntroFTU) {
            TriggerGroup(MomentGroupTriggers.WelcomeFTU);
        }
    }

    public bool AllTutorialGroupsCompleted() {
        foreach (StoryMomentGroup group in storyMomentGroups) {
            // A missing entry counts as incomplete, and an empty group list gives true.
            if (completedMomentGroups[group.GroupId] == null || !completedMomentGroups[group.GroupId]) {
                return false;
            }
        }

        return true;
    }

    public bool IsFreePlayMoment() {
        StoryMomentGroup group = CurrentGroup();

        if (group == null) {
            return false;
        }

        // Asking for the current moment can itself mark the group complete and clear its id when
        // all its moments are done.
        StoryMoment moment = group.GetCurrentMoment();

        if (moment == null) {
            return false;
        }

        return moment.IsFreePlay;
    }

    /// <summary>
    /// These check only that a completion key exists, not its value. The key is the group prefix
    /// plus a fixed group id. HasCompletedLuckySpin instead uses the Completed_Moments_ prefix that
    /// the group base class uses for moment completion.
    /// </summary>
    private bool HasCompletedIntroFTU => MKPlayerPrefs.HasKey(completedGroupsPref + "IntroFTU");
    public bool HasCompletedRoomRenovation => MKPlayerPrefs.HasKey(completedGroupsPref + "RoomRenovation");
    /// <summary>
    /// Waits in real time, then starts the anytime group triggered by RoomRenovation and fires
    /// RR1_Introduction on whichever anytime group is then current. If another anytime group is
    /// already active, TriggerGroup does nothing and the moment goes to that group.
    /// </summary>
    private IEnumerator TriggerRoomRenovationGroup(float delay = 0.5f) {
        yield return new WaitForSecondsRealtime(delay);
        TriggerGroup(MomentGroupTriggers.RoomRenovation, true);
        TriggerMomentOnCurrentGroup(MomentTriggers.RR1_Introduction, true);
    }

    public void StartRoomRenovationGroup() {
        StartCoroutine(TriggerRoomRenovationGroup());
    }

    public bool HasCompletedMysteryIsland => MKPlayerPrefs.HasKey(completedGroupsPref + "MysteryIsland");
    public bool HasCompletedHatsFtu => MKPlayerPrefs.HasKey(completedGroupsPref + "IntroduceHats");

    public bool HasCompletedLuckySpin => MKPlayerPrefs.HasKey("Completed_Moments_LuckySpin");
    public bool HasCompletedKittyAdventures => MKPlayerPrefs.HasKey(completedGroupsPref + "KittyAdventures");
    /// <summary>
    /// True only when the Mystery Island, Lucky Spin and Hats keys exist and every listed linear
    /// group is marked complete.
    /// </summary>
    public bool HasCompletedFtuGroups => 
        HasCompletedMysteryIsland && HasCompletedLuckySpin && HasCompletedHatsFtu && AllTutorialGroupsCompleted();
    public bool HasCompletedAllFtuGroups(bool includeKittyAdventures = false)
    {
        bool hasCompleted = HasCompletedFtuGroups;
        if (includeKittyAdventures)
            hasCompleted &= HasCompletedKittyAdventures;
        
        return hasCompleted;
    }

    /// <summary>
    /// Gates anytime moments: they are allowed during a free-play moment of the linear group, or
    /// once every linear group is complete.
    /// </summary>
    public bool IsFreePlayMomentOrCompletedFTU() {
        if (IsFreePlayMoment()) {
            return true;
        }
        return AllTutorialGroupsCompleted();
    }

    /// <summary>
    /// True when the current group's current moment has an id in the list. For ["a","b"] with
    /// current moment "b" the result is true. With no active group, or no moment left, it is false.
    /// </summary>
    public bool AreValidMomentIdentifiers(List<string> momentIdentifiers, bool anytimeMoment = false) {
        if (momentIdentifiers == null || momentIdentifiers.Count == 0) {
            return false;
        }

        StoryMomentGroup currentGroup = CurrentGroup(anytimeMoment);

        if (currentGroup == null) {
            return false;
        }

        StoryMoment moment = currentGroup.GetCurrentMoment();

        if (moment == null) {
            return false;
        }

        return momentIdentifiers.FirstOrDefault(identifier => identifier == moment.MomentId) != null;
    }

    /// <summary>
    /// Only the anytime id is compared.
    /// </summary>
    public bool IsGroupStillActive(string groupId) {
        if (string.IsNullOrEmpty(groupId)) {
            return false;
        }

        return currentAnyTimeGroupId == groupId;
    }

    /// <summary>
    /// With anytimeMoment, the anytime list and id are searched, otherwise the linear ones. Returns
    /// null when the stored id is empty or matches no group.
    /// </summary>
    public StoryMomentGroup CurrentGroup(bool anytimeMoment = false) {
        List<StoryMomentGroup> storyMomentGroupList = anytimeMoment ? anytimeStoryMomentGroup.StoryMomentGroups : storyMomentGroups;
        ObservablePrefString iterationCurrentGroupId = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        foreach (StoryMomentGroup group in storyMomentGroupList) {
            if (group.GroupId == iterationCurrentGroupId) {
                return group;
            }
        }

        return null;
    }

    /// <summary>
    /// Resumes the group named by the stored id and hands it the restart flag once. Returns false
    /// when the id is empty or names no group in the list.
    /// </summary>
    public bool ContinueCurrentGroup(bool anytimeMoment = false) {
        List<StoryMomentGroup> storyMomentGroupList = anytimeMoment ? anytimeStoryMomentGroup.StoryMomentGroups : storyMomentGroups;
        ObservablePrefString iterationCurrentGroupId = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        if (!string.IsNullOrEmpty(iterationCurrentGroupId)) {
            foreach (StoryMomentGroup group in storyMomentGroupList) {
                if (CurrentGroup(anytimeMoment) != null && iterationCurrentGroupId == group.GroupId)
                {
                    group.ContinueGroup(firstMomentAfterRestart);
                    firstMomentAfterRestart = false;
                    return true;
                }
            }
        }

        return false;
    }

    public void TriggerGroup(MomentGroupTriggers trigger, bool anytimeMoment = false) {
        List<StoryMomentGroup> storyMomentGroupList = anytimeMoment ? anytimeStoryMomentGroup.StoryMomentGroups : storyMomentGroups;
        ObservablePrefString iterationCurrentGroupId = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;

        // At most one linear and one anytime group run at a time: a non-empty id means one is
        // active, so nothing new starts.
        if (!string.IsNullOrEmpty(iterationCurrentGroupId)) {
            return;
        }

        foreach (StoryMomentGroup group in storyMomentGroupList) {
            if (completedMomentGroups[group.GroupId] == null || !completedMomentGroups[group.GroupId]) {
                if (group.Trigger == trigger) {
                    // The id is stored before ContinueGroup because continuing can reach
                    // GroupComplete when no moment is left, and that clears the id; storing it
                    // afterwards would leave a finished group marked current. If the version check
                    // starts the data reset instead, the id stays set.
                    iterationCurrentGroupId.Value = group.GroupId;
                    group.ContinueGroup(firstMomentAfterRestart);
                    firstMomentAfterRestart = false;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing without a current group. Otherwise the restart flag is passed on and then
    /// cleared.
    /// </summary>
    public void TriggerMomentOnCurrentGroup(MomentTriggers trigger, bool anytimeMoment = false) {
        if (CurrentGroup(anytimeMoment) != null) {
            CurrentGroup(anytimeMoment).TriggerMoment(trigger, firstMomentAfterRestart);
            firstMomentAfterRestart = false;
        }
    }

    public void TriggerMomentOnAnytimeGroup(AnytimeMomentTriggers trigger) {
        // Anytime moments are ignored until IsFreePlayMomentOrCompletedFTU allows them.
        if (IsFreePlayMomentOrCompletedFTU()) {
            anytimeStoryMomentGroup.TriggerMoment(trigger);
            firstMomentAfterRestart = false;
        }
    }

    public void CompleteMomentOnCurrentGroup(StoryMoment moment, bool anytimeMoment = false) {
        if (CurrentGroup(anytimeMoment) != null) {
            // Hands are cleared before the group advances, and listeners are notified afterwards.
            PawManager.Instance.CleanupAllHands();
            CurrentGroup(anytimeMoment).MomentComplete(moment);
            onMomentComplete?.Invoke();
        }
    }

    /// <summary>
    /// Goes through the base MomentComplete, which shows the HUD buttons and records the moment
    /// without auto-advancing.
    /// </summary>
    public void CompleteMomentOnAnytimeGroup(StoryMoment moment) {
        if (anytimeStoryMomentGroup != null) {
            PawManager.Instance.CleanupAllHands();
            anytimeStoryMomentGroup.MomentComplete(moment);
        }
    }

    public bool IsGroupComplete(StoryMomentGroup group) {
        return completedMomentGroups[group.GroupId].Value;
    }

    /// <summary>
    /// GetCurrentMoment calls this each time a finished group is asked for a moment, so the early
    /// return limits the group's completion hook and analytics to a single run. The order is: hook,
    /// then mark complete, then clear the current id chosen by anytimeMoment.
    /// </summary>
    public void GroupComplete(StoryMomentGroup group, bool anytimeMoment = false) {
        ObservablePrefString iterationCurrentGroupId = anytimeMoment ? currentAnyTimeGroupId : currentGroupId;
        if (IsGroupComplete(group))
            return; // group already completed, don't do it again. 
        PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons();
        group.GroupComplete();

        MKLog.Log("Moment Group Complete: " + group);
        completedMomentGroups[group.GroupId].Value = true;
        iterationCurrentGroupId.Value = string.Empty;
    }

    /// <summary>
    /// Unity serializes enum fields by integer value, so inserting members anywhere but the end
    /// changes what triggers already saved in assets refer to. These values are compared with
    /// StoryMoment.AnytimeTrigger.
    /// </summary>
    public enum AnytimeMomentTriggers {
        NONE,
        Level6,
        FindPersonalityCat,
        FindHardware,
        GiveawayGeneric,
        FullHouse,
        LuckySpin,
        AdditionalSlots,
        MysteryIsland,
        Hats,
        Halloween,
        Candy,
        IntroduceChristmasEvent,
        FoundChallengeItem,
        LeaderboardUpdate,
        AdventureEventEnded,
        IntroduceEaster,
    }

    /// <summary>
    /// Compared with StoryMomentGroup.Trigger by TriggerGroup.
    /// </summary>
    public enum MomentGroupTriggers {
        WelcomeFTU,
        WelcomeFTUPartTwo,
        LuckySpin,
        MysteryIsland,
        IntroduceHats,
        KittyAdventures,
        RoomRenovation,
    }

    public enum MomentTriggers {
        /// <summary>
        /// Instant is the trigger used by ContinueGroup and by the auto-advance after each
        /// completed moment.
        /// </summary>
        Instant,
        RoomRenovated,
        QuestComplete,
        ZoomedToRoom,
        FurniturePlacementStarted,
        FurniturePlaced,
        KittyUseFurniture,
        KittyDropOnFurniture,
        PlayerLevelUp,
        OpenKeepsake,
        ViewKeepsake,
        GoToVisitingCat,
        AddVisitingCatToCollection,
        AddCollectionCatToHouse,
        CameraRotated,
        CameraZoomed,
        RenovatePopupShown,
        KittyMenuShown,
        EnterKittyCam,
        KittyExplorationShown,
        KittySentExploring,
        ExplorationComplete,
        RoomRenovateStarted,
        AnyTime,
        AddVisitingCatToHouse,
        NotificationsPanelShown,
        AddSpecialCatToHouse,
        KittyRenamed,
        QuestReadyForCollection,
        ReachLevelFour,
        ReachLevelSix,
        NONE,
        GiveTreat,
        FinishTreat,
        AdoptedCat,
        LoopDismissed,
        MI1_Introduction,
        MI2_LureIntro,
        MI3_Exploration,
        MI4_CardRewards,
        MI5_AssignCards,
        MI6_LevelUp,
        H1_Introduction,
        H2_Found,
        Storage,
        KA1_Introduction,
        KA2_Leaderboard,
        KA3_RibbonShop,
        IntroduceTreats,
        RR1_Introduction,
        RR2_TryUnlockRoom,
        RR3_SendExploring,
        RR4_RushExploration,
        RR5_Rewards,
        RR6_ExploreLoop,
        RR7_Renovation,
        RR8_ZoomToRoom,
        RR9_BuyFurniture,
        RR10_PlaceFurniture,
        PlacementComplete,
    }

    public enum MomentTypes {
        Dialogue,
        Letter,
        Picture,
        Object
    }
}
