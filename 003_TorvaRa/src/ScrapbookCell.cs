/*
 * Shows one scrapbook collectable, as its image when unlocked or as an unfound placeholder
 * otherwise, and reports selection of unlocked items through a callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScrapbookCell : MonoBehaviour {
	[SerializeField] private ManagedImage scrapbookImage;
	[SerializeField] private GameObject unfound;
	[SerializeField] private KittyButton button;
	public CollectableItem Reward { get; private set; }
	public delegate void SelectionDelegate(CollectableItem reward);

	public SelectionDelegate selectionDelegate;

	public void Configure(CollectableItem reward, SelectionDelegate selectionDelegate = null) {
		Reward = reward;
		this.selectionDelegate = selectionDelegate;

		// A null reward hides the image but leaves the unfound placeholder as it was.
		if (reward == null) {
			scrapbookImage.gameObject.SetActive(false);
			return;
		}

		if (reward.Unlocked) {
			unfound.SetActive(false);
			scrapbookImage.gameObject.SetActive(true);
			scrapbookImage.SetSprite(ManagedSprite.GetParameterWrapper(reward, true,
				SpriteManager.TransparentSprite));
			scrapbookImage.preserveAspect = true;
		}
		else {
			unfound.SetActive(true);
			scrapbookImage.gameObject.SetActive(false);
		}
	}

	public void OnSelection() {
		// Locked or missing rewards ignore selection, even when a callback is stored.
		if (Reward != null && Reward.Unlocked && selectionDelegate != null)
			selectionDelegate(Reward);
	}

	public void PulseButton(bool pulse) {
		button.Pulsing = pulse;
	}
}
