/*
 * Runs a tutorial moment in which a kitty explores a map location and finds a hat. PrepareMoment
 * queues a forced hat reward for the next exploration, makes exploring free and puts the map into
 * FTU mode. After a short real-time delay it plays dialogue 0 and zooms the map to the configured
 * location. Starting an exploration shows dialogue 2, and the house's found callback completes the
 * moment 0.2 seconds later, undoing each override and triggering H2_Found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryMomentHatsIntroduction.asset", menuName = "KittyKeeper/StoryMoments/MomentHatIntroduction")]
public class StoryMomentHatsIntroduction : StoryMoment
{
    [Header("Details")]
    [SerializeField]
    private LocationItem location;

    [SerializeField]
    private ShopHatItem hatItem;

    /// <summary>
    /// Index 0 opens the map step, index 1 supplies the reward text, and index 2 plays when
    /// exploration starts.
    /// </summary>
    public DialogueComponent[] dialogueComponents;

    private DialoguePanel DialoguePanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<DialoguePanel>();
        }
    }

    private MapPanel MapPanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<MapPanel>();
        }
    }

    private UnlockSpecialPanel UnlockSpecialPanel
    {
        get
        {
            return PanelManager.Instance.GetPanel<UnlockSpecialPanel>();
        }
    }

    private List<BaseReward> rewards;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }
        base.PrepareMoment();
        // Clears any single-room restriction so room choice is open for this moment.
        RoomSelectionManager.Instance.ForceSingleRoomID = string.Empty;
        // A single hat reward in FTU mode, with text from dialogue 1, is forced onto the next
        // exploration; TriggerComplete clears the forced rewards.
        this.rewards = new List<BaseReward>()
        {
            new HatReward(new PlayerReward(PlayerReward.Reward.Hat), hatItem, true)
            {
                Parent = PanelManager.Instance.ScalarParent,
                FtuMode = true,
                FtuText = Translation.Get(dialogueComponents[1].term)
            }
        };
        ExplorationManager.Instance.ForceNextRewards(this.rewards);
        ExplorationManager.Instance.onCatExplorationStart -= CatExplorationStart;
        ExplorationManager.Instance.onCatExplorationStart += CatExplorationStart;
        PanelManager.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;

        MapManager.Instance.ZoomedLocation.FtuMode = true;
        MapPanel.LockAll(false);
        MapPanel.Show();
        // Coroutines run on HouseController because this asset cannot start them itself; the
        // 0.2-second wait is in real time.
        HouseController.Instance.StartCoroutine(Explore(0.2f));
        HouseController.Instance.foundDelegate -= OnFound;
        HouseController.Instance.foundDelegate += OnFound;
    }

    /// <summary>
    /// Both arguments are ignored; any exploration start triggers dialogue 2.
    /// </summary>
    private void CatExplorationStart(CustomKittyAttributes kitty, LocationItem location)
    {
        HouseController.Instance.StartCoroutine(RushExplorationDialogue(0.2f));
    }

    private void OnFound()
    {
        HouseController.Instance.StartCoroutine(DelayedTriggerComplete(0.2f));
    }

    private IEnumerator Explore(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[0], () =>
        {
            MapPanel.ForceZoomedView(location);
        });
    }

    private IEnumerator RushExplorationDialogue(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        DialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents[2], () => { });
    }

    private IEnumerator DelayedTriggerComplete(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        TriggerComplete();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    /// <summary>
    /// Unsubscribes and resets the reward, lure, map-mode and map-panel overrides before
    /// completing, then triggers H2_Found on the current group.
    /// </summary>
    protected override void TriggerComplete()
    {
        HouseController.Instance.foundDelegate -= OnFound;

        ExplorationManager.Instance.ForcedExplorationRewards = null;
        ExplorationManager.Instance.onCatExplorationStart -= CatExplorationStart;

        PanelManager.Instance.GetPanel<LuresPanel>().ReturnToNormal();
        MapManager.Instance.ZoomedLocation.FtuMode = false;
        MapPanel.ReturnToNormal();
        MapPanel.Hide();

        StoryMomentManager.Instance.CompleteMomentOnCurrentGroup(this);
        base.TriggerComplete();
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.H2_Found);
	}

	public override void SetReminder()
	{
    }
}
