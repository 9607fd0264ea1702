/*
 * Pause between first-time-use steps: once at least 0.1 s of unscaled time has passed and the
 * house is not processing, Exit picks the first unfinished FTU sequence and hands it to the FTU
 * machine. When every sequence is done, it hands over FTUCompletedState instead. Each chosen
 * sequence state returns here when it finishes, so the FTU machine keeps cycling through this
 * state until all are complete.
 */
using UnityEngine;
using TorvaRa;

public class FTUWaitingState : State {
    float time;

    public FTUWaitingState() { }

    public override void Enter() {
        time = 0f;
    }

    public override void Execute() {
        if (time >= 0.1f && !house.IsProcessing(true)) {
            Exit();
            time = 0f;
        } else {
            // Unscaled delta time keeps the wait advancing even while the time scale is zero.
            time += Time.unscaledDeltaTime;
        }
    }

    public override void Exit() {

        // Branch order sets the priority: kitty adventures (skipped when disabled), room
        // renovation, mystery island, hats, then lucky spin.
        if (StoryMomentManager.Instance.HasCompletedKittyAdventures == false && !KittyAdventuresManager.IsKittyAdventuresDisabled) {
            house.FtuStateMachine.ChangeState(new FTUKittyAdventuresState());
        } else if (!StoryMomentManager.Instance.HasCompletedRoomRenovation) {
            house.FtuStateMachine.ChangeState(new FTURoomRenovationState());
        } else if (!StoryMomentManager.Instance.HasCompletedMysteryIsland) {
            house.FtuStateMachine.ChangeState(new FTUMysteryIslandState());
        } else if (!StoryMomentManager.Instance.HasCompletedHatsFtu) {
            house.FtuStateMachine.ChangeState(new FTUIntroduceHatsState());
        
        } else if (!StoryMomentManager.Instance.HasCompletedLuckySpin) {
            house.FtuStateMachine.ChangeState(new FTULuckySpinState());
            
        } else {
            house.FtuStateMachine.ChangeState(new FTUCompletedState());
        }
    }
}
