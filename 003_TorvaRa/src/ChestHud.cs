/*
 * Shows or hides the chest countdown and rewards popup, and each frame rewrites the countdown and
 * spins and places a light-ray image. All chest state comes from the KittyChestsManager singleton.
 * ShowChestHUD can also ask that manager to reset the chests after toggling.
 */
using TMPro;
using UnityEngine;

public class ChestHud : MonoBehaviour {
	[SerializeField] private TextMeshProUGUI resetTime = null;

	[SerializeField] private ChestRewardsPopup rewardsPopup = null;

	[SerializeField] private UnityEngine.UI.Image lightRays;
	[SerializeField] private Transform[] lightRayPositions;

	private string ResetChestsRemainingTime => string.Format("{0} {1}", Translation.Get("Panels/MapPanel/ResetsInText"),
		Singleton<KittyChestsManager>.Instance.GatherDateTimeFormat());

	private void OnEnable() {
		if (rewardsPopup != null) rewardsPopup.Configure(true);
	}

	public void ShowChestHUD(bool show = true, bool reset = false) {
		if (resetTime != null) resetTime.gameObject.SetActive(show);
		if (rewardsPopup != null) {
			rewardsPopup.gameObject.SetActive(show);
			rewardsPopup.Configure(show);
		}

		gameObject.SetActive(show);
		if (reset) Singleton<KittyChestsManager>.Instance.ResetChests();
	}

	private void Update() {
		if (lightRays != null)
			lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);

		if (resetTime != null) resetTime.text = ResetChestsRemainingTime;

		//light rays
		if (lightRays != null) {
			var canFind = Singleton<KittyChestsManager>.Instance.CanFindChestCells();
			lightRays.gameObject.SetActive(canFind);
			if (canFind) {
				var index = 0;
				// Counts the leading found chests up to the first with foundState 0. States 1, 1,
				// 0 give index 2, so the rays sit on the third anchor.
				foreach (var chest in Singleton<KittyChestsManager>.Instance.FoundChests) {
					if (chest.foundState == 0) break;
					index++;
				}

				lightRays.transform.position = lightRayPositions[index].position;
			}
		}
	}

	public void UpdateCells() {
		if (rewardsPopup != null && rewardsPopup.gameObject.activeInHierarchy) rewardsPopup.Configure(true);
	}

	private void OnDisable() {
		rewardsPopup.Configure(false);
	}
}
