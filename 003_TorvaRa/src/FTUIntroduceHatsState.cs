using TorvaRa;
using UnityEngine;

/// <summary>
/// Used to control the sequence of story moments for Introducing Hats to the player.
/// </summary>
public class FTUIntroduceHatsState : State {
	
	#region Constructurse
	public FTUIntroduceHatsState() { }
	#endregion
	
	#region Private methods

    ///<summary>
    ///  Tries to introduce the Introduce Hats story moment
    /// </summary>
	void TryIntroducingHats() {
		// Requires mystery island to be completed first.
		if (StoryMomentManager.Instance.HasCompletedMysteryIsland &&
			!StoryMomentManager.Instance.ContinueCurrentGroup(true)) {

            StoryMomentManager.Instance.TriggerGroup(StoryMomentManager.MomentGroupTriggers.IntroduceHats, true);
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.H1_Introduction, true);
		}
	}

    #endregion

    #region State methods
    public override void Execute() {
        //If the state is completed, exit
        if (StoryMomentManager.Instance.HasCompletedHatsFtu) {
            Exit();
            return;
        }

        TryIntroducingHats();
    }

    public override void Exit() {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
    #endregion
}
