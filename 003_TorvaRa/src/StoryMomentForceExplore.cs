/*
 * Forces the player's next exploration to a set location with prepared rewards. PrepareMoment
 * optionally enters the chosen room, records whether any kitty is already exploring and subscribes
 * to panel events. Unless the exploration panel is active, it puts the zoomed map view into FTU
 * mode. With an explorer already out, it opens the map and forces the zoomed view. Otherwise it
 * forces a tap on the location and plays an introduction whose end locks every HUD button but the
 * map and points a tap hand at it. Hiding the lures panel restores the HUD and re-forces the
 * zoomed view. Completion unsubscribes and returns the map, zoomed view and lures panel to normal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentForceExplore.asset", menuName = "KittyKeeper/StoryMoments/MomentForceExplore")]
public class StoryMomentForceExplore : StoryMoment
{
    [Header("Properties")]
    [SerializeField] private DialogueComponent dialogueComponent;
    [SerializeField] private LocationItem forcedLocation;
    [SerializeField] private bool forcedCat;
    [SerializeField] private ShopFurnitureItem forcedFurniture;
    [SerializeField] private bool forceAddToHouse;
    [SerializeField] private bool forceRush = true;
    /// <summary>
    /// One room used for camera focus, forced room selection and placing the rewarded cat; empty by
    /// default.
    /// </summary>
    [SerializeField] private string forceRoomSelectionRoom = string.Empty;
    [SerializeField] private bool focusOnRoom = true;
    private List<BaseReward> rewards;

    private TutorialHand tutorialHand;

    private bool alreadyExploring;

    private MapPanel mapPanel;
    /// <summary>
    /// Looks up the map panel on first use and caches it.
    /// </summary>
    private MapPanel MapPanelRef
    {
        get
        {
            if (mapPanel == null) mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            return mapPanel;
        }
    }

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) return;
        base.PrepareMoment(false);

        if (focusOnRoom)
        {
            RoomManager rm = HouseController.Instance.GetRoom(forceRoomSelectionRoom);
            if (rm != null) MasterCamera.Instance.EnterRoomCam(rm, true);
        }

        alreadyExploring = PlayerKitties.Instance.AreAnyKittiesExploring();

        // Removing before adding keeps each handler subscribed at most once across repeated
        // preparation.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

        // If exploration is already on screen, setup stops here: no FTU mode, forced tap, lures
        // change, rewards or introduction.
        if (Singleton<PanelManager>.Instance.GetActivePanel() is ExplorationPanel) return;

        MapManager.Instance.ZoomedLocation.FtuMode = true;

        if (alreadyExploring)
        {
            MapPanelRef.Show();
            HouseController.Instance.StartCoroutine(DelayZoomedView(MapPanelRef));
        }
        else
        {
            MapPanelRef.ForceTapLocation(forcedLocation);
        }

        LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
        if (luresPanel != null) luresPanel.ForceVisit();

        Singleton<RoomSelectionManager>.Instance.ForceSingleRoomID = forceRoomSelectionRoom;
        PrepareRewards();

        // The introduction is skipped when an explorer is already out, so the map-button hand
        // appears only in the forced-tap flow.
        if (!alreadyExploring) Introduction();
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is LuresPanel)
        {
            HUDPanelRef.ShowOverlay(false);
            HUDPanelRef.UnlockButtons(HUDPanelRef.AllButtons());
            HUDPanelRef.ShowButtons();

            MapManager.Instance.ZoomedLocation.Hide();

            HouseController.Instance.StartCoroutine(DelayZoomedView(MapPanelRef));
        }
    }

    private IEnumerator DelayZoomedView(MapPanel mp)
    {
        yield return new WaitForEndOfFrame();
        mp.ForceZoomedView(forcedLocation);
        mp.ForceRush();
        // The visit button stays locked until TriggerComplete unlocks it.
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(true);
    }

    private void OnPanelShown(Panel panel)
    {
    }

    /// <summary>
    /// Adds a cat reward only when forcedCat is set and a furniture reward only when an item is
    /// assigned; a null from either generator is dropped, so the list handed to ExplorationManager
    /// may be empty.
    /// </summary>
    private void PrepareRewards()
    {
        rewards = new List<BaseReward>();

        if (forcedCat)
        {
            CatReward reward = Singleton<RewardsManager>.Instance.GenerateCommonCatReward(forceAddToHouse, forceRoomSelectionRoom);
            if (reward != null) rewards.Add(reward);
        }

        if (forcedFurniture != null)
        {
            FurnitureReward reward = Singleton<RewardsManager>.Instance.GenerateFurnitureReward(forcedFurniture, forceAddToHouse);
            if (reward != null) rewards.Add(reward);
        }

        ExplorationManager.Instance.ForceNextRewards(rewards);
    }

    private void PrepareHudForMapForce()
    {
        HUDPanelRef.ShowOverlay(true);
        HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
        HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });
        HUDPanelRef.ShowButtons();
        HUDPanelRef.MapRegionUnlocked(true);

        // The hand loops on the map button, the only HUD button left unlocked.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    private void Introduction()
    {
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponent, new DialoguePanel.DialogueCompleteDelegate(() => { PrepareHudForMapForce(); }), true);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        MapPanelRef.ReturnToNormal();
        MapPanelRef.Hide();
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(false);
        MapManager.Instance.ZoomedLocation.FtuMode = false;

        LuresPanel luresPanel = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
        if (luresPanel != null) luresPanel.ReturnToNormal();
    }

    public override void SetReminder()
    {
    }
}
