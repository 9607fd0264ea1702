/*
 * Applies pending rewards one at a time from the front of the house's pending list and waits
 * between items for the list count to change. It hands the main machine to IAPSpecialsState when
 * nothing is pending or an item cannot be applied. ProcessReward routes each item by reward type
 * to one helper per kind. Each helper fetches the typed reward from the item and applies it, or
 * returns false when that reward is missing.
 */
using TorvaRa;

public class ProcessPendingRewardsState : State {
    int itemsToProcess = 0;

    #region Constructurse
    public ProcessPendingRewardsState() { }
    #endregion

    #region Properties
    bool NoPendingItemsAvailable {
        get {
            // A missing pending manager counts the same as an empty list.
            return house.PendingManager == null || (house.PendingManager.PendingItems != null &&
                    house.PendingManager.PendingItems.Count == 0);
        }
    }
    #endregion
    
    #region State methods
    public override void Enter() {
        if (NoPendingItemsAvailable) {
            Exit();
        }
        // -1 never equals a list count, so the first Execute always processes the front item.
        itemsToProcess = -1;
    }

    public override void Execute() {
        if (NoPendingItemsAvailable) {
            Exit();
            return;
        }
        
        // Return so we don't process further until the item count updates
        if (itemsToProcess == house.PendingManager.PendingItems.Count) {
            // With nothing changed since the last pass, this frame does nothing.
            return;
        }
        // Recorded before processing; a null item or a reward that fails to apply ends the state
        // instead of waiting for the count to change.
        itemsToProcess = house.PendingManager.PendingItems.Count;

        // Each pass takes the front item. With 3 items, the pass records 3 and applies item 0,
        // then later passes return early until the count is no longer 3.
        PendingItem pendingItem = house.PendingManager.PendingItems[0];
        if (pendingItem == null) {
            Exit();
            return;
        }
        // A reward that cannot be applied ends the state rather than retrying it.
        if (!ProcessReward(pendingItem)) {
            Exit();
        }
    }

    bool ProcessReward(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        // Coins, gems, XP and candy share one helper that switches again to pick the typed getter.
        switch (pendingItem.rewardType) {
            case PlayerReward.Reward.Coins:
            case PlayerReward.Reward.Gems:
            case PlayerReward.Reward.XP:
            case PlayerReward.Reward.Candy:
                return ProcessCurrency(pendingItem);
            case PlayerReward.Reward.Hardware:
                return ProcessHardware(pendingItem);
            case PlayerReward.Reward.Cat:
                return ProcessKittyReward(pendingItem);
            case PlayerReward.Reward.Furniture:
                return ProcessFurnitureReward(pendingItem);
            case PlayerReward.Reward.Hat:
                return ProcessHatReward(pendingItem);
            case PlayerReward.Reward.Treat:
                return ProcessTreatReward(pendingItem);
        }
        // Any reward type not listed returns false, which makes Execute exit.
        return false;
    }

    bool ProcessCurrency(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        switch (pendingItem.rewardType) {
            case PlayerReward.Reward.Coins:
                CoinReward coinReward = pendingItem.GetCoinReward();
                if (coinReward == null) {
                    return false;
                }
                coinReward.ApplyReward();
                break;
            case PlayerReward.Reward.Gems:
                GemReward gemReward = pendingItem.GetGemReward();
                if (gemReward == null) {
                    return false;
                }
                gemReward.ApplyReward();
                break;
            case PlayerReward.Reward.XP:
                XPReward xpReward = pendingItem.GetXPReward();
                if (xpReward == null) {
                    return false;
                }
                xpReward.ApplyReward();
                break;
            case PlayerReward.Reward.Candy:
                CandyReward candyReward = pendingItem.GetCandyReward();
                if (candyReward == null) {
                    return false;
                }
                candyReward.ApplyReward();
                break;
            // Non-currency types reach this default only when the helper is called directly.
            default:
                return false;
        }

        return true;
    }

    /// <summary>
    /// The hardware, cat, furniture, hat and treat helpers all follow one pattern: a null item or a
    /// null typed reward returns false; otherwise the reward is applied and true is returned.
    /// </summary>
    bool ProcessHardware(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        HardwareReward hardwareReward = pendingItem.GetHardwareReward();
        if (hardwareReward == null) {
            return false;
        }
        hardwareReward.ApplyReward();
        return true;
    }

    bool ProcessKittyReward(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        CatReward catReward = pendingItem.GetCatReward();
        if (catReward == null) {
            return false;
        }

        catReward.ApplyReward();
        return true;
    }

    bool ProcessFurnitureReward(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        FurnitureReward furnitureReward = pendingItem.GetFurnitureReward();
        if (furnitureReward == null) {
            return false;
        }

        furnitureReward.ApplyReward();
        return true;
    }

    bool ProcessHatReward(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        HatReward hatReward = pendingItem.GetHatReward();
        if (hatReward == null) {
            return false;
        }

        hatReward.ApplyReward();
        return true;
    }

    bool ProcessTreatReward(PendingItem pendingItem) {
        if (pendingItem == null) {
            return false;
        }

        TreatReward treatReward = pendingItem.GetTreatReward();
        if (treatReward == null) {
            return false;
        }

        treatReward.ApplyReward();
        return true;
    }                 

    public override void Exit() {
        // Pending rewards lead into the IAP specials step.
        house.StateMachine.ChangeState(new IAPSpecialsState());
    }
    #endregion
}
