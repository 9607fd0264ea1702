/*
 * Shows a treat for sale in one of the pack sizes listed by the player's treat data. The player
 * can cycle pack sizes with arrow buttons and buy the shown pack with coins. Every pack change
 * re-runs Configure, which redraws the image, cost, count, duration and multipliers from the first
 * tier. A successful purchase adds the pack to the owned treat, saves it, and refreshes the shop
 * treats and inventory panels.
 */
using TMPro;
using UnityEngine;
using KittySaves;

/// <summary>
/// shop treat cell.
/// </summary>
public class ShopTreatCell : MonoBehaviour {
	/*** DELEGATES ***/
	public delegate void SelectionDelegate(ShopTreatCell cell, TreatItem treat, int packAmount);


	/*** OBJECT REFERENCES ***/
	[SerializeField] private TextMeshProUGUI treatName = null;
	[SerializeField] private TextMeshProUGUI treatCost = null;
	[SerializeField] private MultipliersCell multipliers = null;
	[SerializeField] private ManagedImage packImage = null;
	[SerializeField] private TextMeshProUGUI packCount = null;
	[SerializeField] private TextMeshProUGUI duration = null;

	/*** PROPERTIES & VARIABLES ***/
	private TreatItem treat;
	private int packAmount;
	public SelectionDelegate selectionDelegate;
	[SerializeField] private int allMultiplierSpacing = -80;
	[SerializeField] private int twoMultiplierSpacing = -30;
	/*** MAIN METHODS ***/
	public void Configure(TreatItem treat, int packAmount) {
		this.treat = treat;
		this.packAmount = packAmount;
		// The pack image is chosen by the pack's index, so each pack size can have its own
		// picture.
		packImage.SetSprite(ManagedSprite.GetParameterWrapper(treat, TreatItem.GetPackIndex(packAmount)));
		packImage.preserveAspect = true;
		treatName.text = string.Format("{0} ", treat.TreatDisplayName);
		// TextMeshPro draws the coin sprite tag inline before the cost.
		treatCost.text = string.Format("<sprite name=\"Coin\"> {0}", GetTreatPackCost().ToString("n0"));
		packCount.text = string.Format("{0}", packAmount);
		duration.text = string.Format("{0} {1}", treat.Tiers[0].duration, Translation.Get("Time/hours"));
		TreatTier tier = treat.Tiers[0];
		multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier, true,twoMultiplierSpacing,true,false);
	}

	/*** PUBLIC METHODS ***/
	public void SetSelectionDelegate(SelectionDelegate selectionDelegate) {
		this.selectionDelegate = selectionDelegate;
	}

	/*** PRIVATE METHODS ***/
	private int GetTreatPackCost() { return PlayerDataManager.Instance.Treats.GetTreatCostWithPack(treat, packAmount); }

	/*** INPUT ***/
	public void OnSelect() {
		if (selectionDelegate != null)
			selectionDelegate(this, treat, packAmount);
	}

	private void UpdatePreview() {
		if (treat == null) return;

		Configure(treat, packAmount);
	}

	public void OnRightArrowClick() {
		OnArrowClick(false, true);
	}

	public void OnLeftArrowClick() {
		OnArrowClick(true, false);
	}

	/// <summary>
	/// The pack index wraps between 0 and 2. Left from index 0 goes to index 2, and right from
	/// index 2 goes to index 0.
	/// </summary>
	private void OnArrowClick(bool left, bool right) {
		if (left) {
			int i = TreatItem.GetPackIndex(packAmount) - 1;
			if (i < 0) i = 2;

			packAmount = PlayerDataManager.Instance.Treats.PackAmounts[i];
		}
		else if (right) {
			int i = TreatItem.GetPackIndex(packAmount) + 1;
			if (i > 2) i = 0;

			packAmount = PlayerDataManager.Instance.Treats.PackAmounts[i];
		}

		UpdatePreview();
	}

	public void OnBuy() {
		var cost = GetTreatPackCost();

		// SpendCoins reports whether the coins were taken, and only then is the owned amount
		// raised.
		var success = BetterSingleton<PlayerCurrency>.Instance.SpendCoins(cost, PlayerCurrency.SpendTypes.Treats, string.Empty);
		if (success) {
			var ownedTreat = BetterSingleton<PlayerTreats>.Instance.GetTreat(treat.TreatId);
			if (ownedTreat != null) {
				ownedTreat.amount += packAmount;
				BetterSingleton<PlayerTreats>.Instance.SaveTreats();
				// Both panels are refreshed so they show the new owned amount.
				Singleton<PanelManager>.Instance.GetPanel<ShopTreatsPanel>().UpdateAmounts(ownedTreat);
				Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>().Refresh();
			}
		}
		else {
			// When the pack can't be afforded, the currency shop opens instead.
			Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopCurrencyPanel),false);
		}
	}
} //end of ShopTreatCell class
