/*
 * Dialogue moment that walks the player through a level-up. PrepareMoment configures the level-up
 * panel. It either grants exactly the XP still needed for the next level, or makes the first
 * living-room kitty level up on its next interaction. It also starts DelayDisplayHand, which
 * decorates the panel once it is shown. TriggerComplete is called when the level-up panel hides,
 * and again when the dialogue played after trigger finishes.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentDialogueLevelUp")]
public class StoryMomentDialogueLevelUp : StoryMomentDialogue 
{
    [SerializeField]
    private bool forceLevelUpOnStartInsteadOfNextInteraction;
    [SerializeField]
    private bool lockdownLevelUpButtons;
    [SerializeField]
    private bool lockAllCells;
    [SerializeField]
    private bool showFTUPawOnFirstCell;
    [SerializeField]
    private bool unlockDailyRewards;
    [SerializeField]
    private bool hideFurnitureRewards;

    private Coroutine delayedCoroutine;
    private LevelUpPanel levelUpPanel;
    private LevelUpPanel LevelUpPanelRef
    {
        get
        {
            if (levelUpPanel == null)
            {
                levelUpPanel = Singleton<PanelManager>.Instance.GetPanel<LevelUpPanel>();
            }
            return levelUpPanel;
        }
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;
        base.PrepareMoment(false);

        // Unsubscribing first means repeated preparation never adds a second handler.
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        PanelManager.Instance.onPanelHidden += OnPanelHidden;

        LevelUpPanelRef.UnlockDailyRewards = unlockDailyRewards;
        LevelUpPanelRef.HideFurnitureRewards = hideFurnitureRewards;

        RoomManager main = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
       
        if(main != null)
        {
            // Takes the first kitty in the room, so the room must hold at least one.
            KittyController k = main.RoomKitties.KittiesInRoom[0];
            if (k != null)
            {
                if (forceLevelUpOnStartInsteadOfNextInteraction)
                {
                    // This is the XP still missing, doubled when a doubler is active. For example,
                    // 500 needed with 320 held gives 180, which is sent as 360 with the doubler.
                    int pts = BetterSingleton<PlayerLevel>.Instance.PointsForNextLevel - (int)BetterSingleton<PlayerLevel>.Instance.XP;
                    if (BetterSingleton<PlayerLevel>.Instance.HasXPDoubler)
                    {
                        pts *= 2;
                    }
                    BetterSingleton<PlayerLevel>.Instance.AddXP(pts, PlayerLevel.XPSources.TutorialForceLevelUp, true);
                }
                else
                {
                    k.ForceLevelUpNextInteraction();
                }
                if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
                {
                    MasterCamera.Instance.EnterRoomCam(main, false);
                }

                // After a restart, the kitty is sent back to the room's first loaded furniture.
                if (firstMomentAfterRestart == true)
                {
                    FurnitureItem f = main.GetLoadedFurniture()[0];
                    if (f != null && main.RoomKitties.KittiesInRoom.Count> 0)
                    {
                        k.MoveToSetProp(f);
                    }
                }
            }
        }        

        if(lockdownLevelUpButtons)
        {
            LevelUpPanelRef.LockEverythingNextShow();
        }

        // The hand and cell locks wait in DelayDisplayHand until the panel is active.
        StoryMomentManager.Instance.StartCoroutine(DelayDisplayHand(LevelUpPanelRef));
    }
    
    /// <summary>
    /// Any hide of a LevelUpPanel ends the moment.
    /// </summary>
    void OnPanelHidden(Panel panel)
    {
        if(panel is LevelUpPanel)
        {
            TriggerComplete();
        }
    }
    
    /// <summary>
    /// Plays the dialogue after a 2-second real-time pause, with TriggerComplete as its callback.
    /// With no dialogue, the moment ends only when the level-up panel hides.
    /// </summary>
    public override void TriggerMoment()
    {

        if (delayedCoroutine != null)
        {
            StoryMomentManager.Instance.StopCoroutine(delayedCoroutine);
            delayedCoroutine = null;
        }

        TorvaRa.MKLog.Log("Trigger dialogue moment: (" + Time.time + ")" + name);

        if(dialogue != null && dialogue.Length > 0)
        {
            StoryMomentManager.Instance.StartCoroutine(ShowDialogue());
        }
    }

    System.Collections.IEnumerator ShowDialogue()
    {
        yield return new WaitForSecondsRealtime(2);
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(dialogueCharacter, dialogue, TriggerComplete, true);
    }

    /// <summary>
    /// Removes the panel-hidden handler so later hides no longer complete this moment.
    /// </summary>
    protected override void TriggerComplete()
    {
        PanelManager.Instance.onPanelHidden -= OnPanelHidden;
        base.TriggerComplete();
    }

    /// <summary>
    /// Polls each frame until the panel is active, then waits for end of frame before placing the
    /// first-cell hand and locking cells.
    /// </summary>
    private System.Collections.IEnumerator DelayDisplayHand(LevelUpPanel panel)
    {
        while (panel.gameObject.activeInHierarchy == false)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        if(showFTUPawOnFirstCell == true)
        {
            panel.SetFirstCellFtuHand();
        }

        if(lockAllCells == true)
        {
            LevelUpPanelRef.LockAllCells();
        }
    }

    /// <summary>
    /// Empty override, so this moment sets no reminder.
    /// </summary>
    public override void SetReminder()
    {
    }
}
