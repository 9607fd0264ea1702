using UnityEngine;
using System.Collections;
using TorvaRa;

/// <summary>
/// Used to control the sequence of story moments for the mystery island
/// </summary>
public class FTUMysteryIslandState : State {

	RoomManager ftuRoom;
	bool isTriggerPending;

	public FTUMysteryIslandState() { }

    #region Public properties
    bool IsStoryMomentAvailable {
        get {
            // Moments are held off while the room selector is open. Throws if the panel is
            // missing.
            return !PanelManager.Instance.GetPanel<RoomSelectorPanel>().gameObject.activeInHierarchy;
        }
    }
    #endregion
    
    #region Private coroutines
    /// <summary>
    /// Coroutine to trigger the Mystery Island Story Moment
    /// </summary>
    IEnumerator TriggerMysteryIslandGroup(float delay = 0.5f) {
        // Realtime wait, so it is unaffected by timeScale.
        yield return new WaitForSecondsRealtime(delay);
        StoryMomentManager.Instance.TriggerGroup(StoryMomentManager.MomentGroupTriggers.MysteryIsland, true);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI1_Introduction, true);
        isTriggerPending = false;
    }
    #endregion

    #region Public methods
    public void TryIntroducingMysteryIsland() {
        if (!isTriggerPending &&
            StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() &&
            BetterSingleton<PlayerLevel>.Instance.LevelUpPanelShown &&
            IsStoryMomentAvailable &&
            BetterSingleton<PlayerLevel>.Instance.Level >= PlayerDataManager.Instance.FTU.LevelToShowMysteryIslandStoryMoment &&
            !StoryMomentManager.Instance.ContinueCurrentGroup(true)) {

            //Add delay so that the island icon appears before the HUD moment content
            isTriggerPending = true;
            house.StartCoroutine(TriggerMysteryIslandGroup(0.5f));
        }
    }
    #endregion


    #region State methods
    public override void Enter() {
        //Save a reference to the story moments room
        ftuRoom = house.GetRoom(house.TerracedGardenFY02Identifier);
    }

    public override void Execute() {
        //If the state is completed, exit
        if (StoryMomentManager.Instance.HasCompletedMysteryIsland) {
            Exit();
            return;
        }

        //Try to trigger the mystery island group when it is the current anytime group
        if (MKPlayerPrefs.GetString("Story_Moment_Current_AnyTime_Group", string.Empty) == "MysteryIsland") {
            TryIntroducingMysteryIsland();   
        }

        //Check if any map regions should be unlocked
        HUDPanel hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
        if (hudPanel != null) {
            // Called every frame while this state is active.
            hudPanel.MapRegionUnlocked(true);
        }
    }

    public override void Exit() {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
    #endregion
}
