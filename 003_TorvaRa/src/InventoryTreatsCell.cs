/*
 * Shows one treat with its owned amount, duration and multipliers from its first tier, plus a lock
 * overlay when forced or when the player's level is below the treat's minimum; a null treat shows
 * an empty, locked cell.
 */
using UnityEngine;
using TMPro;

public class InventoryTreatsCell : InventoryShopPanelCell
{
	[SerializeField]
	private TextMeshProUGUI titleText;

	[SerializeField]
	private TextMeshProUGUI durationText;

	[SerializeField]
	private MultipliersCell multipliers;

	[SerializeField]
	private Transform lockedOverlay;

	[SerializeField]
	private TextMeshProUGUI lockedText;

	public override void OnCellSelected()
	{
		if (cellSelectedDelegate != null)
			cellSelectedDelegate();
	}

	private bool IsTreatAvailable(TreatItem treat)
	{
		if (treat == null)
			return false;
		return (BetterSingleton<PlayerLevel>.Instance.Level >= treat.MinimumLevelRequired);
	}

	private string LockedLevel()
	{
		return string.Format("<size=100><sprite name=\"Lock\">");
	}

	/// <summary>
	/// Lock icon above the translated "Level" term and the required level, e.g. Level 10.
	/// </summary>
	private string LockedLevel(int level)
	{
		return string.Format("<sprite name=\"Lock\">\n{0} {1}",
			Translation.Get("Panels/Common/Term/Level"), level);
	}

	public void Configure(TreatItem treat, OnCellSelectedDelegate cellSelected, bool forcedLock = false)
	{
		cellSelectedDelegate = cellSelected;

		SetItemImage(ManagedSprite.GetParameterWrapper(treat, SpriteManager.TransparentSprite));
		itemImage.preserveAspect = true;
		if (treat == null)
		{
			durationText.text = string.Empty;
			titleText.text = string.Empty;
			multipliers.ConfigureMultipliers(1.0f, 1.0f, 1.0f, false);
			ConfigureLockedOverlay(true);
			return;
		}

		// Only the first tier feeds the duration and multiplier display.
		TreatTier tier = treat.Tiers[0];
		if (tier != null)
		{
			// A duration of 1 uses the "Time/hour" key and any other value the "Time/hours" key,
			// e.g. "3" followed by the plural term.
			durationText.text = string.Format("{0} {1}", tier.duration,
			Translation.Get("Time/hour" + (tier.duration == 1 ? string.Empty : "s")));
			multipliers.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier, tier.xpMultiplier, false);
		}
		titleText.text = string.Format("{0} {1}", string.Format("{0}", BetterSingleton<PlayerTreats>.Instance.GetTreat(treat.TreatId).amount), treat.TreatDisplayName);
		ConfigureLockedOverlay(forcedLock, treat.MinimumLevelRequired);
	}

	/// <summary>
	/// The overlay shows if forced or if the player level is below minLevel; e.g. minLevel 10 at
	/// level 7 shows it with the Level 10 text, and the text is written even when the overlay stays
	/// hidden.
	/// </summary>
	private void ConfigureLockedOverlay(bool forcedLock, int minLevel = 0)
	{
		if (lockedOverlay != null)
			lockedOverlay.gameObject.SetActive(forcedLock
				|| (BetterSingleton<PlayerLevel>.Instance != null && BetterSingleton<PlayerLevel>.Instance.Level < minLevel));
		if (lockedText != null)
			lockedText.text = (forcedLock || minLevel == 0 ? LockedLevel() : LockedLevel(minLevel));
	}
}
