/*
 * Shows one special-event reward in the candy store: the reward's item, its candy price, and theme
 * and candy-icon visuals for the current event. Configure resets all shared display state first,
 * then branches on whether the item is a kitty, a shop item or neither, to decide which of price
 * text, gift box and candy icons appear. OnCellSelected later reports the stored item and candy
 * amount back to the delegate passed to Configure.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class CandyStoreItemCell : InventoryShopPanelCell
{
	public ScriptableObject Item { get; private set; }

	private const string DefaultPriceFormat = "<sprite name=\"Candy\"> {0}";

	private KittyItem kitty;
	private ShopItem shopItem;
	/// <summary>
	/// Price in candy taken from the reward; it is both formatted into priceText and passed to
	/// cellItemSelectionDelegate on selection, and is 0 when the reward is null.
	/// </summary>
	private int candyAmount;

	[SerializeField]
	private TextMeshProUGUI priceText;

	[SerializeField]
	private Image candyImage;

	[SerializeField]
	private Image easterCandyImage;

	[SerializeField]
	private Transform giftBoxCollection;

	public Transform GiftBoxCollection
	{
		get
		{
			return giftBoxCollection;
		}
		set
		{
			giftBoxCollection = value;
		}
	}

	[SerializeField] private List<ThemeUIGroup> themes;
    private List<ThemeUIGroup> Themes { get { return themes; } }

	#region Properties
	private bool IsKittyItem { get { return (this.Item is KittyItem); } }
	private bool IsShopItem { get { return (this.Item is ShopItem); } }
	#endregion

	public delegate void CellItemSelectionDelegate(ScriptableObject item, int price);
	public CellItemSelectionDelegate cellItemSelectionDelegate;

	private string priceFormat = string.Empty;
	/// <summary>
	/// Falls back to DefaultPriceFormat whenever Configure was given an empty or null format, so
	/// the default "" argument yields the candy-sprite format.
	/// </summary>
	private string PriceFormat { get
		{
			if(string.IsNullOrEmpty(priceFormat))
				return DefaultPriceFormat;
			return priceFormat;
		}
	}

	/// <summary>
	/// Fires the plain selection delegate first, then the item delegate with whatever Item and
	/// candyAmount the last Configure call stored.
	/// </summary>
	public override void OnCellSelected()
	{
		if(cellSelectedDelegate != null)
			cellSelectedDelegate();

		if( cellItemSelectionDelegate != null )
			cellItemSelectionDelegate( this.Item, candyAmount );
	}

	public void Configure(SpecialEventReward reward, CellItemSelectionDelegate cellSelected, string priceFormat = "")
	{
		// Stays true throughout, so for furniture the availability test below reduces to whether
		// IapItem is true.
		bool purchasable = true;
		kitty = null;
		shopItem = null;
		if(reward == null)
		{
			this.Item = null;
			candyAmount = 0;
		}
		else
		{
			this.Item = reward.RewardItem;
			candyAmount = reward.CandyAmount;
		}
		this.cellItemSelectionDelegate = cellSelected;
		this.priceFormat = priceFormat;

		// Price text is hidden and blanked up front so a cell configured earlier shows none of its
		// previous price unless a branch below turns it back on.
		if(priceText != null)
		{
			priceText.gameObject.SetActive(false);
			priceText.text = string.Empty;
		}

		giftBoxCollection.gameObject.SetActive(false);

	    SpecialEvent specialEvent = SpecialEventManager.CurrentSpecialEvent;
        if (specialEvent != null)
        {
            ThemeUIGroup.UpdateThemeUI(themes, specialEvent);
        }
        
		if( IsKittyItem )
		{
			kitty = this.Item as KittyItem;
			// Whether the player already owns this kitty decides both the price text and whether
			// the event candy icon is shown.
			SetItemImage( ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite) );
			bool owned = BetterSingleton<PlayerKitties>.Instance.ContainsKittyId(kitty.Attributes.catId);
			bool snowy = kitty.Attributes.catId == BetterSingleton<PlayerKitties>.Instance.SnowyIdentifier;
			if (snowy == false)
				priceText.gameObject.SetActive(true);
			else
			{
				giftBoxCollection.gameObject.SetActive(true);
				ShowSpecialEventCandyImages(specialEvent, false);
			}
			// Price is written only for a kitty that is unowned, not Purchasable and not the snowy
			// kitty; e.g. candyAmount 1500 formats as "1,500" under an English culture.
			if (!owned && !kitty.Purchasable && kitty.Attributes.catId != BetterSingleton<PlayerKitties>.Instance.SnowyIdentifier)
			{
				priceText.text = string.Format(PriceFormat, candyAmount.ToString("n0"));
			}
			ShowSpecialEventCandyImages(specialEvent, owned);
		}
		else if( IsShopItem )
		{
			shopItem = this.Item as ShopItem;
			SetItemImage (ManagedSprite.GetParameterWrapper(shopItem, true, SpriteManager.TransparentSprite));
			bool owned = false;
			bool available = false;
			if (shopItem is ShopFurnitureItem)
			{
				owned = ItemManager.Instance.GetItemOwned (shopItem);
				// Because purchasable is fixed true, available is simply IapItem.
				available = (shopItem as ShopFurnitureItem).IapItem == purchasable;
				ShowSpecialEventCandyImages(specialEvent, owned);
			}
			else if (shopItem is ShopHatItem)
			{
				owned = HatManager.Instance.IsHatUnlocked (shopItem as ShopHatItem);
				ShowSpecialEventCandyImages(specialEvent, owned);
			}

            priceText.gameObject.SetActive (true);
			bool showCandy = true;
			// Price text is left empty only when the item is available and not yet owned; hats
			// never set available, so an owned or unowned hat always gets a price.
			if ((available && !owned) == true)
			{
				showCandy = false;
			}

			if(showCandy == true)
				priceText.text = string.Format( PriceFormat, candyAmount.ToString("n0") );
		}
		else
		{
			giftBoxCollection.gameObject.SetActive(false);
			candyImage.gameObject.SetActive(false);
			easterCandyImage.gameObject.SetActive(false);
			SetItemImageAsTransparent();
		}
	}

	/// <summary>
	/// Only Christmas and Easter events toggle an icon, each its own image; a null event or any
	/// other category leaves both icons as they were.
	/// </summary>
	private void ShowSpecialEventCandyImages(SpecialEvent specialEvent, bool show)
    {
		if (specialEvent != null)
        {
			switch (specialEvent.EventCategory)
            {
				case SpecialEventManager.EventCategory.Christmas:
					candyImage.gameObject.SetActive(show);
					break;
				case SpecialEventManager.EventCategory.Easter:
					easterCandyImage.gameObject.SetActive(show);
					break;
			}
		}
	}
}
