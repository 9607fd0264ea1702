/*
 * Special-offer step of the main machine. Enter may trigger up to three offer checks (Kitty
 * Tipple, event cat, Kola), each gated by house flags and by no action being processed. Execute
 * moves on to ProcessPendingRewardsState once no SpecialCatPanel is active.
 */
using System;
using UnityEngine;
using TorvaRa;

public class SpecialOfferState : State {

    public SpecialOfferState() { }

    /// <summary>
    /// Checks whether we can show the special offer 
    /// </summary>
    private bool CanShowKola() {        
        bool hasShownKola = DataController.Instance.HasShownSpecialCatTippleOffer;        
        // The elapsed time is measured from the Tipple offer's target date, not from the current
        // time of any Kola offer.
        TimeSpan timeSinceSpecialCatTippleOffer = DateTime.Now - DataController.Instance.SpecialCatTippleOfferTargetDate;
                
        if (!hasShownKola) {
            // Kola becomes eligible once the Tipple offer has been shown, or its target date is
            // set and enough hours have passed. With a duration of 48 and a target 50 hours ago,
            // the value is true. The MinValue test keeps an unset date, whose huge elapsed span
            // would otherwise pass, from counting.
            hasShownKola =  timeSinceSpecialCatTippleOffer.TotalHours >= PlayerDataManager.Instance.IAP.SpecialTippleOfferDuration && 
                DataController.Instance.SpecialCatTippleOfferTargetDate > DateTime.MinValue;
        }

        if (hasShownKola) {
            // Persisting true lets later calls skip the time test.
            DataController.Instance.HasShownSpecialCatTippleOffer.Value = true;
        }

        // Even when eligible, the house's Kola flag must also be set.
        return house.ShowSpecialKolaDealPanel && hasShownKola;
    }

    public override void Enter() {
        //Kitty Tipple IAP
        if (house.ShowSpecialDealPanel && !house.IsProcessingAction) {
            house.CheckSpecialCatTippleOffer();
        }

        //Special Event IAP
        if (house.ShowEventDealPanel) {
            SpecialEvent currentEvent = SpecialEventManager.CurrentSpecialEvent;
            // The event offer needs a started current event with an IAP item that has not already
            // been bought.
            if (currentEvent != null && currentEvent.IsStarted() && currentEvent.SpecialOfferIAP != null && 
                !MKIAPManager.HasPurchasedItem(currentEvent.SpecialOfferIAP.friendlyID) && !house.IsProcessingAction) {
                house.CheckEventCatOffer();
            }
        }

        //IAP Special Cat Kola
        if (CanShowKola() && !house.IsProcessingAction) {
            house.CheckSpecialCatKolaOffer();
        }        
    }

    public override void Execute() {
        var panel = Singleton<PanelManager>.Instance.GetActivePanel();
        var specialCatPanel = panel as SpecialCatPanel;  

        // Wait until the player closes the special cat panel to trigger the next action.
        if (specialCatPanel == null  && house.StateMachine.IsState(typeof(SpecialOfferState))) {
            Exit();
        }
    }

    public override void Exit() {
        // Special offers lead into processing pending rewards.
        house.StateMachine.ChangeState(new ProcessPendingRewardsState());
    }
}
