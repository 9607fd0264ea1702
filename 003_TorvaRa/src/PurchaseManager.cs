/*
 * Receives in-app purchase callbacks as a listener registered with MKIAPManager and turns each
 * reported item name into in-game grants. Names are matched against the friendlyID of the
 * Inspector-assigned IAPItem fields. Consumables add premium coins and gems sized by
 * PlayerDataManager.Instance.IAP. Non-consumables are flagged in a persisted dictionary and then
 * unlock chest slots, the XP doubler, pack currency, cats and furniture. OnPurchaseStart and
 * OnRestoreStart set expectingPurchase and show the loading panel; the result callbacks hide it
 * and, for expected purchases, show a translated dialogue a few frames later.
 */
using System.Collections;
using TorvaRa;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManager : MonoBehaviour, IPurchaseEventsListener
{
    public delegate void PurchaseSuccessDelegate(string itemName);

    public static PurchaseSuccessDelegate onPurchaseSuccessful;


    /// <summary>
    /// Every lookup below dereferences these fields' friendlyID, so each must be assigned in the
    /// Inspector; Unity draws both stacked headers above the first field.
    /// </summary>
    [Header("Coins")]
	[Header("Consumables")]
    public IAPItem pileOfCoinsItem;
    public IAPItem stackOfCoinsItem;
    public IAPItem bagOfCoinsItem;
	public IAPItem basketOfCoinsItem;
	public IAPItem boxOfCoinsItem;
	public IAPItem trunkOfCoinsItem;
    
    [Header("Gems")]
    public IAPItem pileOfGemsItem;
    public IAPItem stackOfGemsItem;
    public IAPItem bagOfGemsItem;
	public IAPItem basketOfGemsItem;
	public IAPItem boxOfGemsItem;
	public IAPItem trunkOfGemsItem;

	/// <summary>
	/// Bundles are consumable, but unlike the coin and gem tiers they grant both currencies through
	/// GetCoinsFromSpecialPack and GetGemsFromSpecialPack.
	/// </summary>
	[Header("Special Bundles")]
	public IAPItem purrfectBundle;
	public IAPItem megaValueBundle;

    /// <summary>
    /// Fields from here to xpDoubler are non-consumable: once granted, their item name is flagged
    /// in purchasedNonConsumables and later success callbacks for it are ignored.
    /// </summary>
    [Header("Special packs")]
	[Header("Non-consumables")]
	public IAPItem coinsGemsSpecialPack1;
	public IAPItem coinsGemsSpecialPack2;
	public IAPItem coinsGemsSpecialPack3;
	public IAPItem halloweenPack;
	public IAPItem christmasPack;

	[Header("Cats")]
    public IAPItem catTipple;
    public IAPItem catKola;

	[Header("Chest Slots")]
	public IAPItem chestSlot1;
	public IAPItem chestSlot2;

	[Header("Specials")]
	public IAPItem xpDoubler;

    /// <summary>
    /// Assigned in Awake; if several instances wake, the last one wins.
    /// </summary>
    public static PurchaseManager Instance { get; private set; }

    /// <summary>
    /// Passed as the source argument, together with the item name, to every currency, kitty and
    /// furniture grant.
    /// </summary>
    private string iapStoreName = "IAPStore";

	/// <summary>
	/// True from OnRestoreStart until OnPurchasesRestored; while it is set, AddCat and AddFurniture
	/// take their quiet path even when tutorials are complete.
	/// </summary>
	private bool willRestore = false;

    /// <summary>
    /// Holds one flag per item name. OnPurchaseSuccess reads it first and sets it when a
    /// non-consumable is granted, so a repeated success callback for the same item grants nothing a
    /// second time.
    /// </summary>
    private readonly ObservablePrefDictionary<ObservablePrefBool, bool> purchasedNonConsumables = new ObservablePrefDictionary<ObservablePrefBool, bool>( "IAP_Non_Consumables_Purchased_", false );
	private const string purchasedItemsPref = "IAP_Non_Consumables_Purchased_";
	/// <summary>
	/// Translation looked up and passed to string.Format with the currency description as its only
	/// argument.
	/// </summary>
	private const string pendingPurchaseSuccessfulTerm = "IAP/Common/Term/PendingPurchaseSuccessful";

	/// <summary>
	/// Set by OnPurchaseStart or OnRestoreStart. Result dialogues are shown only while it is true,
	/// and its negation is passed as ignoreDialogues, so items granted before any purchase or
	/// restore starts arrive without dialogues.
	/// </summary>
	private bool expectingPurchase = false;

	/// <summary>
	/// Unity runs Awake before Start, so the listener is registered before Start asks MKIAPManager
	/// to process pending purchases; OnDestroy removes the registration.
	/// </summary>
	protected void Awake()
    {
		Instance = this;
		MKIAPManager.RegisterListener( this );
	}

	protected void Start()
	{
		// Trying to process cached purchases
		MKIAPManager.ReadyAndProcessPendingPurchases();
	}

	protected void OnDestroy()
	{
		MKIAPManager.UnregisterListener( this );
	}

	/// <summary>
	/// Maps a kitty name to the pack that contains it; Rudolph and SantaPaws share christmasPack,
	/// and any other name, null included, yields null.
	/// </summary>
	public IAPItem GetSpecialPackForKitty( string name )
	{
		switch( name )
		{
			case "Tipple":			return coinsGemsSpecialPack2;
			case "Kola":			return coinsGemsSpecialPack3;
			case "Nosfurratu":		return halloweenPack;
			case "Rudolph":
			case "SantaPaws":		return christmasPack;
		}

		return null;
	}

	/// <summary>
	/// Pack sizes reuse the consumable tier amounts from PlayerDataManager.Instance.IAP. For
	/// example, megaValueBundle grants BoxOfCoins, while halloweenPack, christmasPack and
	/// purrfectBundle each grant StackOfCoins. Unmatched names, coinsGemsSpecialPack1 among them,
	/// return 0.
	/// </summary>
	public int GetCoinsFromSpecialPack( string itemName )
	{
		if( itemName == coinsGemsSpecialPack2.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.BagOfCoins;
		}

		if( itemName == coinsGemsSpecialPack3.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.BasketOfCoins;
		}

		if( itemName == halloweenPack.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.StackOfCoins;
		}

		if( itemName == christmasPack.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.StackOfCoins;
		}

		if( itemName == purrfectBundle.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.StackOfCoins;
		}

		if( itemName == megaValueBundle.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.BoxOfCoins;
		}

		return 0;
	}

	/// <summary>
	/// Same scheme for gems: packs 2 and 3 and christmasPack give StackOfGems, halloweenPack gives
	/// PileOfGems, purrfectBundle BagOfGems and megaValueBundle BoxOfGems; anything else gives 0.
	/// </summary>
	public int GetGemsFromSpecialPack( string itemName )
	{
		if( itemName == coinsGemsSpecialPack2.friendlyID || itemName == coinsGemsSpecialPack3.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.StackOfGems;
		}

		if( itemName == halloweenPack.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.PileOfGems;
		}

		if( itemName == christmasPack.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.StackOfGems;
		}

		if( itemName == purrfectBundle.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.BagOfGems;
		}

		if( itemName == megaValueBundle.friendlyID )
		{
			return PlayerDataManager.Instance.IAP.BoxOfGems;
		}

		return 0;
	}

	/// <summary>
	/// Every failure is logged, but a dialogue appears only for an expected purchase. UserCancelled
	/// gets the cancelled term; any other reason is also logged through MKLog and gets the
	/// unknown-error term. The loading panel is hidden in all cases.
	/// </summary>
	public void OnPurchaseFailure(string itemName, PurchaseFailureReason error)
    {
		Debug.LogError( string.Format("Expecting Purchase: [{0}] : {1}", expectingPurchase ? "y" : "n", itemName ) );

		if( expectingPurchase )
		{
			switch( error )
			{
				case PurchaseFailureReason.UserCancelled:
					StartCoroutine( ShowDialogue( "IAP/Common/Term/PurchaseCancelled" ) );
					break;

				default:
					MKLog.LogError( "Purchase failed because " + error );
					StartCoroutine( ShowDialogue( "IAP/Common/Term/UnknownError" ) );
					break;
			}
		}

		StartCoroutine( HidePurchasePanel() );
	}

	/// <summary>
	/// Like the other Is*Item checks, this calls Equals on itemName, so itemName must not be null.
	/// </summary>
	private bool IsSpecialPackItem( string itemName )
    {
        return  itemName.Equals( coinsGemsSpecialPack1.friendlyID ) ||
                itemName.Equals( coinsGemsSpecialPack2.friendlyID ) ||
                itemName.Equals( coinsGemsSpecialPack3.friendlyID ) || 
				itemName.Equals( halloweenPack.friendlyID ) || 
				itemName.Equals( christmasPack.friendlyID );
    }

    private bool IsCatItem( string itemName )
    {
        return  itemName.Equals( catTipple.friendlyID ) || 
                itemName.Equals( catKola.friendlyID );
    }

	private bool IsChestSlotItem( string itemName )
	{
		return  itemName.Equals( chestSlot1.friendlyID ) ||
				itemName.Equals( chestSlot2.friendlyID );
	}

	private bool IsCoinItem( string itemName )
    {
        return  itemName.Equals( pileOfCoinsItem.friendlyID ) || 
                itemName.Equals( stackOfCoinsItem.friendlyID ) || 
                itemName.Equals( bagOfCoinsItem.friendlyID ) || 
                itemName.Equals( basketOfCoinsItem.friendlyID ) || 
                itemName.Equals( boxOfCoinsItem.friendlyID ) || 
				itemName.Equals( trunkOfCoinsItem.friendlyID );
    }

	private bool IsGemItem( string itemName )
    {
        return  itemName.Equals( pileOfGemsItem.friendlyID ) || 
                itemName.Equals( stackOfGemsItem.friendlyID ) || 
                itemName.Equals( bagOfGemsItem.friendlyID ) || 
                itemName.Equals( basketOfGemsItem.friendlyID ) || 
                itemName.Equals( boxOfGemsItem.friendlyID ) || 
                itemName.Equals( trunkOfGemsItem.friendlyID );
    }

	private bool IsSpecialBundleItem( string itemName )
	{
		return itemName.Equals( purrfectBundle.friendlyID ) || itemName.Equals( megaValueBundle.friendlyID );
    }

    /// <summary>
    /// Returns the configured amount for a coin tier, or 0 when itemName is not a coin item;
    /// OnPurchaseSuccess calls it only after IsCoinItem has matched.
    /// </summary>
    public int GetCoinAmounts( string itemName )
    {
        if( itemName.Equals( pileOfCoinsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.PileOfCoins;
        }

        if( itemName.Equals( stackOfCoinsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.StackOfCoins;
        }

        if( itemName.Equals( bagOfCoinsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.BagOfCoins;
        }

        if( itemName.Equals( basketOfCoinsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.BasketOfCoins;
        }

        if( itemName.Equals( boxOfCoinsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.BoxOfCoins;
        }

        if( itemName.Equals( trunkOfCoinsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.TrunkOfCoins;
        }
        
        return 0;
    }

    /// <summary>
    /// Gem counterpart of GetCoinAmounts, with the same 0 fallback.
    /// </summary>
    public int GetGemAmounts( string itemName )
    {
        if( itemName.Equals( pileOfGemsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.PileOfGems;
        }
        
        if( itemName.Equals( stackOfGemsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.StackOfGems;
        }

        if( itemName.Equals( bagOfGemsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.BagOfGems;
        }

        if( itemName.Equals( basketOfGemsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.BasketOfGems;
        }

        if( itemName.Equals( boxOfGemsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.BoxOfGems;
        }

        if( itemName.Equals( trunkOfGemsItem.friendlyID ) )
        {
            return PlayerDataManager.Instance.IAP.TrunkOfGems;
        }
        
        return 0;
    }

    /// <summary>
    /// Returns the matching coin IAPItem's Description, or an empty string for any other name.
    /// </summary>
    private string GetCoinDescription( string itemName )
    {
        if( itemName.Equals( pileOfCoinsItem.friendlyID ) )
        {
            return pileOfCoinsItem.Description;
        }

        if( itemName.Equals( stackOfCoinsItem.friendlyID ) )
        {
            return stackOfCoinsItem.Description;
        }

        if( itemName.Equals( bagOfCoinsItem.friendlyID ) )
        {
            return bagOfCoinsItem.Description;
        }

        if( itemName.Equals( basketOfCoinsItem.friendlyID ) )
        {
            return basketOfCoinsItem.Description;
        }

        if( itemName.Equals( boxOfCoinsItem.friendlyID ) )
        {
            return boxOfCoinsItem.Description;
        }

        if( itemName.Equals( trunkOfCoinsItem.friendlyID ) )
        {
            return trunkOfCoinsItem.Description;
        }

        return string.Empty;
    }

    private string GetGemDescription( string itemName )
    {
        if( itemName.Equals( pileOfGemsItem.friendlyID ) )
        {
            return pileOfGemsItem.Description;
        }

        if( itemName.Equals( stackOfGemsItem.friendlyID ) )
        {
            return stackOfGemsItem.Description;
        }

        if( itemName.Equals( bagOfGemsItem.friendlyID ) )
        {
            return bagOfGemsItem.Description;
        }

        if( itemName.Equals( basketOfGemsItem.friendlyID ) )
        {
            return basketOfGemsItem.Description;
        }

        if( itemName.Equals( boxOfGemsItem.friendlyID ) )
        {
            return boxOfGemsItem.Description;
        }

        if( itemName.Equals( trunkOfGemsItem.friendlyID ) )
        {
            return trunkOfGemsItem.Description;
        }

        return string.Empty;
    }

	/// <summary>
	/// The *ToCollection calls run, with ignoreDialogues forwarded, when tutorials are not all
	/// completed, a restore is in progress, or ignoreDialogues is true; otherwise the plain Add
	/// calls run and show their dialogues. Packs 2 and 3 grant the same cats as catTipple and
	/// catKola. For christmasPack the furniture is added from the callback after the cats, which is
	/// why OnPurchaseSuccess skips AddFurniture for it. Names with no branch, such as chest slots,
	/// add nothing.
	/// </summary>
	private void AddCat(string itemName, bool ignoreDialogues = false)
	{
		if( StoryMomentManager.Instance.AllTutorialGroupsCompleted() == false || willRestore || ignoreDialogues )
		{
			// Add cat but don't show the dialogues or the panel because we need to show the narrative first
			if( itemName.Equals( coinsGemsSpecialPack2.friendlyID ) || itemName.Equals( catTipple.friendlyID ) )
			{
				PlayerKitties.Instance.AddTippleToCollection( iapStoreName, itemName, ignoreDialogues );
			}

			else if( itemName.Equals( coinsGemsSpecialPack3.friendlyID ) || itemName.Equals( catKola.friendlyID ) )
			{
				PlayerKitties.Instance.AddKolaToCollection( iapStoreName, itemName, ignoreDialogues );
			}
			else if( itemName.Equals( halloweenPack.friendlyID ) )
			{
				PlayerKitties.Instance.AddNosfurratuToCollection( iapStoreName, itemName, ignoreDialogues );
			}
			else if( itemName.Equals( christmasPack.friendlyID ) )
			{
				PlayerKitties.Instance.AddChristmasCats( iapStoreName, itemName, ignoreDialogues, delegate
				{
					AddFurniture( itemName, ignoreDialogues );
				} );
			}
		}
		else
		{
			// Add cat and show the dialogue, which will make the panel appear
			if( itemName.Equals( coinsGemsSpecialPack2.friendlyID ) || itemName.Equals( catTipple.friendlyID ) )
			{
				PlayerKitties.Instance.AddTipple( iapStoreName, itemName );
			}
			else if( itemName.Equals( coinsGemsSpecialPack3.friendlyID ) || itemName.Equals( catKola.friendlyID ) )
			{
				PlayerKitties.Instance.AddKola( iapStoreName, itemName );
			}
			else if( itemName.Equals( halloweenPack.friendlyID ) )
			{
				PlayerKitties.Instance.AddNosfurratu( iapStoreName, itemName, true );
			}
			else if( itemName.Equals( christmasPack.friendlyID ) )
			{
				PlayerKitties.Instance.AddChristmasCats( iapStoreName, itemName, false, delegate
				{
					AddFurniture( itemName );
				} );
			}
		}
	}

	/// <summary>
	/// Only halloweenPack and christmasPack carry furniture; other names do nothing. The quiet
	/// branch puts the coffin into inventory with ignoreDialogues forwarded, while the other branch
	/// calls AddCoffin with true; both branches call AddChristmasFurniture with the same arguments.
	/// </summary>
	private void AddFurniture( string itemName, bool ignoreDialogues = false )
	{
		if( StoryMomentManager.Instance.AllTutorialGroupsCompleted() == false || willRestore || ignoreDialogues )
		{
			if( itemName.Equals( halloweenPack.friendlyID ) )
			{
				ItemManager.Instance.AddCoffinToInventory( iapStoreName, itemName, ignoreDialogues );
			}
			else if( itemName.Equals( christmasPack.friendlyID ) )
			{
				ItemManager.Instance.AddChristmasFurniture( iapStoreName, itemName, ignoreDialogues );
			}
		}
		else
		{
			if( itemName.Equals( halloweenPack.friendlyID ) )
			{
				ItemManager.Instance.AddCoffin( iapStoreName, itemName, true );
			}
			else if( itemName.Equals( christmasPack.friendlyID ) )
			{
				ItemManager.Instance.AddChristmasFurniture( iapStoreName, itemName, ignoreDialogues );
			}
		}
	}

	/// <summary>
	/// OnPurchaseSuccess checks this before IsNonConsumableItem, so a name in both groups would be
	/// handled as consumable.
	/// </summary>
	private bool IsConsumableItem(string itemName)
    {
		// Only return true for consumable items
        return IsCoinItem( itemName ) || IsGemItem( itemName ) || IsSpecialBundleItem( itemName );
    }

	private bool IsNonConsumableItem(string itemName)
    {
		// Non-consumable receives a value of true in IAP store.
		// If something was purchased already, it returns true upon request. Previous system does not work as Unity nullifies non-consumables after restart, and then thinks they are fresh again.
		return IsSpecialPackItem( itemName ) || IsCatItem( itemName ) || IsChestSlotItem( itemName ) || itemName == xpDoubler.friendlyID;
	}

	/// <summary>
	/// Already-flagged names return at once. Consumables add premium currency and, for bundles,
	/// refresh the shop. Non-consumables are flagged first; chest slots then unlock an island
	/// chest, while other items grant pack currency, the XP doubler, furniture and cats. Each
	/// branch hides the loading panel and shows the success dialogue only when a purchase was
	/// expected and more than five frames have run. Example: halloweenPack after OnPurchaseStart
	/// adds StackOfCoins and PileOfGems, then the coffin via AddFurniture and Nosfurratu via
	/// AddCat, both with ignoreDialogues false.
	/// </summary>
	public void OnPurchaseSuccess( string itemName )
    {
		// Consumable names are never flagged, so they pass this check every time; a flagged
		// non-consumable returns here before anything is logged or granted.
		if( purchasedNonConsumables[ itemName ] )
		{
			return;
		}

		Debug.LogError( string.Format( "Expecting Purchase: [{0}] : {1}", expectingPurchase ? "y" : "n", itemName ) );

		if ( IsConsumableItem( itemName ) )
		{
			string term = "IAP/Common/Term/PurchaseSuccessful";

			if( IsCoinItem( itemName ) )
			{
				// Amounts are added as premium currency, with the store name and item name as the
				// source.
				PlayerCurrency.Instance.AddCoins( GetCoinAmounts( itemName ), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName );
			}

			if( IsGemItem( itemName ) )
			{
				PlayerCurrency.Instance.AddGems( GetGemAmounts( itemName ), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName );
			}

			// Special bundles add both coins and gems
			if( IsSpecialBundleItem( itemName ) )
			{
				PlayerCurrency.Instance.AddCoins( GetCoinsFromSpecialPack( itemName ), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName );
				PlayerCurrency.Instance.AddGems( GetGemsFromSpecialPack( itemName ), PlayerCurrency.CurrencyTypes.Premium, iapStoreName, itemName );

				// The bundle state and cell refresh are skipped when GetPanel returns null.
				ShopCurrencyPanel shopPanel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();

				if( shopPanel != null )
				{
					shopPanel.PurchaseBundle( itemName );
					shopPanel.UpdateIAPBundleCells();
				}
			}

			// Dismiss spinner
			StartCoroutine( HidePurchasePanel() );

			// Show dialogue when we can. Delay by a few frames to allow Unity updates to view stack
			if( expectingPurchase && Time.frameCount > 5 )
			{	
				StartCoroutine( ShowDialogue( term ) );
			}
		}
		else if( IsNonConsumableItem( itemName ) )
		{
			// The flag is set before any grant, so a second success callback for the same item
			// stops at the check above.
			purchasedNonConsumables[ itemName ].Value = true;

			if( IsChestSlotItem( itemName ) )
			{
				if( itemName.Equals( chestSlot1.friendlyID ) )
				{
					// chestSlot1 unlocks chest index 3 on Treasure Trail and chestSlot2 unlocks
					// index 4 on Mount Meow; AddChestSlot rejects any other index.
					AddChestSlot( "Treasure Trail", 3 );
				}

				if( itemName.Equals( chestSlot2.friendlyID ) )
				{
					AddChestSlot( "Mount Meow", 4 );
				}

				// Update UI stuff
				MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
				// Null-checked like the other panels in this method, as MapPanel may not be
				// loaded.
				if( mapPanel != null )
				{
					mapPanel.UpdateChestCells();
				}

				// Persists the chest list that AddChestSlot just changed; AddChestSlot itself
				// saves only the island lock state.
				KittyChestsManager.Instance.SaveKittyChests();

				// Dismiss spinner
				StartCoroutine( HidePurchasePanel() );

				// Show dialogue when we can. Delay by a few frames to allow Unity updates to view stack
				if( expectingPurchase && Time.frameCount > 5 )
				{
					StartCoroutine( ShowDialogue( "IAP/Common/Term/PurchaseSuccessful" ) );
				}
			}
			else
			{
				// Special packs add both coins and gems
				if( IsSpecialPackItem( itemName ) )
				{
					PlayerCurrency.Instance.AddCoins(
						GetCoinsFromSpecialPack( itemName ),
						PlayerCurrency.CurrencyTypes.Premium,
						iapStoreName,
						itemName
					);

					PlayerCurrency.Instance.AddGems(
						GetGemsFromSpecialPack( itemName ),
						PlayerCurrency.CurrencyTypes.Premium,
						iapStoreName,
						itemName
					);
				}

				if( itemName == xpDoubler.friendlyID )
				{
					// Sets the doubler flag, then shows the HUD badge and updates the shop button;
					// each panel step is skipped when that panel is not returned.
					PlayerLevel.Instance.HasXPDoubler = true;

					var hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
					if( hudPanel != null )
					{
						hudPanel.XPDoubler.gameObject.SetActive( true );
					}

					var shop = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();
					if( shop != null )
					{
						shop.XPDoublerButton.Interactable = ShopCurrencyPanel.CanUnlockXPDoubler();
						shop.XPDoublerButton.UpdatePurchaseInfo( true );
					}
				}

				// This must run before AddCat below: once the cats and sleigh are granted,
				// HasChristmasItems becomes true and the 3 would not be added. The 3 is added only
				// when the player did not already own all three items.
				if( itemName == christmasPack.friendlyID && HasChristmasItems() == false )
				{
					CandyManager.Instance.ItemsBoughtCount += 3;
				}

				// christmasPack furniture comes from AddCat's callback and xpDoubler has no
				// furniture, so both skip this call; passing !expectingPurchase makes grants
				// without a started purchase silent.
				if( itemName != christmasPack.friendlyID && itemName != xpDoubler.friendlyID )
				{
					AddFurniture( itemName, !expectingPurchase );
				}

				// xpDoubler has no cat; other names with no branch in AddCat, such as
				// coinsGemsSpecialPack1, add nothing there.
				if( itemName != xpDoubler.friendlyID )
					AddCat( itemName, !expectingPurchase );

				// Dismiss spinner
				StartCoroutine( HidePurchasePanel() );

				// Show dialogue when we can. Delay by a few frames to allow Unity updates to view stack
				if( expectingPurchase && Time.frameCount > 5 )
				{
					StartCoroutine( ShowDialogue( "IAP/Common/Term/PurchaseSuccessful" ) );
				}
			}
		}
	}

	/// <summary>
	/// True only when SantaPaws, Rudolph and the sleigh are all owned.
	/// </summary>
	private bool HasChristmasItems()
	{
		return PlayerKitties.Instance.ContainsKittyId( PlayerKitties.Instance.SantaPawsIdentifier ) &&
			PlayerKitties.Instance.ContainsKittyId( PlayerKitties.Instance.RudolphIdentifier ) &&
			ItemManager.Instance.GetItemOwned( ItemManager.Instance.SantaSleigh );

	}
    /// <summary>
    /// Makes no change unless islandName is non-empty and chestIndex is 3 or 4. It lowers
    /// LockedChestsCount by one, clamped so a count of 0 stays 0. It then replaces that FoundChests
    /// slot with a small chest in the Locate state and unlocks and saves the island.
    /// </summary>
    private void AddChestSlot( string islandName, int chestIndex )
	{
		if( string.IsNullOrEmpty( islandName ) || ( chestIndex != 3 && chestIndex != 4 ) )
		{
			return;
		}

		KittyChestsManager.Instance.LockedChestsCount.Value = Mathf.Max(KittyChestsManager.Instance.LockedChestsCount - 1, 0 );

		KittyChestsManager.Instance.FoundChests[ chestIndex ] = new KittyChestsManager.KittyChestItem {
			chestType = KittyChestsManager.KittyChestType.Small,
			foundState = KittyChestsManager.ChestFoundStates.Locate
		};

		LocationManager.Instance.SetIslandLockState( islandName, false );
		LocationManager.Instance.SaveLockedLocations();
	}

	/// <summary>
	/// Waits until the end of the current frame before hiding the loading panel.
	/// </summary>
	private IEnumerator HidePurchasePanel()
	{
		yield return new WaitForEndOfFrame();
		Singleton<PanelManager>.Instance.GetPanel<LoadingPurchasePanel>().Hide();
	}

	/// <summary>
	/// currencyText ends as the gem description for a gem item, otherwise the coin description for
	/// a coin item, otherwise it stays empty.
	/// </summary>
	private IEnumerator ShowConsumableCurrencyDialogue( string term, string itemName )
	{
		// Wait 2 frames so that PanelManager/PopupManager can deal with the dismissal of the Loading Purchase Panel
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		string currencyText = string.Empty;

		if( IsCoinItem( itemName ) )
		{
			currencyText = GetCoinDescription( itemName );
		}

		if( IsGemItem( itemName ) )
		{
			currencyText = GetGemDescription( itemName );
		}
		
		if( string.IsNullOrEmpty( currencyText ) )
		{
			ShowDialogue( "IAP/Common/Term/PurchaseSuccessful" );
		}
		else
		{
			ShowDialogue( string.Format( Translation.Get( pendingPurchaseSuccessfulTerm ), currencyText ) );
		}
	}

	/// <summary>
	/// Waits for two end-of-frame points, one more than HidePurchasePanel, so when both are started
	/// together the loading panel is hidden before the dialogue appears. The translated text and
	/// the raw term are both passed to the panel.
	/// </summary>
	private IEnumerator ShowDialogue( string term )
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue( DialoguePanel.DialogueCharacters.Jude, new DialogueComponent
		{
			text = Translation.Get( term ),
			term = term,
			expression = DialoguePanel.Expressions.Neutral
		} );
	}

	/// <summary>
	/// Marks the following callbacks as user-initiated and shows the loading panel.
	/// </summary>
	public void OnPurchaseStart( string itemName )
	{
		expectingPurchase = true;
		Singleton<PanelManager>.Instance.ShowPanel( typeof( LoadingPurchasePanel ), false );
	}

	/// <summary>
	/// Also sets willRestore, so cat and furniture grants that arrive during the restore skip their
	/// dialogues.
	/// </summary>
	public void OnRestoreStart()
	{
		expectingPurchase = true;
		willRestore = true;
		Singleton<PanelManager>.Instance.ShowPanel( typeof( LoadingPurchasePanel ), false );
	}

	/// <summary>
	/// willRestore is cleared whether or not a restore was expected; hiding the panel and the
	/// result dialogue depend on expectingPurchase.
	/// </summary>
	public void OnPurchasesRestored( bool success, int restoreCount )
	{
		// Dismiss spinner
		if( expectingPurchase )
		{
			StartCoroutine( HidePurchasePanel() );
			StartCoroutine( ShowDialogue( success ? "IAP/Common/Term/PurchaseRestoreSuccess" : "IAP/Common/Term/PurchaseRestoreFail" ) );
		}

		willRestore = false;
	}

	/// <summary>
	/// Required by IPurchaseEventsListener; initialisation needs no handling here.
	/// </summary>
	public void OnPurchasesInitialized()
	{

	}
}
