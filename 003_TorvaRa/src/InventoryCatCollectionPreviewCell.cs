/*
 * Drives the preview cell of the cat collection inventory. ConfigurePreviewCellForCatCollection
 * stores the cat's attributes. It then decides, from player data and several managers, whether to
 * show the info button, the XP badge, the bonus view and the quest info. ClearPreviewCell hides
 * every preview part, including the level progress bar that belongs to the collection panel.
 * IsPurchasable and OnInfoSelected read the stored attributes, so the configure call has to come
 * before them.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using TorvaRa;
using System.Linq;
using Utils;

public class InventoryCatCollectionPreviewCell : InventoryShopPanelPreviewCell {

	[Header("Cat Collection Preview")]
    [SerializeField] private Image xpImage;
    [SerializeField] private TMPro.TextMeshProUGUI xpPercentText;
    /// <summary>
    /// Shown when the cat is owned or purchasable; its press lands in OnInfoSelected.
    /// </summary>
    [SerializeField] private KittyButton infoButton;
    
    [Header("Cat Collection Buff Preview")]
    [SerializeField] private InventoryCatCollectionBonusView buffView;
    /// <summary>
    /// Shown with the label "On Quest" while the cat is on a visiting quest.
    /// </summary>
    [SerializeField] private QuestInfo questInfo;

    /// <summary>
    /// Last cat passed to ConfigurePreviewCellForCatCollection; it stays null until then, and while
    /// it is null OnInfoSelected does nothing.
    /// </summary>
    private CustomKittyAttributes attributes;


    /// <summary>
    /// Optional references are null-checked here, but infoButton, mainButton and previewTitle are
    /// used directly, so they must be assigned.
    /// </summary>
    public void ClearPreviewCell() {
        infoButton.gameObject.SetActive(false);
        mainButton.gameObject.SetActive(false);
        SetItemImageEnabled(false);
        previewTitle.gameObject.SetActive(false);

        if (infoText != null) {
            infoText.gameObject.SetActive(false);
        }

        if (buffView != null) {
            buffView.gameObject.SetActive(false);
        }

        if (xpImage != null) {
            xpImage.gameObject.SetActive(false);
        }

        if (xpPercentText != null) {
            xpPercentText.gameObject.SetActive(false);
        }

        // The level progress bar lives on the collection panel rather than this cell, so it is
        // looked up through PanelManager.
        InventoryCatCollectionPanel panel = PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>();

        if (panel != null && panel.LevelProgress != null) {
            panel.LevelProgress.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Common cats count as not purchasable whatever their item data says; for other rarities a
    /// missing KittyItem also gives false, otherwise its Purchasable flag decides.
    /// </summary>
    private bool IsPurchasable() {
        if (attributes == null) return false;
        if (attributes.rarity == KittyController.Rarity.Common) return false;        
        KittyItem item = KittyManager.Instance.GetKittyItem(attributes.catId);
        if (item == null) return false;
        return item.Purchasable;
    }

    public void ConfigurePreviewCellForCatCollection(CustomKittyAttributes attributes, bool show = false) {
        // Stored before the null check, so a call with null clears the remembered cat.
        this.attributes = attributes;
		if (attributes == null)  return;
        
        // The info button counts a cat as unlocked when it is owned or can be bought.
        bool isUnlocked = BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(attributes.catId) || IsPurchasable();
        infoButton.gameObject.SetActive(isUnlocked);
        // show gates both the XP badge and the bonus view; quest info ignores it.
        ShowXPBonus(attributes, show);
        ShowBonusEffects(attributes, show);

        if (BetterSingleton<PlayerKitties>.Instance.KittiesOnVisitingQuests.Contains(attributes)) {
            if (questInfo != null) questInfo.Configure(attributes, "On Quest");
            ShowGiveawayTimer();
        }
        else {
            ShowGiveawayTimer(false);
        }
    }

    /// <summary>
    /// Toggles only the quest info object.
    /// </summary>
    private void ShowGiveawayTimer(bool show = true) {
        if (questInfo != null) questInfo.gameObject.SetActive(show);
    }

    private void ShowXPBonus(CustomKittyAttributes attributes, bool show = false) {
        if (!show || attributes == null) {
            xpImage.gameObject.SetActive(false);
            return;
        }
        
        // Example: a base XP of 150 passes the check below and shows "150%"; a base XP of 100 or
        // less hides the image.
        int baseXP = BetterSingleton<PlayerKitties>.Instance.CalculateBaseXP(attributes);
        if (baseXP <= 100) {
            xpImage.gameObject.SetActive(false);
            return;
        }
        
        xpImage.gameObject.SetActive(true);
        xpPercentText.gameObject.SetActive(true);
        xpPercentText.text = string.Format("{0}%", baseXP);
    }

    /// <summary>
    /// The bonus view appears only when show is true, the cat has a hat or treat or could wear one,
    /// and LoadBonuses actually produced cells.
    /// </summary>
    private void ShowBonusEffects(CustomKittyAttributes attributes, bool show = false) {
        if (buffView == null) {
            return;
        }
        
        if (attributes == null) {
            buffView.gameObject.SetActive(false);
            return;
        }
        
        if (!show || !HasBonus(attributes)) {
            buffView.gameObject.SetActive(false);
            return;
        }
        
        buffView.LoadBonuses(attributes);
        buffView.gameObject.SetActive(buffView.HasBonusCells);
    }

    /// <summary>
    /// A hat can be offered only after the hats story moment is complete, and only to a placed cat
    /// without a hat that HatManager accepts.
    /// </summary>
    private bool CanEquipHat(CustomKittyAttributes kitty) {
        if (kitty == null) return false;
        if (!StoryMomentManager.Instance.HasCompletedHatsFtu) return false;
        return kitty.placed && !kitty.HasHat && HatManager.CanWearHat(kitty);
    }

    private bool HasBonus(CustomKittyAttributes attributes) {
        if (attributes == null) return false;
        return attributes.HasHat || attributes.HasTreat || CanEquipHat(attributes);
    }

    /// <summary>
    /// Opens the profile for the stored cat; nothing happens when no cat is configured or the
    /// ProfilePanel is not found.
    /// </summary>
    public void OnInfoSelected() {
        if (attributes == null) return;
        
        var panel = Singleton<PanelManager>.Instance.GetPanel<ProfilePanel>();
        
        if (panel != null) {
            panel.ConfigureKitty(attributes);
        }
    }
}
