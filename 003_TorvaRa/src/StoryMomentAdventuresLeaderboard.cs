/*
 * Runs one scripted tutorial step over the adventures leaderboard panel. PrepareMoment listens for
 * panels being shown, disables the leaderboard's close button, opens the leaderboard and plays an
 * intro dialogue. When that dialogue closes, a looping tap hand is placed on the store button. As
 * soon as any StorePanel is shown, TriggerComplete removes the hand, stops listening, re-enables
 * and hides the leaderboard, marks this moment done on the current group and triggers the
 * KA3_RibbonShop moment. The hand reference in ftuPaw is the only state these steps share.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentAdventureLeaderboard.asset", menuName = "KittyKeeper/StoryMoments/MomentAdventuresLeaderboard")]
public class StoryMomentAdventuresLeaderboard : StoryMoment
{
    [SerializeField] private DialogueComponent dialogueComponent;

    private TutorialHand ftuPaw;

    #region Properties

    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        // The prepared flag turns repeat calls into no-ops, so the subscription and panel setup
        // below run once per preparation.
        if (prepared) { return; }
        base.PrepareMoment(false);

        // Removing the handler before adding it keeps at most one OnPanelShown handler attached,
        // even if this method runs again.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        KittyAdventuresLeaderboardPanel leaderboardPanel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
        // The close button stays disabled until TriggerComplete re-enables it, so the player
        // cannot close the leaderboard while this step runs.
        leaderboardPanel.CloseButton.Interactable = false;

        Singleton<PanelManager>.Instance.ShowPanel(typeof(KittyAdventuresLeaderboardPanel), false);

        LeaderboardIntroduction();
    }

    private void OnPanelShown(Panel panel)
    {
        // Only a StorePanel being shown finishes the step; other panels shown meanwhile are
        // ignored.
        if (panel is StorePanel) {
            TriggerComplete();
        }
    }


    // Step 1 - JUDE - Welcome back to Kitty Adventures! You've got your kitties just about ready.
    // Check the leaderboard to see if you can beat a few of your friends.
    private void LeaderboardIntroduction()
    {
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent, () => { HighlightStoreButton(); });
    }

    private void HighlightStoreButton()
    {
        KittyAdventuresLeaderboardPanel leaderboardPanel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
        // The returned hand is kept so that KillFTUPaw can clean it up when the step completes.
        ftuPaw = PawManager.Instance.PlayTapHandOnUI(leaderboardPanel.StoreButton.transform as RectTransform, 0.3f, 1f);
        ftuPaw.LoopDelay = 1.5f;
    }

    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        KillFTUPaw();

        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;

        KittyAdventuresLeaderboardPanel leaderboardPanel = Singleton<PanelManager>.Instance.GetPanel<KittyAdventuresLeaderboardPanel>();
        leaderboardPanel.CloseButton.Interactable = true;

        Singleton<PanelManager>.Instance.HidePanel(typeof(KittyAdventuresLeaderboardPanel));

        // Completion is recorded on the current group before the base class completes and before
        // KA3_RibbonShop is triggered, so the next moment starts with this one already marked
        // done.
        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        base.TriggerComplete();

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KA3_RibbonShop);
    }

    public override void SetReminder () {
    }

    private void KillFTUPaw () {
        // The null check lets completion run safely even if the store was opened before the
        // dialogue finished and no hand was ever created.
        if (ftuPaw != null) {
            PawManager.Instance.CleanupHand(ftuPaw);
            ftuPaw = null;
        }
    }

}
