/*
 * Inventory version of the shared shop panel, adding a rewarded-ad treat button, a kittie count
 * and scroll pagination. OnShow takes a snapshot of the photo count and hooks pagination up to
 * Refresh. OnHide unhooks it, and clears the selected kitty if the panel was opened for hat
 * equipping. Update polls ad availability every frame. A watched ad adds treats to one random
 * treat type, saves them and starts the cooldown again.
 */
using System;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class InventoryPanel : InventoryShopBasePanel {
    /// <summary>
    /// The inventory's category containers, in their order in the panel.
    /// </summary>
    public enum CategoryType {
        Furniture,
        Hats,
        Treats,
        CatCards,
        Keepsakes
    }

    [SerializeField] private WatchVideoCamera watchAdButton;
    [SerializeField] private GameObject kittieCount;
    [SerializeField] private TextMeshProUGUI kittieCountText;
    [SerializeField] private Image speechBubble;
    [SerializeField] private ScrollViewPagination scrollViewPagination;

    public WatchVideoCamera WatchAdButton {
        get { return watchAdButton; }
    }

    public GameObject KittieCount {
        get { return kittieCount; }
    }

    public TextMeshProUGUI KittieCountText {
        get { return kittieCountText; }
    }

    public ScrollViewPagination ScrollViewPagination {
        get { return scrollViewPagination; }
    }

    public int BasePhotoCount { get; set; }
    public bool CanEquipHat { get; set; }

    public void ShowWithCategory(CategoryType category) {
        // The enum value is cast straight to an index into the base panel's containers list, so
        // the two orders must stay aligned.
        ShowWithCategory((int)category);
    }

    public void UpdateWatchButton() {
        if (watchAdButton != null) {
            // Runs after an ad plays: it grants TreatRewardAmount treats and stores the current
            // time, from which the cooldown is measured.
            watchAdButton.SetPlayDelegate(
                delegate {
                    OfferTreats(PlayerDataManager.Instance.Ads.TreatRewardAmount);
                    DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.Now; // reset the timer
                }
            );
        }
    }

    protected override void OnShow() {
        base.OnShow();
        BasePhotoCount = PlayerDataManager.Instance.Inventory.BasePhotoCount;
        // Pagination calls Refresh whenever it needs cells refilled; OnHide removes this hook.
        scrollViewPagination.RefreshCellsDelegate = delegate { Refresh(); };
    }

    protected override void OnHide() {
        scrollViewPagination.RefreshCellsDelegate = null;

        // Callers set CanEquipHat when they open the panel for hat equipping. Only in that case is
        // the selected kitty cleared, and the flag is then reset for the next opening.
        if (CanEquipHat) {
            BetterSingleton<PlayerKitties>.Instance.SelectedKitty = null;
        }

        CanEquipHat = false;
        base.OnHide();
        TreatsManager.Instance.GivingAllTreats = false;

        kittieCount.gameObject.SetActive(false);
    }

    private void Update() {
        // The ad is available only once the free-play or FTU check passes and the treat-panel
        // cooldown has expired since the stored date.
        watchAdButton.CanShowAds = StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() && Utils.Date.HasCooldownExpired(DataController.Instance.lastWatchTreatsPanelAdDate, PlayerDataManager.Instance.Ads.TreatPanelAdWatchCooldown);
        if (watchAdButton.CanShowAds) {
            // While the button is available the stored date is set to DateTime.MinValue; the play
            // delegate later replaces it with DateTime.Now.
            DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.MinValue;
        }
        speechBubble.gameObject.SetActive(watchAdButton.CanShowAds);
        watchAdButton.GetComponent<KittyButton>().Pulsing = watchAdButton.CanShowAds;
    }

    private void OfferTreats(int amount = 0) {
        // An empty treat id grants nothing and leaves the cells as they are.
        string treatId = TreatsManager.Instance.GetRandomItem().TreatId;

        if (string.IsNullOrEmpty(treatId)) {
            return;
        }

        Treat treat = BetterSingleton<PlayerTreats>.Instance.GetTreat(treatId);
        // Example: an amount of 5 on a treat holding 3 gives 8, which is saved at once; the
        // particle storm then starts at the button's screen position.
        if (treat != null) {
            treat.amount += amount;
            BetterSingleton<PlayerTreats>.Instance.SaveTreats();
        }

        if (treat != null) {
            ParticleStorms.Instance.SpawnTreatsStorm(watchAdButton.GetScreenSpace(), ParticleStorms.SmallCount, TreatsManager.Instance.GetTreatWithName(treat.name));
        }
        // Refills the cells so they show the new treat count.
        Refresh();
    }
}
