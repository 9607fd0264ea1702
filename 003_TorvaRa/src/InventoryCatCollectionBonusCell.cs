/*
 * Shows one bonus slot for a kitty: a timed treat, a hat, or an equip-hat prompt, with a sprite, a
 * countdown and optional multipliers. Configure stores the kitty and the bonus kind. UpdateDisplay
 * then looks the item up by the kitty's id and caches its duration and sprite, and Update
 * refreshes the countdown every frame. Enabling the object reloads the display, disabling blanks
 * it, and destroying it also drops the cached references.
 */
using System;
using UnityEngine;
using TMPro;

public class InventoryCatCollectionBonusCell : MonoBehaviour {
	public TextMeshProUGUI BonusTimerText => bonusTimerText;
	public MultipliersCell MultipliersCell => multipliersCell;

	[SerializeField] ManagedImage bonusImage;
	[SerializeField] TextMeshProUGUI bonusTimerText;
	[SerializeField] KittyButton equipHatButton;
	[SerializeField] MultipliersCell multipliersCell;

	CustomKittyAttributes attributes;
	BonusType type = BonusType.None;

	ShopHatItem hat;
	TimeSpan hatDuration;

	TreatItem treat;
	TimeSpan treatDuration;

	TimeSpan zeroTimeRemaining = TimeSpan.Zero;
	TimeSpan currentTimeRemaining = TimeSpan.Zero;

	/// <summary>
	/// Fills the multipliers cell from the item rather than from the kitty. A treat supplies its
	/// first tier's luck, coin and XP values; a hat supplies only its XP value, with luck and coin
	/// left at 1. Other bonus kinds leave the cell untouched.
	/// </summary>
	void CheckMultipliers() {
		switch(type) {
			case BonusType.Treat:
				TreatItem treat = TreatsManager.Instance.GetTreatWithName(attributes.treatId);
				if(treat != null) {
					TreatTier tier = treat.Tiers[0];
					if(tier != null) {
						int explorationLuckMultiplier = tier.explorationLuckMultiplier;
						int coinMultiplier = tier.coinMultiplier;
						int xpMultiplier = tier.xpMultiplier;

						multipliersCell.ConfigureMultipliers(explorationLuckMultiplier, coinMultiplier, xpMultiplier, false, 0, true, true);
					}
				}
				
				break;

			case BonusType.Hat:
				ShopHatItem hat = HatManager.Instance.GetHatWithId(attributes.hatId);
				if(hat != null) {
					float xpMultiplier = hat.XpMultiplier;

					multipliersCell.ConfigureMultipliers(1.0f, 1.0f, xpMultiplier, false, 0, true, false);
				}
				
				break;
		}
	}

	public void Configure(CustomKittyAttributes attributes, BonusType type = BonusType.None) {
		this.type = type;
		this.attributes = attributes;
		// If the cell is still inactive, this blanks it instead; the real lookup then happens in
		// OnEnable once the owner activates the object.
		UpdateDisplay(gameObject.activeInHierarchy);
		if(multipliersCell != null) {
			CheckMultipliers();
		}
	}

	/// <summary>
	/// Without cleanUp the kitty and bonus kind are kept, so a later OnEnable can rebuild the same
	/// slot.
	/// </summary>
	void ConfigureEmpty(bool cleanUp = false) {
		if(bonusTimerText != null) {
			bonusTimerText.text = Utils.Date.TimeFormat(zeroTimeRemaining);
		}
		if(bonusImage != null) {
			bonusImage.SetSpriteAsTransparent();
		}
		hatDuration = zeroTimeRemaining;
		treatDuration = zeroTimeRemaining;

		if(cleanUp) {
			hat = null;
			treat = null;

			attributes = null;
		}
	}

	void UpdateTimer() {
		if(type == BonusType.None) {
			return;
		}
		
		// Hats show no countdown, so only treats go on to compute a remaining time.
		if(type == BonusType.Hat || attributes == null) {
			if(bonusTimerText != null) {
				bonusTimerText.text = string.Empty;
			}
			return;
		}

		TimeSpan timeRemaining = zeroTimeRemaining;
		switch(type) {
			case BonusType.Hat:
				timeRemaining = GetRemainingTimeSpan(attributes.hatStart, hatDuration);
				break;

			case BonusType.Treat:
				timeRemaining = GetRemainingTimeSpan(attributes.treatStart, treatDuration);
				break;
		}

		// Clamps expired bonuses to zero: a 2 hour treat started 3 hours ago gives minus 1 hour,
		// which is shown as zero.
		if(timeRemaining <= zeroTimeRemaining) {
			timeRemaining = zeroTimeRemaining;
		}

		// The text is reassigned only when the clamped value differs from the one last shown.
		if(currentTimeRemaining != timeRemaining) {
			currentTimeRemaining = timeRemaining;
			if(bonusTimerText != null) {
				bonusTimerText.text = (type == BonusType.Hat) ? string.Empty : Utils.Date.TimeFormat(timeRemaining);
			}
		}
	}

	/// <summary>
	/// Duration minus the time elapsed since start, in local time; for example, 2 hours minus 30
	/// minutes elapsed leaves 1:30.
	/// </summary>
	TimeSpan GetRemainingTimeSpan(DateTime startTime, TimeSpan duration) {
		return duration - (DateTime.Now - startTime);
	}

	void Update() {
		UpdateTimer();
	}

	public enum BonusType { None, Hat, Treat, EquipHat }

	public void OnEquipHat() {
		// if the player doesn't have any hats AT ALL, send them to the hat shop instead of inventory
		if(HatManager.Instance.AllOwnedHats().Count == 0) {
			StorePanel storePanel = Singleton<PanelManager>.Instance.GetPanel<StorePanel>();
			if (storePanel != null) {
				storePanel.ShowWithCategory(StorePanel.Categories.Hats);
			}

			return;
		}

		// With at least one hat owned, this kitty becomes the selected one before the inventory
		// opens on hats with equipping allowed, so the panel knows which kitty to dress.
		InventoryPanel inv = Singleton<PanelManager>.Instance.GetPanel<InventoryPanel>();
		if (inv == null) {
			return;
		}

		PlayerKitties.Instance.SelectedKitty = attributes;
		inv.CanEquipHat = true;
		inv.ShowWithCategory(InventoryPanel.CategoryType.Hats);
	}

	void OnDestroy() {
		ConfigureEmpty(true);
	}

	void UpdateDisplay(bool show = true) {
		if(type == BonusType.None || attributes == null || !show) {
			ConfigureEmpty();
			return;
		}


		switch(type) {
			case BonusType.Hat:
				hat = HatManager.Instance.GetHatWithId(attributes.hatId);
				if(hat != null) {
					// Item durations are whole hours, so 4 becomes 4:00:00.
					hatDuration = new TimeSpan(hat.Duration, 0, 0);
					bonusImage.SetSprite(
						ManagedSprite.GetParameterWrapper(hat, false, null));
					bonusImage.preserveAspect = true;
				}
				break;
			case BonusType.Treat:
				treat = TreatsManager.Instance.GetTreatWithName(attributes.treatId);
				if(treat != null) {
					treatDuration = new TimeSpan(treat.Duration, 0, 0);
					bonusImage.SetSprite(
						ManagedSprite.GetParameterWrapper(treat, null));
					bonusImage.preserveAspect = true;
				}
				break;
			
			default:
				break;
		}


		// Resetting the last shown value makes UpdateTimer write the text for the new item, unless
		// its remaining time is zero.
		currentTimeRemaining = zeroTimeRemaining;
		UpdateTimer();
	}

	void OnEnable() {
		UpdateDisplay(true);
	}

	void OnDisable() {
		UpdateDisplay(false);
	}
}
