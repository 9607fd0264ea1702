/*
 * Sets up a guided exploration step. PrepareMoment builds a forced reward list from the serialized
 * flags, hands it to ExplorationManager, adjusts several panels for the first-time flow and, after
 * two real-time seconds, shows a dialogue. When the dialogue calls back, DialogueShown either
 * forces a rush on the map panel, or starts a soft rush whose tap hand follows the map panel being
 * shown and hidden, or returns the map to normal. TriggerComplete restores the returning-cats
 * panel and the zoomed location, drops the panel-event subscriptions and removes the soft hand.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentRushExploration")]
public class StoryMomentRushExploration : StoryMoment {

    /// <summary>
    /// Used only when forceHerberbSherbert is set: a non-empty value makes targetRoom current and
    /// limits room selection to this ID.
    /// </summary>
    [SerializeField]
    string forceRoomSelectionRoom = string.Empty;

    [SerializeField]
    string targetRoomNumber;

    /// <summary>
    /// Takes precedence over softHandHold in DialogueShown, and also unlocks the whole map during
    /// PrepareMoment.
    /// </summary>
    [SerializeField]
    bool forceRush = true;

    [SerializeField]
    bool softHandHold = true;

    RoomManager targetRoom;
    KittyController targetCat;

    // dialogue
    [SerializeField]
    DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField]
    DialogueComponent[] dialogueComponent;

    // rewards
    List<BaseReward> rewards;
    [SerializeField]
    MaterialItem rewardMaterial;
    [SerializeField]
    LocationItem rewardLocation;

    [SerializeField]
    bool forceShowMapPanelOnStart;

    [SerializeField]
    bool forceStandardReward;

    [SerializeField]
    bool forceHerberbSherbert;

    [SerializeField]
    bool lockHardwarePurchase = false;

    /// <summary>
    /// Replaced on every SetSoftHand call; null while no soft hand is showing.
    /// </summary>
    TutorialHand tutorialHandSoft;

    MapPanel mapPanel;
    /// <summary>
    /// Looked up once and cached; a null result is looked up again on the next access.
    /// </summary>
    MapPanel MapPanelRef
    {
        get
        {
            if (mapPanel == null)
                mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();

            return mapPanel;
        }
    }

    public override bool IsUIMoment() { return false; }

    CatReward SirHerbertSherbetReward()
    {
        return Singleton<RewardsManager>.Instance.GenerateRareCatReward(BetterSingleton<PlayerKitties>.Instance.SirHerbertSherbetIdentifier);
    }

    /// <summary>
    /// Rare cat reward plus 10 XP and 500 coins, all tagged with source.
    /// </summary>
    List<BaseReward> ForcedSirHerbertSherbetRewards(string source = "Exploration")
    {
        List<BaseReward> rewards = new List<BaseReward>();

        rewards.Add(SirHerbertSherbetReward());
        rewards.Add(new XPReward(new PlayerReward(PlayerReward.Reward.XP, 10, source)));
        rewards.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, 500, source)));

        return rewards;
    }

    /// <summary>
    /// 10 XP, 500 coins and 5 hardware tied to rewardMaterial and rewardLocation.
    /// </summary>
    List<BaseReward> ForcedStandardRewards(string source = "Exploration")
    {
        List<BaseReward> rewards = new List<BaseReward>();

        rewards.Add(new XPReward(new PlayerReward(PlayerReward.Reward.XP, 10, source)));
        rewards.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, 500, source)));
        rewards.Add(new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, 5, source), rewardMaterial, rewardLocation));

        return rewards;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        // With both forceStandardReward and forceHerberbSherbert set, the list ends with six
        // entries: XP, coins, hardware, then cat, XP, coins.
        rewards = new List<BaseReward>();

        if (forceStandardReward)
        {
            rewards.AddRange(ForcedStandardRewards());
        }

        targetRoom = HouseController.Instance.GetRoom(targetRoomNumber);

        // The room selector is locked closed whenever the cat reward is forced, whether or not a
        // room is forced.
        if (forceHerberbSherbert)
        {

            RoomSelectorPanel selector = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();

            if (selector != null)
            {
                selector.LockClose();
            }
            if (forceRoomSelectionRoom != string.Empty)
            {
                HouseController.Instance.CurrentRoom = targetRoom;
                Singleton<RoomSelectionManager>.Instance.ForceSingleRoomID = forceRoomSelectionRoom;
            }

            rewards.AddRange(ForcedSirHerbertSherbetRewards());
        }

        if (forceRush)
        {
            MapPanelRef.LockAll(false);
        }

        ExplorationManager.Instance.ForceNextRewards(rewards);

        ReturningExplorationCatsPanel panel = Singleton<PanelManager>.Instance.GetPanel<ReturningExplorationCatsPanel>();
        if (panel != null)
        {
            panel.ConfigurePanelForFTU();
        }

        // On restart the camera pans to the target room, and if no kitty is exploring, the first
        // cat in the collection is sent to rewardLocation.
        if (firstMomentAfterRestart)
        {
            MasterCamera.Instance.EnterPanCam(true);
            MasterCamera.Instance.SetPassiveCamPosition(targetRoom.RoomCameraNode.cameraPosition.position, false);

            if (!BetterSingleton<PlayerKitties>.Instance.AreAnyKittiesExploring())
            {
                ExplorationManager.Instance.AddExploringCat(BetterSingleton<PlayerKitties>.Instance.CatCollection[0], rewardLocation, 0);
                rewards.Add(SirHerbertSherbetReward());
            }
        }

        if (lockHardwarePurchase)
        {
            RenovatePanel renovatePanel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
            if (renovatePanel!=null)
            {
                renovatePanel.LockHardwarePurchase();
            }
        }

        // Opens the map as soon as the moment is prepared; the dialogue follows after RunIE's
        // delay.
        if (forceShowMapPanelOnStart)
            MapPanelRef.Show();

        if (forceHerberbSherbert)
        {
            NewCatPanel panelCat = Singleton<PanelManager>.Instance.GetPanel<NewCatPanel>();
            if (panelCat != null)
            {
                panelCat.OverrideButtonAddStates = NewCatPanel.ButtonAddStates.House;
            }
        }

        // Default delay is 2 s of real time before the dialogue appears.
        StoryMomentManager.Instance.StartCoroutine(RunIE());
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        // Completion runs before the map is returned to normal and hidden.
        TriggerComplete();

        MapPanelRef.ReturnToNormal();
        MapPanelRef.Hide();

    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        ReturningExplorationCatsPanel panel = Singleton<PanelManager>.Instance.GetPanel<ReturningExplorationCatsPanel>();
        if (panel != null)
        {
            panel.ReturnPanelToNormal();
        }

        // Undoes the visit-button lock and zoomed-view delegate that DialogueShown and
        // OnPanelShown may have set.
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(false);
        MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);

        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;

        // Passing null clears all UI hands and the stored soft hand.
        SetSoftHand(null);
    }

    IEnumerator RunIE(float delay = 2)
    {
        yield return new WaitForSecondsRealtime(delay);

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(dialogueCharacter, dialogueComponent, DialogueShown, true);
    }

    void DialogueShown()
    {
        if (forceRush)
        {
            MapPanelRef.ForceRush();

            MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(true);
        }
        else if (softHandHold)
        {
            MapPanelRef.SoftRush(rewardLocation);

            // If the map is not visible when the soft rush starts, it is treated as just hidden so
            // the hand goes to the HUD map button.
            if (!MapPanelRef.gameObject.activeInHierarchy)
                OnPanelHidden(MapPanelRef);

            // Removing before adding keeps a single subscription even if this runs more than once.
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
            Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;
        }
        else
        {
            MapPanelRef.ReturnToNormal();
        }

    }

    /// <summary>
    /// Each time the map opens, the soft hand is removed, the soft rush is reapplied and the zoomed
    /// view is watched.
    /// </summary>
    void OnPanelShown(Panel panel)
    {
        if (panel is MapPanel)
        {
            SetSoftHand(null);

            (panel as MapPanel).SoftRush(rewardLocation);

            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomViewDelegate);
        }
    }

    /// <summary>
    /// Whenever the map closes, the soft hand points at the HUD map button instead.
    /// </summary>
    void OnPanelHidden(Panel panel)
    {
        if (panel is MapPanel)
        {
            SetSoftHand(Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().GetButtonRect(HUDPanel.Buttons.Map));
        }
    }

    /// <summary>
    /// When the zoomed view closes, the delegate is cleared and OnPanelShown runs again, which
    /// reapplies the soft rush and registers this delegate anew.
    /// </summary>
    void ZoomViewDelegate(bool shown)
    {
        if (!shown)
        {
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);
            OnPanelShown(MapPanelRef);
        }
    }

    /// <summary>
    /// All UI hands are cleaned up first, so at most one soft hand exists; its loop delay defaults
    /// to 2.2 s.
    /// </summary>
    void SetSoftHand(RectTransform target, float delay = 2.2f)
    {
        PawManager.Instance.CleanupUIHands();

        tutorialHandSoft = null;

        if (target != null)
        {
            tutorialHandSoft = PawManager.Instance.PlayTapHandOnUI(target);
            tutorialHandSoft.LoopDelay = delay;
        }
    }

    public override void SetReminder() { }
}
