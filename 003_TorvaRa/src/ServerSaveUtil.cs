/*
 * Turns game events into saves of MKUserData. For online sessions, Start installs a conflict
 * handler, either the AutoConflictResolver or the ConflictResolverPanel; offline-only sessions get
 * none. Start then hooks purchase, renovation, initial-user and save-complete events, and each
 * handler calls Save with a trigger label. Save writes only locally when no user is logged in,
 * ignores requests with nothing pending, and sends to the server when MKUserData is idle. While
 * MKUserData is busy, Save writes locally and remembers the trigger, so OnSaveComplete can resend
 * after a successful save. Deinitialize removes the handlers.
 */
using TorvaRa.Networking.Analytics;
using TorvaRa.Networking.UserData;
using TorvaRa.Quests;
using UnityEngine;

public class ServerSaveUtil : BetterSingleton<ServerSaveUtil>
{
    [SerializeField]
    [Tooltip("Max time in seconds since last successful server save allowed before auto server-save will be triggered.")]
    private float autoSaveFrequency;

    /// <summary>
    /// Readonly and true, so it selects the auto-resolver branch in both Start and Deinitialize.
    /// </summary>
    private readonly bool useAutoResolver = true;
    private ConflictResolverPanel resolver;
    private AutoConflictResolver autoResolver;

    /// <summary>
    /// Only ever incremented; for example, two sends with 3 and 5 pending keys give saveCount 2 and
    /// changeCount 8.
    /// </summary>
    private int saveCount;
    private int changeCount;

    /// <summary>
    /// Holds only the latest trigger that arrived during a save in progress; null means there is
    /// nothing to resend.
    /// </summary>
    private string missedSaveRequest;

    private void Start() {
        // Extra instances do nothing, so the handlers are installed only once.
        if (this != BetterSingleton<ServerSaveUtil>.Instance)
            return;

        if (BetterSingleton<AutoConflictResolver>.Instance.CurrentSessionIsOfflineOnly) {
            MKUserData.conflictResolver = null;
        }
        else {
            if (useAutoResolver) {
                autoResolver = BetterSingleton<AutoConflictResolver>.Instance;
                if (autoResolver != null) {
                    // Removing before adding keeps the handler from being attached twice.
                    MKUserData.conflictResolver -= autoResolver.HandleConflict;
                    MKUserData.conflictResolver += autoResolver.HandleConflict;
                }
                else {
                    Debug.LogError("Unable to find AutoConflictResolver. Check that the AutoConflictResolver prefab is included in the loader scene");
                }
            }
            else {
                resolver = Singleton<PanelManager>.Instance.GetPanel<ConflictResolverPanel>();
                if (resolver != null) {
                    MKUserData.conflictResolver -= resolver.HandleConflict;
                    MKUserData.conflictResolver += resolver.HandleConflict;
                }
            }
        }

        PurchaseManager.onPurchaseSuccessful += OnPurchaseSuccessful;
        HouseController.Instance.onRoomRenovated += OnRoomRenovated;

        MKNetInitializeState.onInitialUserCreation += InitialUserCreation;


        MKUserData.onServerSaveComplete += OnSaveComplete;
    }

    private void InitialUserCreation() {
        if (TorvaRa.Networking.UserIdentification.MKUserID.CurrentUser != null)
            Save("Initial user created.");
    }

    private void FurnitureEditComplete() {
        Save("Furniture Edit");
    }

    private void PlayerLevelTrigger() {
        Save("Level changed");
    }

    private void StoryMommentTrigger() {
        Save("StoryMoment complete");
    }

    private void OnRoomRenovated(string roomID) {
        Save("Room Renovated");
    }

    private void OnCatAddedToCollection(CustomKittyAttributes kitty) {
        Save("OnCatAddedToCollection");
    }

    private void OnCatAddedToCollection(KittyItem kitty) {
        Save("OnCatAddedToCollection");
    }

    private void OnPurchaseSuccessful(string itemName) {
        Save("OnPurchaseSuccessful");
    }

    private void OnExplorationStartAndEnd(CustomKittyAttributes kitty, LocationItem location) {
        Save("OnExplorationStartAndEnd");
    }

    public void QuestStartDelegate(long id, IQuest quest) {
        Save("QuestStartDelegate");
    }

    /// <summary>
    /// Saves only when the app pauses, not when it resumes.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus)
            Save("Application Paused");
    }

    private void OnApplicationQuit() {
        Save("Application Quit");
    }

    private void Save(string trigger) {
        // With no logged-in user, changes are kept locally and nothing goes to the server.
        if (TorvaRa.Networking.UserIdentification.MKUserID.CurrentUser == null) {
            MKUserData.Save();
            return;
        }

        if (MKUserData.PendingChangesCount == 0) {
            Debug.Log("[ServerSaveUtil] Ignoring save request, zero pending changes.");
            return;
        }
        Debug.Log($"[ServerSaveUtil] Saving {MKUserData.PendingChangesCount} keys after trigger: {trigger}");

        // A save is sent only from the Idle state; otherwise it is queued.
        if (MKUserData.CurrentState == MKUserData.State.Idle) {
            ++saveCount;
            changeCount += MKUserData.PendingChangesCount;
            if (SavingIndicator.Instance != null && MKUserData.GetBool("MKNet_Debug")) {
                SavingIndicator.Instance.ShowIndicator(trigger);
            }
            // Cleared before sending, so a trigger that arrives mid-save starts a fresh retry.
            missedSaveRequest = null;
            MKUserData.SaveToServer();
        }
        else {
            Debug.Log("[ServerSaveUtil] Save currently in progress, flagging need to resave when current save completes.");
            MKUserData.Save();
            // Overwrites any earlier queued trigger; one resend covers all pending changes.
            missedSaveRequest = trigger;
        }
    }

    private void OnSaveComplete(bool success) {
        if (SavingIndicator.Instance != null && MKUserData.GetBool("MKNet_Debug", false))
            SavingIndicator.Instance.HideIndicator();

        // A failed save leaves the queued trigger in place without retrying it here.
        if (success && !string.IsNullOrEmpty(missedSaveRequest)) {
            Save(missedSaveRequest);
        }
    }

    /// <summary>
    /// Each handler is removed only when its source instance still exists, except for static
    /// events.
    /// </summary>
    protected override void Deinitialize() {
        base.Deinitialize();

        if (useAutoResolver) {
            if (autoResolver != null)
                MKUserData.conflictResolver -= autoResolver.HandleConflict;
        }
        else if (resolver != null)
            MKUserData.conflictResolver -= resolver.HandleConflict;

        ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
        PurchaseManager.onPurchaseSuccessful -= OnPurchaseSuccessful;
        UnlockSpecialPanel.onCatAddedToCollection -= OnCatAddedToCollection;
        NewCatPanel.onCatAddedToCollection -= OnCatAddedToCollection;

        StoryMomentManager.onMomentComplete -= StoryMommentTrigger;
        MKNetInitializeState.onInitialUserCreation -= InitialUserCreation;

        if (ExplorationManager.Instance != null) {
            ExplorationManager.Instance.onCatExplorationStart -= OnExplorationStartAndEnd;
            ExplorationManager.Instance.onCatExplorationEnd -= OnExplorationStartAndEnd;
        }
        if (PlayerKitties.Instance != null)
            PlayerKitties.Instance.onSpecialCatAddedToCollection -= OnCatAddedToCollection;

        if (HouseController.Instance != null)
            HouseController.Instance.onRoomRenovated -= OnRoomRenovated;

        if (PlayerLevel.Instance != null)
            PlayerLevel.Instance.Level.RemoveObserver(PlayerLevelTrigger);

        if (KittyQuestManager.Instance != null)
            KittyQuestManager.Instance.Quests.onQuestStarted -= QuestStartDelegate;

        if (ItemPlacement.Instance != null)
            ItemPlacement.Instance.onFurnitureEditComplete -= FurnitureEditComplete;

        MKUserData.onServerSaveComplete -= OnSaveComplete;
    }
}
