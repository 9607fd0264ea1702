/*
 * Introduces lures on the Mystery Island and leads into exploration. PrepareMoment returns early
 * if no cat can explore. Otherwise it sets a zoomed-view delegate, opens the map on Mystery
 * Island, forces the lures panel's exploration duration and a free cost, and registers two
 * callbacks. Adding a lure grants coins with a coin storm, and exploring completes the moment. A
 * delayed dialogue then forces a tap on the configured location, and when the zoomed view appears
 * a visit is forced. Completion restores the map and lures panels and triggers MI3_Exploration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandLureIntro.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandLureIntro")]
public class StoryMomentMysteryIslandLureIntro : StoryMoment
{
    [SerializeField][Header("Details")] private LocationItem location;
    public DialogueComponent[] dialogueComponents;

    private TutorialHand tutorialHand;

    #region Properties
    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    private MapPanel MapPanel { get { return Singleton<PanelManager>.Instance.GetPanel<MapPanel>(); } }
    private LuresPanel LuresPanel { get { return Singleton<PanelManager>.Instance.GetPanel<LuresPanel>(); } }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        
        // Returning before base.PrepareMoment leaves the map, lures panel and delegates untouched
        // while no cat can explore.
        if (BetterSingleton<PlayerKitties>.Instance.CatsAvailableForExploration.Count < 1)
        {
            return;
        }
        
        base.PrepareMoment(false);

        // The delegate removes itself the first time the zoomed view is shown, so ForceVisit runs
        // at most once per preparation.
        MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(ZoomedViewShown);
        
        MapPanel.Show();
        MapPanel.OnMysteryIsland();
        LuresPanel.ForceExplorationDuration = 20;
        LuresPanel.forceFreeExploringCost = true;
        LuresPanel.ForceAddLureAllowExplore(() => {
            Explore();
        }, false, true);
        // Exploring from the lures panel is what completes this step; the lure callback above only
        // grants the reward.
        LuresPanel.SetLurePanelExploreDelegate(() => {
            TriggerComplete();
        });
        HouseController.Instance.StartCoroutine(Description(0.2f));
    }

    private IEnumerator Description(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        // Only dialogueComponents[1] is read here, so the asset needs at least two entries.
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[1],() => { 
            // The tap on the location is started from the dialogue callback after a further short
            // delay, so it happens only after the dialogue closes.
            HouseController.Instance.StartCoroutine(LockdownIslandMap(0.1f));
        });
    }

    private IEnumerator LockdownIslandMap(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        MapPanel.ForceTapLocation(location);
    }

    private void ZoomedViewShown(bool shown)
    {
        if(shown)
        {
            MapPanel.ForceVisit();
            MapManager.Instance.ZoomedLocation.SetZoomedViewDelegate(null);
        }
    }

    private void Explore() {
        BetterSingleton<PlayerCurrency>.Instance.AddCoins(5000, PlayerCurrency.CurrencyTypes.Soft, "FTU_MysteryIsland");
        Singleton<ParticleStorms>.Instance.SpawnCoinStorm(DialoguePanel.transform.position);
    }

    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        MapPanel.ReturnToNormal();
        LuresPanel.ReturnToNormal();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        KillHand();
        base.TriggerComplete();

        // MI3_Exploration is triggered after base completion, so it starts with this moment
        // already marked done on the current group.
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI3_Exploration);
    }

    public override void SetReminder () {
    }

    private void KillHand () {
        if (tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }
}
