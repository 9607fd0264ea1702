/*
 * Guides the player from the house HUD to the Mystery Island button on the map. PrepareMoment
 * returns at once, without preparing, when no cat is available for exploration. Otherwise it
 * clears the forced single room, disables the drawer's hurry and watch buttons, listens for panel
 * events and plays a two-part dialogue. The dialogue's callback locks the HUD down to its map
 * button and points a tap hand at it. When the map panel appears, OnPanelShown reverses that
 * lockdown, locks the map and points the hand at the Mystery Island button, and that button's
 * delegate completes the moment. The static handIsTapping flag is true from preparation until the
 * map opens.
 */
using System;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIsland.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIsland")]
public class StoryMomentMysteryIsland : StoryMoment
{

    [Header("Mystery Island")]
    public DialogueComponent[] dialogueComponents;

    private TutorialHand tutorialHand;

    /// <summary>
    /// Because this flag is static, all instances share it and it can be read without a reference.
    /// It is set true in PrepareMoment and false once the map panel is shown.
    /// </summary>
    public static bool handIsTapping = false;

    #region Properties
    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    private MapPanel MapPanel { get { return Singleton<PanelManager>.Instance.GetPanel<MapPanel>(); } }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }

        // Returning here skips base.PrepareMoment and all the setup below, so nothing is locked or
        // subscribed while no cat can explore.
        if (BetterSingleton<PlayerKitties>.Instance.CatsAvailableForExploration.Count < 1)
        {
            return;
        }

        Singleton<RoomSelectionManager>.Instance.ForceSingleRoomID = string.Empty;


        SlidingDrawer slidingDrawer = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().SlidingDrawer;

        // These drawer locks are lifted in OnPanelShown when the map appears, not in
        // TriggerComplete.
        handIsTapping = true;
        slidingDrawer.HurryButton.Interactable = false;
        slidingDrawer.WatchButton.Interactable = false;

        base.PrepareMoment(false);

        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        Introduction();
    }

    // Step 1 - Captain Dani! Welcome to the Mystery Island!
    // Here, you’ll send your kitties to explore, to collect Ribbons.
    private void Introduction()
    {
        // dialogueComponents needs at least two entries. The first two are shown in order, and
        // HighlightMapButton runs after the dialogue ends.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, new DialogueComponent[] { dialogueComponents[0], dialogueComponents[1] }, HighlightMapButton, false);
    }

    private void HighlightMapButton()
    {
        HUDPanel hudPanel = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
        hudPanel.ShowOverlay(true);
        LockQuestCells();
        // All HUD buttons are locked first and then only Map is unlocked, which leaves the map
        // button as the one usable HUD button. Reversing the order would let the lock undo the
        // unlock.
        hudPanel.LockButtons(hudPanel.AllButtons());
        hudPanel.SlidingDrawer.SlideButton.Interactable = false;
        if(hudPanel.SpecialDealBanner != null)
        {
            hudPanel.SpecialDealBanner.LockForFtu = true;
        }
        hudPanel.UnlockButtons(new System.Collections.Generic.List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });
        hudPanel.ShowButtons();
        hudPanel.MapRegionUnlocked(true);
        hudPanel.InventoryButton.Interactable = false;
        // The hand is stored in tutorialHand so that OnPanelShown can remove it before it places
        // the next one.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(hudPanel.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    private void HighlightMysteryIslandMapButton (MapPanel mapPanel) {
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(mapPanel.MysteryIslandButton.transform as RectTransform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    private void OnPanelShown(Panel panel)
    {
        if (panel is MapPanel) {
            // This hand is removed first because HighlightMysteryIslandMapButton below overwrites
            // tutorialHand with a new one.
            KillHand();
            HUDPanel hudPanel = (HUDPanel)Singleton<PanelManager>.Instance.GetPanel(typeof(HUDPanel));
            // This reverses the overlay, quest cell, HUD button, slide, banner and inventory locks
            // from HighlightMapButton, along with the drawer locks set in PrepareMoment.
            hudPanel.ShowOverlay(false);
            UnlockQuestCells();
            hudPanel.UnlockButtons(hudPanel.AllButtons());
            hudPanel.SlidingDrawer.SlideButton.Interactable = true;
            if (hudPanel.SpecialDealBanner != null) {
                hudPanel.SpecialDealBanner.LockForFtu = false;
            }
            hudPanel.InventoryButton.Interactable = true;

            SlidingDrawer slidingDrawer = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().SlidingDrawer;
            slidingDrawer.HurryButton.Interactable = true;
            slidingDrawer.WatchButton.Interactable = true;
            handIsTapping = false;

            // Once the whole map is locked, the step advances through the Mystery Island delegate,
            // which calls TriggerComplete.
            MapPanel.LockAll(true);
            MapPanel.SetMysteryIslandDelegate(() => {
                TriggerComplete();
            });
            HighlightMysteryIslandMapButton(MapPanel);
        }
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is MapPanel) {
        }
    }

    private void KillHand () {
        if (tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }


    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Both handlers are removed so that later map openings do not repeat the unlocking or the
        // re-highlighting.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        KillHand();
        base.TriggerComplete();
    }

    public override void SetReminder () {
    }
}
