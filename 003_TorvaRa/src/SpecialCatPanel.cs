/*
 * Presents a limited offer for a cat the player does not own, with its art, rarity badge,
 * description, and the coins, gems and price of the matching special pack. ShowWithKitty sets the
 * cat and the pack before showing, because OnShow reads both. While the panel is open, the kitty
 * spawn timer is paused and the light rays spin. On hide, the timer resumes and any active special
 * offer state is exited.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using Ralleno.Framework20;
using TMPro;

public class SpecialCatPanel : Panel
{
    [Header("Kitty details")]
    KittyItem kitty = null;

    [SerializeField]
    private ManagedImage kittyImage;

    [SerializeField]
    private ManagedImage kittyBadge;

    [SerializeField]
    private TextMeshProUGUI kittyName;

    [SerializeField]
    private TextMeshProUGUI description;
    
    [SerializeField]
    private Image[] lightRays;

    [Header("IAP")]

    [SerializeField]
    private TextMeshProUGUI coinsAmount;

    [SerializeField]
    private TextMeshProUGUI gemsAmount;
    
    [SerializeField]
    private TextMeshProUGUI buyPrice;

    private IAPItem specialPack;
    
    /// <summary>
    /// Returns false without showing when the player already owns the cat; otherwise it shows the
    /// panel and returns true.
    /// </summary>
    public bool ShowWithKitty(KittyItem kitty)
    {
        if (BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.Attributes.catId))
        {
            return false;
        }

        description.text = string.Empty;

        // Now let's show
        this.kitty = kitty;
        // Must be set before Show, since OnShow reads it; when it is null, the price labels are
        // left as they were.
        specialPack = PurchaseManager.Instance.GetSpecialPackForKitty(kitty.name);
        Show();

        // Save the moment we last showed it.
        DataController.Instance.SpecialOfferPanelLastCheckDate.Value = System.DateTime.Now;

        return true;
    }

	protected override void OnShow()
	{
		base.OnShow();

        KittySpawner.Instance.PauseSpawnTimer();
        
        UpdateKittyDetails();

        if (specialPack != null)
        {
            // "n0" formats with group separators and no decimals, so 12500 becomes "12,500" in an
            // English culture.
            coinsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetCoinsFromSpecialPack(specialPack.friendlyID).ToString("n0"));

            gemsAmount.text = string.Format("{0}", PurchaseManager.Instance.GetGemsFromSpecialPack(specialPack.friendlyID).ToString("n0"));

            buyPrice.text = MKIAPManager.GetPriceForItem(specialPack.friendlyID, false);
        }

        // The event name is built from the lowercased cat name, so "Tiger" gives
        // "special_offer_tiger_shown".
        MKAnalytics.ReportKittyEvent( "special_offer_" + kitty.name.ToLower() + "_shown", null );
    }

	protected override void OnHide()
	{
		base.OnHide();

        ClearItems();

        if (HouseController.Instance.StateMachine.IsState(typeof(SpecialOfferState)))
        {
            // Closing the panel also ends the special offer state when it is the current one.
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }
        KittySpawner.Instance.ResumeSpawnTimer();
    }
    
    private void Update()
    {
        foreach( Image lightRay in lightRays )
        {
            if ( lightRay != null )
            {
                // Unscaled time keeps the rays turning at 50 degrees per second even when the
                // game's time scale is zero.
                lightRay.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
            }
        }
    }

    private void UpdateKittyDetails()
    {
        if ( kitty == null )
        {
            // With no cat set, the panel closes at once.
            Hide();
            return;
        }

        var itemInfo = kitty.Attributes;
        if ( itemInfo != null )
        {
            kittyName.text = itemInfo.Name;
            kittyBadge.SetSprite(ManagedSprite.GetParameterWrapper(itemInfo.rarity, null));
            kittyImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, null));

            description.text = string.Format(Translation.Get("Panels/SpecialCatPanel/Description", new object[0]), kitty.PopupDescription);

        }
    }

	private void ClearItems()
	{
        kittyBadge.SetSpriteAsTransparent();
        kittyImage.SetSpriteAsTransparent();
	}

    /// <summary>
    /// Plays the coin sound and expires the special deal banner once the purchase goes through.
    /// </summary>
    private void PlayCoinSound(string item)
    {
        MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds, false, 1f, -1f);
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().SpecialDealBanner.OfferExpired(null);
    }
    
    public void OnBuy()
	{
        // specialPack must be non-null here; PlayCoinSound is passed as the purchase callback.
        MKIAPManager.PurchaseItem(specialPack.friendlyID, PlayCoinSound, null, string.Empty, false);
	}

    public void HideIfShowingKitty(KittyItem kitty)
    {
        // Compares references, so only the exact item being shown closes the panel.
        if (this.kitty == kitty)
        {
            Hide();
        }
    }
}
