using TorvaRa;
using UnityEngine;

/// <summary>
/// Used to control the sequence of story moments for Room Renovations
/// </summary>
public class FTURoomRenovationState : State {
	
	#region Private variables
	RoomManager ftuRoom;
	#endregion
	
	#region Constructurse
	public FTURoomRenovationState() { }
	#endregion
	
	#region Private methods
	
	///<summary>
	/// Tries to introduce the room renovation story moment
	/// </summary>
	void TryIntroducingRoomRenovation() {

        if (StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() &&
            BetterSingleton<PlayerLevel>.Instance.LevelUpPanelShown &&
            BetterSingleton<PlayerLevel>.Instance.Level >= PlayerDataManager.Instance.FTU.LevelToShowRoomRenovationStoryMoment &&
            !StoryMomentManager.Instance.ContinueCurrentGroup(true)) {
        
            //Trigger the room renovation story group
            StoryMomentManager.Instance.StartRoomRenovationGroup();
        }
    }   
    #endregion

    #region State methods
    /// <summary>
    /// Called when the state is entered
    /// </summary>
    public override void Enter() {
        //Save a reference to the story moments room
        ftuRoom = house.GetRoom(house.TerracedGardenFY02Identifier);
        
        // Throws if the room is not found. Already renovated means the introduction is marked done
        // and skipped.
        if (ftuRoom.IsRenovated) {
            // Persisted directly so the completion check holds on later visits.
            MKPlayerPrefs.SetBool("Completed_Moment_Groups_RoomRenovation", true);
            
            //Check the room renovation reference is updated
            StoryMomentManager.Instance.CheckRoomRenovationReference();
            Exit();
        }
    }

    public override void Execute() {
        //If the state is completed, exit
        if (StoryMomentManager.Instance.HasCompletedRoomRenovation) {
            Exit();
            return;
        }

        TryIntroducingRoomRenovation();
    }

    public override void Exit() {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
    #endregion
}
