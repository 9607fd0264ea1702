/*
 * Daily-rewards step of the main machine: on entering it presents rewards, may open the rewards
 * panel, and moves on to SpecialOfferState when no panel is wanted.
 */
using UnityEngine;
using TorvaRa;

public class DailyRewardsState : State {

    #region Constructurse
    public DailyRewardsState() { }
    #endregion

    public override void Enter() {
        house.PresentDailyRewards();

        if (house.ShowDailyRewardsPanel && !house.IsProcessingAction) {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(DailyRewardsPanel), false);
        }

        // The IsState check skips Exit if the calls above already switched the main machine to
        // another state.
        if (!house.ShowDailyRewardsPanel && house.StateMachine.IsState(typeof(DailyRewardsState))) {
            Exit();
        }
    }

    public override void Exit() {
        house.StateMachine.ChangeState(new SpecialOfferState());
    }
}
