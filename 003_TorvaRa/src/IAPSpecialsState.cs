/*
 * Shows the specials info panel when an XP doubler offer is available. It returns the main machine
 * to GameState once that panel is no longer the active one, or straight from Enter when there is
 * no offer.
 */
using UnityEngine;
using TorvaRa;

public class IAPSpecialsState : State {

    public IAPSpecialsState() { }

    public override void Enter() {
        if (ShopCurrencyPanel.CanShowXPDoublerOffer()) {
            Singleton<PanelManager>.Instance.ShowPanel(typeof(SpecialsInfoPanel), false);
        } else {
            Exit();
        }
    }

    public override void Execute() {
        var panel = Singleton<PanelManager>.Instance.GetActivePanel();
        var specialsInfoPanel = panel as SpecialsInfoPanel; 

        // The IsState guard keeps Exit from running again after the machine has already moved on.
        if (specialsInfoPanel == null  && house.StateMachine.IsState(typeof(IAPSpecialsState))) {
            Exit();
        }
    }

    public override void Exit () {
        house.StateMachine.ChangeState(new GameState());
    }
}
