/*
 * Keeps a row of quest cells in step with the quest manager's collection and shows one details
 * popup for whichever cell is pressed. Quest start and end events set a refresh flag. Update then
 * runs a populate coroutine that waits for the end of the frame, reuses or creates cells by quest
 * or timer ID, destroys stale ones, and auto-opens details for a just-started quest. Pressing a
 * cell closes any open details and, two frames later, creates the popup, shows the dismiss button
 * and raises onDetailsShown. HideDetails undoes this and may restore the story-moment reminder
 * that opening the details had hidden.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class QuestPopupPanel : Panel
{
    #region fields

    /// <summary>
    /// Handlers receive the quest whose popup opened or closed; the hidden event passes the popup's
    /// quest before the popup is destroyed.
    /// </summary>
    public delegate void DetailsDelegate(TorvaRa.Quests.IQuest quest);
    public event DetailsDelegate onDetailsShown;
    public event DetailsDelegate onDetailsHidden;

    public StoryMomentReminder StoryMomentReminder {
        get {
            return storyMomementReminder;
        }
    }

    public ParticleSystem ProgressParticles {
        get {
            return progressParticles;
        }
    }

    public List<QuestPopupCell> QuestPopupCells {
        get {
            return cells;
        }
    }

    /// <summary>
    /// Set by DelayedDetailsShow. HideDetails destroys the popup but leaves this reference in
    /// place, so later null checks read it as null only once Unity has destroyed the object.
    /// </summary>
    public QuestDetailsPopup ActiveQuestDetailsPopup { get; private set; }

    [Header("Prefabs")]
    [SerializeField] [FormerlySerializedAs("cell")]
    private QuestPopupCell cellPrefab;
    [SerializeField] [FormerlySerializedAs("popup")]
    QuestDetailsPopup popupPrefab;

    [Header("Misc")]
    [SerializeField]
    private Transform questContainer;
    [SerializeField]
    private Transform questDetailsParent;
    [SerializeField]
    private GameObject dismissButton;

    [Header("FTU Reminder")]
    [SerializeField]
    StoryMomentReminder storyMomementReminder;
    [SerializeField]
    ParticleSystem progressParticles;

    [SerializeField] [Tooltip("Length of time that new quest details should auto show for (anything <= 0 means dont auto show)")]
    float autoShowDuration = 3.0f;

        
    List<QuestPopupCell> cellsToDestroy;
    /// <summary>
    /// Created by the first populate pass and null until then, which is why several methods check
    /// it before use.
    /// </summary>
    List<QuestPopupCell> cells;
    /// <summary>
    /// Kept so PopulateQuests can stop a pending pass before starting another; a pass sets it back
    /// to null when it finishes.
    /// </summary>
    Coroutine populateRoutine;
    /// <summary>
    /// Pending one-frame disable of the dismiss button, cancelled whenever the button's state is
    /// set again.
    /// </summary>
    Coroutine dismissButtonRoutine;
    /// <summary>
    /// Pending DelayedDetailsShow; a new press replaces it, so only the latest press opens a popup.
    /// </summary>
    Coroutine delayRoutine;

    /// <summary>
    /// Set when opening details hid the reminder, or when reminder text changed while the reminder
    /// could not be seen; HideDetails(false) and SetQuestUIVisible show the reminder again when it
    /// is set.
    /// </summary>
    bool needToRestoreReminder = false;
    /// <summary>
    /// lockDetails stops presses and the dismiss button from changing open details.
    /// lockDetailsPending defers that lock to the next cell press. Quest start and end events clear
    /// both.
    /// </summary>
    bool lockDetails = false;
    bool lockDetailsPending = false;
    /// <summary>
    /// While true, every cell button is non-interactable and OnCellPressed ignores presses; new and
    /// reused cells copy this state.
    /// </summary>
    bool cellsLocked = false;
    /// <summary>
    /// Set by quest events; Update keeps calling PopulateQuests until a pass completes and clears
    /// it.
    /// </summary>
    bool forceRefresh = false;

    TutorialHand tutorialHand;

    public bool IgnoreNextRestoreReminderText { get { return ignoreNextRestoreReminderText; } set { ignoreNextRestoreReminderText = value; } }

    /// <summary>
    /// True only while ReplaceOrCreateCell runs; a press that arrives in that window leaves the
    /// reminder visible.
    /// </summary>
    bool AutoShownNewQuestDetails = false;

    bool ignoreNextRestoreReminderText;

    #endregion

    /// <summary>
    /// Two once post-FTU quests are enabled, otherwise CurrentActive. For example, one cell against
    /// a target of two makes Update call PopulateQuests every frame until a pass leaves two cells.
    /// </summary>
    private int TargetCellCount {
        get {
            return (BetterSingleton<KittyQuestManager>.Instance.PostFtuQuestsEnabled) ? (2) : (BetterSingleton<KittyQuestManager>.Instance.Quests.CurrentActive);
        }
    }
        
    #region unity methods
    void Start()
    {
        // Paired with the removals in OnDestroy; without these handlers, quests starting or ending
        // would not set forceRefresh.
        if (BetterSingleton<KittyQuestManager>.Instance != null) {
            BetterSingleton<KittyQuestManager>.Instance.Quests.onQuestEnded += OnQuestEnded;
            BetterSingleton<KittyQuestManager>.Instance.Quests.onQuestStarted += OnQuestStarted;
        }
		// Goes through the delayed path, so the button is hidden one frame after Start.
		SetDismissButtonActive(false);
        
    }

    void OnEnable()
    {
        // Every enable rebuilds the cells, so quests that changed while the panel was hidden are
        // picked up.
        PopulateQuests();
    }
        
    void OnDestroy()
    {
        if (BetterSingleton<KittyQuestManager>.Instance != null) {
            BetterSingleton<KittyQuestManager>.Instance.Quests.onQuestEnded -= OnQuestEnded;
            BetterSingleton<KittyQuestManager>.Instance.Quests.onQuestStarted -= OnQuestStarted;
        }
    }

    Image dismissButtonImage;
    /// <summary>
    /// The Image is looked up on the dismiss button once and then cached.
    /// </summary>
    public Image DismissButtonImage { get { 
            if (dismissButtonImage == null) {
                dismissButtonImage = dismissButton.GetComponent<Image>();
            }
            return dismissButtonImage;
        } }

    void Update()
    {
        // just in case something goes wrong, e.g. dlc popup shows and breaks our parenting order, refresh
        if (forceRefresh || (cells != null && cells.Count != TargetCellCount)) {
            PopulateQuests();
        }

        UpdateRaycastTarget();
    }

    void UpdateRaycastTarget() {
        if (DismissButtonImage == null || questDetailsParent == null) {
            return;
        }
        // The dismiss button blocks taps only while a QuestDetailsPopup exists under
        // questDetailsParent (inactive ones count); otherwise taps pass through it.
        DismissButtonImage.raycastTarget = questDetailsParent.gameObject.GetComponentInChildren<QuestDetailsPopup>(true) != null;
    }
    #endregion

    #region populate
    void ClearCells()
    {
        // Uses false, so a reminder hidden by open details is restored. Then every child of
        // questContainer is destroyed, not only the tracked cells.
        HideDetails(false);

        foreach (Transform trans in questContainer)
        {
            if (trans != null)
            {
                Destroy(trans.gameObject);
            }
        }
        cells.Clear();
        SetDismissButtonActive(false);
    }

    public void PopulateQuests()
    {
        // Restarts instead of queuing, so at most one populate coroutine is pending and the newest
        // call is the one that runs.
        if (populateRoutine != null)
        {
            StopCoroutine(populateRoutine);
        }
        populateRoutine = StartCoroutine(PopulateQuestsIE());
    }

    public void RefreshProgress()
    {
        foreach (QuestPopupCell cell in cells)
        {
            if (cell != null)
            {
                cell.SetProgress();
            }
        }

        if (ActiveQuestDetailsPopup != null)
        {
            ActiveQuestDetailsPopup.SetProgress();
        }
    }

    public IEnumerator PopulateQuestsIE()
    {


        if (cells == null)
        {
            cells = new List<QuestPopupCell>();
        }

        // Wait until the end of the frame to populate quest cells (mainly to ensure safety on first show)
        yield return new WaitForEndOfFrame();
			
        // Collects every cell matched or created in this pass; any tracked cell missing from it is
        // stale.
        List<QuestPopupCell> touchedCells = new List<QuestPopupCell>();

        // Each pair is an ID and a quest. A null quest makes the cell show a timer for that ID.
        foreach (var keyValuePair in BetterSingleton<KittyQuestManager>.Instance.Quests)
        {
            QuestPopupCell cell = ReplaceOrCreateCell(keyValuePair.Key, keyValuePair.Value);
            if (cell != null)
            {
                touchedCells.Add(cell);
            }
        }

        // Destroy any untouched cells
        for (int i = cells.Count - 1; i >= 0; i--)
        {
            // The loop runs from the end, so RemoveAt never shifts an index it has yet to visit.
            if (cells[i] == null)
                continue;
            if (!touchedCells.Contains(cells[i]))
            {
                // A stale cell that shows details closes them first, so the popup does not outlive
                // its cell.
                if (cells[i].GetQuestDetailsActive())
                {
                    HideDetails(false);
                }
                Destroy(cells[i].gameObject);
                cells.RemoveAt(i);
            }
        }


        // Opens details for the quest just started and schedules AutoHideDetails. The ID is reset
        // whether or not a cell was found, so this happens at most once per start.
        if (justStartedId != -1) {
            if (autoShowDuration > 0) {
                var cell = GetQuestCell(justStartedId);
                if (cell != null) {
                    OnCellPressed(cell);
                    StartCoroutine(AutoHideDetails());
                }
            }

            justStartedId = -1;
        }

        // Complete
        populateRoutine = null;
        // Cleared when the pass completes rather than when it starts, so an interrupted pass is
        // retried on the next Update.
        forceRefresh = false;

        RefreshProgress();
    }

    /// <summary>
    /// -1 means no started quest is waiting to be auto-shown.
    /// </summary>
    long justStartedId = -1;

    void OnQuestEnded(long questID, TorvaRa.Quests.IQuest quest, bool wasComplete)
    {
        // A details lock set for the ending quest must not block the next press.
        UnlockDetails();

        var cell = GetQuestCell(questID);
        if (cell != null && cell.GetQuestDetailsActive()) {
            // Closes with ended true, so the reminder hidden on open is not shown again; the cell
            // itself is removed by the refresh.
            HideDetails();
        }

        forceRefresh = true;
    }

    void OnQuestStarted(long questID, TorvaRa.Quests.IQuest quest)
    {
        UnlockDetails();
            
        forceRefresh = true;

        justStartedId = questID;
    }

    /// <summary>
    /// Returns the existing cell for the ID, or a newly created one. It returns null only before
    /// the cells list exists.
    /// </summary>
    QuestPopupCell ReplaceOrCreateCell(long questID, TorvaRa.Quests.IQuest quest)
    {
        if (cells != null)
        {
            AutoShownNewQuestDetails = true;

            bool shouldAnimateCell = false;

            QuestPopupCell newCell = GetQuestCell(questID);

            // cell has not been created yet, create a new one
            if (newCell == null) {

                newCell = Instantiate(cellPrefab, questContainer);


                if (newCell != null)
                {
                    cells.Add(newCell);
                    shouldAnimateCell = true;
                }
			} else {
				// An existing cell closes any open details with ended true, so each refresh of a
				// reused cell closes the popup without restoring the reminder.
				HideDetails ();
			}


            newCell.Button.Interactable = !cellsLocked;

            // The ID-based name is set before SortChildrenAlphabetically reorders the container's
            // children.
            newCell.name = "QuestCell_" + questID;

            questContainer.SortChildrenAlphabetically();

            newCell.Configure(OnCellPressed);

            // Compares references through object, bypassing any overloaded equality. Only a new
            // cell, or a cell now given a different quest instance, is reconfigured and revealed
            // again.
            bool wasInactive = (object)quest != (object)newCell.Quest;

            if (shouldAnimateCell || wasInactive)
            {
                // A null quest means the ID belongs to a timer, which GetQuestCell also matches
                // through TimerID.
                if (quest == null) {
                    newCell.SetTimer(questID);
                }
                else {
                    newCell.SetQuest(quest as KittyQuest, questID);
                }

                newCell.TriggerReveal();
            }

            AutoShownNewQuestDetails = false;

            return newCell;
        }
        return null;
    }

    /// <summary>
    /// If details are open, the popup shows the hand itself; otherwise a coroutine waits for the
    /// cell with ID 0.
    /// </summary>
    public void ShowFTUHand() {
        if (cells != null) {
            if (ActiveQuestDetailsPopup == null) {
                StartCoroutine(ShowFTUHandIE());
            } else {
                ActiveQuestDetailsPopup.ShowFTUHandNow();
            }
        }
        else {
            Debug.LogError("ShowFTUHand called but QuestPopupPanel has no cells!!");
        }
    }

    IEnumerator ShowFTUHandIE() {

        // Waits at least one end of frame, then polls each frame until a cell has quest or timer
        // ID 0.
        do {
            yield return new WaitForEndOfFrame();
        } while (GetQuestCell(0) == null);

        // Stored so that pressing the first cell can clean the hand up; the hand loops with a 1.5
        // second delay.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(cells[0].transform as RectTransform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }
    #endregion

    #region public methods
    /// <summary>
    /// Linear search matching either QuestID or TimerID; the first match wins.
    /// </summary>
    public QuestPopupCell GetQuestCell(long id)
    {
        if (cells != null)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                if (cells[i].QuestID == id || cells[i].TimerID == id)
                {
                    return cells[i];
                }
            }
        }
        return null;
    }

    public void OnCellPressed(QuestPopupCell questCell)
    {
        // This runs before the lock check, so pressing the first cell removes the hand even while
        // cells are locked.
        if (tutorialHand != null && questCell != null && questCell == cells[0]) {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        if (questCell == null || cellsLocked)
        {
            return;
        }

        if (!lockDetails)
        {
            // A lock requested while nothing was open takes effect here, so the popup this press
            // opens becomes the locked one.
            if (lockDetailsPending)
            {
                lockDetails = true;
                lockDetailsPending = false;
            }

            // Read before HideDetails clears every cell's flag, so pressing the cell whose details
            // are open just closes them.
            bool wasActive = questCell.GetQuestDetailsActive();
            HideDetails(false);

            // Clicked on an already active quest.  Just return.
            if (wasActive)
            {
                return;
            }

            if (delayRoutine != null)
            {
                StopCoroutine(delayRoutine);
                delayRoutine = null;
            }

            delayRoutine = StartCoroutine(DelayedDetailsShow(questCell));



            // Records whether the reminder was visible so closing the details can bring it back.
            needToRestoreReminder = StoryMomentReminder.Showing;
            if (needToRestoreReminder && !AutoShownNewQuestDetails) {
                StoryMomentReminder.Hide();
            }
        }
    }

    public void StoryMomentReminderVisibility(bool show)
    {
        if (show)
        {
            StoryMomentReminder.Show();
        }
        else
        {
            StoryMomentReminder.Hide();
        }
    }

    /// <summary>
    /// ended true means the quest ended and the reminder is not restored; false is a manual or
    /// timed close. Raises onDetailsHidden before destroying the popup.
    /// </summary>
    public void HideDetails(bool ended = true)
    {
        foreach (QuestPopupCell cell in cells)
        {
            if (cell != null)
            {
                cell.SetQuestDetailsActive(false);
            }
        }

        if (ActiveQuestDetailsPopup != null)
        {
            if (onDetailsHidden != null)
            {
                onDetailsHidden(ActiveQuestDetailsPopup.Quest);
            }

            Destroy(ActiveQuestDetailsPopup.gameObject);
            SetDismissButtonActive(false);

            if (needToRestoreReminder && !ended)
            {
                StoryMomentReminder.Show();
            }
        }
    }

    /// <summary>
    /// Locks at once if a popup is open; otherwise it arms a pending lock for the next press.
    /// </summary>
    public void LockDetails()
    {
        if (ActiveQuestDetailsPopup != null)
        {
            lockDetails = true;
            lockDetailsPending = false;
        }
        else
        {
            lockDetails = false;
            lockDetailsPending = true;
        }
    }

    public void UnlockDetails()
    {
        lockDetailsPending = false;
        lockDetails = false;
    }

    /// <summary>
    /// Sets the flag first, so cells created later copy it through ReplaceOrCreateCell.
    /// </summary>
    public void LockCells()
    {
        cellsLocked = true;

        if (cells != null)
        {
            foreach (QuestPopupCell cell in cells)
            {
                if (cell != null)
                {
                    cell.Button.Interactable = false;
                }
            }
        }
    }

    public void UnlockCells()
    {
        cellsLocked = false;

        if (cells != null)
        {
            foreach (QuestPopupCell cell in cells)
            {
                if (cell != null)
                {
                    cell.Button.Interactable = true;
                }
            }
        }
    }

    /// <summary>
    /// Any pending disable is cancelled first, so a show after a hide in the same frame wins.
    /// Showing is immediate; hiding waits one frame.
    /// </summary>
    void SetDismissButtonActive(bool active)
	{
		if (dismissButtonRoutine != null) {
			StopCoroutine (dismissButtonRoutine);
			dismissButtonRoutine = null;
		}

		if (active) {
			dismissButton.gameObject.SetActive (active);
		} 
		else {
			// Started on CoroutineHelper's instance rather than this panel, so the delayed disable
			// does not depend on the panel being active.
			dismissButtonRoutine = CoroutineHelper.Instance.StartCoroutine (DelayedDisable ());
		}
		
	}

	IEnumerator DelayedDisable()
	{
		// delay for one frame so we don't false positive while animating cells
		yield return null;
		if (dismissButton != null) {
			dismissButton.gameObject.SetActive (active: false);
		}
		dismissButtonRoutine = null;
	}

	public void OnDismissButtonPressed()
    {
		// While details are locked, the dismiss button does nothing.
		if (!lockDetails)
		{
			HideDetails(false);
		}
    }

    /// <summary>
    /// set the text to display afer quest popup is closed
    /// </summary>
    public void SetStoryMomentReminder(string reminderText)
    {
        StoryMomentReminder.SetReminderText(reminderText, true);
        
        // When the ignore flag is set, this call only consumes it, so exactly one text change
        // skips the restore bookkeeping.
        if (!ignoreNextRestoreReminderText)
        {
            // details are showing, hide the reminder until they close
            if (ActiveQuestDetailsPopup != null)
            {
                needToRestoreReminder = true;
                StoryMomentReminder.Hide();
            }
            
            // reminder isn't visible, it will be restored later
            if (!StoryMomentReminder.gameObject.activeInHierarchy)
            {
                needToRestoreReminder = true;
            }
        }
        else if (ignoreNextRestoreReminderText)
        {
            ignoreNextRestoreReminderText = false;
        }
    }
    
    public void SetStoryMomentReminderTick(bool ticked)
    {
        if (storyMomementReminder != null)
        {
            storyMomementReminder.SetTick(ticked);
        }
    }

    /// <summary>
    /// Cancels a pending restore, so neither HideDetails nor SetQuestUIVisible will show the
    /// reminder.
    /// </summary>
    public void ClearReminderFlag()
    {
        needToRestoreReminder = false;
    }

    #endregion

    #region routines
    IEnumerator DelayedDetailsShow(QuestPopupCell questCell)
    {
        yield return null; // Give dismiss a frame to hop out of the way
        yield return null; // Give room to pop new buttons in

        // Closes anything opened during the two waited frames, so only one popup exists.
        HideDetails(false);

        // Falls back to the panel's own transform when no details parent is set.
        Transform parent = questDetailsParent ?? transform;
        ActiveQuestDetailsPopup = Instantiate(popupPrefab, parent);

        if (ActiveQuestDetailsPopup != null)
        {
            ActiveQuestDetailsPopup.transform.position = questCell.gameObject.transform.position - new Vector3(7, 0, 0); // wait until after instantiation to set position (otherwise it just snaps to this position when instantiated and is wrong)
            ActiveQuestDetailsPopup.Configure(questCell.Quest);
            // Dismiss button, cell flag and progress are all set before onDetailsShown listeners
            // run.
            SetDismissButtonActive(true);
            questCell.SetQuestDetailsActive(true);
            RefreshProgress();

            if (onDetailsShown != null)
            {
                onDetailsShown(questCell.Quest);
            }
        }
    }

    /// <summary>
    /// shows or hides the quest cells and the reminder
    /// note: don't close details popup, just hide the quest parent obj
    /// </summary>
    public void SetQuestUIVisible(bool questVisible, bool reminderVisible)
    {
        if (questContainer != null)
        {
            questContainer.gameObject.SetActive(questVisible);
        }

        if (storyMomementReminder != null)
        {
            storyMomementReminder.gameObject.SetActive(reminderVisible);
        }
            
        // A pending restore shows the reminder here whatever reminderVisible was, after its active
        // state has been set.
        if (needToRestoreReminder)
        {
            needToRestoreReminder = false;
            this.StoryMomentReminder.Show();
        }
    }

    /// <summary>
    /// Real-time wait, so it still fires when the time scale is zero; it closes whatever popup is
    /// open at that moment.
    /// </summary>
    IEnumerator AutoHideDetails() {
        yield return new WaitForSecondsRealtime(autoShowDuration);
        if (ActiveQuestDetailsPopup != null) {
            HideDetails(false);
        }
    }
    #endregion


}
