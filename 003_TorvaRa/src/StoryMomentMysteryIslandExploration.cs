/*
 * Runs the first Mystery Island exploration with a forced reward. PrepareMoment completes at once
 * if temporary cards already exist. If no cat is exploring the configured location, it jumps
 * straight to the card reveal. Otherwise it forces a small chest reward, listens for the end of
 * exploration, locks the watch-ad option and the zoomed view, opens the map on Mystery Island and
 * starts a delayed dialogue. When a cat returns from that location, the chest is marked found and
 * the card reveal leads to a second dialogue that completes the moment.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentMysteryIslandExploration.asset", menuName = "KittyKeeper/StoryMoments/MomentMysteryIslandExploration")]
public class StoryMomentMysteryIslandExploration : StoryMoment
{
    [SerializeField][Header("Details")] private LocationItem location;
    public DialogueComponent[] dialogueComponents;

    private TutorialHand tutorialHand;

    private List<BaseReward> rewards;

    #region Properties
    private DialoguePanel DialoguePanel { get { return Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>(); } }
    private MapPanel MapPanel { get { return Singleton<PanelManager>.Instance.GetPanel<MapPanel>(); } }
    private CardRevealPanel CardRevealPanel { get { return Singleton<PanelManager>.Instance.GetPanel<CardRevealPanel>(); } }
    #endregion


    public override bool IsUIMoment () {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false) {
        if (prepared) { return; }
        base.PrepareMoment(false);

        // When temporary cards are already present, the moment completes here without showing
        // anything.
        if (Singleton<KittyCardManager>.Instance.PlayerCardsCounterTemp.Count > 0) {
            TriggerComplete();
            return;
        }

        // This counts the exploring cats whose location matches the serialized location's Id. For
        // example, two cats there gives 2, and the exploration path below runs.
        int catsOnMysteryIsland = ExplorationManager.Instance.ExploringCats.Count(x => x.location == location.Id);
        if(catsOnMysteryIsland == 0) {
            // With no cat on the island, there is no return event to wait for, so the flow goes
            // straight to the card reveal and then dialogueComponents[1].
            CardRevealPanel.ConfigureForFTU(() => { CardRevealDialogue(); });
            return;
        }

        rewards = new List<BaseReward>()
        {
            // 1 x Chest Reward for Exploration (Locked)
            new ChestReward(new PlayerReward(PlayerReward.Reward.Chest, 0), KittyChestsManager.KittyChestType.Small)
        };
        
        // TriggerComplete later sets ForcedExplorationRewards back to null, so explorations after
        // this moment are not forced.
        ExplorationManager.Instance.ForceNextRewards(rewards);
        
        ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
        ExplorationManager.Instance.onCatExplorationEnd += OnCatReturn;

        MapManager.Instance.LockWatchAd = true;
        MapManager.Instance.ZoomedLocation.LockView = true;
        
        MapPanel.Show();
        MapPanel.OnMysteryIsland();
        
        // Coroutines need a MonoBehaviour host, so the delay runs on HouseController.
        HouseController.Instance.StartCoroutine(Explore(0.2f));
    }

    /// <summary>
    /// Called for any returning cat, but acts only on returns from this moment's location; the
    /// location parameter hides the serialized field of the same name.
    /// </summary>
    private void OnCatReturn(CustomKittyAttributes kitty, LocationItem location)
    {
        // Locations are matched by Id, so a different LocationItem object with the same Id still
        // counts as this location.
        if (location == null || location.Id != this.location.Id) { return; }

        // Set Locked Chest as Found
        Singleton<KittyChestsManager>.Instance.UpdateChest(new KittyChestsManager.KittyChestItem(){ chestType = KittyChestsManager.KittyChestType.Small, foundState = KittyChestsManager.ChestFoundStates.Found });

        // Update Chest on Cells
		Singleton<PanelManager>.Instance.GetPanel<MapPanel>().UpdateChestCells(); 

        // The reveal callback leads into CardRevealDialogue, which ends the moment.
        CardRevealPanel.ConfigureForFTU(() => { CardRevealDialogue(); });
    }

    private void CardRevealDialogue()
    {
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.FiskLofoten, dialogueComponents[1], () => { TriggerComplete(); });
    }

    private IEnumerator Explore(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        // The preference key limits the 5-gem grant and gem storm to runs where the key is not yet
        // set. Later runs show the same dialogue and only zoom the view.
        if (!MKPlayerPrefs.HasKey("MysteryIslandExploration_AddGems")) {
            DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0], () =>
            {
                BetterSingleton<PlayerCurrency>.Instance.AddGems(5, PlayerCurrency.CurrencyTypes.Soft, "FTU_MysteryIsland");
                Singleton<ParticleStorms>.Instance.SpawnGemStorm(DialoguePanel.transform.position);
                // The key is set inside the dialogue callback, after the grant. If the dialogue
                // never closes, the gems are not granted and the key stays unset.
                MKPlayerPrefs.SetBool("MysteryIslandExploration_AddGems", true);

                MapPanel.ForceZoomedView(location);
            });
        }
        else {
            DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0], () =>
            {
                MapPanel.ForceZoomedView(location);
            });
        }
    }

    private IEnumerator DelayedTriggerComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        TriggerComplete();
    }

    public override void TriggerMoment () {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // This runs on every exit path, including the early one at the top of PrepareMoment, so
        // each call here also runs when none of the setup below that early return happened.
        MapManager.Instance.LockWatchAd = false;
        MapPanel.ReturnToNormal();
        ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
        ExplorationManager.Instance.ForcedExplorationRewards = null;

        CardRevealPanel.ReturnToNormal();
        MapPanel.HideMysteryIsland();
        MapPanel.Hide();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        base.TriggerComplete();
    }

    public override void SetReminder () {
    }
}
