/*
 * Shows a purchase offer for a special-event kitty that the player does not own yet. ShowWithKitty
 * stores the kitty and hides every badge. It picks the first package that contains the kitty,
 * themes the panel for the current special event, activates the GameObject and turns on that
 * package's badge. Only if the badge exists does it look up the in-app pack and call Show. OnShow
 * then fills the kitty details and pack amounts and pauses kitty spawning, and OnHide clears the
 * badge, leaves the special-offer house state and resumes spawning. The kitty and eventPack fields
 * carry the selection from ShowWithKitty into OnShow, OnBuy and HideIfShowingKitty.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using Utils;

/// <summary>
/// Displays to user when a daily special kitty is spawned
/// </summary>
public class EventCatPanel : Panel
{
    [Header("Kitty details")]
    private KittyItem kitty;
    private ShopItem item;
    [SerializeField]
    private ManagedImage kittyBadge;
    [SerializeField]
    private TextMeshProUGUI kittyName;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private Image[] lightRays;
    [SerializeField]
    [Header("IAP")]
    private TextMeshProUGUI coinsAmount;
    [SerializeField]
    private TextMeshProUGUI gemsAmount;
    [SerializeField]
    private TextMeshProUGUI buyPrice;
    private IAPItem eventPack;
    [SerializeField]
    [Header("Special Event")]
    private TextMeshProUGUI titleBackText;
    [SerializeField]
    private TextMeshProUGUI titleFrontText;
    [SerializeField]
    private Image panelBackground;
    [SerializeField]
    private List<SpecialOfferPackageConfigurer> specialOfferItems;
    [SerializeField]
    private List<ThemeUIGroup> themesUIGroups;

    /// <summary>
    /// Pairs one special offer package with the badge prefab that displays it, so the panel can
    /// find the right badge by kitty.
    /// </summary>
    [Serializable]
    public class SpecialOfferPackageConfigurer
    {
        [SerializeField]
        private SpecialOfferPackage specialOfferPackage;
        [SerializeField]
        private EventCatPanelPackageDisplayer badgePrefab;

        public SpecialOfferPackage SpecialOfferPackage { get { return specialOfferPackage; } }
        public EventCatPanelPackageDisplayer BadgePrefab { get { return badgePrefab; } }

        public bool ContainsKitty(KittyItem kitty)
        {
            return specialOfferPackage.ContainsKitty(kitty);
        }

        /// <summary>
        /// Configure the badge prefab with the special offer 
        /// </summary>
        public bool Show(bool show)
        {
            // Returns false when no badge prefab is assigned; ShowWithKitty treats that as no
            // match and deactivates the panel again.
            if (badgePrefab == null) { return false; }

            badgePrefab.Show(show);

            if (show)
            {
                // Configure starts a coroutine on the badge, which needs an active object, so the
                // badge is shown before it is configured.
                badgePrefab.Configure(specialOfferPackage.KittyItems, specialOfferPackage.ShopItems, specialOfferPackage.ShopHatItems);
            }

            return true;
        }
    }

    /// <summary>
    /// Creates an empty list when nothing was serialized, so the loop and lookup below never
    /// iterate a null list.
    /// </summary>
    private List<SpecialOfferPackageConfigurer> SpecialOfferItems
    {
        get
        {
            if (specialOfferItems == null)
            {
                specialOfferItems = new List<SpecialOfferPackageConfigurer>();
            }
            return specialOfferItems;
        }
    }

    /// <summary>
    /// Returns the first configurer in list order whose package contains the kitty, or null; if two
    /// packages hold the same kitty, the earlier one wins.
    /// </summary>
    private SpecialOfferPackageConfigurer FindSpecialOfferPackage(KittyItem kitty)
    {
        return SpecialOfferItems.FirstOrDefault<SpecialOfferPackageConfigurer>((SpecialOfferPackageConfigurer x) => { return x.ContainsKitty(kitty); });
    }

    private List<ThemeUIGroup> ThemesUIGroups
    {
        get
        {
            if (themesUIGroups == null)
            {
                themesUIGroups = new List<ThemeUIGroup>();
            }
            return themesUIGroups;
        }
    }

    public bool ShowWithKitty(KittyItem kitty) 
    {
        this.kitty = kitty;
        // Rejects a null kitty and any kitty whose catId the player already owns; the kitty field
        // is already assigned by this point.
        if (kitty == null || BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(this.kitty.Attributes.catId))
        {
            return false;
        }

        this.description.text = string.Empty;
        this.kitty = kitty;

        //hide all the badges
        foreach (SpecialOfferPackageConfigurer spo in SpecialOfferItems) 
        {
            // Every badge is hidden first so that only the matching one is visible afterwards.
            spo.Show(false);
        }
        bool showBadge = false;
        SpecialOfferPackageConfigurer specialOfferPackage = FindSpecialOfferPackage(kitty);
        if (specialOfferPackage == null) 
        {
            // No package holds this kitty, so the method returns before theming or activating
            // anything.
            return false;
        }

        // If there is no current special event, UpdateThemeUI skips the title text and passes null
        // to the theme helpers.
        UpdateThemeUI(SpecialEventManager.CurrentSpecialEvent);

        //activate the panel so the badges initialize
        gameObject.SetActive(true);
        //configure the proper badge with the kitty info 
        showBadge = specialOfferPackage.Show(true);
      
        //if we had a match show the panel
        if (showBadge) 
        {
            // The pack is looked up by the kitty's object name; OnShow fills the amounts and price
            // only when this is not null.
            this.eventPack = PurchaseManager.Instance.GetSpecialPackForKitty(kitty.name);
            
            Show();
            // Stores the moment this offer was displayed in persistent data.
            DataController.Instance.SpecialEventOfferPanelLastCheckDate.Value = DateTime.Now;
        }
        else 
        {
            //otherwise hide the panel again
            gameObject.SetActive(false);
        }

        return showBadge;
    }

    protected override void OnShow()
    {
        base.OnShow();
        // Spawning stays paused while the offer is open; OnHide resumes it.
        KittySpawner.Instance.PauseSpawnTimer();

        UpdateKittyDetails();

        //update IAP panel
        if (this.eventPack != null)
        {
            // "n0" gives thousands separators and no decimals, e.g. 12500 becomes "12,500" under
            // an English culture.
            coinsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetCoinsFromSpecialPack(this.eventPack.friendlyID).ToString("n0"));
            gemsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetGemsFromSpecialPack(this.eventPack.friendlyID).ToString("n0"));
            this.buyPrice.text = MKIAPManager.GetPriceForItem(this.eventPack.friendlyID, false);
        }

        if (this.kitty != null)
        {
            // The event name uses the lowercased kitty name, e.g. a kitty object named "Luna"
            // reports "special_offer_luna_shown".
            MKAnalytics.ReportKittyEvent(string.Format("special_offer_{0}_shown", this.kitty.name.ToLower()));
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
        ClearItems();
        // Leaves the special-offer house state only if it is the current state, so closing the
        // panel lets the house flow move on.
        if (HouseController.Instance.StateMachine.IsState(typeof(SpecialOfferState))) 
        {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
        KittySpawner.Instance.ResumeSpawnTimer();
    }

    private void Update()
    {
        // rotate the light rays
        foreach (var image in lightRays)
        {
            if (image != null)
            {
                // Turns each ray 50 degrees per second clockwise; unscaledDeltaTime keeps it
                // moving even when Time.timeScale is 0.
                image.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
            }
        }
    }

    private void UpdateKittyDetails()
    {
        if (kitty == null)
        {
            // Without a kitty there is nothing to show, so the panel closes itself.
            this.Hide();
            return;
        }
        
        var attributes = kitty.Attributes;
        if (attributes != null)
        {
            // The badge sprite comes from the kitty's rarity, not from the kitty itself.
            kittyBadge.SetSprite(attributes.rarity.GetParameterWrapper());
            description.text = string.Format(Translation.Get("Panels/SpecialCatPanel/Description"), kitty.PopupDescription);
        }
    }

    private void ClearItems()
    {
        if (kittyBadge != null)
        {
            kittyBadge.SetSpriteAsTransparent();            
        }
    }

    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", SoundLibraries.Sounds, false, 1f, -1f);
        // Used as the purchase callback; the item argument is ignored, and a sound is played and
        // the HUD's event deal banner is marked expired.
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().EventDealBanner.OfferExpired();
    }

    public void OnBuy()
    {
        // The candy store panel is closed before the purchase starts.
        Singleton<PanelManager>.Instance.GetPanel<CandyStorePanel>().Hide();
        MKIAPManager.PurchaseItem(eventPack.friendlyID, PlayCoinSound, null, string.Empty, false);
    }
    public void HideIfShowingKitty(KittyItem kitty)
    {
        // Reference comparison: the panel hides only when this exact KittyItem is the one on
        // display.
        if (this.kitty == kitty)
        {
            this.Hide();
        }
    }

    #region Theming

    private void UpdateThemeUI(SpecialEvent specialEvent) 
    {
        //using the title text from the special event in case we hide the objective cell prefab
        if (specialEvent != null) 
        {
            // The title key contains the event name, e.g. an event named "Winter" reads
            // "SpecialEvents/Winter/SpecialOfferPanel/Title".
            SetTitle(Translation.Get("SpecialEvents/{0}/SpecialOfferPanel/Title", specialEvent.name));                
        }

        SpecialEventTheme.SetImageMaterial(this.panelBackground, specialEvent);
        ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
    }

    private void SetTitle(string text) 
    {
        // Both title texts need to exist, and an empty translation leaves the previous title in
        // place.
        if (string.IsNullOrEmpty(text) || titleBackText == null || titleFrontText == null) 
        {
            return;
        }
        titleBackText.text = text;
        titleFrontText.text = text;
    }
    #endregion
}
