/*
 * Runs the currency shop, which has three tabs (coins, gems and specials); each tab's position in
 * the tab list equals its ShopCurrencyType value. Callers choose a tab by setting a pending index
 * through ShowForType or SelectTab before showing. OnShow rebuilds the tab buttons from the prefab
 * and selects the pending tab or the first one, and OnHide destroys the buttons again. The panel
 * also hides IAP bundle buttons once a purchase is recorded in player prefs, and it gates the XP
 * doubler on purchase history and player level.
 */
using System.Collections.Generic;
using UnityEngine;
using Ralleno.Framework20;
using TMPro;
using TorvaRa;

public class ShopCurrencyPanel : Panel
{
    public enum ShopCurrencyType
    {
        Coins,
        Gems,
        Specials
    }

	[SerializeField]
	private TextMeshProUGUI titleBack;

	[SerializeField]
	private TextMeshProUGUI title;

	[SerializeField]
	[Header("Panels")]
	private GameObject coinPanel;

	[SerializeField]
	private GameObject gemPanel;

    [SerializeField]
    private Transform specialsPanel;
    
	[SerializeField]
	[Header("Scroll-view content")]
	private StoreTabButton storeTabPrefab;

	[SerializeField]
	private Transform scrollParent;

	[SerializeField]
	[Header("Buttons")]
	private ShopCurrencyButton xpDoublerButton;
    public ShopCurrencyButton XPDoublerButton
    {
        get
        {
            return xpDoublerButton;
        }
    }

    [SerializeField]
    private ShopCurrencyButton purrfectBundleButton;
    public ShopCurrencyButton PurrfectBundleButton
    {
        get
        {
            return purrfectBundleButton;
        }
    }

    [SerializeField]
    private ShopCurrencyButton megaValueBundleButton;
    public ShopCurrencyButton MegaValueBundleButton
    {
        get
        {
            return megaValueBundleButton;
        }
    }

    private List<StoreTabButton> tabButtons;

	/// <summary>
	/// Pending tab index for the next show; -1 means none, which opens the Coins tab.
	/// </summary>
	private int selectTab = -1;

    /// <summary>
    /// Player-prefs key whose presence stops CanShowXPDoublerOffer from returning true.
    /// </summary>
    private const string prefs = "ShopCurrencyPanel_HasShownXPDoublerOffer";

    public void UpdateIAPBundleCells()
    {
        // Each bundle button stays visible only until that bundle's purchase is recorded.
        purrfectBundleButton.gameObject.SetActive(!HasPurchasedBundle(PurchaseManager.Instance.purrfectBundle.friendlyID));
        megaValueBundleButton.gameObject.SetActive(!HasPurchasedBundle(PurchaseManager.Instance.megaValueBundle.friendlyID));
    }

    private const string PurchasedPurrfectBundleKey = "ShopCurrencyPanel_HasPurchasedPurrfectBundle";
    private const string PurchasedMegaValueBundleKey = "ShopCurrencyPanel_HasPurchasedMegaValueBundle";
    
    public bool HasPurchasedBundle(string iapName)
    {

        // Only the key's existence is checked, not its stored value; ids that match neither bundle
        // return false.
        if (iapName == PurchaseManager.Instance.purrfectBundle.friendlyID)
        {
            return MKPlayerPrefs.HasKey(PurchasedPurrfectBundleKey);
        }

        if(iapName == PurchaseManager.Instance.megaValueBundle.friendlyID)
        {
            return MKPlayerPrefs.HasKey(PurchasedMegaValueBundleKey);
        }

        return false;
    }

    public void PurchaseBundle(string iapName)
    {
        // this would set a bool in shop player prefs to true

        if(iapName == PurchaseManager.Instance.purrfectBundle.friendlyID)
        {
            purrfectBundleButton.gameObject.SetActive(false);
            MKPlayerPrefs.SetBool(PurchasedPurrfectBundleKey, true);
        }

        if(iapName == PurchaseManager.Instance.megaValueBundle.friendlyID)
        {
            megaValueBundleButton.gameObject.SetActive(false);
            MKPlayerPrefs.SetBool(PurchasedMegaValueBundleKey, true);

        }

    }

    public static void ShowForType(ShopItemCost.CostTypes type)
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();

        if (panel != null)
        {
            switch (type)
            {
                // Any cost type other than Gem, including ones not listed, opens the Coins tab at
                // index 0.
                default:
                case ShopItemCost.CostTypes.Coin:
                    panel.selectTab = 0;
                    break;
                case ShopItemCost.CostTypes.Gem:
                    panel.selectTab = 1;
                    break;
            }

            panel.Show();
        }
    }

    public static void ShowForType(ShopCurrencyType type)
    {
        var panel = Singleton<PanelManager>.Instance.GetPanel<ShopCurrencyPanel>();

        if (panel == null)
        {
            return;
        }

        // The enum value maps straight to the tab index, so Specials (2) selects the third tab.
        panel.selectTab = (int)type;

        panel.Show();
    }

	protected override void OnShow()
	{
		base.OnShow();

        UpdateIAPBundleCells();

        FillTabs();

        
    }

	protected override void OnHide()
	{
		ClearTabs();

		base.OnHide();
	}

	private void ClearTabs()
	{
		// Destroy takes effect at the end of the frame, so the children are still present while
		// this loop runs.
		foreach(Transform child in scrollParent)
		{
			if(child != null)
				Destroy(child.gameObject);
		}

		tabButtons.Clear();
	}

	private StoreTabButton CreateTabButton( ShopCurrencyType type )
	{
		// Created as a child of scrollParent, so ClearTabs removes it along with the other
		// children.
		StoreTabButton tab = Instantiate < StoreTabButton >( storeTabPrefab, scrollParent );

		if ( tab == null )
			return null;

		// Copied into a local so each button's click closure keeps its own index.
		int tabIndex = (int)type;

		tab.ConfigureTab( tabIndex, () => {
			TabSelected(tabIndex, tab);
		});

		tabButtons.Add( tab );

		return tab;
	}

	private void FillTabs()
	{
		if ( tabButtons == null ) 
		{
			tabButtons = new List < StoreTabButton > ();
		}

        // Creation order must match the enum values, because tabButtons is indexed by those values
        // below.
        CreateTabButton(ShopCurrencyType.Coins);
        CreateTabButton(ShopCurrencyType.Gems);
        CreateTabButton(ShopCurrencyType.Specials);


		if ( selectTab != -1 )
		{
			// selectTab must be between 0 and 2 here; it is reset afterwards, so the next plain
			// Show opens Coins.
			TabSelected( selectTab, tabButtons[selectTab] );
			selectTab = -1;
		}
		else
		{
			TabSelected (0, tabButtons[0]);
		}                
	}

	public void SelectTab( int index )
	{
		// Show runs OnShow, which uses this index, so it must lie between 0 and 2.
		selectTab = index;

		Show();
	}

	private void TabSelected( int index, StoreTabButton button )
	{
		// Every button is deselected first, so only the chosen one ends up selected.
		foreach ( StoreTabButton tab in tabButtons )
		{
			tab.Deselect();
		}

		button.Select();

		if ( coinPanel != null )
		{
			coinPanel.SetActive( index == (int)ShopCurrencyType.Coins );
		}

		if ( gemPanel != null )
		{
			gemPanel.SetActive( index == (int)ShopCurrencyType.Gems );
		}

		if ( specialsPanel != null )
		{
			specialsPanel.gameObject.SetActive( index == (int)ShopCurrencyType.Specials );
		}

        // Both title labels receive the same text.
        titleBack.text = title.text = GetTabTitle( index );
        // Re-evaluated on every tab change, so it reflects the current level and purchase state.
        xpDoublerButton.Interactable = CanUnlockXPDoubler();
	}

    private string GetTabTitle(int index)
    {
        if ( index == (int)ShopCurrencyType.Specials )
        {
            return Translation.Get("Panels/Common/Term/Specials", new object[0]);
        }

        // The first argument is true for every index other than Coins, so the Gems tab gets the
        // gem currency text.
        return Utils.IconAndText.CurrencyText( index != (int)ShopCurrencyType.Coins, true, true );
    }


    /// <summary>
    /// XP Doubler can only be bought if you are the right level, and have not purchased it previously.
    /// </summary>
    public static bool CanUnlockXPDoubler()
    {
        // Example: with an unlock level of 10, a level 9 player gets false, and a level 10 player
        // who has not bought the item gets true.
        return !MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID) && !(BetterSingleton<PlayerLevel>.Instance.Level < PlayerDataManager.Instance.IAP.XPDoublerLevelUnlock);
    }

    public static bool CanShowXPDoublerOffer()
    {
        // Applies the same kind of level check against the popup offer level and also requires the
        // prefs key to be absent.
        return !MKPlayerPrefs.HasKey(prefs) && !MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.xpDoubler.friendlyID) && !(BetterSingleton<PlayerLevel>.Instance.Level < PlayerDataManager.Instance.IAP.XPDoublerPopupOfferLevel);
    }
}
