/*
 * Info panel for a kitty adventure event. ShowWithAdventureEvent stores the event and shows the
 * panel. OnShow then writes a localised description and reveals the challenge-item sprite that
 * matches the start of the item name. An empty item name hides the panel again. The light rays
 * spin in Update, and Back hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;
using TMPro;
using Utils;

public class KittyAdventuresInfoPanel : Panel {

	[Header("UI Components")]
	[SerializeField] Image lightRays;
	[SerializeField] TextMeshProUGUI description;
	/// <summary>
	/// Expected order: Sock, Frisbee, Toy, Coffee at indexes 0 to 3, so at least four entries are
	/// needed.
	/// </summary>
	[SerializeField] Transform[] challengeItems;


	KittyAdventureEvent kittyAdventureEvent;

	public void ConfigureWithChallengeItem(string challengeItem) {

		// Every sprite is hidden first, so at most the matching one shows; an unmatched name shows
		// none, but the description is still written.
		foreach (Transform child in challengeItems) {
			child.gameObject.SetActive(false);
		}

		if (string.IsNullOrEmpty(challengeItem)) {
			Hide();
			return;
		}

		ConfigureDescription(challengeItem);

		// These are what we have sprites for right now
		if (challengeItem.StartsWith("Sock")) {
			challengeItems[0].gameObject.SetActive(true);
		}

		if (challengeItem.StartsWith("Frisbee")) {
			challengeItems[1].gameObject.SetActive(true);
		}

		if (challengeItem.StartsWith("Toy")) {
			challengeItems[2].gameObject.SetActive(true);
		}

		if (challengeItem.StartsWith("Coffee")) {
			challengeItems[3].gameObject.SetActive(true);
		}
	}

	public void ConfigureDescription(string challengeItem) {

		// The item name is a plural translation keyed by the challenge item.
		string itemName = Translation.Get("KittyAdventures/Challenge/{0}/ItemName/Plural", challengeItem);
		string body = Translation.Get("Panels/KittyAdventuresInfoPanel/Description");
		// The [COLLECTABLE] placeholder in the body becomes the spaced item name, wrapped in bold
		// white rich-text styling.
		body = body.Replace("[COLLECTABLE]", string.Format("<font=\"TruenoBd SDF\" material=\"TruenoBd SDF Pink Gradient\"><color=\"white\"><b>{0}</b></color></font>", itemName.AddSpacesToSentence(true)));

		description.text = body;
	}

	public void ShowWithAdventureEvent(KittyAdventureEvent kittyAdventureEvent) {

		// A null event is ignored: the panel is not shown and the previous event is kept.
		if (kittyAdventureEvent == null) return;

		this.kittyAdventureEvent = kittyAdventureEvent;

		Show();
	}

	protected override void OnShow() {
		base.OnShow();

		if (kittyAdventureEvent != null) {
			ConfigureWithChallengeItem(kittyAdventureEvent.ChallengeItem);
		}
	}




	protected override void OnHide() {
		base.OnHide();
	}

	void Update() {
		if (lightRays != null) {
			// Turns -50 degrees per second around z; unscaled time keeps it spinning while the
			// time scale is zero.
			lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
		}
	}

	public override void OnBackPressed() {
		Hide();
	}
}
