/*
 * Story moment that plays a sequence of pictures with an optional caption taken from the first
 * term. On completion it can gift starting coins and gems and apply hardware rewards before the
 * base completion steps run.
 */
using UnityEngine;
using TorvaRa;

[CreateAssetMenuAttribute(fileName = "New Moment Picture.asset", menuName = "KittyKeeper/StoryMoments/MomentPicture")]
public class StoryMomentPicture : StoryMoment {

    [SerializeField]
    PicturePanel.PictureData[] pictureSequence;

    [SerializeField]
    bool autoCycle;

    [SerializeField]
    private bool giftStartingCoinsAndGems;

    [SerializeField]
    private HardwareReward[] hardwareRewards;

    //overridden, don't need a "wait on..." message
    public override void SetReminder() {
       
    }

    //accessor for reminder text
    public string Caption {
        // Reads terms[0] through DefaultReminderText, so it is null when terms is empty, and then
        // no caption is shown.
        get { return DefaultReminderText; }
    }

    public override bool IsUIMoment() { return true; }

    #region Interface Methods

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        MKLog.Log("Trigger picture moment: " + this.name);

        PicturePanel picturePanel = PanelManager.Instance.GetPanel<PicturePanel>();
        if (picturePanel != null)
        {
            // With autoCycle, the sequence is handed to the panel to advance by itself.
            // TriggerComplete is the callback that runs when the picture panel finishes.
            picturePanel.ShowPicture(pictureSequence, TriggerComplete, autoCycle);
            if (!string.IsNullOrEmpty(Caption)) {
                picturePanel.ShowCaption(Caption);
            }
        }
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Rewards are granted before base.TriggerComplete, so they are applied before the moment is
    /// reported complete and its locks are released.
    /// </summary>
    protected override void TriggerComplete()
    {
        PlayerCurrency playerCurrency = BetterSingleton<PlayerCurrency>.Instance;

        if (giftStartingCoinsAndGems) {
            // Both grants use the amounts held in PlayerDataManager's currency data and record
            // them as the Soft currency type with the same source tag.
            playerCurrency.AddCoins(PlayerDataManager.Instance.Currency.Coins, PlayerCurrency.CurrencyTypes.Soft, "FTU_GiftBox");
            playerCurrency.AddGems(PlayerDataManager.Instance.Currency.Gems, PlayerCurrency.CurrencyTypes.Soft, "FTU_GiftBox");
        }

        foreach (HardwareReward hardwareReward in hardwareRewards) {
            hardwareReward.ApplyReward();
        }

        base.TriggerComplete();
    }
    #endregion
}
