/*
 * Lists the kitties exploring one map location and fills the remaining slots, up to three, with
 * add-kitty buttons. The player can pay gems to bring all the kitties back. The rush cost is
 * recomputed from each kitty's return time every 0.3 seconds for display, and again when the rush
 * button is pressed. Completing an exploration goes through ExplorationManager, either per kitty
 * from its button callback or for all kitties in OnRushAll.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ReturningCatsCell : MonoBehaviour {
	/*** OBJECT REFERENCES ***/
	[SerializeField] private ExploringKittyButton exploringKittyPrefab = null;
	[SerializeField] private Transform container = null;
	[SerializeField] private ManagedImage locationIcon = null;
	[SerializeField] private TextMeshProUGUI locationName = null;
	[SerializeField] private KittyButton rushAllButton = null;
	[SerializeField] private Transform gemIcon = null;
	[SerializeField] private TextMeshProUGUI gemCost = null;
	[SerializeField] private TextMeshProUGUI emptyMessage = null;
	private List<ExploringKittyButton> mapKittyIcons = null;
	private MapLocation location = null;

	/*** PROPERTIES & VARIABLES ***/
	private const int MaxSlots = 3;
	private float updateTimer = 0;

	private int AvailableExplorationSlots(MapLocation location) {
		if (location == null || location.KittiesAtLocation == null)
			return 0;
		// With one kitty exploring this gives 2, so two add-kitty buttons are created. A null
		// location or kitty list gives 0.
		return MaxSlots - location.KittiesAtLocation.Count;
	}

	/*** PUBLIC METHODS ***/
	public void ConfigureWithLocation(MapLocation location) {
		this.location = location;
		locationIcon.SetSprite(ManagedSprite.GetParameterWrapper(location.LocationItem, false,
			SpriteManager.TransparentSprite));
		locationName.text = location.LocationItem.NameText;
		mapKittyIcons = new List<ExploringKittyButton>();
		ExploringKittyButton button;
		if (location.KittiesAtLocation != null)
			for (int i = 0; i < location.KittiesAtLocation.Count; i++) {
				button = CreateMapKittyIcon(i);
				if (button != null)
					mapKittyIcons.Add(button);
			}

		int availableSlots = AvailableExplorationSlots(location);
		// Empty-slot buttons are not added to mapKittyIcons, so the count passed to UpdateUI is
		// the number of kitty buttons only.
		if (availableSlots > 0)
			for (int i = 0; i < availableSlots; i++) button = CreateMapKittyIcon(i, false);

		UpdateUI(mapKittyIcons.Count);
	}

	private void UpdateUI(int exploring, bool showEmptyMessage = false) {
		// Rush all can only be pressed while at least one kitty button exists.
		if (rushAllButton != null) rushAllButton.Interactable = exploring > 0;

		if (showEmptyMessage) ShowEmptyMessage(exploring);
	}

	private void ShowEmptyMessage(int exploring) {
		if (emptyMessage != null) emptyMessage.gameObject.SetActive(exploring == 0);
	}

	//better to do on timer than update
	private void Update() {
		// Accumulates unscaled time and refreshes the gem text only once 0.3 seconds have passed,
		// then restarts the count.
		if (updateTimer < .3f) {
			updateTimer += Time.unscaledDeltaTime;
			return;
		}

		if (gemCost != null) gemCost.text = string.Format("{0}", GetTotalRushCost());
		updateTimer = 0;
	}

	private ExploringKittyButton CreateMapKittyIcon(int index, bool addKitty = true) {
		if (exploringKittyPrefab == null) return null;
		var mapKitty = Instantiate(exploringKittyPrefab, container);
		if (mapKitty == null) return null;

		if (addKitty)
			mapKitty.ConfigureKitty(location.KittiesAtLocation[index], location.LocationItem,
				(ExploringKittyButton button, CustomKittyAttributes kitty) => {
					if (kitty != null)
						ExplorationManager.Instance.CompleteCatExploration(kitty);
					button.UpdateCell(ExploringKittyButton.CellState.Returned);
				});
		else
			mapKitty.ConfigureAddKitty(location.LocationItem);

		return mapKitty;
	}


	public void OnRushAll() {
		var gems = GetTotalRushCost();
		if (BetterSingleton<PlayerCurrency>.Instance.CanSpendGems(gems)) {
			BetterSingleton<PlayerCurrency>.Instance.SpendGems(gems, string.Empty, "hurryExploringKitty");
			foreach (var kitty in location.KittiesAtLocation)
				if (kitty != null)
					ExplorationManager.Instance.CompleteCatExploration(kitty);
		}
		else {
			Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, gems);
		}
	}

	private int GetTotalRushCost() {
		var gems = 0;
		System.TimeSpan timeSpan;
		int rush;
		foreach (var kitty in location.KittiesAtLocation) {
			if (kitty == null) continue;
			timeSpan = ((System.DateTime) kitty.explorationReturn).Subtract(System.DateTime.Now);
			// Remaining time is converted to hours. A cost of 0, for example when the return time
			// has passed, is raised to 1, so each kitty costs at least one gem.
			rush = Utils.Currency.CalculateGemCost((float) timeSpan.TotalSeconds / 3600f);
			if (rush == 0) rush = 1;
			gems += rush;
		}

		return gems;
	}
} //end of ReturningCatsCell class
