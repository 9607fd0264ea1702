    /*
     * Walks the player from the HUD map button to sending a cat exploring. If the cat in
     * skipIfCatOwned is already owned, the moment triggers at once. Otherwise PrepareMoment
     * unlocks the map, subscribes to panel and exploration-start events, and starts the optional
     * story chain once its controller is initialized. Hiding a dialogue locks every HUD button but
     * Map and points a tap hand at it. Opening the map taps a forced location and waits for its
     * zoomed view, shows the optional info dialogue, then forces a visit; opening the lures panel
     * forces a visit there.
     */
    using System.Collections;
using System.Collections.Generic;
using TorvaRa.Quests;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentExploreFromHUD")]
public class StoryMomentSendExploringFromHUD : StoryMoment {

    /// <summary>
    /// FormerlySerializedAs keeps data saved under the old field name when assets load.
    /// </summary>
    [FormerlySerializedAs("secondDialogue")]
    [SerializeField]
    DialogueComponent[] infoDialogue;

    [SerializeField]
    LocationItem[] forceLocationOptions;
    /// <summary>
    /// Chosen in OnPanelShown, then overwritten by the location a cat actually starts exploring.
    /// </summary>
    LocationItem forcedLocation;

    [SerializeField]
    StoryChain storyChain;

    [SerializeField]
    KittyItem skipIfCatOwned;

    [SerializeField]
    bool lockHardwarePurchase = false;

    [SerializeField]
    bool forceFreeExploring;

    [SerializeField]
    float infoDialogueDelay = 3;

    int dialoguesComplete = 0;
    TutorialHand tutorialHand;

    MapPanel mapPanel;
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

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        PawManager.Instance.CleanupAllHands();

        // The hardware lock and free-exploring flag are applied even when the moment is skipped
        // below.
        if (lockHardwarePurchase)
        {
            RenovatePanel renovatePanel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
            if (renovatePanel != null)
            {
                renovatePanel.LockHardwarePurchase();
            }
        }

        if (forceFreeExploring)
        {
            Singleton<PanelManager>.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;
        }

        if (skipIfCatOwned != null && BetterSingleton<PlayerKitties>.Instance.GetKitty(skipIfCatOwned.Attributes.catId) != null)
        {
            TriggerMoment();
        }
        else
        {
            MapPanelRef.LockAll(false);

            // Each handler is removed before being added so repeated preparing leaves one
            // subscription.
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
            Singleton<PanelManager>.Instance.onPanelShown += OnPanelShown;

            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
            Singleton<PanelManager>.Instance.onPanelHidden += OnPanelHidden;

            ExplorationManager.Instance.onCatExplorationStart -= OnCatExplorationStart;
            ExplorationManager.Instance.onCatExplorationStart += OnCatExplorationStart;

            dialoguesComplete = 0;

            BetterSingleton<StoryChainController>.Instance.StartCoroutine(StartStoryChain());

            SetReminderText(string.Empty);
        }

        // With no story chain on restart, the hand goes straight onto the map button, because
        // PrepareHudForMapForce runs only when a dialogue panel hides.
        if (storyChain == null && firstMomentAfterRestart)
        {
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1);
            tutorialHand.LoopDelay = 1.5f;
        }
    }

    IEnumerator StartStoryChain()
    {
        if (storyChain != null)
        {
            // Waits one frame at a time until the controller exists and reports Initialized.
            while (BetterSingleton<StoryChainController>.Instance == null || !BetterSingleton<StoryChainController>.Instance.Initialized)
            {
                yield return null;
            }

            if (BetterSingleton<StoryChainController>.Instance.StartChain(storyChain))
            {
                BetterSingleton<KittyQuestManager>.Instance.CancelWithoutSkipping(0);
            }
            else
            {
                Debug.LogError("Woooahh nelly! failed to start the story chain? why is this?");
            }   
        }
    }

    /// <summary>
    /// Shows the overlay, locks every HUD button, then unlocks and shows only Map, with a looping
    /// tap hand on it.
    /// </summary>
    void PrepareHudForMapForce()
    {
        HUDPanelRef.ShowOverlay();

        HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());

        HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });
        HUDPanelRef.ShowButtons();
        HUDPanelRef.MapRegionUnlocked(true);

        tutorialHand = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1);
        tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Any panel being shown removes the tap hand, whatever its type.
    /// </summary>
    void OnPanelShown(Panel panel)
    {
        KillHand();

        if (panel is MapPanel)
        {
            //start zooming on the cat zone
            MapPanel map = panel as MapPanel;
            map.ReturnToNormal();
            // Picks the first option with at most two exploring cats, e.g. A with 3 and B with 1
            // selects B; if none qualifies, forcedLocation keeps its old value and nothing is
            // tapped.
            for(int i = 0; i < forceLocationOptions.Length; ++i)
            {
                if (ExplorationManager.Instance.GetExploringCatsForLocation(forceLocationOptions[i]).Count <= 2)
                {
                    forcedLocation = forceLocationOptions[i];
                    map.ForceTapLocation(forcedLocation);
                    break;
                }
            }

            HUDPanelRef.ShowOverlay(false);
            MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(true);
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomedViewShown);
        }
        else if (panel is LuresPanel)
        {
            (panel as LuresPanel).ForceVisit();
            // After the lures panel, this handler stops listening, so later map openings are no
            // longer forced.
            Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        }
    }

    void OnPanelHidden(Panel panel)
    {
        
        if (panel is DialoguePanel)
        {
            PrepareHudForMapForce();
            // One-shot: only the first dialogue panel to hide prepares the HUD.
            Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;
        }
    }

    /// <summary>
    /// Reacts only to the view being shown, and clears the delegate so it runs once.
    /// </summary>
    public void ZoomedViewShown(bool shown)
    {
        if(shown)
        {
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);

            // With no info dialogue the visit is forced immediately, without infoDialogueDelay.
            if (infoDialogue == null || infoDialogue.Length==0)
            {
                InfoDialogueComplete();
            }
            else
            {
                StoryMomentManager.Instance.StartCoroutine(DelayedInfo(infoDialogueDelay));
            }
        }
    }

    IEnumerator DelayedInfo(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.RachelGoodall, infoDialogue, InfoDialogueComplete);
    }

    /// <summary>
    /// Releases the visit-button lock set when the map opened, then forces a visit and the zoomed
    /// view of forcedLocation.
    /// </summary>
    void InfoDialogueComplete()
    {
        MapManager.Instance.ZoomedLocation.SetVisitButtonLocked(false);

        MapPanelRef.ForceVisit();

        MapPanelRef.ForceZoomedView(forcedLocation);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        MapPanelRef.Hide();
        // The exploration-start handler is not removed here; it removes itself when it first
        // fires.
        Singleton<PanelManager>.Instance.onPanelShown -= OnPanelShown;
        Singleton<PanelManager>.Instance.onPanelHidden -= OnPanelHidden;

        LuresPanel panelLures = Singleton<PanelManager>.Instance.GetPanel<LuresPanel>();
        if (panelLures != null)
        {
            panelLures.ReturnToNormal();
        }

        base.TriggerComplete();
    }

    void OnCatExplorationStart(CustomKittyAttributes kitty, LocationItem location)
    {
        ExplorationManager.Instance.onCatExplorationStart -= OnCatExplorationStart;

        forcedLocation = location;

        MapPanelRef.ReturnToNormal();
    }

    /// <summary>
    /// Safe to call repeatedly: the hand is cleaned up only if one is held, then the field is
    /// cleared.
    /// </summary>
    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }
}
