/*
 * Base asset type for one scripted step of the guided first-time flow: subclasses override
 * TriggerMoment to show their own panel and pass TriggerComplete as the callback for when the
 * player finishes it. PrepareMoment runs once per asset instance: it posts the reminder text to
 * the quest popup and applies the OnStateInitialise flags, which lock or hide HUD buttons,
 * gestures, furniture editing and quests, and can force quests or clamp a hardware count.
 * TriggerComplete ticks the reminder, reports the moment to StoryMomentManager, then applies the
 * OnStateComplete flags to undo chosen locks. The lock state lives in shared singletons, so a lock
 * set by one moment stays in force until some later moment's completion flags release it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa;

public abstract class StoryMoment : ScriptableObject
{
    /// <summary>
    /// Identifier written into the preparation log line.
    /// </summary>
    [SerializeField]
    private string momentId;
    /// <summary>
    /// The trigger enums are only exposed read-only through the properties below; nothing in this
    /// class reads them.
    /// </summary>
    [SerializeField]
    protected StoryMomentManager.MomentTriggers momentTrigger;
    [SerializeField]
    private StoryMomentManager.AnytimeMomentTriggers anyTimeTrigger;

    /// <summary>
    /// Guards PrepareMoment so reminder and lockdown setup happen once. NonSerialized keeps it out
    /// of the saved asset data.
    /// </summary>
    [NonSerialized]
    protected bool prepared;

    [SerializeField]
    protected bool skipWaitBeforeNextState;

    /// <summary>
    /// Translation keys, not display text; GetReminderText passes them through Translation.Get.
    /// </summary>
    [SerializeField]
    protected string[] terms;
    [SerializeField]
    [Tooltip("currently not in use but could be used to replace multiple dialogue components across story moment objects")]
    protected DialogueComponent[] dialogueTerms;
    [SerializeField]
    private bool isFreePlay;

    /// <summary>
    /// Only KillUITap reads or clears this; it holds a coroutine that runs on StoryMomentManager.
    /// </summary>
    private Coroutine tapRoutine;

    [Space(10f)]
    [Header("On State Start")]
    public SetOnStateInitialise OnStateInitialise;
    [Header("On State End")]
    public SetOnStateComplete OnStateComplete;

    protected HUDPanel hudPanel;

    public abstract bool IsUIMoment();

    public string MomentId { get { return momentId; } }
    public StoryMomentManager.MomentTriggers MomentTrigger { get { return momentTrigger; } }
    public StoryMomentManager.AnytimeMomentTriggers AnytimeTrigger { get { return anyTimeTrigger; } }
    public bool SkipWaitBeforeNextState { get { return skipWaitBeforeNextState; } }

    protected string DefaultReminderText { get { return GetReminderText(0); } }
    /// <summary>
    /// Returns null instead of indexing past the end. For example, with two terms, index 2 gives 2
    /// &gt; 1 and returns null, while index 1 returns the translation of terms[1].
    /// </summary>
    protected string GetReminderText(int index)
    {
        if (terms == null || terms.Length < 1 || index > terms.Length - 1)
            return null;
        return Translation.Get(terms[index]);
    }
    /// <summary>
    /// Subclasses can override this to build the reminder from other terms; SetReminder posts it
    /// only when it is non-empty.
    /// </summary>
    protected virtual string ProcessedReminderText { get { return DefaultReminderText; } }
    protected string TapQuestButtonReminderText { get { return Translation.Get("StoryMoments/Common/ReminderText/TapQuestButton"); } }
    protected string DoneReminderText { get { return Translation.Get("StoryMoments/Common/ReminderText/TapDoneToConfirm"); } }

    public string[] Terms { get { return terms; } }

    public DialogueComponent[] DialogueTerms {  get { return dialogueTerms; } }

    public bool IsFreePlay { get { return isFreePlay; } }

    /// <summary>
    /// Only the first call does any work; later calls return at once because prepared is already
    /// true. The reminder is set before the locks are applied.
    /// </summary>
    public virtual void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;
        MKLog.Log(">>> Preparing FTU moment: " + momentId, "yellow");
        prepared = true;

        SetReminder();
        InitialiseLockDown();
    }

    /// <summary>
    /// With no terms, ProcessedReminderText is null, so the quest popup keeps whatever reminder it
    /// already shows.
    /// </summary>
    public virtual void SetReminder()
    {
        if (!string.IsNullOrEmpty(ProcessedReminderText)) {
            SetReminderText(ProcessedReminderText);
        }
    }

    public virtual void SetTick()
    {
        SetReminderTick(true);
    }

    /// <summary>
    /// Both reminder helpers look up QuestPopupPanel through PanelManager on every call instead of
    /// caching it.
    /// </summary>
    protected void SetReminderText(string text)
    {
        PanelManager.Instance.GetPanel<QuestPopupPanel>().SetStoryMomentReminder(text);
    }

    protected void SetReminderTick(bool ticked = true)
    {
        PanelManager.Instance.GetPanel<QuestPopupPanel>().SetStoryMomentReminderTick(ticked);
    }

    public virtual void TriggerMoment()
    {
    }

    [Serializable]
    public class DialogueTerm<T>
    {
        protected int index;
    }

    /// <summary>
    /// Order of completion: tick the reminder, report the moment done on the current group, then
    /// release the locks and stop any tap routine. Overrides in the dialogue, image, object and
    /// picture moments call this base version; the anytime moment repeats these steps itself.
    /// </summary>
    protected virtual void TriggerComplete()
    {
        
        SetTick();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);

        ReleaseLockDown();
        KillUITap();
    }

    /// <summary>
    /// StopCoroutine is called on StoryMomentManager because a coroutine can only be stopped on the
    /// MonoBehaviour that runs it, and a ScriptableObject cannot run one itself.
    /// </summary>
    protected void KillUITap()
    {
        if (tapRoutine != null) {
            StoryMomentManager.Instance.StopCoroutine(tapRoutine);
            tapRoutine = null;
        }
    }
    
    #region Lockdown References
    /// <summary>
    /// Every lock flag that is off is simply skipped, so this only adds restrictions and never
    /// lifts one left by an earlier moment. The exception is the direct assignments at the end,
    /// which overwrite their targets either way.
    /// </summary>
    private void InitialiseLockDown()
    {
        
        if (OnStateInitialise.requiresTutorialRoom)
            ConfigureTutorialRoom();

        if (OnStateInitialise.lockTutorialRoomButtons)
            LockTutorialRoomButtons();

        if (OnStateInitialise.lockAllGestures)
            LockAllGestures();
        if (OnStateInitialise.lockInRoom)
            LockInRoom();
        if (OnStateInitialise.lockInPan)
            LockInPan();
        if (OnStateInitialise.lockPan)
            LockPan();
        if (OnStateInitialise.lockTap)
            LockTap();
        if (OnStateInitialise.lockPinch)
            LockPinch();
        if (OnStateInitialise.lockRotate)
            LockRotate();
        if (OnStateInitialise.lockKittyDrag)
            LockKittyDrag();
        if (OnStateInitialise.lockKittyTap)
            LockKittyTap();
        if (OnStateInitialise.lockFurnitureRemoval)
            LockFurnitureRemoval();
        if (OnStateInitialise.lockFurnitureDone)
            LockFurnitureDone();
        if (OnStateInitialise.lockFurnitureEditing)
            LockFurnitureEditing();

        if (OnStateInitialise.lockAllButtons)
            LockAllButtons();
        // Quest-cell locking takes precedence over the map lock: when both flags are set, only the
        // cells are locked and the map button stays usable.
        if (OnStateInitialise.lockQuestCells) {
            LockQuestCells();
        } else if (OnStateInitialise.lockMap) {
            LockMapButton();
        }

        if (OnStateInitialise.hideAllButtons)
            HideAllButtons();
        if (OnStateInitialise.hideAllButtonPerminently)
            HideAllButtonsPerminently();

        if (OnStateInitialise.lockKittyVisits)
            LockKittyVisit();
        if (OnStateInitialise.lockKittyInfo)
            LockKittyInfo();

        // The matching ReleaseLockDown step checks this same initialise flag and sets LockXP back
        // to true, so the XP unlock lasts only until this moment completes.
        if (OnStateInitialise.unlockNaturalLevelUp)
            LockdownManager.Instance.LockXP = false;

        if (OnStateInitialise.unlockNormalQuests)
            KittyQuestManager.Instance.PostFtuQuestsEnabled = true;

        if (OnStateInitialise.forceKittyQuestOnStart != null) {
            // This check looks only at the quick-quest slot. If that slot already holds a quest
            // built by this factory, no second copy is started.
            if (!QuestAlreadyActive(OnStateInitialise.forceKittyQuestOnStart)) {
                KittyQuestManager.Instance.Quests.StartQuest(OnStateInitialise.forceKittyQuestOnStart.GenerateQuest(), KittyQuestManager.GetQuestSlotID(OnStateInitialise.forceKittyQuestOnStart.QuestClass));
            }
        }
        // This quest is queued as pending instead of being started right away.
        if (OnStateInitialise.forceNextKittyQuestOnStart != null)
            KittyQuestManager.Instance.SetPendingQuest(OnStateInitialise.forceNextKittyQuestOnStart.GenerateQuest());

        // Clamps the current stock into [min, max]. For example, a count of 150 with min 0 and max
        // 100 is set to 100, and a count of 3 with min 5 is raised to 5.
        if (OnStateInitialise.hardwareLimit.clamp && OnStateInitialise.hardwareLimit.hardware != null) {
            int newAmount = Mathf.Clamp(HardwareManager.Instance.GetHardwareCount(OnStateInitialise.hardwareLimit.hardware), OnStateInitialise.hardwareLimit.min, OnStateInitialise.hardwareLimit.max);
            HardwareManager.Instance.SetHardware(OnStateInitialise.hardwareLimit.hardware, newAmount);
        }

        if (OnStateInitialise.lockPhotoButton)
            PanelManager.Instance.GetPanel<HUDPanel>().SetCameraButtonInteractive(false);

        if (OnStateInitialise.ignoreRestoreReminderText)
            PanelManager.Instance.GetPanel<QuestPopupPanel>().IgnoreNextRestoreReminderText = true;

        // Only ignore once
        MasterCamera.Instance.IgnoreNextShowCatMenu = OnStateInitialise.ignoreNextCatMenuShow;

        // These four assignments run for every moment, so a moment whose flag is false clears a
        // lock that an earlier moment set.
        MasterCamera.Instance.LockSuitcaseTouch = OnStateInitialise.lockSuitcaseTouch;
        KittyController.LockRandomFurnitureInteraction = OnStateInitialise.lockRandomInteractions;
        ItemPlacement.Instance.LockInteractionOnPlacement = OnStateInitialise.lockInteractionOnPlacement;
        HouseController.Instance.FtuReadyToRenovateFY02 = OnStateInitialise.enableFocusCameraOnRoom;
    }

    /// <summary>
    /// Returns false when the quick slot is empty. The as-cast gives null for a quest that is not a
    /// KittyQuest, and that null is handed to the factory's IsQuestFromFactory.
    /// </summary>
    private bool QuestAlreadyActive(KittyQuestFactory factory) {
        var quest = KittyQuestManager.Instance.Quests.GetQuest(KittyQuestManager.QUICK_QUEST_SLOT);
        if (quest == null) return false;
        return factory.IsQuestFromFactory(quest as KittyQuest);
    }

    /// <summary>
    /// Mirrors InitialiseLockDown, but each unlock is opt-in, so a lock is released only if this
    /// moment's complete flags name it. The prepared flag is not reset here.
    /// </summary>
    protected void ReleaseLockDown()
    {
        if (OnStateComplete.cleanUpTutorialRoom)
            CleanUpTutorialRoom();
        if (OnStateComplete.unlockTutorialRoomButtons)
            UnlockTutorialRoomButtons();

        if (OnStateComplete.unlockAllGestures)
            UnlockAllGestures();
        if (OnStateComplete.disableLockInRoom)
            DisableLockInRoom();
        if (OnStateComplete.disableLockInPan)
            DisableLockInPan();

        if (OnStateComplete.disableLockKittyDrag)
            DisableLockKittyDrag();
        if (OnStateComplete.disableLockKittyTap)
            DisableLockKittyTap();
        if (OnStateComplete.disableLockFurnitureRemoval)
            DisableLockFurnitureRemoval();
        if (OnStateComplete.disableLockFurnitureDone)
            DisableLockFurnitureDone();
        if (OnStateComplete.disableLockFurnitureEditing)
            DisableLockFurnitureEditing();

        if (OnStateComplete.disableLockAllButtons)
            UnlockAllButtons();
        // As in InitialiseLockDown, unlocking quest cells takes precedence, and then the map is
        // not unlocked by this branch.
        if (OnStateComplete.disablelockQuestCells) {
            UnlockQuestCells();
        } else if (OnStateComplete.disableMapLock) {
            DisableLockMap();
        }

        if (OnStateComplete.ShowAllButtons)
            ShowAllButtons();

        if (OnStateComplete.disableLockKittyVisits)
            DisableLockKittyVisit();
        if (OnStateComplete.disableLockKittyInfo)
            DisableLockKittyInfo();

        if (OnStateInitialise.unlockNaturalLevelUp)
            LockdownManager.Instance.LockXP = true;

        if (OnStateComplete.disableLockPhoto)
            PanelManager.Instance.GetPanel<HUDPanel>().SetCameraButtonInteractive(true);

        // Leaves room focus, moves the passive camera to the named room's camera node and pulses
        // its renovate image. GetRoom's result is used without a null check, so the name must
        // match a room.
        if (!string.IsNullOrEmpty(OnStateComplete.selectedRoom)) {
            RoomManager selectRoom = HouseController.Instance.GetRoom(OnStateComplete.selectedRoom);
            MasterCamera.Instance.ReturnToPan(false);
            MasterCamera.Instance.SetPassiveCamPosition(selectRoom.RoomCameraNode.cameraPosition.position, false);
            selectRoom.RenovateInfo.PulseMainImage(true);
        }

        // Unlike the start-time quest, this one is started without checking whether the same quest
        // is already active.
        if (OnStateComplete.forceKittyQuestOnComplete  != null)
            KittyQuestManager.Instance.Quests.StartQuest(OnStateComplete.forceKittyQuestOnComplete.GenerateQuest(), KittyQuestManager.GetQuestSlotID(OnStateComplete.forceKittyQuestOnComplete.QuestClass));


        if (OnStateComplete.unlockRandomInteractions)
            KittyController.LockRandomFurnitureInteraction = false;

        if (OnStateComplete.unlockInteractionOnPlacement)
            ItemPlacement.Instance.LockInteractionOnPlacement = false;
        // Assigned from the flag rather than cleared, so the focus-camera flag ends up true only
        // when disableFocusCameraOnRoom is set.
        HouseController.Instance.FtuReadyToRenovateFY02 = OnStateComplete.disableFocusCameraOnRoom;
    }

    public void ConfigureTutorialRoom()
    {
        // FindObjectOfType searches the loaded scene; if there is no TutorialRoom, nothing
        // happens.
        var tutorialRoom = GameObject.FindObjectOfType<TutorialRoom>();
        if (tutorialRoom != null) tutorialRoom.ConfigureTutorialRoom();
    }

    public void LockTutorialRoomButtons() { HUDPanelRef.LockTutorialRoomButtons = true; }

    public void LockAllGestures() { MasterCamera.Instance.LockGestures(true); }
    public void LockInRoom() { MasterCamera.Instance.LockPlayerInRoom = true; }
    public void LockInPan() { MasterCamera.Instance.LockPlayerInPan = true; }
    public void LockPan() { MasterCamera.Instance.LockPan(); }
    public void LockTap() { MasterCamera.Instance.LockTap(); }
    public void LockPinch() { MasterCamera.Instance.LockPinch(); }
    public void LockRotate() { MasterCamera.Instance.LockRotate(); }

    public void LockKittyDrag() { MasterCamera.Instance.LockKittyDrag = true; }
    public void LockKittyTap() { MasterCamera.Instance.LockKittyTap = true; }

    public void LockFurnitureRemoval() { ItemPlacement.Instance.LockFurnitureRemoval = true; }
    public void LockFurnitureDone() { ItemPlacement.Instance.LockFurnitureDone = true; }
    public void LockFurnitureEditing() { ItemPlacement.Instance.LockFurnitureEditing = true; }

    public void LockKittyVisit() { LockdownManager.Instance.LockCatVisits = true; }

    /// <summary>
    /// Besides the HUD buttons, this also locks the quest cells, the inventory button and the
    /// sliding drawer. UnlockAllButtons reverses each of these and also re-enables explore.
    /// </summary>
    public void LockAllButtons() {
        HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
        PanelManager.Instance.GetPanel<QuestPopupPanel>().LockCells();
        LockInventoryButton();
        LockSlidingDrawer();
    }
    public void LockInventoryButton() { HUDPanelRef.InventoryButton.InventoryInteractable = false; }
    public void LockSlidingDrawer() { HUDPanelRef.SlidingDrawer.SlideButton.Interactable = false; }
    public void LockQuestCells() { PanelManager.Instance.GetPanel<QuestPopupPanel>().LockCells(); }
    /// <summary>
    /// Locking the map also turns off the cat menu's explore option, and DisableLockMap turns it
    /// back on.
    /// </summary>
    public void LockMapButton()
    {
        HUDPanelRef.LockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.Map });
        CatMenu.exploreEnabled = false;
    }
    /// <summary>
    /// LockKittyInfo on the profile panel takes false to lock and true to unlock.
    /// </summary>
    public void LockKittyInfo() {
        PanelManager.Instance.GetPanel<ProfilePanel>().LockKittyInfo(false);
    }

    public void HideAllButtons() { HUDPanelRef.HideButtons(false); }

    /// <summary>
    /// Differs from HideAllButtons only in passing true to HideButtons.
    /// </summary>
    public void HideAllButtonsPerminently()
    {
        HUDPanelRef.HideButtons(true);
    }

    public void CleanUpTutorialRoom()
    {
        var tutorialRoom = GameObject.FindObjectOfType<TutorialRoom>();
        if (tutorialRoom != null)
            tutorialRoom.CleanUp();
    }

    public void UnlockTutorialRoomButtons() { HUDPanelRef.LockTutorialRoomButtons = false; }

    public void UnlockAllGestures() { MasterCamera.Instance.LockGestures(false); }

    public void DisableLockInRoom() { MasterCamera.Instance.LockPlayerInRoom = false; }
    public void DisableLockInPan() { MasterCamera.Instance.LockPlayerInPan = false; }

    public void DisableLockKittyDrag() { MasterCamera.Instance.LockKittyDrag = false; }
    public void DisableLockKittyTap() { MasterCamera.Instance.LockKittyTap = false; }

    public void DisableLockFurnitureRemoval() { ItemPlacement.Instance.LockFurnitureRemoval = false; }
    public void DisableLockFurnitureDone() { ItemPlacement.Instance.LockFurnitureDone = false; }
    public void DisableLockFurnitureEditing() { ItemPlacement.Instance.LockFurnitureEditing = false; }

    public void DisableLockKittyVisit() { LockdownManager.Instance.LockCatVisits = false; }

    public void DisableLockKittyInfo() {
        PanelManager.Instance.GetPanel<ProfilePanel>().LockKittyInfo(true);
    }
    /// <summary>
    /// Looked up lazily on first use and cached in hudPanel. The Unity null check causes a new
    /// lookup if the cached panel has been destroyed.
    /// </summary>
    public HUDPanel HUDPanelRef {
        get {
            if (hudPanel == null) hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
            return hudPanel;
        }
    }

    public void DisableLockMap()
    {
        HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.Map });
        CatMenu.exploreEnabled = true;
    }

    public void UnlockAllButtons()
    {
        HUDPanelRef.UnlockButtons(HUDPanelRef.AllButtons());
        PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();
        UnlockInventoryButton();
        UnlockSlidingDrawer();
        CatMenu.exploreEnabled = true;
    }
    
    public void UnlockInventoryButton () { HUDPanelRef.InventoryButton.InventoryInteractable = true; }
    public void UnlockSlidingDrawer() { HUDPanelRef.SlidingDrawer.SlideButton.Interactable = true; }
    public void UnlockQuestCells() { PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells(); }

    public void ShowAllButtons()
    {
        HUDPanelRef.ShowButtons(true);
    }
    #endregion

    #region Highlighted Buttons

    /// <summary>
    /// Locks every HUD control first and then unlocks only the given button, so after the call that
    /// button is the only active HUD button. Shop and Map also get their own highlight effect;
    /// other buttons only get the overlay.
    /// </summary>
    public void EnableHudButtonHighlight(HUDPanel.Buttons button)
    {
        
        HUDPanelRef.ShowOverlay(true);

        LockQuestCells();
        HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.SlidingDrawer.SlideButton.Interactable = false;
        if(HUDPanelRef.SpecialDealBanner != null) HUDPanelRef.SpecialDealBanner.LockForFtu = true;

        HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>(){button});
        HUDPanelRef.ShowButtons();
        switch (button) {
            case HUDPanel.Buttons.Shop: HUDPanelRef.HighLightShop(true); break;
            case HUDPanel.Buttons.Map:
                HUDPanelRef.MapRegionUnlocked(true); break;
        }
        // This sets Interactable, a different property from the InventoryInteractable used by the
        // lockdown helpers.
        HUDPanelRef.InventoryButton.Interactable = false;
    }

    /// <summary>
    /// Unlocks every HUD button and the quest cells rather than restoring their state from before
    /// the highlight, so locks set by lockdown flags are lifted here too.
    /// </summary>
    public void DisableHudButtonHighlight(HUDPanel.Buttons button)
    {
        
        HUDPanelRef.ShowOverlay(false);

        UnlockQuestCells();
        HUDPanelRef.UnlockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.SlidingDrawer.SlideButton.Interactable = true;
        if(HUDPanelRef.SpecialDealBanner != null) HUDPanelRef.SpecialDealBanner.LockForFtu = false;
        switch (button)
        {
            case HUDPanel.Buttons.Shop: HUDPanelRef.HighLightShop(false); break;
            case HUDPanel.Buttons.Map: HUDPanelRef.MapRegionUnlocked(false); break;
        }
        HUDPanelRef.InventoryButton.Interactable = true;
    }
    #endregion
}

/// <summary>
/// Inspector-configured flags read only by InitialiseLockDown. The quest factories and the hardware
/// limit are optional and skipped when unset.
/// </summary>
[Serializable]
public class SetOnStateInitialise
{

    public bool requiresTutorialRoom;

    public bool lockTutorialRoomButtons;
    public bool lockAllGestures;
    public bool lockInRoom;
    public bool lockInPan;
    public bool lockPan;
    public bool lockTap;
    public bool lockPinch;
    public bool lockRotate;

    public bool lockKittyDrag;
    public bool lockKittyTap;

    public bool lockFurnitureRemoval;
    public bool lockFurnitureDone;
    public bool lockFurnitureEditing;

    public bool lockAllButtons;
    public bool lockQuestCells;
    public bool lockPhotoButton;
    public bool hideAllButtons;
    public bool hideAllButtonPerminently;
    public bool lockSuitcaseTouch;
    public bool lockKittyVisits;
    public bool ignoreNextCatMenuShow;

    public bool lockKittyInfo;
    public bool lockMap;

    public bool unlockNormalQuests;
    public bool unlockNaturalLevelUp;

    public bool lockRandomInteractions;
    public bool lockInteractionOnPlacement;

    public bool ignoreRestoreReminderText;

    public KittyQuestFactory forceKittyQuestOnStart;
    public KittyQuestFactory forceNextKittyQuestOnStart;
    public HardwareLimits hardwareLimit;
    public bool enableFocusCameraOnRoom;
}


/// <summary>
/// Inspector-configured flags read only by ReleaseLockDown. An empty selectedRoom skips the camera
/// move.
/// </summary>
[Serializable] 
public class SetOnStateComplete
{
    public bool cleanUpTutorialRoom;
    
    public bool unlockTutorialRoomButtons;
    public bool unlockAllGestures;
    public bool disableLockInRoom;
    public bool disableLockInPan;
    public bool disableLockKittyDrag;
    public bool disableLockKittyTap;
    public bool disableLockFurnitureRemoval;
    public bool disableLockFurnitureDone;
    public bool disableLockFurnitureEditing;
    public bool disableLockAllButtons;
    public bool disablelockQuestCells;
    public bool ShowAllButtons;
    public bool disableLockKittyVisits;

    public bool disableLockKittyInfo;
    public bool disableMapLock;
    public bool disableLockPhoto;
    
    public bool unlockRandomInteractions;
    public bool unlockInteractionOnPlacement;

    public string selectedRoom;

    public KittyQuestFactory forceKittyQuestOnComplete;
    public bool disableFocusCameraOnRoom;
}

/// <summary>
/// With the defaults min 0 and max 99999, clamping mainly lifts negative counts to zero.
/// </summary>
[Serializable]
public class HardwareLimits {
    public bool clamp;
    public MaterialItem hardware;
    public int min;
    public int max = 99999;
}
