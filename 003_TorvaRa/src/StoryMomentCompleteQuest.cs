/*
 * Steers the player to finish and hand in one quest. PrepareMoment flags that quest to force
 * completion and starts OverlayDelay. After overlayDelay seconds, OverlayDelay shows the HUD
 * overlay, unlocks the quest popup, hooks the details display and starts TapOnCell to point at the
 * quest's cell. Once triggered, the moment completes when details of a different quest close, or
 * when BailIfNoNextQuestStarted ends. TriggerComplete unhooks the events, stops both coroutines
 * and optionally clears pending quests or removes this one.
 */
using System.Collections;
using System.Collections.Generic;
using TorvaRa.Quests;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Complete Quest.asset", menuName = "KittyKeeper/StoryMoments/StoryMomentCompleteQuest")]

public class StoryMomentCompleteQuest : StoryMoment
{
    [SerializeField]
    private bool clearPendingOnComplete;
    [SerializeField]
    private bool clearActiveOnComplete;
    [SerializeField]
    private long questID;
    /// <summary>
    /// Delay in real-time seconds before the overlay. With zero or less, the overlay is shown
    /// inside PrepareMoment itself.
    /// </summary>
    [SerializeField]
    private float overlayDelay;

    private KittyQuest targetQuest;
    private Coroutine bailRoutine;
    private Coroutine delayRoutine;

    private QuestPopupPanel questPopupPanel;
    /// <summary>
    /// Looked up on first use and cached afterwards.
    /// </summary>
    private QuestPopupPanel QuestPopupPanelRef
    {
        get
        {
            if (questPopupPanel == null)
            {
                questPopupPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
            }
            return questPopupPanel;
        }
    }

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        IQuest q = KittyQuestManager.Instance.Quests.GetQuest(questID);
        // If no quest has questID, nothing is forced and targetQuest stays null.
        if (q != null)
        {
            targetQuest = q as KittyQuest;
            targetQuest.ForceComplete = true;
        }

        delayRoutine = StoryMomentManager.Instance.StartCoroutine(OverlayDelay(overlayDelay));
    }

    IEnumerator OverlayDelay(float delay)
    {
        if(delay > 0)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        HUDPanelRef.ShowOverlay(true);

        QuestPopupPanelRef.UnlockCells();
        QuestPopupPanelRef.UnlockDetails();
        QuestPopupPanelRef.onDetailsShown += OnDetailsShown;

        StoryMomentManager.Instance.StartCoroutine(TapOnCell());

        delayRoutine = null;
    }

    /// <summary>
    /// Polls once per frame until the popup has a cell for questID. It then waits for end of frame
    /// before placing a looping hand on that cell.
    /// </summary>
    IEnumerator TapOnCell()
    {
        QuestPopupCell targetCell = null;
        while (targetCell == null)
        {
            targetCell = QuestPopupPanelRef.GetQuestCell(questID);
            if (targetCell != null)
                break;
            yield return null;
        }

        yield return new WaitForEndOfFrame();
        TutorialHand hand = PawManager.Instance.PlayTapHandOnUI(targetCell.transform as RectTransform, .3f, 1f);
        hand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Once the opened quest is complete, the cell hand is replaced by one on the details action
    /// button.
    /// </summary>
    private void OnDetailsShown(IQuest quest)
    {
        if (quest.IsComplete)
        {
            PawManager.Instance.CleanupUIHands();

            TutorialHand handOnButton = PawManager.Instance.PlayTapHandOnUI(QuestPopupPanelRef.ActiveQuestDetailsPopup.ActionButton.transform as RectTransform, .3f, 1f);
            handOnButton.LoopDelay = 1.5f;
        }
    }

    /// <summary>
    /// Arms two ways to finish: closing the details of a different quest, or the bail check running
    /// up to two frames later.
    /// </summary>
    public override void TriggerMoment()
    {
        QuestPopupPanelRef.onDetailsHidden += OnDetailsClosed;
        //Incase a Quest is ignored. We should not get stuck waiting for another quest start.
        bailRoutine = StoryMomentManager.Instance.StartCoroutine(BailIfNoNextQuestStarted(2));
    }

    //Give it a wait of going to see if you are cancelling a quest or completing another quest
    IEnumerator BailIfNoNextQuestStarted(int frames)
    {
        while (frames-- > 0)
        {
            if (KittyQuestManager.Instance.Quests.CurrentActive > 0)
                break;
            yield return null;
        }

        // With no active quest there is nothing left to wait for, so the moment completes now.
        // Otherwise hands are cleared and the player gets three scaled seconds before it completes
        // anyway.
        if (KittyQuestManager.Instance.Quests.CurrentActive == 0)
        {
            TriggerComplete();
        }
        else
        {
            //Sometimes when completing quests on reaching 1 star manage to go from 0 to 8 star quest... weird, had a
            //star quest start after the container closed and the quest moved up.  But have a pause to give the player a chance to clear it on this rare occasion.
            PawManager.Instance.CleanupUIHands();
            yield return new WaitForSeconds(3f);
            TriggerComplete();
        }

        bailRoutine = null;
    }

    /// <summary>
    /// Closing the target quest's own details keeps the moment open; closing any other quest's
    /// details completes it.
    /// </summary>
    void OnDetailsClosed(IQuest quest)
    {
        if (quest != targetQuest)
        {
            TriggerComplete();
        }
    }

    /// <summary>
    /// Stopping bailRoutine here keeps the bail path from completing a second time after
    /// OnDetailsClosed has already done so.
    /// </summary>
    protected override void TriggerComplete()
    {
        QuestPopupPanelRef.UnlockDetails();
        QuestPopupPanelRef.UnlockCells();

        QuestPopupPanelRef.onDetailsHidden -= OnDetailsClosed;
        QuestPopupPanelRef.onDetailsShown -= OnDetailsShown;

        PawManager.Instance.CleanupUIHands();

        HUDPanelRef.UnlockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.ShowOverlay(false);

        if (bailRoutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(bailRoutine);
            bailRoutine = null;
        }

        if(delayRoutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(delayRoutine);
            delayRoutine = null;
        }

        if (clearPendingOnComplete)
        {
            KittyQuestManager.Instance.ClearPending();
        }

        if (clearActiveOnComplete)
        {
            // Removes this moment's quest by its id from the quest list.
            KittyQuestManager.Instance.Quests.RemoveQuest(questID, false);
        }

        base.TriggerComplete();
    }

    /// <summary>
    /// The reminder always asks the player to tap the quest button.
    /// </summary>
    public override void SetReminder()
    {
        SetReminderText(TapQuestButtonReminderText);
    }
}
