/*
 * Shows a treat with its image, name, first-tier duration and multipliers, and how many of it the
 * player owns. On selection it passes itself and the treat to a callback. Re-enabling the cell
 * reconfigures it, which restores the image cleared to transparent on disable and rereads the
 * owned amount.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TreatsCell : MonoBehaviour {
	public delegate void SelectionDelegate(TreatsCell cell, TreatItem treat);
	/*** OBJECT REFERENCES ***/
	[SerializeField] private Sprite unselectedBackground = null;
	[SerializeField] private Sprite selectedBackground = null;
	[SerializeField] private ManagedImage treatImage = null;
	[SerializeField] private TextMeshProUGUI treatName = null;
	[SerializeField] private TextMeshProUGUI duration = null;
	[SerializeField] private MultipliersCell multipliers = null;
	[SerializeField] private TextMeshProUGUI packAmount = null;

	/*** PROPERTIES & VARIABLES ***/
	private TreatItem treat;
	public SelectionDelegate selectionDelegate;

	/*** PUBLIC METHODS ***/
	public void Configure(TreatItem treat) {
		this.treat = treat;
		treatImage.SetSprite(ManagedSprite.GetParameterWrapper(treat));
		treatImage.preserveAspect = true;
		treatName.text = treat.TreatDisplayName;
		TreatTier tier = treat.Tiers[0];
		duration.text = string.Format("{0} {1}", tier.duration,
			Translation.Get("Time/hour" + (tier.duration == 1 ? string.Empty : "s")));
		multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier);
		packAmount.text = GetTreatAmount();
	}

	public void SetActiveBackground(bool active = true) {
	}

	private string GetTreatAmount() {
		// Reads the owned amount from PlayerTreats, so UpdateTreatAmount refreshes only the count.
		return string.Format("{0}", BetterSingleton<PlayerTreats>.Instance.GetTreat(treat.TreatId).amount);
	}

	public void UpdateTreatAmount() {
		packAmount.text = GetTreatAmount();
	}

	public void SetSelectionDelegate(SelectionDelegate selectionDelegate) {
		this.selectionDelegate = selectionDelegate;
	}

	/*** INPUT ***/
	public void OnSelect() {
		if (selectionDelegate != null) selectionDelegate(this, treat);
	}

	private void OnEnable() {
		if (treat != null)
			Configure(treat);
	}

	private void OnDisable() {
		treatImage.SetSpriteAsTransparent();
	}
} //end of TreatsCell class
