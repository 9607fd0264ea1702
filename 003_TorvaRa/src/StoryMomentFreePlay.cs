/*
 * Runs an open play stage that feeds the player a fixed sequence of quests. PrepareMoment shows an
 * intro dialogue, unlocks XP, starts the quest at the saved index and polls every half second for
 * claimable quests so the reminder can switch to a collect prompt. Each completed quest from the
 * current factory advances the index and starts the next; completed furniture interactions are
 * counted so a warning dialogue can appear after four. TriggerMoment does nothing below
 * continueMinLevel; otherwise it locks XP, stops the poller and completes, and TriggerComplete
 * removes the handlers, the saved index and the reminder text.
 */
using TorvaRa;
using TorvaRa.Quests;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Free Play.asset", menuName = "KittyKeeper/StoryMoments/MomentFreePlay")]
public class StoryMomentFreePlay : StoryMoment
{
    [SerializeField] bool focusOnRoom = true;

    /// <summary>
    /// Player level required before TriggerMoment will finish the moment.
    /// </summary>
    [SerializeField] int continueMinLevel;
    [SerializeField] DialogueComponent introDialogue = null;
    [SerializeField] DialogueComponent diminishingReturnsDialogue = null;
    [SerializeField] KittyQuestFactory[] questsForThisFreeplay = null;

    /// <summary>
    /// Index into questsForThisFreeplay, backed by the prefs key MomentId + "_CurrentQuest", which
    /// TriggerComplete deletes.
    /// </summary>
    Observable<int> currentQuest;
    /// <summary>
    /// Completed furniture interactions since PrepareMoment, reset there to 0.
    /// </summary>
    int furnitureUse;
    [SerializeField] bool clearQuestsOnComplete;

    [SerializeField] bool lockCatCollectionButton;

    Coroutine questCheckerRoutine;
    string CollectQuestText => Translation.Get("StoryMoments/Common/ReminderText/CollectQuestReward");

    public override bool IsUIMoment() { return false; }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);

        // Remove-then-add leaves one subscription even if preparation runs again.
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        if (focusOnRoom)
            MasterCamera.Instance.ReturnToRoom(false);

        currentQuest = new ObservablePrefInt(MomentId + "_CurrentQuest");
        BetterSingleton<KittyQuestManager>.Instance.Quests.onQuestEnded += OnQuestEnded;
        FillNextQuest();
        furnitureUse = 0;

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, introDialogue);
        KittyController.onFurnitureInteractionComplete += FurnitureInteractionComplete;

        // XP stays unlocked while the moment runs and is locked again in TriggerMoment.
        LockdownManager.Instance.LockXP = false;
        questCheckerRoutine = StoryMomentManager.Instance.StartCoroutine(CheckForCompleteQuest());

        if (lockCatCollectionButton)
            HUDPanelRef.LockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.MyStuff });
    }

    void OnPanelHidden(Panel panel)
    {
        // Closing the inventory or cat selection panel brings the reminder back.
        if (panel is InventoryPanel || panel is SelectCatPanel)
            Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(true);
    }

    /// <summary>
    /// Polls until TriggerMoment stops it; alreadyReady makes the tick-then-text change run once
    /// each time quests become claimable, and resets when none are.
    /// </summary>
    IEnumerator CheckForCompleteQuest()
    {
        bool alreadyReady = false;

        while (true)
        {
            yield return new WaitForSecondsRealtime(0.5f);

            if (BetterSingleton<KittyQuestManager>.Instance.AnyQuestsReadyToClaim())
            {
                if (!alreadyReady)
                {
                    SetReminderTick(true);
                    // The tick shows for 0.2 seconds before the text switches to the collect
                    // prompt and the tick clears.
                    yield return new WaitForSecondsRealtime(0.2f);

                    SetReminderText(CollectQuestText);
                    SetReminderTick(false);
                    alreadyReady = true;
                }
            }
            else
                alreadyReady = false;
        }
    }

    void FurnitureInteractionComplete(KittyController kitty, FurnitureItem furniture)
    {
        // The fourth completion shows the warning dialogue and unsubscribes; if the living room
        // already holds four or more furniture items, the first completion unsubscribes with no
        // dialogue.
        int maxFurnitureUse = 4;
        furnitureUse++;

        if (HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier).RoomFurniture.LoadedItems.Count >= maxFurnitureUse)
        {
            KittyController.onFurnitureInteractionComplete -= FurnitureInteractionComplete;
            return;
        }

        if (furnitureUse >= maxFurnitureUse)
        {
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, diminishingReturnsDialogue);
            KittyController.onFurnitureInteractionComplete -= FurnitureInteractionComplete;
        }
    }

    public override void TriggerMoment()
    {
        // Below continueMinLevel the call is ignored and the moment keeps running.
        if (BetterSingleton<PlayerLevel>.Instance.Level >= continueMinLevel)
        {
            base.TriggerMoment();

            if (!string.IsNullOrEmpty(DefaultReminderText))
                SetReminderTick(true);

            LockdownManager.Instance.LockXP = true;
            KittyController.onFurnitureInteractionComplete -= FurnitureInteractionComplete;

            if (clearQuestsOnComplete)
                BetterSingleton<KittyQuestManager>.Instance.Quests.RemoveQuest(0, false);

            // Stopping the poller keeps it from rewriting the reminder after completion.
            if (questCheckerRoutine != null)
            {
                StoryMomentManager.Instance.StopCoroutine(questCheckerRoutine);
                questCheckerRoutine = null;
            }

            TriggerComplete();
        }
    }

    protected override void TriggerComplete()
    {
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        base.TriggerComplete();

        BetterSingleton<KittyQuestManager>.Instance.Quests.onQuestEnded -= OnQuestEnded;
        // Deleting the saved index means a later run reads the key afresh instead of the old
        // progress.
        MKPlayerPrefs.DeleteKey(MomentId + "_CurrentQuest");

        SetReminderText(string.Empty);

        if (lockCatCollectionButton)
            HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.MyStuff });
    }

    void FillNextQuest()
    {
        // Starts nothing once the index passes the last factory; with three factories, index 3
        // starts no quest.
        if (questsForThisFreeplay != null && questsForThisFreeplay.Length > currentQuest)
        {
            StoryMomentManager.Instance.StartCoroutine(DelayFillNextQuest());
        }
    }

    IEnumerator DelayFillNextQuest()
    {

        // Generation waits for the end of the frame; a null quest leaves the reminder text
        // unchanged.
        yield return new WaitForEndOfFrame();

        var quest = questsForThisFreeplay[currentQuest].GenerateQuest();

        if (quest != null)
        {
            BetterSingleton<KittyQuestManager>.Instance.Quests.StartQuest(quest, quest.QuestSlotID);
            SetReminderText(quest.RequirementString);
            SetReminderTick(false);
        }

    }

    void OnQuestEnded(long questID, TorvaRa.Quests.IQuest quest, bool wasComplete)
    {
        // Only a completed quest made by the current factory advances the index; failed or
        // unrelated quests are ignored.
        if (wasComplete && questsForThisFreeplay != null && questsForThisFreeplay.Length > currentQuest && questsForThisFreeplay[currentQuest].IsQuestFromFactory(quest as KittyQuest))
        {
            if (!string.IsNullOrEmpty(DefaultReminderText))
                SetReminderTick(true);

            currentQuest.Value++;
            FillNextQuest();
        }
    }

    /// <summary>
    /// Left empty, so no reminder is set through this call; reminder text comes from the quest flow
    /// above.
    /// </summary>
    public override void SetReminder()
    {
    }
}
