/*
 * Passive-rewards step of the main machine. Enter decides whether passive rewards can be
 * presented. The first Execute then runs the collection-date check unless lockdown blocks it.
 * Later updates wait until collection is no longer in progress and then move on to
 * DailyRewardsState.
 */
using System;
using TorvaRa;
using TorvaRaCore;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// This class manages the process of presenting the player with passive rewards.
/// </summary>
public class PassiveRewardsState : State {

    #region Constructurse
    public PassiveRewardsState() { }
    #endregion

    #region State Methods
    public override void Enter() {
        // With no house, the flag is left as it was.
        if (house != null) {
            house.ShowPassiveRewards = PassiveRewardsManager.Instance != null &&
                PassiveRewardsManager.Instance.CanPresentPassiveRewards();
        }
    }

    public override void Execute() {
        if (house.ShowPassiveRewards) {
            if (!LockdownManager.Instance.LockPassiveRewards) {
                PassiveRewardsManager.Instance.CheckPassiveRewardsCollectionDate();
            }
            // Clearing the flag makes the collection check run only once; later updates fall to
            // the branch that waits for collection to end.
            house.ShowPassiveRewards = false;
        } else if (!house.IsCollectingPassiveRewards && house.StateMachine.IsState(typeof(PassiveRewardsState))) {
            Exit();
        }
    }

    public override void Exit() {
        // Passive rewards lead into the daily rewards step.
        house.StateMachine.ChangeState(new DailyRewardsState());
    }
    #endregion
    
}
