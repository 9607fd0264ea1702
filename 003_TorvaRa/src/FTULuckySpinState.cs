using TorvaRa;
using UnityEngine;

/// <summary>
/// FTU lucky spin state.
/// </summary>
public class FTULuckySpinState : State {
	
	#region Constructurse
	public FTULuckySpinState() { }
	#endregion

	#region State methods
	/// <summary>
	/// Called every update while the state is active
	/// </summary>
	public override void Execute() {
		//If the state is completed, exit
		if (StoryMomentManager.Instance.HasCompletedLuckySpin) {
			Exit();
			return;
		}

	}

	public override void Exit() {
		house.FtuStateMachine.ChangeState(new FTUWaitingState());
	}
	#endregion
}
